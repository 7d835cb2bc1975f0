/*
 * Defines the WCF service contract for patient encounters: summary lookup, add, find-or-create
 * today's unlocked encounter, delete, update and fetch by id, implemented by PatientHistoryEngine.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.ServiceModel;
namespace GalraNo.Engine.PatientHistory
{
	[ServiceContract(Namespace = "http://www.vendor.example")]
	public interface IPatientHistoryEngine : GalraNo.iFX.Contract.IService
	{
		[OperationContract]
		EncounterSummary GetEncounterSummary(Guid personId, Guid encounterId, SummaryFilterCriteria filterCriteria);
		[OperationContract]
		PatientEncounter Add(Guid currentPersonId, PatientEncounter encounter, bool addPatientEncounterOnlyIndicator, Guid smartTransactionId);
		/// <summary>
		/// Returns an unlocked encounter dated today for the person, or creates one with the given
		/// provider, location and clinical flag.
		/// </summary>
		[OperationContract]
		PatientEncounter GetUnlockedEncounterForToday(Guid personId, Guid providerId, Guid locationId, bool clinical, Guid smartTransactionId);
		[OperationContract]
		ClinicalChartResult Delete(Guid personId, Guid encounterId);
		[OperationContract]
		ClinicalChartResult Update(PatientEncounter encounter, Guid smartTransactionId);
		[OperationContract]
		PatientEncounter GetEncounter(Guid encounterId);
	}
}
