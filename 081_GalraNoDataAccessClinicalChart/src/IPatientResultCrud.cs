/*
 * WCF contract that adds a ReportedPanel and reads the panels belonging to one order.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Contract;
using System;
using System.Collections.Generic;
using System.ServiceModel;
namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientResultCrud : IService
    {
        [OperationContract]
        void AddPanel(ReportedPanel panel);

        /// <summary>
        /// The Name setting publishes this method as GetOrderResults, so that is the operation name
        /// clients see on the wire, not GetResults.
        /// </summary>
        [OperationContract(Name = "GetOrderResults")]
        IEnumerable<ReportedPanel> GetResults(Guid orderId, bool showConfidential);
    }
}
