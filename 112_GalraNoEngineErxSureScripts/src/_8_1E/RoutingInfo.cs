/*
 * Holds the routing and security header of a message: addresses, message IDs, flags, sender and
 * receiver, mailbox, versions, signature and the mail type at each end. The constructor fills
 * every member except LoginId, which stays null. It defaults to prescriber (spi) to pharmacy
 * (ncpdp) routing, which the request and download classes override as needed.
 */
using System;
using GalraNo.Engine.Erx.Constants;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class RoutingInfo
    {
        public RoutingInfo()
        {
            To = string.Empty;
            From = string.Empty;
            MessageId = string.Empty;
            RelatesToMessageId = string.Empty;
            Password = string.Empty;
            TestMessageInd = false;
            AuthenticateInd = false;
            Sender = new SecurityEntity();
            Receiver = new SecurityEntity();
            MailBox = new MailBox();
            // Starts at Utility.DefaultDate() rather than the current time.
            SentTime = Utility.DefaultDate();
            AppVersion = new AppVersion();
            //Add a property for SMSVersionID because def tag refers to the SMS version as a string rather than a complex type like AppVersion,
            //which is used when tags do not define the type.
            SMSVersion = "8.1E"; 
            DigitalSignature = new DigitalSignature();
            FromMainType = enumERxMailType.spi;
            ToMailType = enumERxMailType.ncpdp;
        }

      public bool TestMessageInd { get; set; }
      /// <summary>
      /// RefillResponse sets this to the MessageId of the request it answers.
      /// </summary>
      public string RelatesToMessageId { get; set; }
      public string MessageId { get; set; }
      public DateTime SentTime { get; set; }

      public string To { get; set; }
      public string From { get; set; }
      public string Password { get; set; }
      public string LoginId { get; set; }
      public bool AuthenticateInd { get; set; }
      public SecurityEntity Receiver { get; set; }
      public SecurityEntity Sender { get; set; }
      public MailBox MailBox { get; set; }
      public AppVersion AppVersion { get; set; }
      public string SMSVersion { get; set; }
      public DigitalSignature DigitalSignature { get; set; }
      /// <summary>
      /// Pairs with ToMailType; the two together give the direction of the message.
      /// </summary>
      public enumERxMailType FromMainType { get; set; }
      public enumERxMailType ToMailType { get; set; }
    }
}
