/*
 * Declares the WCF service contract for drug utilization review lookups: pediatric and geriatric
 * precautions, allergy and drug interaction lists, contraindications, clinical effect codes and
 * provider audit overrides, plus one operation that records an audit entry.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace GalraNo.DataAccess.DrugUtilizationReview
{
    /// <summary>
    /// The contract namespace is part of the message and metadata identity, so changing it breaks
    /// clients built against the current one.
    /// </summary>
    [ServiceContract(Namespace = "http://www.contracts.example")]
    public interface IDrugUtilizationReviewDataAccess : IService
    {
		/// <summary>
		/// Only members marked OperationContract are exposed to callers.
		/// </summary>
		[OperationContract]
		IEnumerable<PatientAllergy> GetIneffectiveAllergies(Guid personId);

	    [OperationContract]
	    IEnumerable<PediatricPrecaution> GetPediatricPrecautions(int gcnSeqNo);

	    [OperationContract]
	    IEnumerable<GeriatricPrecaution> GetGeriatricPrecautions(int gcnSeqNo);

	    [OperationContract]
	    IEnumerable<string> GetAuditOverrideList(Guid providerId);

		/// <summary>
		/// This is the contract's only write operation; it is not marked one-way, so callers still
		/// wait for a reply.
		/// </summary>
		[OperationContract]
	    void AddMedDURAudit(DrugInteractionProblem dip,  Guid auditId, Guid transactionId);

	    [OperationContract]
	    IEnumerable<DrugAllergyMaster> GetDrugToAllergyInteractions(int hiclSeqno);
	
	    [OperationContract]
	    IEnumerable<DrugAllergyMaster> GetAllergyToDrugInteractions(int hicSeqno);
	
	    [OperationContract]
	    IEnumerable<DrugAllergyMaster> GetMedicationDAMList(int hiclSeqn);

	    [OperationContract]
	    IEnumerable<DrugAllergyMaster> GetPatientAllergyDAMList(Guid patientId);

	    [OperationContract]
	    IEnumerable<DrugInteraction> GetPatientDrugInteractionList(Guid patientId, int gcnSeqNo);

	    [OperationContract]
	    IDictionary<string, string> GetClinicalEffectCodes();

	    /// <summary>
	    /// Unlike most operations here, this one takes the GCN sequence number as a string.
	    /// </summary>
	    [OperationContract]
	    IEnumerable<Contraindication> GetByPatientIdAndNewDiagnosis(Guid patientId, string gcnSeqNo, string ndcId);

		[OperationContract] 
		IEnumerable<Contraindication> GetByDiagnosisCode(Guid patientId, string icd9Code);

	    /// <summary>
	    /// This overload identifies the patient by string patient and enterprise IDs rather than a
	    /// Guid.
	    /// </summary>
	    [OperationContract]
	    IEnumerable<Contraindication> GetByPatientIDAndHiclSeqNo(string PatientID, string enterpriseID,
		    int hiclSeqNo, bool bIncludeStoppedToday);
		[OperationContract]
	    IEnumerable<DrugInteraction> GetPatientDrugInteractionListByHiclSeqNo(string PersonID, string enterpriseId, int hiclSeqNo, bool bIncludeToday);
		
		/// <summary>
		/// These two mirror the GCN-based precaution lookups but are keyed by HICL sequence number.
		/// </summary>
		[OperationContract]
	    IEnumerable<PediatricPrecaution> GetPediatricPrecautionsByHiclSeqNo(int HiclSeqNo);

	    [OperationContract]
	    IEnumerable<GeriatricPrecaution> GetGeriatricPrecautionsByHiclSeqNo(int HiclSeqNo);
	}
}
