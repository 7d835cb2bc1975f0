/*
 * Internal asynchronous WCF contract published as IPatientHistory. WCF exposes its BeginGet/EndGet
 * pair as one Get operation returning PatientHistories keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com", Name = "IPatientHistory")]
    internal interface IPatientHistoriesDataAccessAsync
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGet(Guid personId, bool enterpriseChart, AsyncCallback callBack, object state);

        Dictionary<Guid, PatientHistories> EndGet(IAsyncResult result);
    }
}
