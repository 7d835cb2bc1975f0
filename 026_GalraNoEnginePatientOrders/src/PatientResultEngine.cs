using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.EHR;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using RenvoVo.Server;
using GalraNo.Engine.PatientOrders.Properties;
using System.ServiceModel;
using GalraNo.iFX.Cache;

namespace GalraNo.Engine.PatientOrders
{
    /// <summary>
    ///     Contains services having to do with getting patient result information.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class PatientResultEngine : InProcServiceBase, IPatientResultEngine
    {
    //Lab Results view preferences
    private static readonly string LabsViewLongDesc = "LABS_VIEW_LONG_DESC";

        public void Dispose()
        {
        }

    /// <summary>
        /// Retrieves all the results for a patient.  Since a patient can have
        /// multiple orders, there can be many results AND many resultssets.
        /// </summary>
        /// <param name="personID"></param>
        /// <exception cref="ArgumentException"/>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ReportedPanel> GetPersonResults(Guid personID)
        {
            if (personID == Guid.Empty) 
                throw new ArgumentException(Resources.EmptyPersonGuid1);

            IEnumerable<ReportedPanel> rawResults = null;

            var chart = Session.GetContext<ClinicalContext>().Chart;
            // An enterprise chart exposes every practice's results; otherwise only those of the
            // session's practice are returned.
            if (chart.EnterpriseChart)
            {
                rawResults = chart.OrderResults;
            }
            else
            {
                rawResults = from r in chart.OrderResults 
                              where r.PracticeID == Session.PracticeId 
                              select r;
            }

            return Sort(rawResults);
        }

        /// <summary>
        /// Retrieves the results for the specified order.  Since a patient can have
        /// multiple orders, there can be many results AND many resultssets.
        /// </summary>
        /// <param name="personID"></param>
        /// <exception cref="ArgumentException"/>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ReportedPanel> GetOrderResults(Guid personID, Guid orderID)
        {
            if (orderID == Guid.Empty) 
                throw new ArgumentException(Resources.EmptyOrderGuid1);

            var chart = Session.GetContext<ClinicalContext>().Chart;
            // The order must be visible to the caller under the same practice rule as
            // GetPersonResults. An unknown or foreign order gives an empty list rather than an
            // error.
            bool orderInChart = chart.Orders.Any(o => o.OrderNumber == orderID
                && (chart.EnterpriseChart || o.PracticeID == Session.PracticeId));
            if (!orderInChart)
                return Enumerable.Empty<ReportedPanel>();

            using (IPatientResultCrud crud = CreateService<IPatientResultCrud>())
            {
                // The results are read from storage through the CRUD service, not from the chart,
                // and are returned unsorted, unlike the other result methods.
                return crud.GetResults(orderID, true);
            }
        }

        /// <summary>
        ///     Filter the results given the criteria as specified in the ResultsFilter.
        /// </summary>
        /// <param name="personID"></param>
        /// <param name="filter"></param>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentNullException"/>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ReportedPanel> GetFilteredResults(
            Guid personID, ResultsFilter filter, ResultsMatchingMode matchMode)
        {
            if (personID == Guid.Empty) throw new ArgumentException(Resources.EmptyPersonGuid1);
            if (null == filter) throw new ArgumentNullException("filter", Resources.EmptyFilterObject1);

            // The person's results are already limited to the caller's practice before filtering,
            // and are sorted again after filtering.
            var results = GetPersonResults(personID);
            var rc = FilterResults(results, filter, matchMode);
            return Sort(rc);
        }

        #region Private methods

        /// <summary>
        /// this function sorts the results
        /// </summary>
        /// <param name="resultsToSort"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException" />
        private IEnumerable<ReportedPanel> Sort(IEnumerable<ReportedPanel> resultsToSort)
        {
            // Empty input returns early and skips the preference lookup.
            if (resultsToSort.Count() == 0) return resultsToSort;

            string viewPreference = PreferenceHelper.GetUserPreference<string>("0", LabsViewLongDesc,
                string.Empty, string.Empty, Session.UserId);
            // A preference of "1" orders by ObsBatteryID, and "2" orders by GalraNoDescription,
            // falling back to Description when that is empty. Any other value leaves the input
            // order unchanged.
            if (viewPreference == "1") return resultsToSort.OrderBy(r => r.ObsBatteryID);
            else if (viewPreference == "2") return resultsToSort.OrderBy(r => string.IsNullOrEmpty(r.GalraNoDescription) ? r.Description : r.GalraNoDescription);

            return resultsToSort;
        }

        /// <summary>
        /// Filter each resultset by result.
        /// </summary>
        /// <param name="resultsToFilter"></param>
        /// <param name="filter"></param>
        /// <param name="matchMode"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException" />
        private IEnumerable<ReportedPanel> FilterResults(
            IEnumerable<ReportedPanel> resultsToFilter, ResultsFilter filter, ResultsMatchingMode matchMode)
        {
            if (resultsToFilter == null) 
                throw new ArgumentNullException("resultsToFilter", Resources.InternalErrorNullResultsList1);

            var rc = new List<ReportedPanel>();
            for (int j = 0; j < resultsToFilter.Count(); j++)
            {
                // ElementAt on a deferred query can re-enumerate the source for each index.
                var rset = resultsToFilter.ElementAt<ReportedPanel>(j);
                // A panel filtered out as a whole is skipped without examining its individual
                // results.
                if (rset.IsFiltered(filter, matchMode))
                    continue;

                // Results are removed from the clone, so the panels in the chart are not changed
                // by filtering.
                var newSet = rset.Clone(true);
                // i counts every original result, while k indexes the shrinking clone list. After
                // a removal, k steps back so the next element is not skipped. For example, with 3
                // results and the first removed, the clone is read at k=0, 0, 1.
                for (int i = 0, k = 0; i < rset.Results.Count; i++, k++)
                {
                    var result = newSet.Results[k];
                    if (result.IsFiltered(filter, matchMode))
                    {
                        k--;
                        newSet.Results.Remove(result);
                    }
                }

                // A panel is kept only if at least one of its results survives the filter.
                if (newSet.Results.Count > 0) rc.Add(newSet);
            }

            return rc;
        }

        #endregion
    }
}
