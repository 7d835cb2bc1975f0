/*
 * WCF contract with one read of a person's equipment reports, which takes an enterpriseChart flag
 * and returns the reports keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientEquipmentReportGet
    {
        [OperationContract]
        Dictionary<Guid, PatientEquipmentReport> Get(Guid personId, bool enterpriseChart);
    }
}
