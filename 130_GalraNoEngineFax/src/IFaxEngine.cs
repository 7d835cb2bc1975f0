/*
 * Declares the WCF service contract of the fax engine. It checks whether a pharmacy is a valid
 * destination and whether a patient medication may be sent or faxed. It faxes a medication to a
 * pharmacy or to a number, and looks up provider details. Every method is an operation contract
 * exposed to clients, and the interface also inherits IService.
 */
using GalraNo.DataAccess.Fax;
using GalraNo.Contract.Fax;
using GalraNo.iFX.Contract;
using wcf = System.ServiceModel;

using bo1 = GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Cache;

namespace GalraNo.Engine.Fax
{
	/// <summary>
	/// Clients match on this namespace, so changing it breaks existing proxies.
	/// </summary>
	[wcf.ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IFaxEngine : IService
	{
		[wcf.OperationContract]
        bool IsValidDestination(System.Guid pharmacyId);

		[wcf.OperationContract]
		GalraNo.Contract.Erx.Result ValidToSend(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, System.Guid providerId);

        [wcf.OperationContract]
        GalraNo.Contract.Erx.Result ValidForFax(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, System.Guid providerId);

        [wcf.OperationContract]
        GalraNo.Contract.Erx.Result FaxToPharmacy(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy pharmacy, GalraNo.Contract.Fax.FaxDetails faxDetails, System.Guid providerId);

        [wcf.OperationContract]
        GalraNo.Contract.Erx.Result FaxToNumber(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, GalraNo.Contract.Fax.FaxDetails faxDetails, System.Guid providerId);

        [wcf.OperationContract]
        ProviderDetails GetProviderDetails(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, System.Guid providerId);
    }
}
