/*
 * Message header data: addresses, message IDs, indicators, security entities, mailbox, version
 * info, digital signature and the mail types of sender and receiver.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    
    public class RoutingInfo
    {
        /// <summary>
        /// Every property except LoginId is initialized here, so LoginId stays null until assigned.
        /// SMSVersion is fixed at "10.6", matching the namespace. The default mail types are spi
        /// for From and ncpdp for To, which derived request constructors may overwrite.
        /// </summary>
        public RoutingInfo()
        {
            To = string.Empty;
            From = string.Empty;
            MessageId = System.Guid.Empty;
            RelatesToMessageId = string.Empty;
            Password = string.Empty;
            TestMessageInd = false;
            AuthenticateInd = false;
            Sender = new SecurityEntity();
            Receiver = new SecurityEntity();
            MailBox = new MailBox();
            SentTime = Utility.DefaultDate();
            AppVersion = new AppVersion();
            SMSVersion = "10.6";
            this.DigitalSignature = new DigitalSignature();
            FromMainType = enumERxMailType.spi;
            ToMailType = enumERxMailType.ncpdp;
        }
        public bool TestMessageInd {get;set;}
        public string RelatesToMessageId {get;set;}
        public Guid MessageId {get;set;}
        public DateTime SentTime {get;set;}
        public string To{get;set;}
        public string From{get;set;}
        public string Password {get;set;}
        public string LoginId {get;set;}
        public bool AuthenticateInd {get;set;}
        public SecurityEntity Receiver{get;set;}
        public SecurityEntity Sender{get;set;}
        public MailBox MailBox{get;set;}  
        public AppVersion AppVersion {get;set;}  
        public string SMSVersion {get;set;}
        public DigitalSignature DigitalSignature { get; set; }
        public enumERxMailType FromMainType { get; set; }
        public enumERxMailType ToMailType { get; set; }
    }
}
