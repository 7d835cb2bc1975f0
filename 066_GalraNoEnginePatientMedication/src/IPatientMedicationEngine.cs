/*
 * Declares the WCF service contract for a person's medications: reading the list and active count,
 * adding, updating, stopping, renewing and marking as ineffective, validating prescriptions,
 * checking for duplicates and reading or adding prescription notes. Every member is an
 * OperationContract, so each one is a callable service operation, and the interface also extends
 * iFX.Contract.IService. Several write operations take a transactionId Guid next to their payload.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.MedicationMaster;

namespace GalraNo.Engine.PatientMedication 
{
	/// <summary>
	/// The Namespace value becomes the XML namespace of this contract's messages, so changing it
	/// changes the wire contract that existing clients bind to.
	/// </summary>
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IPatientMedicationEngine : iFX.Contract.IService
	{
		[OperationContract]
		IEnumerable<GalraNo.Contract.ClinicalChart.PatientMedication> Get(System.Guid personId);

		[OperationContract]
		int GetActiveCount(Guid personId);

		[OperationContract]
		ClinicalChartResult Add(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, bool canCreateEncounter, Guid transactionId);

		[OperationContract]
		ClinicalChartResult Update(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Guid transactionId);

		[OperationContract]
		GalraNo.Contract.ClinicalChart.PatientMedication GetPatientMedicationFromMedicationMaster(GalraNo.Contract.MedicationMaster.MedicationMaster med);

		[OperationContract]
		IEnumerable<GalraNo.Contract.ClinicalChart.ValidationErrorMessage> ValidatePrescription(
					GalraNo.Contract.ClinicalChart.PatientMedication med,
					GalraNo.Contract.ClinicalChart.ValidationPreferences prefs);

		/// <summary>
		/// Has the same parameters and result type as ValidatePrescription and differs only in its
		/// operation name.
		/// </summary>
		[OperationContract]
		IEnumerable<GalraNo.Contract.ClinicalChart.ValidationErrorMessage> ValidatePrescriptionForRenew(
					GalraNo.Contract.ClinicalChart.PatientMedication med,
					GalraNo.Contract.ClinicalChart.ValidationPreferences prefs);

		[OperationContract]
		bool IsDuplicateMedication(
					GalraNo.Contract.ClinicalChart.PatientMedication med, Guid personId);

		[OperationContract]
		GalraNo.Contract.ClinicalChart.RxNoteType GetLastNote(Guid uniqueId, Guid personId);

		[OperationContract]
		void MarkAsIneffective(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Guid transactionId);

		/// <summary>
		/// Takes a markAsIneffective flag, unlike the separate MarkAsIneffective operation, and
		/// returns a ClinicalChartResult where that operation returns nothing.
		/// </summary>
		[OperationContract]
		GalraNo.Contract.ClinicalChart.ClinicalChartResult StopMedication(
				GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, bool markAsIneffective, Guid transactionId);

		/// <summary>
		/// Besides its ClinicalChartResult, returns a second PatientMedication through the out
		/// parameter medToRenew, which WCF carries back in the reply message.
		/// </summary>
		[OperationContract]
		ClinicalChartResult Renew(Guid providerId, Guid locationId,
					GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, out GalraNo.Contract.ClinicalChart.PatientMedication medToRenew, 
					bool canCreateEncounter, Guid transactionId);
		
		[OperationContract]
		void AddNote(GalraNo.Contract.ClinicalChart.RxNote note, Guid transactionId);

		[OperationContract]
		IEnumerable<RxNoteType> GetRxNoteTypes();

		[OperationContract]
		GalraNo.Contract.ClinicalChart.PatientMedication GetMedicationToRenew(
					GalraNo.Contract.ClinicalChart.PatientMedication patientMedication);
	}
}
