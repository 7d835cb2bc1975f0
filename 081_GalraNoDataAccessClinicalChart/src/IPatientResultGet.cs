/*
 * WCF contract with one read of a person's reported panels, which takes an enterpriseChart flag
 * and returns the panels keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Contract;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientResultGet : IService
    {

        [OperationContract]
        Dictionary<Guid, ReportedPanel> Get(Guid personId, bool enterpriseChart);
    }
}
