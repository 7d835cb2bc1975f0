namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Summary description for MessageStatus.
	/// </summary>
	public class MessageStatus
	{
		#region Constructors
		/// <summary>
		/// Code, description and description code start empty, never null.
		/// </summary>
		public MessageStatus()
		{
			this.Code = string.Empty;
			this.Description = string.Empty;
			this.DescriptionCode = string.Empty;
        }
		#endregion

		#region Properties
		/// <summary>
		/// Code of the message status
		/// </summary>
		public string DescriptionCode { get; set; }

		/// <summary>
		/// Description of the message status
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Message status code
		/// </summary>
		public string Code { get; set; }
        #endregion
	}
}
