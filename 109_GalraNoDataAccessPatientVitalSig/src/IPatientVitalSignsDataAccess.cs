/*
 * Declares a WCF service contract for reading and adding patient vital sign records and for
 * fetching related per-person or per-encounter values. Every method is a service operation, so
 * changing any signature changes the contract that clients depend on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.PatientVitalSigns;

namespace GalraNo.DataAccess.PatientVitalSigns
{
    /// <summary>
    /// The contract namespace becomes part of the message names, so clients built against it stop
    /// matching if it changes.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientVitalSignsDataAccess
    {
        [OperationContract]
        IEnumerable<Contract.PatientVitalSigns.PatientVitalSigns> GetVitalSigns(Guid personId, bool enterpriseChart,
            string enterpriseId, string practiceId);

        [OperationContract]
        void Add(Contract.PatientVitalSigns.PatientVitalSigns vitalSign, Guid smartTransactionId);

        [OperationContract]
        int GetPedsAge();

        [OperationContract]
        int GetGestationalWeeks(Guid encounterId, Guid personId);

        [OperationContract]
        String GetLMP(Guid encounterId, Guid personId);

        [OperationContract]
        String GetMenopausalStage(Guid encounterId, Guid personId);

        [OperationContract]
        Boolean GetDiabeticFlag(Guid personId);

        /// <summary>
        /// The values are nullable doubles, so an entry can be present with no measurement.
        /// </summary>
        [OperationContract]
        Dictionary<string, double?> GetCarriedForwardHeight(Guid personId, string enterpriseId, string practiceId);

        [OperationContract]
        string GetLastMeasuredHeightDate(Guid personId, string enterpriseId, string practiceId);

        [OperationContract]
        Boolean Is57DBNewColumnsAllowed();
    }
}
