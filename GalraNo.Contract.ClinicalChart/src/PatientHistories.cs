/*
 * Carries the obstetric counts of one encounter as a data contract with no Column tags. It is
 * keyed by enterprise, practice and encounter, and carries create and modify stamps, each paired
 * with an int time-zone member.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The obstetric history recorded at one encounter (template table Histories_).
    /// </summary>
    [DataContract(Name = "PatientHistories", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientHistories : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public PregnancyStatus PregnancyStatus { get; set; }

        /// <summary>
        /// The gravida and para counts are plain ints, so an unrecorded count reads as 0 and cannot
        /// be told apart from a real zero.
        /// </summary>
        [DataMember]
        public int Gravid { get; set; }

        [DataMember]
        public int LivingChildren { get; set; }

        [DataMember]
        public int ParaLive { get; set; }

        [DataMember]
        public int ParaTerm { get; set; }

        [DataMember]
        public int ParaPreterm { get; set; }

        [DataMember]
        public int ParaAbortion { get; set; }

        /// <summary>
        /// The menopausal stage.
        /// </summary>
        [DataMember]
        public string Menopausal { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        /// <summary>
        /// DateTime holds no offset, so the zone for CreateTimestamp travels in this separate int;
        /// ModifyTimestampTz does the same for ModifyTimestamp.
        /// </summary>
        [DataMember]
        public int CreateTimestampTz { get; set; }

        [DataMember]
        public int ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifyTimestamp { get; set; }

        [DataMember]
        public int ModifyTimestampTz { get; set; }
    }
}
