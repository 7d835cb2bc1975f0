/*
 * Tests the order and result managers through a WCF test host. Each test seeds a patient, orders
 * and result panels through OrderRows, signs in, and opens the patient's chart on that session
 * before building the service client on it. One test covers the order summary, an order's detail
 * and the audit row written for viewing. The other covers a trend of one test name across orders
 * and the flags within one order's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Common.Resulting;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.Orders.Ordering;
using GalraNo.Manager.Mobile.Orders.Resulting;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Orders
{
    /// <summary>A patient's lab orders (PatientOrderManager) and results (PatientResultManager) over WCF (011).</summary>
    [Collection("Database")]
    public class OrdersTests
    {
        [Fact]
        public void SummaryListsThePracticesOrdersWithTheirFlagColour()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientOrderManager)))
            {
                var lee = OrderRows.Patient(db);
                Guid cbc = OrderRows.Order(db, lee, "CBC", "Completed", "2024-03-01 09:00:00");
                Guid lipids = OrderRows.Order(db, lee, "Lipid panel", "Completed", "2024-03-05 09:00:00");
                // This TSH order takes an extra "0002" argument, and the summary below is expected
                // to leave it out.
                OrderRows.Order(db, lee, "TSH", "Ordered", "2024-03-06 09:00:00", "0002");
                OrderRows.Panel(cbc, "CBC", new DateTime(2024, 3, 2), "Hemoglobin", "11.2", "L", "White cells", "7.1", "N");
                OrderRows.Panel(lipids, "Lipid panel", new DateTime(2024, 3, 6), "LDL", "190", "H");
                // The lipid order is stored as Completed, but with this schedule row (future
                // indicator, stop reason, due date) the summary is expected to show it as Stopped,
                // recurring and due on 2024-06-05.
                db.Execute("INSERT INTO order_schedule (order_id, future_ind, nextdue_date, stop_reason) VALUES (@o, 'R', '2024-06-05 00:00:00', 'Stopped by provider')", "@o", lipids);
                string session = OrderRows.SignIn(db, host);
                OrderRows.OpenChart(session, lee.Item1);
                var orders = host.Client<IPatientOrderManager>(session);

                var summary = orders.GetSummary();
                Assert.True(summary.Settings.ViewAllowed);
                // Newest order first: lipids (5 March) before CBC (1 March). The flag colour
                // follows the panel's flags: the LDL 'H' gives Red and the haemoglobin 'L' gives
                // Blue.
                Assert.Equal(new[] { "Lipid panel Stopped Red Recurring order next due on ", "CBC Completed Blue " },
                    summary.LabOrderListings.Select(o => o.OrderDescription + " " + o.GalraNoStatus + " " + o.FlagColor + " " + o.FutureIndicator));
                Assert.Equal(new DateTime(2024, 6, 5), summary.LabOrderListings.First().NextDueDate);
                PatientOrder detail = orders.GetDetail(cbc);
                // Compares four detail fields as one tuple, so a failure shows all of them
                // together.
                Assert.Equal(Tuple.Create("CBC", lee.Item2, "LAB-CBC", 12), Tuple.Create(detail.OrderDescription, detail.EncounterID, detail.UFONumber, detail.LabID));
                using (var client = db.Client())
                {
                    // After both GetSummary and GetDetail, exactly one OrdersViewed audit row is
                    // expected.
                    Assert.Equal(1, client.ExecuteSmartValue("SELECT COUNT(*) FROM audit_event WHERE category = 'Order' AND action = 'OrdersViewed'").GetInt32Safe());
                }
            }
        }

        [Fact]
        public void FilteredResultsTrendATestOverTime()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientResultManager)))
            {
                var lee = OrderRows.Patient(db);
                Guid march = OrderRows.Order(db, lee, "CBC", "Completed", "2024-03-01 09:00:00"), may = OrderRows.Order(db, lee, "CBC", "Completed", "2024-05-01 09:00:00");
                OrderRows.Panel(march, "CBC", new DateTime(2024, 3, 2), "Hemoglobin", "11.2", "L", "White cells", "7.1", "N");
                OrderRows.Panel(may, "CBC", new DateTime(2024, 5, 2), "Hemoglobin", "13.0", "N", "White cells", "12.9", "HH");
                string session = OrderRows.SignIn(db, host);
                OrderRows.OpenChart(session, lee.Item1);
                var results = host.Client<IPatientResultManager>(session);

                // The lowercase name still matches "Hemoglobin" in Exact mode, and both CBC orders
                // fold into one trend.
                var trend = Assert.Single(results.GetFilteredResults(new ResultsFilter { ResultNames = new List<string> { "hemoglobin" } }, ResultsMatchingMode.Exact));
                Assert.Equal("Hemoglobin", trend.ResultName);
                // Newest observation first: 'N' gives Black and 'L' gives Blue.
                Assert.Equal(new[] { "2024-05-02 13.0 Black", "2024-03-02 11.2 Blue" },
                    trend.Results.Select(r => r.ObservationDateTime.ToString("yyyy-MM-dd") + " " + r.Value + " " + r.FlagColor));
                Assert.Equal(new[] { "White cells" }, results.GetOrderResults(lee.Item1, may).Single().Results.Where(r => r.Flag == "HH").Select(r => r.Description));
                // A null filter reaches the client as a FaultException naming the parameter.
                Assert.Contains("'filter' is null.", Assert.ThrowsAny<FaultException>(() => results.GetFilteredResults(null, ResultsMatchingMode.Exact)).Message);
            }
        }
    }
}
