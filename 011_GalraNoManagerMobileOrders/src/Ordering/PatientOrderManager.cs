/*
 * Serves the mobile lab-orders view from the clinical chart held in the session's ClinicalContext.
 * GetSummary and GetDetail first check the module permission at LabPermissionID. They then keep
 * only orders from the user's practice, unless the chart is an enterprise chart. GetSummary turns
 * each visible order into a listing, taking its status from GetOrderStatus and its flag colour
 * from GetLabOrderFlagColor applied to that order's results. It also attaches the settings from
 * GetSettings and writes an audit entry before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.Contract.Common;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Persons;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Orders;
using GalraNo.Engine.PatientOrders;
using GalraNo.Manager.Mobile.Orders.Properties;
using GalraNo.Audit.Client;
using GalraNo.iFX.Formatter;
using GalraNo.iFX.PermissionSets;
using Convert = GalraNo.Contract.Orders.Convert;

namespace GalraNo.Manager.Mobile.Orders.Ordering
{
    /// <summary>
    /// Responsible for performing operations against and for Patient Orders.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientOrderManager : ServiceBase, IPatientOrderManager
    {
        /// <summary>
        /// Shared with PatientResultManager, which checks the same permission position before
        /// serving any results.
        /// </summary>
        internal static int LabPermissionID = 60;

        /// <summary>
        /// Gets summary information for the Patient Orders of the current chart.
        /// </summary>
        /// <returns>A summary of the patient's lab orders.</returns>
        public LabOrdersSummary GetSummary()
        {
            // Checked before the chart is read, so a user without the permission gets an
            // ApplicationException and no audit entry is written.
            if (!Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)LabPermissionID))
            {
                throw new ApplicationException(Resources.NoViewPermission);
            }
            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            // The grouped join with DefaultIfEmpty is a left outer join, so orders with no
            // matching encounter are still kept; only the order itself is selected.
            var orders = from s in chart.Orders
                         join e in chart.Encounters on s.EncounterID equals e.EncounterId into temp
                         from t in temp.DefaultIfEmpty()
                         where (Session.User.PracticeId == s.PracticeID) || chart.EnterpriseChart
                         select s;

            // Narrowed to each order's own results inside the listing projection below, by
            // matching OrderID against the order's OrderNumber.
            var results = from s in chart.OrderResults
                          where (Session.User.PracticeId == s.PracticeID) || chart.EnterpriseChart
                          select s;

            LabOrdersSummary OrderSummary = new LabOrdersSummary()
            {
                LabOrderListings = (from m in orders 
                                    select new LabOrderListing
                                    {
                                        // FutureIndicator becomes a lead-in text: a case-sensitive
                                        // "F" gives the future-order wording, any other non-empty
                                        // code gives the recurring wording, and null or empty
                                        // gives an empty string.
                                        OrderNumber = m.OrderNumber,
                                        OrderDescription = m.OrderDescription,
                                        TestStatus = m.TestStatus,
                                        GalraNoStatus = GetOrderStatus(m.GalraNoStatus, m.StopReason, m.StopDate),
                                        CreateTimestamp = m.CreateTimestamp,
                                        CreateTimeZoneAbbreviation = m.CreateTimeZoneAbbreviation,
                                        FlagColor = GetLabOrderFlagColor(results.Where(rs => rs.OrderID == m.OrderNumber)),
                                        FutureIndicator = !string.IsNullOrEmpty(m.FutureIndicator) ? m.FutureIndicator.Equals("F") ? "Future order scheduled on " : "Recurring order next due on " : string.Empty,
                                        NextDueDate = m.NextdueDate
                                    }).ToArray(),
                Settings = this.GetSettings()
            };
            // The name comes from the chart's person, while the audit call below is keyed by the
            // person id held in MobileContext.
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(this.Session.GetContext<ClinicalContext>().Chart.Person.LastName, this.Session.GetContext<ClinicalContext>().Chart.Person.FirstName, this.Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            // Written only after the summary has been built, so an exception while building it
            // leaves no view record.
            AuditLog.Context[Session.SessionId].Order.OrdersViewed(Session.GetContext<MobileContext>().PersonId, patientName, "Orders Module - Mobile");
            return OrderSummary;
        }

        /// <summary>
        /// Gets the Resulted Lab(s) flag
        /// </summary>
        /// <param name="orderPanels">Panels to determine result flags</param>
        public string GetLabOrderFlagColor(IEnumerable<ReportedPanel> orderPanels)
        {
            // Starts at 0, so an empty sequence, or one holding only zero or negative indexes,
            // yields the colour for index 0. Otherwise the highest index wins: panels with 1, 3
            // and 2 give 3.
            int TempFlagIndex = 0;
            foreach(ReportedPanel orderPanel in orderPanels)
            {
                if (orderPanel.AbnormalFlagIndex > TempFlagIndex)
                {
                    TempFlagIndex = orderPanel.AbnormalFlagIndex;
                }
            }
            // The winning index is mapped to an abnormal flag, then to a colour, and the colour's
            // Name is returned.
            return Convert.ToColor(Convert.ToAbnormalFlag(TempFlagIndex)).Name;
        }

        /// <summary>
        /// Gets details for a Patient Order based on the provided OrderNumber.
        /// </summary>
        /// <param name="orderNumber">The GUID to select the patient order information for.</param>
        /// <returns>A Patient Order.</returns>
        public PatientOrder GetDetail(Guid orderNumber)
        {
            if (!Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)LabPermissionID))
            {
                throw new ApplicationException(Resources.NoViewPermission);
            }
            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            // Single throws when no visible order has this number, or when the query yields more
            // than one row. A missing order, or one from another practice on a non-enterprise
            // chart, therefore surfaces as an exception rather than null.
            var order = (from s in chart.Orders
                         join e in chart.Encounters on s.EncounterID equals e.EncounterId into temp
                         from t in temp.DefaultIfEmpty()
                         where (Session.User.PracticeId == s.PracticeID || chart.EnterpriseChart) && s.OrderNumber == orderNumber
                         select s).Single();
            return order;
        }

        /// <summary>
        /// Gets the Order System Settings.
        /// </summary>
        /// <returns>Order settings.</returns>
        public PatientOrderSettings GetSettings()
        {
            // Reports the same permission the other methods enforce, so a user without it gets
            // false here instead of an exception.
            return new PatientOrderSettings()
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Module, PermissionTokenType.Operation, (PermPos)LabPermissionID),
            };
        }

        /// <summary>
        /// Reports the status as "Stopped" when the order was stopped for a reason other than the system's release expiry.
        /// </summary>
        private string GetOrderStatus(string ngStatus, string stopReason, DateTime stopDate)
        {
            var expireCode = "Stopped by system after releasing";

            // A null reason keeps the incoming status, and so does a reason that exactly matches
            // the expiry text (case-sensitive). Any other reason reports "Stopped".
            if(stopReason != null && !expireCode.Equals(stopReason))
            {
                ngStatus = "Stopped";
            }
            return ngStatus;
        }

        /// <summary>
        /// Provides cleanup for this ServiceBase derivative.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired=false)]
        public override void Dispose()
        {
            // Skips base.Dispose when the instance is already disposed, so repeated Dispose calls
            // do nothing.
            if (!this.Disposed)
            {
                base.Dispose(); // must always run last
            }
        }
    }
}
