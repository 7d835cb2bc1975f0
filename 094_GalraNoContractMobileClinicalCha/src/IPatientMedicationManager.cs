/*
 * Declares the WCF service contract mobile clients call to manage a patient's medications: reads,
 * add, update, renew and stop, dosing and prescription checks, drug utilization review and audits,
 * pharmacy validation, sending and faxing, searches, and recalculations. Operations link through
 * their types. Search results, GetMedicationToRenew and the recalculations return
 * PatientMedicationMobile, the type that Update, Renew, StopMedication and the validation
 * operations accept. The pharmacy operations use the non-mobile ClinicalChart.PatientMedication
 * instead.
 */
namespace GalraNo.Contract.Mobile.ClinicalChart
{
	using GalraNo.Contract.MedicationMaster;
	using GalraNo.Contract.Mobile.MedicationMaster;
	using GalraNo.Contract.Pharmacies;
	using GalraNo.iFX.Core;
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using DrugUtilizationReview = GalraNo.Contract.DrugUtilizationReview;
	using Erx = GalraNo.Contract.Erx;
	using Fax = GalraNo.Contract.Fax;
	using MobileStandardMedicationSearch = GalraNo.Contract.Mobile.StandardMedicationSearch;

	/// <summary>
	/// The namespace given here is the XML namespace of every message in this contract, so changing
	/// it breaks deployed clients built against the current one.
	/// </summary>
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IPatientMedicationManager : GalraNo.iFX.Contract.IService
	{
		[OperationContract]
		PatientMedicationSettings GetSettings();

		[OperationContract]
		PatientMedicationSummary GetSummary();

		[OperationContract]
		PatientMedicationDetail GetDetail(Guid uniqueId);

		[OperationContract]
		PatientMedicationMobile GetMedicationFromSearchResult(SearchResultMobile mmsr);

		/// <summary>
		/// Declaring PatientSafetyException as a fault lets the service send it to clients as a
		/// typed FaultException&lt;PatientSafetyException&gt;; only faults listed this way reach
		/// the client with their detail type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		ClinicalChartResultMobile Add(PatientMedicationAddRequest patientMedicationAddRequest);

		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		ClinicalChartResultMobile Update(PatientMedicationMobile patientMedication);

		/// <summary>
		/// Unlike Add and Update, Renew returns its own PatientMedicationRenewResult;
		/// GetMedicationToRenew takes the same input type, and
		/// PerformPrescriptionValidationForRenew is the renew counterpart of prescription
		/// validation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		PatientMedicationRenewResult Renew(PatientMedicationMobile patientMedication);

		[OperationContract]
		PatientMedicationMobile GetMedicationToRenew(PatientMedicationMobile patientMedication);

		/// <summary>
		/// The null default for customSig is a C# compile-time value for callers of this interface
		/// and is not part of the WCF message contract.
		/// </summary>
		[OperationContract]
		GalraNo.Contract.ClinicalChart.ValidationErrorMessage PerformDosingValidation(PatientMedicationMobile patientMedication, GalraNo.Contract.MedicationMaster.CustomDosageOrder customSig = null);

		[OperationContract]
		IEnumerable<GalraNo.Contract.ClinicalChart.ValidationErrorMessage> PerformPrescriptionValidation(PatientMedicationMobile patientMedication);

		[OperationContract]
		IEnumerable<GalraNo.Contract.ClinicalChart.ValidationErrorMessage> PerformPrescriptionValidationForRenew(PatientMedicationMobile patientMedication);

		[OperationContract]
		bool IsDuplicateMedication(PatientMedicationMobile patientMedication, Guid personId);

		[OperationContract]
		void MarkAsIneffective(PatientMedicationMobile patientMedication);

		[OperationContract]
		ClinicalChartResultMobile StopMedication(PatientMedicationMobile patientMedication, bool markAsIneffective);

		[OperationContract]
		MedicationInformation GetMedicationInformation(
			PatientMedicationMobile patientMedication);

		[OperationContract]
		void AddNote(GalraNo.Contract.ClinicalChart.RxNote note);

		/// <summary>
		/// The problem list returned here is the input that CreateDURAudit takes, while
		/// CreateDURCancelAudit takes the same criteria plus a reason text and returns a Guid.
		/// </summary>
		[OperationContract]
		IEnumerable<DrugUtilizationReview.DrugInteractionProblem> RunDrugUtilizationReview(DrugUtilizationReview.DURCriteria criteria);

		[OperationContract]
		Guid CreateDURCancelAudit(DrugUtilizationReview.DURCriteria criteria, string reasonText);

		[OperationContract]
		DrugUtilizationReview.DURAuditInformation CreateDURAudit(IEnumerable<DrugUtilizationReview.DrugInteractionProblem> problemList);

		[OperationContract]
		IEnumerable<string> GetAuditOverrideList();

		[OperationContract]
		IEnumerable<Pharmacy> GetPatientDefaultPharmacies(Guid personId);

		/// <summary>
		/// All four Validate operations take the same medication type as SendToPharmacy,
		/// FaxToPharmacy and FaxToNumber and return the same Erx.Result, with or without a
		/// destination Pharmacy.
		/// </summary>
		[OperationContract]
		Erx.Result ValidateMedication(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication);

		[OperationContract]
		Erx.Result ValidateMedicationAndPharmacy(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Pharmacy destination);

		[OperationContract]
		Erx.Result ValidateMedicationAndPharmacyForFax(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Pharmacy destination);

		[OperationContract]
		Erx.Result ValidateMedicationForFax(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication);

		[OperationContract]
		Erx.Result SendToPharmacy(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Pharmacy destination);

		[OperationContract]
		Erx.Result FaxToPharmacy(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Pharmacy destination, Fax.FaxDetails faxDetails);

		[OperationContract]
		Erx.Result FaxToNumber(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, Fax.FaxDetails faxDetails);

		[OperationContract]
		Fax.ProviderDetails GetProviderDetails(GalraNo.Contract.ClinicalChart.PatientMedication baseMed);

		[OperationContract]
		PharmacySearchResult SearchERX(PharmacySearchCriteria filter);

		[OperationContract]
		PharmacySearchResult SearchPharmacies(PharmacySearchCriteria filter);

		/// <summary>
		/// Returns SearchResultMobile items, the type GetMedicationFromSearchResult turns into a
		/// PatientMedicationMobile; GetAllFavorites and SearchFavorites return the same type.
		/// </summary>
		[OperationContract]
		IEnumerable<SearchResultMobile> Search(MobileStandardMedicationSearch.FilterCriteria criteria);

		[OperationContract]
		IEnumerable<MobileStandardMedicationSearch.MedicationClassType> GetMedicationClassTypes();

		[OperationContract]
		IEnumerable<SearchResultMobile> GetAllFavorites();

		[OperationContract]
		IEnumerable<SearchResultMobile> SearchFavorites(string medicationName);

		[OperationContract]
		string RecalculatePediatricDosing(int gcnSeqNo, double pediatricWeight, bool isWeightInKg);

		[OperationContract]
		CustomDosageOrderSettings GetCustomDosageOrderSettings();

		/// <summary>
		/// GetSigFromCustomDosageOrder and GetCustomDosageOrderFromSig convert in opposite
		/// directions between a custom dosage order and a MobileSig, and the reverse call also
		/// needs gcnSeqNo.
		/// </summary>
		[OperationContract]
		SigFromCustomDosageOrderResult GetSigFromCustomDosageOrder(CustomDosageOrder customDosageOrder);

		/// <summary>
		/// Each of these three operations takes and returns a whole PatientMedicationMobile;
		/// because WCF deserializes a separate copy on the service side, callers must use the
		/// returned object rather than the one they sent.
		/// </summary>
		[OperationContract]
		PatientMedicationMobile RecalculateQuantityDurationStopDateFromNewSig(PatientMedicationMobile med);

		[OperationContract]
		PatientMedicationMobile RecalculateQuantityDurationFromNewStopDate(PatientMedicationMobile med);

		[OperationContract]
		PatientMedicationMobile RecalculateQuantityStopDateFromNewDuration(PatientMedicationMobile med);

		[OperationContract]
		CustomDosageOrder GetCustomDosageOrderFromSig(MobileSig sig, int gcnSeqNo);

		[OperationContract]
		Fax.FaxPreferences GetFaxUniversalPreferences();

		/// <summary>
		/// WCF takes operation names from method names, so renaming this or getStates changes the
		/// wire name that clients call.
		/// </summary>
		[OperationContract]
		bool getPatientMailOrderPermssion(Guid patientId);

		[OperationContract]
		IList<string> getStates();

		[OperationContract]
		IList<GalraNo.Contract.ClinicalChart.PatientEncounter> ActiveEncounters();

		[OperationContract]
		string GetRxUnitCodeByNdcId(string ndcId);


		[OperationContract]
		IList<MedicationStrength> GetMedicationStregths(Int32 medId);

		[OperationContract]
		IList<MedicationMaster> GetGenericMeds(int medId);

		[OperationContract]
		IList<MedicationMasterSearchResult> GetMedicationMaster(Int32 medId);

		[OperationContract]
		string GetMedicationName(Int32 medId, Int32 gcnSeqNo);

		[OperationContract]
		PatientMedicationMobile AssignFdbSigToPatientMedicationMobile(PatientMedicationMobile patientMed, int poeostrId);
	}
}
