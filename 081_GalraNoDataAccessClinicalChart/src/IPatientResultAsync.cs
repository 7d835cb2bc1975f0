/*
 * Internal asynchronous WCF contract named IPatientResultGet. Its BeginGet/EndGet pair forms one
 * Get operation whose names and namespace match the synchronous IPatientResultGet.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com", Name = "IPatientResultGet")]
    internal interface IPatientResultAsync
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGet(Guid personId, bool enterpriseChart, AsyncCallback callBack, object state);

        Dictionary<Guid, ReportedPanel> EndGet(IAsyncResult result);
    }
}
