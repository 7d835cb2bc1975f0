/*
 * Declares the WCF service contract mobile clients use to read lab orders: a summary, one order's
 * detail by Guid, and the order settings.
 */
namespace GalraNo.Contract.Mobile.ClinicalChart
{
	using GalraNo.iFX.Core;
	using System;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IPatientOrderManager : GalraNo.iFX.Contract.IService
	{
		[OperationContract]
		LabOrdersSummary GetSummary();

		[OperationContract]
		GalraNo.Contract.ClinicalChart.PatientOrder GetDetail(Guid orderNumber);

		[OperationContract]
		GalraNo.Contract.ClinicalChart.PatientOrderSettings GetSettings();
	}
}
