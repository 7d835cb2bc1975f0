namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Summary description for MailBox.
	/// </summary>
	public class MailBox
	{
        #region Constructors
        /// <summary>
        /// All three IDs start empty, never null.
        /// </summary>
        public MailBox()
		{
			this.AcknowledgementID = string.Empty;
			this.DeliveredID = string.Empty;
			this.MailboxID = string.Empty;
        }

		#endregion

		#region Properties
		/// <summary>
		/// acknowledgement ID
		/// </summary>
		public string AcknowledgementID { get; set; }

		/// <summary>
		/// Delivery ID
		/// </summary>
		public string DeliveredID { get; set; }

		/// <summary>
		/// Mailbox ID
		/// </summary>
		public string MailboxID { get; set; }
		#endregion
	}

}
