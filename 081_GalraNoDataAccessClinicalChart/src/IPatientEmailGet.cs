/*
 * WCF contract with one read of a person's emails, which takes an enterpriseChart flag and returns
 * the emails keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientEmailGet
    {
        [OperationContract]
        Dictionary<Guid, PatientEmail> Get(Guid personId, bool enterpriseChart);
    }
}
