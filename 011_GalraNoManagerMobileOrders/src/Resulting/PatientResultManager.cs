/*
 * Serves lab results to the mobile client behind the same module permission that
 * PatientOrderManager checks. Results come from an IPatientResultEngine created for the call and
 * disposed when the call ends. The exception is the session's own person, whose results are read
 * from the chart already loaded on the ClinicalContext. GetFilteredResults reshapes the engine's
 * panels into trend listings. There is one listing per result description, holding that
 * description's values across panels, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Common.Resulting;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Orders;
using GalraNo.Engine.PatientOrders;
using GalraNo.iFX.PermissionSets;
using GalraNo.Manager.Mobile.Orders.Ordering;
using GalraNo.Manager.Mobile.Orders.Properties;
using Convert = GalraNo.Contract.Orders.Convert;

namespace GalraNo.Manager.Mobile.Orders.Resulting
{
	/// <summary>
    /// Responsible for performing operations against Patient Order Results.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientResultManager : ServiceBase, IPatientResultManager
    {
		/// <summary>
        /// Gets all patient results.
        /// </summary>
        /// <returns>Patient results.</returns>
        public IEnumerable<ReportedPanel> GetPatientResults()
        {
            if (!Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)PatientOrderManager.LabPermissionID))
            {
                throw new ApplicationException(Resources.NoViewPermission);
            }
			
            // The cast with as IDisposable makes the using block dispose the engine only if it
            // implements IDisposable; when the cast gives null, the using does nothing.
            var engine = this.CreateService<IPatientResultEngine>();
            using (engine as IDisposable)
            {
                return engine.GetPersonResults(Session.GetContext<MobileContext>().PersonId);
            }
        }

        /// <summary>
        /// Gets all results for an order.
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <param name="orderId">Order Id</param>
        /// <returns>Patient results.</returns>
        /// <exception cref="ApplicationException">If no permission</exception>
        public IEnumerable<ReportedPanel> GetOrderResults(Guid personId, Guid orderId)
        {
            if (!Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)PatientOrderManager.LabPermissionID))
            {
                throw new ApplicationException(Resources.NoViewPermission);
            }

            // When the requested person is the session's person, results come from the chart in
            // ClinicalContext without an engine call; any other person id goes to the engine.
            if (personId == Session.GetContext<MobileContext>().PersonId)
            {
                return Session.GetContext<ClinicalContext>().Chart.OrderResults.Where(r => r.OrderID == orderId).ToList();
            }

            var engine = this.CreateService<IPatientResultEngine>();
            using (engine as IDisposable)
            {
                // ToList runs the query before the using block disposes the engine.
                return engine.GetOrderResults(personId, orderId).ToList();
            }
        }

        /// <summary>
        /// Gets the Mobile Filtered Results.
        /// </summary>
        /// <param name="filter">Filter parameters</param>
        /// <param name="matchMode">How the filter is matched against results</param>
        /// <returns>Filtered results</returns>
        /// <exception cref="ApplicationException">If no permission</exception>
        public IEnumerable<LabOrderTrendResultListing> GetFilteredResults(ResultsFilter filter, ResultsMatchingMode matchMode)
        {
            if (!Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)PatientOrderManager.LabPermissionID))
            {
                throw new ApplicationException(Resources.NoViewPermission);
            }

            var engine = this.CreateService<IPatientResultEngine>();
            using (engine as IDisposable)
            {
                // Filtering by filter and matchMode happens in the engine; this method only
                // reshapes the panels it returns.
                var panels = engine.GetFilteredResults(Session.GetContext<MobileContext>().PersonId, filter, matchMode);

                // Each result in each panel becomes one item carrying its panel's data.
                // Observation time is the panel's collection time when present, otherwise the
                // order creation time, paired with the matching time-zone abbreviation. Items are
                // grouped by exact Description, with groups in first-seen order and each sorted
                // newest first. For example, Glucose in panels from two dates gives one listing
                // with the later value first. The final ToList materialises everything before the
                // engine is disposed.
                return panels
                    .SelectMany(rp => rp.Results.Select(r => new LabOrderTrendResultListingItem()
                    {
                        PanelId = rp.PanelID,
                        ObxSequence = r.ObxSequence,
                        Description = r.Description,
                        Value = r.Value, 
                        FlagColor = Convert.ToColor(r.Flag).Name,
                        ObservationDateTime = rp.CollectionDateTime.HasValue ? rp.CollectionDateTime.Value : rp.OrderCreateDateTime,
				        ObservationTimeZoneAbbreviation =  rp.CollectionDateTime.HasValue ? rp.CollectionTimeZoneAbbreviation : rp.OrderCreateTimeZoneAbbreviation,
				        Comment = r.Comment,
				        Flag = r.Flag,
				        Range = r.Range,
				        Units = r.Units,
                        LabId = rp.LabId,
                        LabAddress = rp.LabAddress,
                        Specimens = rp.Specimens
                    }))
                    .GroupBy(i => i.Description)
                    .Select(g =>
                        new LabOrderTrendResultListing()
                        {
                            ResultName = g.Key,
                            Results = g.OrderByDescending(resultItem => resultItem.ObservationDateTime).ToList()
                        })
                    .ToList();
            }
        }
    }
}
