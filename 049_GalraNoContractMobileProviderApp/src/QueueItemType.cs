namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	/// <summary>
	/// All = 0 is the default, so an unset parameter requests every type.
	/// </summary>
	public enum QueueItemType
	{
		All = 0,
		Document = 1,
		Image = 2,
		IcsImage = 3,
		LabResult = 4,
		UNKNOWN = All,
		/// <summary>Every item that waits on the provider, as the dashboard asks for them.</summary>
		ProviderAction = All,
	}
}
