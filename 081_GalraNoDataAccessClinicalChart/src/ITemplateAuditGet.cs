/*
 * WCF contract with one read of a person's template audit entries, which takes an enterpriseChart
 * flag and returns the entries keyed by Guid. TemplateAuditDataAccess implements it.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface ITemplateAuditGet
    {

        [OperationContract]
        Dictionary<Guid, TemplateAudit> Get(Guid personId, bool enterpriseChart);
    }

    /// <summary>
    /// Istrategy declares one string-returning member, BuidSQL, and has no ServiceContract
    /// attribute.
    /// </summary>
    public interface Istrategy
    {
        string BuidSQL();
    }

}
