/*
 * Tests two rules of lab results: the flag colour the order manager derives from an order's
 * results, and how the result engine filters a chart's panels by result name and collection date.
 * The colour cases write orders and panels through OrderRows and read the results back with
 * PatientResultDataAccess before colouring them. The filter cases build panels in memory and place
 * them in a chart inside a ClinicalContext carried by an in-process session header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Engine.PatientOrders;
using GalraNo.Manager.Mobile.Orders.Ordering;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Orders
{
    /// <summary>The rules lab orders rest on: an order's flag colour and how results are filtered.</summary>
    [Collection("Database")]
    public class OrderRulesTests
    {
        /// <summary>The colour PatientOrderManager gives an order whose panels hold results with these flags, as 081 reads them back.</summary>
        private static string Colour(TestDatabase db, Tuple<Guid, Guid> patient, params string[][] panelFlags)
        {
            // Each call makes a new order, so panels from earlier calls never mix into this
            // colour.
            Guid order = OrderRows.Order(db, patient, "Test", "Completed", "2024-03-01 09:00:00");
            foreach (string[] flags in panelFlags)
            {
                // Each flag becomes a result named "Result i" with value 1. For example, {"N","L"}
                // gives Result 0 flagged N and Result 1 flagged L, both in one panel.
                OrderRows.Panel(order, "Test", new DateTime(2024, 3, 2), flags.SelectMany((f, i) => new[] { "Result " + i, "1", f }).ToArray());
            }
            // The results are read back from the database for this order only, then passed to the
            // colour rule.
            return new PatientOrderManager().GetLabOrderFlagColor(new PatientResultDataAccess(OrderRows.Enterprise, OrderRows.Practice).GetResults(order, true));
        }

        [Fact]
        public void AnOrderTakesTheColourOfItsMostSevereResult()
        {
            using (var db = new TestDatabase())
            {
                var lee = OrderRows.Patient(db);
                // Normal and empty flags alone give black.
                Assert.Equal("Black", Colour(db, lee, new[] { "N", "" }));
                Assert.Equal("Blue", Colour(db, lee, new[] { "N", "L" }));
                // A critical low counts the same as a low.
                Assert.Equal("Blue", Colour(db, lee, new[] { "LL" }));
                // An abnormal flag next to a normal one gives magenta.
                Assert.Equal("Magenta", Colour(db, lee, new[] { "N", "A" }));
                // High outranks abnormal and low, across the order's panels; a critical high is red too.
                Assert.Equal("Red", Colour(db, lee, new[] { "A", "L" }, new[] { "H" }));
                Assert.Equal("Red", Colour(db, lee, new[] { "HH" }, new[] { "N" }));
            }
        }

        [Fact]
        public void FilterKeepsResultsByNameAsTheMatchingModeSaysAndPanelsByDate()
        {
            using (var db = new TestDatabase())
            {
                // Each result carries only a description, which is enough for the name filter.
                Func<DateTime, string[], ReportedPanel> panel = (collected, names) => new ReportedPanel
                {
                    PanelID = Guid.NewGuid(), CollectionDateTime = collected,
                    Results = names.Select(n => new ReportedResult { Description = n }).ToList()
                };
                var panels = new[]
                {
                    panel(new DateTime(2024, 1, 10), new[] { "Hemoglobin", "Hematocrit" }),
                    panel(new DateTime(2024, 2, 10), new[] { "Hemoglobin A1c", "Glucose" }),
                    panel(new DateTime(2024, 3, 10), new[] { "HEMOGLOBIN" })
                };
                // The chart sits in the header's contexts, keyed by ClinicalContext's full type
                // name, which is where the engine reads these panels from the session.
                var header = new InProcSessionHeader
                {
                    EnterpriseId = OrderRows.Enterprise, PracticeId = OrderRows.Practice, UserId = 7,
                    Contexts = new Dictionary<string, object> { { typeof(ClinicalContext).FullName, new ClinicalContext(null) { Chart = new ClinicalChart { EnterpriseChart = true, OrderResults = panels } } } }
                };
                var engine = new PatientResultEngine { Session = new InProcSession(header), ServiceContainer = RootServiceContainer.Instance };
                // Renders each kept panel as "month: names", with panels joined by " | "; for
                // example "1: Hemoglobin".
                Func<ResultsFilter, ResultsMatchingMode, string> filtered = (filter, mode) => string.Join(" | ",
                    engine.GetFilteredResults(Guid.NewGuid(), filter, mode).Select(p => p.CollectionDateTime.Value.Month + ": " + string.Join(", ", p.Results.Select(r => r.Description))));

                var hemoglobin = new ResultsFilter { ResultNames = new List<string> { "hemoglobin" } };
                // Exact ignores case, so HEMOGLOBIN matches, but it rejects extra words.
                // February's panel therefore has no match and is dropped, and Hematocrit is
                // dropped from January's.
                Assert.Equal("1: Hemoglobin | 3: HEMOGLOBIN", filtered(hemoglobin, ResultsMatchingMode.Exact));
                // Contains also keeps Hemoglobin A1c, but not Hematocrit, which shares only the
                // start of the name.
                Assert.Equal("1: Hemoglobin | 2: Hemoglobin A1c | 3: HEMOGLOBIN", filtered(hemoglobin, ResultsMatchingMode.Contains));
                // The date range keeps only the February panel, and within it only the name that
                // contains hemoglobin.
                Assert.Equal("2: Hemoglobin A1c", filtered(new ResultsFilter { ResultNames = hemoglobin.ResultNames, FromDate = new DateTime(2024, 2, 1), ToDate = new DateTime(2024, 2, 29) }, ResultsMatchingMode.Contains));
                // An empty filter keeps every panel with all of its results.
                Assert.Equal("1: Hemoglobin, Hematocrit | 2: Hemoglobin A1c, Glucose | 3: HEMOGLOBIN", filtered(new ResultsFilter(), ResultsMatchingMode.Exact));
                // Filtering works on copies: the chart's panels keep all their results.
                Assert.Equal(2, panels[0].Results.Count);
            }
        }
    }
}
