/*
 * Carries one order as a data contract with no Column tags. It holds keys, origin and type enums,
 * status text, lab and test location, ordering provider, sign-off, interface message, due and stop
 * dates, comment and document flags, and creation stamps. The creation time zone travels as an
 * abbreviation string, not an int.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// An order on a patient's chart (a row of lab_nor with its encounter, provider and location).
    /// </summary>
    [DataContract(Name = "PatientOrder", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientOrder : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid OrderNumber { get; set; }

        [DataMember]
        public Guid EncounterID { get; set; }

        [DataMember]
        public Guid PersonID { get; set; }

        [DataMember]
        public string EnterpriseID { get; set; }

        [DataMember]
        public string PracticeID { get; set; }

        [DataMember]
        public string UFONumber { get; set; }

        /// <summary>
        /// DeleteInd is part of the contract, so deleted orders can still arrive here, and this
        /// flag is their only mark.
        /// </summary>
        [DataMember]
        public bool DeleteInd { get; set; }

        [DataMember]
        public Application GeneratedBy { get; set; }

        [DataMember]
        public OrderType OrderType { get; set; }

        [DataMember]
        public string GalraNoStatus { get; set; }

        [DataMember]
        public string TestStatus { get; set; }

        [DataMember]
        public string OrderDescription { get; set; }

        [DataMember]
        public int LabID { get; set; }

        [DataMember]
        public Guid TestLocationID { get; set; }

        [DataMember]
        public string TestLocation { get; set; }

        [DataMember]
        public Guid OrderingProviderID { get; set; }

        [DataMember]
        public string OrderingProvider { get; set; }

        [DataMember]
        public string SignoffPerson { get; set; }

        [DataMember]
        public string InterfaceMessage { get; set; }

        /// <summary>
        /// FutureIndicator is a string, not a bool, so it carries its stored text as is.
        /// </summary>
        [DataMember]
        public string FutureIndicator { get; set; }

        /// <summary>
        /// These dates are non-nullable, so an order with no next due date or stop date reads as
        /// DateTime.MinValue whenever the member is absent.
        /// </summary>
        [DataMember]
        public DateTime NextdueDate { get; set; }

        [DataMember]
        public DateTime StopDate { get; set; }

        [DataMember]
        public string StopReason { get; set; }

        /// <summary>
        /// HasComments and HasDocuments are only flags; the comments and documents themselves are
        /// not members of this type.
        /// </summary>
        [DataMember]
        public bool HasComments { get; set; }

        [DataMember]
        public bool HasDocuments { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        public string CreateTimeZoneAbbreviation { get; set; }

        [DataMember]
        public int ModifiedBy { get; set; }
    }
}
