/*
 * Declares two enums serialized as WCF data contracts, one classifying a fax by its content kind
 * and one by its delivery status. EnumMember on every value lets each one cross the service
 * boundary by name.
 */
using nxs = GalraNo.DataAccess.Fax;
using bo = GalraNo.Contract.Fax;
using System.Runtime.Serialization;

namespace GalraNo.Engine.Fax
{
    [DataContract]
    public enum FaxType
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        Medication = 1,
        [EnumMember]
        Document = 2,
        [EnumMember]
        Note = 3,
        [EnumMember]
        Accessory = 4,
        [EnumMember]
        Eyeglass = 5,
        [EnumMember]
        Contact = 6,
        [EnumMember]
        Image = 7,
        [EnumMember]
        ICS_Image = 8,
        [EnumMember]
        Report = 9,
        [EnumMember]
        MultiDocument = 10,
        [EnumMember]
        Order_Req = 11,
        [EnumMember]
        Lab_Results  = 12, 
    }

    [DataContract]
    public enum FaxStatus
    {
        /// <summary>
        /// All is zero in both enums, so an unset field of either type reads as All.
        /// </summary>
        [EnumMember]
        All = 0,
        [EnumMember]
        Pending = 1,
        [EnumMember]
        Sent = 2,
        [EnumMember]
        Failed = 3,
        [EnumMember]
        External = 4
    }
}
