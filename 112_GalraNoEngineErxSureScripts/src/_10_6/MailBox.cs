/*
 * Holds mailbox, delivered and acknowledgement ID strings, each starting empty.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class MailBox
	{
		public MailBox()
		{
			AcknowledgementID = string.Empty;
			DeliveredID = string.Empty;
			MailboxID = string.Empty;
		}
		public string AcknowledgementID
		{
			get;
			set;
		}
		public string DeliveredID
		{
			get;
			set;
		}
		public string MailboxID
		{
			get;
			set;
		}
	}
}
