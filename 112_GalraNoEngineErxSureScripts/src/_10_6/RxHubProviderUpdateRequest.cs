/*
 * Holds the fields of a provider update request as a mutable set of properties, each reading and
 * writing one private field. The constructor fills every field, so a new instance is usable
 * without more setup. The prescriber and routing header start as new objects rather than null. The
 * enrollment command defaults to the provider-update message type, and the string fields start
 * with fixed codes or an empty string. Nothing outside the constructor checks values, so callers
 * may overwrite any default, including with null.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class RxHubProviderUpdateRequest
    {
        private Prescriber mcPrescriber;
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

        public RxHubProviderUpdateRequest.enumBroadcastActionCode BroadcastActionCode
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
        /// These defaults apply only at construction. Assigning null to Prescriber or Header
        /// afterwards replaces the constructed object, and later readers see null.
        /// </summary>
        public RxHubProviderUpdateRequest()
        {
            mcPrescriber = new Prescriber();
            mcHeader = new RoutingInfo();
            meEnrollemtCommand = enumSureScriptsMessageType.ProviderUpdate;
            msBroadCastQualifier = "PC";
            meBroadcastActionCode = enumBroadcastActionCode.Add;
            msTypeCoded = "U";
            // This field starts empty rather than null, so a new instance can be trimmed or
            // concatenated without a null check.
            msTransactionSupport = string.Empty;
        }
        RoutingInfo mcHeader;
        enumSureScriptsMessageType meEnrollemtCommand;
        string msBroadCastQualifier;
        RxHubProviderUpdateRequest.enumBroadcastActionCode meBroadcastActionCode;
        string msTypeCoded;
        string msTransactionSupport;

        /// <summary>
        /// The named values start at 1, so default(enumBroadcastActionCode) is 0 and matches no
        /// member. The constructor assigns Add, so a new request holds 0 only if a caller sets it.
        /// </summary>
        public enum enumBroadcastActionCode
        {
            Add = 1, Update = 2, Inactivate = 3
        }

    }
    
}
