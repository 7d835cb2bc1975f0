/*
 * Internal asynchronous WCF contract named IPatientOrderGet. Its BeginGet/EndGet pair forms one
 * Get operation whose name, contract name and namespace match the synchronous IPatientOrderGet.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com", Name = "IPatientOrderGet")]
    internal interface IPatientOrderAsync
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGet(Guid personId, bool enterpriseChart, AsyncCallback callBack, object state);

        Dictionary<Guid, PatientOrder> EndGet(IAsyncResult result);
    }

}
