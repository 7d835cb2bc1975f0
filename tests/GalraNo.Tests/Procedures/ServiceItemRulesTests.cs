/*
 * Exercises the service item and modifier engines in process, with no WCF host. Each test builds
 * its rows in a fresh TestDatabase through ProcedureRows, creates an engine bound to user 7 of
 * practice 0001, and checks what GetSimInfo or GetModifiers returns. Every procedure uses Dr Cole
 * and one fixed service date inside the effective range ProcedureRows.Item gives each item, so the
 * item, payer and location are the only inputs the tests vary.
 */
using System;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Engine.Modifiers;
using GalraNo.Engine.ServiceItem;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Procedures
{
    /// <summary>How a procedure is priced from the service item library (135 over 075), and the modifiers a charge may carry (073 over 064).</summary>
    [Collection("Database")]
    public class ServiceItemRulesTests
    {
        /// <summary>
        /// Fresh ids on each run. In the exception test only PayerA gets a provider_practice_payers
        /// row, so PayerB stands for a payer with no exception of its own.
        /// </summary>
        private static readonly Guid PayerA = Guid.NewGuid(), PayerB = Guid.NewGuid();

        /// <summary>
        /// Builds the engine with new T rather than through a host. The in-process session carries
        /// the enterprise, practice and user 7 that ProcedureRows.User inserts, and the root
        /// service container lets the engine resolve what it calls. Any InProcServiceBase subclass
        /// with a public parameterless constructor fits.
        /// </summary>
        private static T Engine<T>() where T : InProcServiceBase, new()
        {
            return new T { Session = new InProcSession { EnterpriseId = ProcedureRows.Enterprise, PracticeId = ProcedureRows.Practice, UserId = 7 }, ServiceContainer = RootServiceContainer.Instance };
        }

        /// <summary>
        /// The service date falls inside both the item's effective dates and the payer rows' dates,
        /// so no row is skipped for being out of date.
        /// </summary>
        private static PatientProcedure Procedure(string item, Guid payer, Guid location)
        {
            return new PatientProcedure { ServiceItemId = item, PayerId = payer, LocationId = location, ProviderId = ProcedureRows.Provider, ServiceDate = new DateTime(2024, 3, 12) };
        }

        /// <summary>
        /// Inserts an exception header and one detail line under the shared library. A null amount,
        /// facility amount, place of service or modifier is written as null; the default-payer
        /// exception uses this to change only the office price.
        /// </summary>
        private static void Exception(TestDatabase db, string id, string detail, object amount, object facilityAmount, string placeOfService, string modifier)
        {
            db.Execute("INSERT INTO sim_exception (service_item_lib_id, sim_exception_id, delete_ind) VALUES (@lib, @x, 'N')", "@lib", ProcedureRows.Library, "@x", id);
            db.Execute("INSERT INTO sim_exception_detail (service_item_lib_id, sim_exception_id, sim_exception_detail_id, amt, fac_amt, place_of_service, modifier_1) VALUES (@lib, @x, @d, @a, @f, @pos, @m)",
                "@lib", ProcedureRows.Library, "@x", id, "@d", detail, "@a", amount, "@f", facilityAmount, "@pos", placeOfService, "@m", modifier);
        }

        /// <summary>
        /// The payer's exception at the location overrides price, place of service and modifier, and its
        /// facility place of service takes the facility price; a payer without one falls back to the
        /// location's default-payer exception, which overrides the office price only.
        /// </summary>
        [Fact]
        public void ExceptionOfThePayerOrElseTheDefaultPayerPricesTheItem()
        {
            using (var db = new TestDatabase())
            {
                ProcedureRows.User(db);
                // The item points at exception detail D1, so both exceptions below are reached
                // through that detail id. Its own prices are 80 in an office and 120 at a
                // facility.
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m, "D1");
                Guid forPayer = Guid.NewGuid(), forDefault = Guid.NewGuid();
                // The payer's exception sets office 95, facility 130, place of service 22 and
                // modifier 25. ProcedureRows.User marks 22 with attribute_1 Y in code_tables, and
                // 11 with N.
                Exception(db, forPayer.ToString(), "D1", 95m, 130m, "22", "25");
                Exception(db, forDefault.ToString(), "D1", 70m, null, null, null);
                // Both rows are for Dr Cole at Main clinic. The first names PayerA and the payer's
                // exception. The second has no payer, default_payer_ind Y and the default
                // exception. Exception ids are stored as the Guids' text.
                db.Execute("INSERT INTO provider_practice_payers (practice_id, provider_id, payer_id, location_id, eff_date, exp_date, sim_exception_id, default_payer_ind, default_location_ind) VALUES "
                    + "(@p, @prov, @payer, @loc, '20200101', '20301231', @x1, 'N', 'N'), (@p, @prov, NULL, @loc, '20200101', '20301231', @x2, 'Y', 'N')",
                    "@p", ProcedureRows.Practice, "@prov", ProcedureRows.Provider, "@payer", PayerA, "@loc", ProcedureRows.Location, "@x1", forPayer, "@x2", forDefault);
                var engine = Engine<ServiceItemEngine>();

                // PayerA gets 130, the facility amount of its exception, instead of the item's 80
                // or 120 or the exception's office 95. Place of service 22 and modifier 25 come
                // from the same detail line.
                var sim = engine.GetSimInfo(Procedure("99213", PayerA, ProcedureRows.Location), new PatientEncounter()).Single();
                Assert.Equal("130 22 25", sim.Price.ToString("0") + " " + sim.PlaceOfService + " " + sim.ModifierId1);
                // PayerB has no row, so the default-payer exception applies. Office 70 replaces
                // 80, the place of service stays the location's 11, and the modifier stays empty,
                // which leaves the trailing space in the expected string.
                sim = engine.GetSimInfo(Procedure("99213", PayerB, ProcedureRows.Location), new PatientEncounter()).Single();
                Assert.Equal("70 11 ", sim.Price.ToString("0") + " " + sim.PlaceOfService + " " + sim.ModifierId1);
            }
        }

        /// <summary>
        /// A group is priced member by member with its quantities; a group with location rules has
        /// members only at the locations it names; a member missing from the library is left out.
        /// </summary>
        [Fact]
        public void GroupIsPricedPerMemberAtTheLocationsItNames()
        {
            using (var db = new TestDatabase())
            {
                ProcedureRows.User(db);
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m);
                ProcedureRows.Item(db, "36415", "Venipuncture", 12m, 15m);
                // Group WELL holds 99213 once and 36415 twice, in seq_nbr order. The group name
                // itself is passed as the procedure's service item id.
                db.Execute("INSERT INTO sim_group_members (service_item_lib_id, service_item_group_name, service_item_id, quantity, seq_nbr) VALUES (@lib, 'WELL', '99213', 1, 1), (@lib, 'WELL', '36415', 2, 2)", "@lib", ProcedureRows.Library);
                // all_loc_ind N with one location_id limits WELL to Main clinic, and all_payer_ind
                // Y lets it apply for every payer.
                db.Execute("INSERT INTO sim_group_location_payer (service_item_lib_id, service_item_group_name, all_payer_ind, all_loc_ind, location_id) VALUES (@lib, 'WELL', 'Y', 'N', @loc)", "@lib", ProcedureRows.Library, "@loc", ProcedureRows.Location);
                var engine = Engine<ServiceItemEngine>();

                // Only rows flagged SimGroupMember are checked, because the result may hold more
                // than the members. Each member keeps its own office price (80 and 12), and its
                // group quantity shows as DefQuantity.
                var sims = engine.GetSimInfo(Procedure("WELL", PayerA, ProcedureRows.Location), new PatientEncounter()).ToList();
                Assert.Equal("99213x1 80;36415x2 12", string.Join(";", sims.Where(s => s.SimGroupMember).Select(s => s.ServiceItemId + "x" + s.DefQuantity + " " + s.Price.ToString("0"))));
                // At an unknown location WELL yields a single null. The encounter naming Main
                // clinic does not bring the members back, so the procedure's own location is what
                // counts.
                Assert.Null(engine.GetSimInfo(Procedure("WELL", PayerA, Guid.NewGuid()), new PatientEncounter { LocationId = ProcedureRows.Location }).Single());

                // LAB has no location rows, and 80053 was never inserted as an item, so 36415 is
                // the only member returned.
                db.Execute("INSERT INTO sim_group_members (service_item_lib_id, service_item_group_name, service_item_id, quantity, seq_nbr) VALUES (@lib, 'LAB', '80053', 1, 1), (@lib, 'LAB', '36415', 1, 2)", "@lib", ProcedureRows.Library);
                Assert.Equal("36415", engine.GetSimInfo(Procedure("LAB", PayerA, ProcedureRows.Location), new PatientEncounter()).Single().ServiceItemId);
            }
        }

        /// <summary>Only modifiers not marked deleted are offered, ordered by id.</summary>
        [Fact]
        public void DeletedModifiersAreNotOffered()
        {
            using (var db = new TestDatabase())
            {
                // GA is marked deleted. The ids are inserted out of order, so the assertion also
                // checks that the result is sorted by id.
                db.Execute("INSERT INTO modifier_mstr (modifier_id, description, delete_ind) VALUES ('59', 'Distinct procedural service', 'N'), ('GA', 'Waiver on file', 'Y'), ('25', 'Significant, separate E/M service', 'N')");
                // ListCache is refreshed after the insert, as ProcedureRows.User does after its
                // own list rows.
                ListCache.Refresh();

                Assert.Equal("25 59", string.Join(" ", Engine<ModifierMasterEngine>().GetModifiers().Select(m => m.ModifierId)));
            }
        }
    }
}
