/*
 * Maps one employment entry of a patient to a data contract, with each property naming its column.
 * Several properties have names unlike their columns, such as EmployerName from name,
 * RetirementStatus from mstr_list_item_desc and Occupation from description.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// One employment of the patient (template table employment_dmp_).
    /// </summary>
    [DataContract(Name = "PatientEmploymentHistory", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientEmploymentHistory : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("name")]
        public string EmployerName { get; set; }

        [DataMember, Column("mstr_list_item_desc")]
        public string RetirementStatus { get; set; }

        [DataMember, Column("txt_restrictions")]
        public string Restrictions { get; set; }

        [DataMember, Column("description")]
        public string Occupation { get; set; }

        /// <summary>
        /// RetirementDate is a string, not a DateTime, so it can hold any text and is not parsed
        /// here.
        /// </summary>
        [DataMember, Column("retire_date")]
        public string RetirementDate { get; set; }

        [DataMember, Column("seq_no")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("phone")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The column is spelled extention, and the Column text has to match it exactly as written.
        /// </summary>
        [DataMember, Column("extention")]
        public string PhoneExtn { get; set; }
    }
}
