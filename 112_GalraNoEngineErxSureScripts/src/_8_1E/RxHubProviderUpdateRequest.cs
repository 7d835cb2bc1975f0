/*
 * Holds the data for a provider update request as plain get/set properties over private fields,
 * with no validation or logic beyond the constructor defaults. The constructor gives every field a
 * starting value: new Prescriber and RoutingInfo objects, the ProviderUpdate message type, the Add
 * action, and fixed qualifier and type codes. Callers then override whatever differs before
 * reading the values back out.
 */
using GalraNo.Engine.Erx.SureScripts._8_1E;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class RxHubProviderUpdateRequest
    {
        /// <summary>
        /// Each value is set explicitly, so casting a member to int gives 1, 2 or 3 whatever the
        /// declaration order is.
        /// </summary>
        public enum enumBroadcastActionCode
        {
            //
            //  1=Add
            //  2=Update
            //  3=Inactivate
            //
            Add = 1,
            Update = 2, 
            Inactivate = 3
        }
        /// <summary>
        /// The constructor fills these two objects, so they are non-null unless a caller assigns
        /// null through the Prescriber or Header setter.
        /// </summary>
        private Prescriber mcPrescriber;
        private RoutingInfo mcHeader;
        private enumSureScriptsMessageType meEnrollemtCommand;
        private string msBroadCastQualifier;
        private enumBroadcastActionCode meBroadcastActionCode;
        private string msTypeCoded;
        private string msTransactionSupport;

        public string BroadCastQualifier
        {
            get
            {
                return msBroadCastQualifier;
            }
            set
            {
                msBroadCastQualifier = value;
            }
        }
        public enumBroadcastActionCode BroadcastActionCode
        {
            get
            {
                return meBroadcastActionCode;
            }
            set
            {
                meBroadcastActionCode = value;
            }
        }
        public enumSureScriptsMessageType EnrollmentCommand
        {
            get
            {
                return meEnrollemtCommand;
            }
            set
            {
                meEnrollemtCommand = value;
            }
        }
        public RoutingInfo Header
        {
            get
            {
                return mcHeader;
            }
            set
            {
                mcHeader = value;
            }
        }
        public Prescriber Prescriber
        {
            get
            {
                return mcPrescriber;
            }
            set
            {
                mcPrescriber = value;
            }
        }
        public string TypeCoded
        {
            get
            {
                return msTypeCoded;
            }
            set
            {
                msTypeCoded = value;
            }
        }
        public string TransactionSupport
        {
            get
            {
                return msTransactionSupport;
            }
            set
            {
                msTransactionSupport = value;
            }
        }


        /// <summary>
        /// Defaults describe adding a provider, so a caller sending an update or inactivation must
        /// set BroadcastActionCode to Update or Inactivate.
        /// </summary>
        public RxHubProviderUpdateRequest()
        {
            mcPrescriber = new Prescriber();
            mcHeader = new RoutingInfo();
            meEnrollemtCommand = enumSureScriptsMessageType.ProviderUpdate;
            msBroadCastQualifier = "PC";
            meBroadcastActionCode = enumBroadcastActionCode.Add;
            msTypeCoded = "U";
            // Starts as an empty string rather than null, so reading it before any assignment
            // yields "".
            msTransactionSupport = string.Empty;
        }
    }
}
