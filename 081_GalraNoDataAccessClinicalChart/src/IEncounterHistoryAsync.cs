/*
 * Internal asynchronous WCF contract for a person's encounter history, published under the
 * contract name IEncounterHistoryGet in the same namespace as the other contracts.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com", Name = "IEncounterHistoryGet")]
    internal interface IEncounterHistoryAsync
    {
        /// <summary>
        /// With AsyncPattern set, WCF treats this Begin/End pair as one operation named GetHistory.
        /// The End method carries no attribute and returns the encounters keyed by Guid.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetHistory(Guid personId, bool enterpriseChart, AsyncCallback callBack, object state);

        Dictionary<Guid, PatientEncounter> EndGetHistory(IAsyncResult result);
    }
}
