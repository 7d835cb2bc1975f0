namespace GalraNo.Contract.Vault
{
	/// <summary>
	/// Values are implicit from ICS = 0, so inserting or reordering members renumbers every later
	/// one and changes the meaning of stored or sent values.
	/// </summary>
	public enum DocumentRepository
	{
		/// <summary>
		/// Used for ICS Documents
		/// </summary>
		ICS = 0,

		/// <summary>
		/// Used for EHR Document - Direct Upload Documents
		/// </summary>
		EHRDocument,

		/// <summary>
		/// Used for EHR Images
		/// </summary>
		EHRImage,

		/// <summary>
		/// Used for EHR Audio
		/// </summary>
		EHRAudio,

		/// <summary>
		/// Used for EHR Email
		/// </summary>
		EHREmail,

		/// <summary>
		/// Used for EHR Equipment
		/// </summary>
		EHREquipment,

		/// <summary>
		/// Used for EHR Notes
		/// </summary>
		EHRNote,

		/// <summary>
		/// Used for EPM
		/// </summary>
		EPM,

		// Other names the vaults, the file mover and the mobile manager use for the same
		// repositories.
		Ics = ICS,
		DocImages = ICS,
		Document = EHRDocument,
		Img = EHRDocument,
		Image = EHRImage,
		ImageMgr = EHRImage,
		Picture = EHRImage,
		Audio = EHRAudio,
		Email = EHREmail,
		Equipment = EHREquipment,
		Notification = EHRNote
	}
}
