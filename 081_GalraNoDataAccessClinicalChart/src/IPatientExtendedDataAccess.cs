/*
 * WCF contract with one read of a person's extended patient data, which takes an enterpriseChart
 * flag and returns the data keyed by string.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientExtendedDataAccess
    {

        [OperationContract]
        Dictionary<String, PatientExtended> Get(Guid personId, bool enterpriseChart);
    }

}
