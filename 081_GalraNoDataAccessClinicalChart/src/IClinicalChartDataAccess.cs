using GalraNo.Contract.ClinicalChart;
using System;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// Indicates the Section need to be loaded
    /// </summary>
    [Flags]
    public enum ChartSection
    {

        None = 0,

        Person = 2,

        Patient = 4,

        Encounters = 8,

        Allergies = 16,

        Diagnosis = 32,

        Procedures = 64,

        Medications = 128,

        Orders = 256,

        EhrImages = 512,

        EhrDocuments = 1024,

        IcsDocuments = 2048,

        Templates = 4096,

        Reports = 8192,

        Emails = 16384,

        EquipmentReports =32768,

        Problems = 65536,

        /// <summary>The documents of the chart (EhrDocuments).</summary>
        Documents = EhrDocuments,

        /// <summary>The problem records (Problems).</summary>
        PatientProblems = Problems,

        /// <summary>
        /// The person and patient rows with the diagnoses: what 086 refreshes after a diagnosis is updated
        /// or deleted (it then names the person and must not keep the old diagnosis).
        /// </summary>
        PatientProfile = Person | Patient | Diagnosis,

        /// <summary>Prescriptions come with the medications (Medications).</summary>
        Prescriptions = Medications,

        /// <summary>
        /// 1048575 has the lowest 20 bits set, which covers every section listed.
        /// </summary>
        All = 1048575
    }

    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IClinicalChartDataAccess
    {

        [OperationContract]
        Contract.ClinicalChart.ClinicalChart GetClinicalChart(Contract.ClinicalChart.ClinicalChart chart, ChartSection chartSection);

        [OperationContract]
        Contract.ClinicalChart.ClinicalChart Load(Guid personId);

        [OperationContract]
        Contract.ClinicalChart.ClinicalChart GetMedicationChart(Contract.ClinicalChart.ClinicalChart chart, int UserId);
    }
}
