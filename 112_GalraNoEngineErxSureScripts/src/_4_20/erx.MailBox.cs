/*
 * Holds three message-tracking IDs (acknowledgement, delivered and mailbox), each starting as an
 * empty string; the class has no behavior.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for MailBox.
    /// </summary>
    public class MailBox
    {
        public MailBox()
        {
            AcknowledgementID = String.Empty;
            DeliveredID = String.Empty;
            MailboxID = String.Empty;
        }
        public string AcknowledgementID { get; set; }
        public string DeliveredID { get; set; }
        public string MailboxID { get; set; }
    }
}
