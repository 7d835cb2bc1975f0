/*
 * WCF contract, inheriting IService, for sending a patient medication to a pharmacy: two yes/no
 * checks on a pharmacy id, then ValidToSend to check a request and SendToPharmacy to send it.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Pharmacies;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.Erx
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IErxEngine : IService
    {
        [OperationContract]
        bool IsValidDestination(Guid pharmacyId);
        [OperationContract]
        bool IsValidDestinationMailOrder(Guid pharmacyId);

        /// <summary>
        /// Takes the same arguments as SendToPharmacy, so a caller can check the exact request it
        /// is about to send.
        /// </summary>
        [OperationContract]
        Result ValidToSend(PatientMedication patientMedication, Pharmacy destination, Guid providerId, bool SigRequired);

        [OperationContract]
        Result SendToPharmacy(PatientMedication patientMedication, Pharmacy destination, Guid providerId,
                              bool SigRequired);
    }
}
