/*
 * Declares the WCF service contract mobile clients use for a patient's procedures: settings, quick
 * picks for a location, summary and detail reads, add, update and delete, and building a new
 * procedure from a request.
 */
namespace GalraNo.Contract.Mobile.ClinicalChart
{
	using GalraNo.Contract.ProcedureMaster;
	using GalraNo.iFX.Core;
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IPatientProcedureManager : GalraNo.iFX.Contract.IService
	{
		[OperationContract]
		PatientProcedureSettings GetSettings();

		[OperationContract]
		IEnumerable<ProcedureMaster> GetQuickPickSummary(Guid locationId);

		[OperationContract]
		PatientProcedureSummary GetSummary();

		[OperationContract]
		PatientProcedure GetDetail(Guid uniqId);

		/// <summary>
		/// Add returns ClinicalChartResultMobile while Delete and Update return only a bool; all
		/// three declare PatientSafetyException as a typed fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		ClinicalChartResultMobile Add(PatientProcedure patientProcedure);

		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		bool Delete(Guid patientProcedureId);

		[OperationContract]
		[FaultContract(typeof(PatientSafetyException))]
		bool Update(PatientProcedure patientProcedure);

		[OperationContract]
		PatientProcedureNewResult GetNewPatientProcedure(PatientProcedureNewRequest newPatientProcedureRequest);
	}
}
