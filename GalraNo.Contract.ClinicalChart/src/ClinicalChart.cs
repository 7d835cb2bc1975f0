/*
 * Data contract that carries a whole patient chart through data contract serialization: identity
 * and scope fields, the Person, and one collection per chart section. Each section is an
 * IEnumerable of a record type from the referenced contracts, sent as its own DataMember. Members
 * this version does not declare are kept in ExtensionData through IExtensibleDataObject, so they
 * survive a round trip. Nothing here fills or checks the sections, so a collection left unset is
 * sent as null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Contract.PatientProblems;
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.Contract.Persons;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A patient's clinical chart as loaded for a session: the person and every chart section, for
    /// one practice or, for an enterprise chart, all practices of the enterprise.
    /// </summary>
    [DataContract(Name = "ClinicalChart", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ClinicalChart : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        /// <summary>
        /// EnterpriseId and PracticeId are both plain strings; when EnterpriseChart is true the
        /// chart spans the enterprise, so PracticeId alone does not bound the records the sections
        /// hold.
        /// </summary>
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        /// <summary>
        /// True when the chart spans all practices of the enterprise.
        /// </summary>
        [DataMember]
        public bool EnterpriseChart { get; set; }

        /// <summary>
        /// ReadOnlyMode is only carried here; nothing in this class blocks changes when it is set.
        /// </summary>
        [DataMember]
        public bool ReadOnlyMode { get; set; }

        /// <summary>
        /// How long the chart took to load.
        /// </summary>
        [DataMember]
        public TimeSpan LoadingTime { get; set; }

        [DataMember]
        public Person Person { get; set; }

        /// <summary>
        /// The patient row of each practice the person is a patient of.
        /// </summary>
        [DataMember]
        public IEnumerable<Patient> Patients { get; set; }

        /// <summary>
        /// PatientsExtended is a separate collection from Patients, and nothing in the contract
        /// pairs their entries.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientExtended> PatientsExtended { get; set; }

        [DataMember]
        public IEnumerable<PatientEncounter> Encounters { get; set; }

        /// <summary>
        /// Histories and the five typed history collections after it are independent members; the
        /// contract does not link an entry in one to an entry in another.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientHistories> Histories { get; set; }

        [DataMember]
        public IEnumerable<PatientFamilyHistory> PatientFamilyHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientMedicalHistory> PatientMedicalHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientSocialHistory> PatientSocialHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientEmploymentHistory> PatientEmploymentHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientSocialPedsHistory> PatientSocialPedsHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientMedication> Medications { get; set; }

        [DataMember]
        public IEnumerable<PatientAllergy> Allergies { get; set; }

        [DataMember]
        public IEnumerable<PatientDiagnosis> Diagnosis { get; set; }

        [DataMember]
        public IEnumerable<PatientChronicProblem> ChronicProblems { get; set; }

        [DataMember]
        public IEnumerable<PatientProcedure> Procedures { get; set; }

        [DataMember]
        public IEnumerable<PatientOrder> Orders { get; set; }

        /// <summary>
        /// OrderResults holds ReportedPanel records in a list of its own, not nested under Orders.
        /// </summary>
        [DataMember]
        public IEnumerable<ReportedPanel> OrderResults { get; set; }

        [DataMember]
        public IEnumerable<PatientDocument> PatientDocuments { get; set; }

        [DataMember]
        public IEnumerable<PatientImage> EhrImages { get; set; }

        [DataMember]
        public IEnumerable<PatientIcsDocument> IcsDocuments { get; set; }

        [DataMember]
        public IEnumerable<TemplateAudit> TemplateAudits { get; set; }

        [DataMember]
        public IEnumerable<PatientReport> Reports { get; set; }

        [DataMember]
        public IEnumerable<PatientEmail> Emails { get; set; }

        [DataMember]
        public IEnumerable<PatientEquipmentReport> EquipmentReports { get; set; }

        [DataMember]
        public IEnumerable<PatientProblemRecord> PatientProblems { get; set; }

        /// <summary>
        /// The element type is qualified because the class PatientVitalSigns has the same name as
        /// the imported namespace GalraNo.Contract.PatientVitalSigns.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientVitalSigns.PatientVitalSigns> VitalSigns { get; set; }
    }
}
