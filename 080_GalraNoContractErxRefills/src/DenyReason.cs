/*
 * Lists the codes a refill denial can carry. No EnumMember sets a Value, so each code goes on the
 * wire as its member name, while its numeric value follows declaration order.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "DenyReason", Namespace = "GalraNo.Contract.ErxRefills")]
    public enum DenyReason
    {
        [EnumMember]
        ePERSON_UNKNOWN,

        [EnumMember]
        ePERSON_NOT_PATIENT,

        [EnumMember]
        ePERSON_NO_LONGER_PATIENT,

        [EnumMember]
        eREFILL_TOO_SOON,

        [EnumMember]
        eMED_NOT_PRESCRIBED,

        [EnumMember]
        ePATIENT_CONTACT_PRESCRIBER,

        [EnumMember]
        eREFILL_NOT_APPROPRIATE,

        [EnumMember]
        eDENY_NEWRX_TO_FOLLOW,

        /// <summary>
        /// eNONE is not the default value: its value is 8. Inserting members above it changes that
        /// number, while its serialized name stays the same.
        /// </summary>
        [EnumMember]
        eNONE,

        [EnumMember]
        ePATIENT_PICKED_UP_PRESCRIPTION,

        [EnumMember]
        ePATIENT_PICKED_UP_PARTIAL,

        [EnumMember]
        eDRUG_RETURNED_TO_STOCK,

        [EnumMember]
        eCHANGE_NOT_APPROPRIATE,

        [EnumMember]
        ePATIENT_NEEDS_APPOINTMENT,

        [EnumMember]
        ePRESCRIBER_NOT_ASSOCIATED,

        [EnumMember]
        eNO_ATTEMPT_FOR_PRIOR_AUTHORIZATION,

        [EnumMember]
        eALREADY_RESPONDED_TO,
        [EnumMember]
        eCUSTOMDENY

    }
}
