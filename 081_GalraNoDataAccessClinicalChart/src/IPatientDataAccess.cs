/*
 * WCF contract that reads a person's patient records keyed by string rather than Guid. It also
 * adds a patient from a PatientAddRequest and returns a Guid, and both operations take a
 * transaction id.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientDataAccess : IService
    {

        [OperationContract]
        Dictionary<String, Patient> Get (Guid personId, bool enterpriseChart, Guid transactionId );

        [OperationContract]
        Guid Add(PatientAddRequest patientAddRequest, Guid transactionId);
    }

}
