/*
 * Internal asynchronous WCF contract published under the name IPatientGet. Its BeginGet/EndGet
 * pair forms one operation named Get that returns PatientExtended entries keyed by string.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com", Name = "IPatientGet")]
    internal interface IPatientExtendedGetAsync
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGet(Guid personId, bool enterpriseChart, AsyncCallback callBack, object state);

        Dictionary<string, PatientExtended> EndGet(IAsyncResult result);
    }
  
}
