/*
 * WCF contract with one read of a person's chronic problems, which takes an enterpriseChart flag
 * and returns the problems keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientChronicProblemDataAccess
    {
        [OperationContract]
        Dictionary<Guid, PatientChronicProblem> Get(Guid personId, bool enterpriseChart);
    }


}
