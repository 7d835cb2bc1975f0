using System;
using System.Collections.Generic;

using System.ServiceModel;

using GalraNo.iFX.Contract;

using Ctct = GalraNo.Contract.ClinicalChart;
using Mct = GalraNo.Contract.Mobile.ClinicalChart;

namespace GalraNo.Contract.Common.Resulting
{
    /// <summary>
    /// Defines the methods required to retrieve a patient's results.
    /// </summary>
    [ServiceContract( Namespace = "http://www.galrano.example" )]
    public interface IPatientResultManager
        : IService
    {
        #region Methods

        /// <summary>
        /// Gets the patient's results.
        /// </summary>
        [OperationContract(Name = "GetPatientResults")]
        IEnumerable<Ctct::ReportedPanel> GetPatientResults( );

        /// <summary>
        /// Gets the results for the specified order.
        /// </summary>
        /// <param name="personId">The patient's ID.</param>
        /// <param name="orderId">The order ID for which results are needed.</param>
        [OperationContract( Name = "GetOrderResults" )]
        IEnumerable<Ctct::ReportedPanel> GetOrderResults( Guid personId, Guid orderId );

        /// <summary>
        /// Gets the filtered results.
        /// </summary>
        /// <param name="filter">The result filter.</param>
        /// <param name="matchMode">The match mode.</param>
        [OperationContract( Name = "GetFilteredResults" )]
        IEnumerable<Mct::LabOrderTrendResultListing> GetFilteredResults(
            Ctct::ResultsFilter filter, Ctct::ResultsMatchingMode matchMode
        );

        #endregion
    }
}
