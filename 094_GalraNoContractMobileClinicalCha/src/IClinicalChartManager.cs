using System;
using GalraNo.iFX.Contract;
using GalraNo.Contract.ClinicalChart;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The ClinicalChart Manager exposes operations that deal with a Patient ClinicalChart.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IClinicalChartManager : IService
    {
        #region Clinical Chart Tab
        /// <summary>
        /// LoadChart selects the patient; GetSummary takes no person id, so it relies on a chart
        /// already loaded in the session.
        /// </summary>
        [OperationContract]
        ClinicalChartSummary LoadChart(Guid personId);

        /// <summary>
        /// Returns the summary of the chart selected by a prior LoadChart call.
        /// </summary>
        [OperationContract]
        ClinicalChartSummary GetSummary();

        /// <summary>
        /// Records that this session opened the person's chart for editing (a row in active_modules).
        /// </summary>
        [OperationContract]
        bool EditMode(Guid personId);

        /// <summary>
        /// Called when the chart is closed to read-only mode.
        /// </summary>
        [OperationContract]
        bool ReadOnlyMode(Guid personId);
        #endregion
    }
}
