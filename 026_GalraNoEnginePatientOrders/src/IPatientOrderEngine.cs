using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Engine.PatientOrders
{
    #region Exports methods

    /// <summary>
    /// Provides methods to get Patient's Orders Results
    /// </summary>
    [ServiceContract(Namespace = "http://www.clinicalservices.example")]
    public interface IPatientResultEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Gets Patient's Results
        /// </summary>
        /// <param name="personID"></param>
        /// <returns></returns>
        [OperationContract]
        IEnumerable<ReportedPanel> GetPersonResults(Guid personID);

        /// <summary>
        /// Gets Orders Results
        /// </summary>
        /// <param name="personID"></param>
        /// <param name="oderID"></param>
        /// <returns></returns>
        [OperationContract]
        IEnumerable<ReportedPanel> GetOrderResults(Guid personID, Guid oderID);

        /// <summary>
        /// Filters Results
        /// </summary>
        /// <param name="personID"></param>
        /// <param name="filter"></param>
        /// <param name="matchMode"></param>
        /// <returns></returns>
        [OperationContract]
        IEnumerable<ReportedPanel> GetFilteredResults(Guid personID, ResultsFilter filter, ResultsMatchingMode matchMode);
    }

    /// <summary>
    /// Provides methods to get patient order details
    /// </summary>
    [ServiceContract(Namespace = "http://www.clinicalservices.example")]
    public interface IPatientOrderEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Tests if order is constrained
        /// </summary>
        /// <param name="personID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        [OperationContract]
        bool IsReadOnly( Guid personID, Guid orderID );

        /// <summary>
        /// Gets Order
        /// </summary>
        /// <param name="personID"></param>
        /// <returns></returns>
        [OperationContract]
        IEnumerable<PatientOrder> Get(Guid personID);
    }

    #endregion
}
