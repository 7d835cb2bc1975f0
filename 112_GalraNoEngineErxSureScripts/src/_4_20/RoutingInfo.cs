using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Routing information
    /// </summary>
	public class RoutingInfo
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RoutingInfo()
        {
            // LoginId is the only text property not given a value here, so it starts as null.
            this.To = String.Empty;
            this.From = String.Empty;
            this.MessageId = Guid.Empty;
            this.RelatesToMessageId = String.Empty;
            this.Password = string.Empty;
            this.TestMessageInd = false;
            this.AuthenticateInd = false;
            this.Sender = new SecurityEntity();
            this.Receiver = new SecurityEntity();
            this.MailBox = new MailBox();
            // SentTime starts at the default date from Utility, not the time of creation; callers
            // set the actual time.
            this.SentTime = Utility.DefaultDate();
            this.AppVersion = new AppVersion();
            // This header targets message version "4.20", the same as this namespace.
            this.SMSVersion = "4.20";
        }

        /// <summary>
        /// Test message indicator
        /// </summary>
        public bool TestMessageInd { get; set; }

        /// <summary>
        /// Related message Id
        /// </summary>
        public string RelatesToMessageId { get; set; }

        /// <summary>
        /// MessageId
        /// </summary>
        public Guid MessageId { get; set; }

        /// <summary>
        /// Time of message creation
        /// </summary>
        public DateTime SentTime { get; set; }

        /// <summary>
        /// To endpoint
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// From endpoint
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
        
        /// <summary>
        /// Login Id
        /// </summary>
        public string LoginId { get; set; }        
        
        /// <summary>
        /// Authenticate indicator
        /// </summary>
        public bool AuthenticateInd { get; set; }

        /// <summary>
        /// Receiver data for Auth
        /// </summary>
        public SecurityEntity Receiver { get; set; }

        /// <summary>
        /// Sender Requester information
        /// </summary>
        public SecurityEntity Sender { get; set; }
        
        /// <summary>
        /// Mail Box information not used for Auth
        /// </summary>
        public MailBox MailBox { get; set; }

        /// <summary>
        /// Software vesion used
        /// </summary>
        public AppVersion AppVersion { get; set; }

        /// <summary>
        /// SMS version
        /// </summary>
        public string SMSVersion { get; set; }      
    }

    /// <summary>
    /// Directory Information
    /// </summary>
    public class DirectoryInformation
    {
        /// <summary>
        /// Active end time
        /// </summary>
        public DateTime ActiveEndTime { get; set; }

        /// <summary>
        /// Active start time
        /// </summary>
        public DateTime ActiveStartTime { get; set; }

        /// <summary>
        /// Service level
        /// </summary>
        public string ServiceLevel { get; set; }

        /// <summary>
        /// Account Id
        /// </summary>
        public string AccountID { get; set; }

        /// <summary>
        /// Portal Id
        /// </summary>
        public string PortalID { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DirectoryInformation()
        {
            this.PortalID = string.Empty;
            this.AccountID = string.Empty;
            this.ServiceLevel = string.Empty;
            // Both active times start at the default date, so an entry whose dates were never set
            // can be told apart.
            this.ActiveStartTime = Utility.DefaultDate();
            this.ActiveEndTime = Utility.DefaultDate();            
        }
    }
}
