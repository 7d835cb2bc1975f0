/*
 * Drives the procedure, charge and procedure-master managers through a TestHost, with rows seeded
 * by ProcedureRows and raw SQL. The procedure and charge tests first get procedures priced from
 * master entries and then write them through the manager. They check the resulting
 * patient_procedure, pending_charge and patient_encounter rows with Scalar. One test puts a
 * trigger on pending_charge to make the charge insert fail, then checks that the procedure is not
 * kept either. The last test searches the procedure master by description and by category.
 */
using System;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.ProcedureMaster;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientCharge;
using GalraNo.Manager.Mobile.PatientProcedure;
using GalraNo.Manager.Mobile.ProcedureMaster;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Procedures
{
    /// <summary>A patient's procedures (065) and charges (092) with their pending charges (091, 020), and the procedure master (014), over WCF.</summary>
    [Collection("Database")]
    public class PatientProcedureTests
    {
        /// <summary>
        /// User security is included because every test signs in before using the other managers.
        /// </summary>
        private static readonly Type[] Managers = { typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientProcedureManager), typeof(PatientChargeManager), typeof(ProcedureMasterManager) };

        /// <summary>
        /// Builds a master entry whose service item id and CPT4 code are the same value; only these
        /// three fields are set.
        /// </summary>
        private static ProcedureMaster Master(string id, string description)
        {
            return new ProcedureMaster { ServiceItemId = id, CPT4CodeId = id, ServiceItemDescription = description };
        }

        private static string Scalar(TestDatabase db, string sql, Guid id)
        {
            using (var client = db.Client())
            using (var rows = new GalraNo.Data.SmartDataTable(sql, client, new GalraNo.Data.SmartParam("@id", id)))
            {
                return rows[0]["v"].GetString();
            }
        }

        /// <summary>
        /// Ann prices an office visit for Lee's encounter at the office price, adds it, and it leaves a
        /// pending charge for the encounter; deleting the procedure removes the charge with it.
        /// </summary>
        [Fact]
        public void ProcedureLeavesAPendingChargeThatItsDeleteRemoves()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProcedureRows.User(db);
                Guid encounter, person = ProcedureRows.Patient(db, out encounter);
                // The item carries two prices, 80 and 120, and the tests expect the 80 price at
                // this location.
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m);
                var procedures = host.Client<IPatientProcedureManager>(ProcedureRows.OpenChart(host, person));

                // GetNewPatientProcedure only prices the procedure for the encounter and location;
                // it is saved by Add below.
                PatientProcedure priced = procedures.GetNewPatientProcedure(new PatientProcedureNewRequest
                {
                    ProcedureMaster = Master("99213", "Office visit"), EncounterId = encounter, LocationId = ProcedureRows.Location, LocationName = "Main clinic"
                }).PatientProcedure;
                // UnitFee is formatted with no decimals, and PlaceOfService is expected as 11.
                Assert.Equal("80 11", priced.UnitFee.ToString("0") + " " + priced.PlaceOfService);

                ClinicalChartResultMobile added = procedures.Add(priced);
                PatientProcedureListing listed = procedures.GetSummary().PatientProcedureListings.Single();
                Assert.True(added.Succeeded);
                // The confirmation's ItemId is the saved listing's UniqId, so it refers to the
                // stored record.
                Assert.Equal("Add Office visit " + listed.UniqId, string.Join(";", added.ConfirmationMessages.Select(m => m.ConfirmationAction + " " + m.ItemDescription + " " + m.ItemId)));
                // The pending charge has the same uniq_id as the procedure and carries its
                // encounter.
                Assert.Equal(encounter.ToString(), Scalar(db, "SELECT enc_id AS v FROM pending_charge WHERE uniq_id = @id", listed.UniqId));
                Assert.Equal("Main clinic True", procedures.GetSettings().CurrentLocationName + " " + procedures.GetSettings().AddAllowed);
                // After the add, the quick pick for the location lists the item just used.
                Assert.Equal("99213", procedures.GetQuickPickSummary(ProcedureRows.Location).Single().ServiceItemId);

                PatientProcedure detail = procedures.GetDetail(listed.UniqId);
                Assert.Equal("Main clinic 80", detail.LocationName + " " + detail.UnitFee.ToString("0"));
                // Units and Amount are changed together: two units at 80 each make 160.
                detail.Units = 2;
                detail.Amount = 160m;
                Assert.True(procedures.Update(detail));
                // The new unit count is read back from patient_procedure.
                Assert.Equal("2", Scalar(db, "SELECT units AS v FROM patient_procedure WHERE uniq_id = @id", listed.UniqId));

                Assert.True(procedures.Delete(listed.UniqId));
                // Delete only flags the procedure with delete_ind Y, while its pending charge row
                // is removed outright, and the summary no longer lists it.
                Assert.Equal("Y", Scalar(db, "SELECT delete_ind AS v FROM patient_procedure WHERE uniq_id = @id", listed.UniqId));
                Assert.Equal("0", Scalar(db, "SELECT COUNT(*) AS v FROM pending_charge WHERE uniq_id = @id", listed.UniqId));
                Assert.Empty(procedures.GetSummary().PatientProcedureListings);
            }
        }

        /// <summary>
        /// A charge entry prices each chosen procedure for the encounter; adding them leaves a pending
        /// charge each, makes the encounter billable, and the summary of the location lists them; the
        /// encounter can be edited but, holding charges, not deleted.
        /// </summary>
        [Fact]
        public void ChargesArePricedAddedAndListed()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProcedureRows.User(db);
                Guid encounter, person = ProcedureRows.Patient(db, out encounter);
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m);
                ProcedureRows.Item(db, "36415", "Venipuncture", 12m, 15m);
                var charges = host.Client<IPatientChargeManager>(ProcedureRows.OpenChart(host, person));

                NewPatientChargeResult priced = charges.GetNewPatientCharge(new PatientChargeNewRequest
                {
                    Procedures = new[] { Master("99213", "Office visit"), Master("36415", "Venipuncture") }.ToList(), EncounterId = encounter, LocationId = ProcedureRows.Location
                });
                // Each amount is the item's lower price: 80 and 12.
                Assert.Equal("80 12", string.Join(" ", priced.PatientProcedures.Select(p => p.Amount.ToString("0"))));

                // Both priced procedures are added in a single call.
                ClinicalChartResultMobile added = charges.Add(priced.PatientProcedures);
                Assert.True(added.Succeeded);
                Assert.Equal("Office visit;Venipuncture", string.Join(";", added.ConfirmationMessages.Select(m => m.ItemDescription)));
                // The ids are sorted before joining, so the order the summary returns them in does
                // not matter.
                Assert.Equal("36415 99213", string.Join(" ", charges.GetSummary(false, ProcedureRows.Location).Select(p => p.ServiceItemId).OrderBy(id => id)));
                Assert.Equal("2", Scalar(db, "SELECT COUNT(*) AS v FROM pending_charge WHERE enc_id = @id", encounter));
                Assert.Equal(2, charges.GetPatientProcedures().Count());
                Assert.Empty(charges.GetModifiers());

                var billed = charges.GetPatientEncounter(encounter);
                // After charges are added, the encounter reports itself billable.
                Assert.True(billed.BillableIndicator);
                // The clinical flag is cleared so the update can be seen as 'N' in the table.
                billed.ClinicalIndicator = false;
                Assert.True(charges.UpdateEncounter(billed));
                Assert.Equal("N", Scalar(db, "SELECT clinical_ind AS v FROM patient_encounter WHERE enc_id = @id", encounter));
                Assert.False(charges.DeleteEncounter(person, encounter)); // it holds pending charges
                // The encounter row is still there after the refused delete.
                Assert.Equal("1", Scalar(db, "SELECT COUNT(*) AS v FROM patient_encounter WHERE enc_id = @id", encounter));
            }
        }

        /// <summary>
        /// When the pending charge cannot be written the procedure is not kept either: both writes are
        /// one transaction.
        /// </summary>
        [Fact]
        public void ProcedureIsRolledBackWhenItsChargeFails()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProcedureRows.User(db);
                Guid encounter, person = ProcedureRows.Patient(db, out encounter);
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m);
                // A SQLite trigger aborts every insert into pending_charge, so the charge write
                // fails once the procedure has been written.
                db.Execute("CREATE TRIGGER charges_closed BEFORE INSERT ON pending_charge BEGIN SELECT RAISE(ABORT, 'charges are closed'); END");
                var procedures = host.Client<IPatientProcedureManager>(ProcedureRows.OpenChart(host, person));

                PatientProcedure priced = procedures.GetNewPatientProcedure(new PatientProcedureNewRequest { ProcedureMaster = Master("99213", "Office visit"), EncounterId = encounter, LocationId = ProcedureRows.Location }).PatientProcedure;
                // The trigger's abort message is carried into the FaultException text.
                Assert.Contains("charges are closed", Assert.ThrowsAny<FaultException>(() => procedures.Add(priced)).Message);
                // No procedure row remains for the encounter, which shows that the procedure
                // insert was undone along with the failed charge.
                Assert.Equal("0", Scalar(db, "SELECT COUNT(*) AS v FROM patient_procedure WHERE enc_id = @id", encounter));
            }
        }

        /// <summary>
        /// The procedure master lists the provider's service categories after "All", and finds items and
        /// groups of the practice's library by the start of their description, or within a category.
        /// </summary>
        [Fact]
        public void ProcedureMasterSearchesTheLibrary()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProcedureRows.User(db);
                ProcedureRows.Item(db, "99213", "Office visit", 80m, 120m);
                ProcedureRows.Item(db, "99214", "Office consult", 110m, 150m);
                // A service item group in the library whose description also starts with "Office",
                // so the search returns it alongside the items.
                db.Execute("INSERT INTO sim_groups (service_item_lib_id, service_item_group_name, description, delete_ind) VALUES (@lib, 'WELL', 'Office wellness bundle', 'N')", "@lib", ProcedureRows.Library);
                Guid category = Guid.NewGuid();
                // The Visits category is linked to the provider and holds only 99214.
                db.Execute("INSERT INTO svc_category_mstr (svc_category_id, description, delete_ind) VALUES (@c, 'Visits', 'N')", "@c", category);
                db.Execute("INSERT INTO provider_svc_category_mstr (provider_id, svc_category_id) VALUES (@p, @c)", "@p", ProcedureRows.Provider, "@c", category);
                db.Execute("INSERT INTO svc_xref_mstr (svc_category_id, service_item_id) VALUES (@c, '99214')", "@c", category);
                // Logs in with Login rather than SignIn, on a freshly made session id, passing the
                // location, provider and time zone; Load lists the categories of that provider.
                string session = Guid.NewGuid().ToString();
                host.Client<GalraNo.Contract.Mobile.UserSecurity.IUserSecurityManager>(session).Login("ann", "proc-pw", ProcedureRows.Enterprise, ProcedureRows.Practice, ProcedureRows.Location, ProcedureRows.Provider, "America/New_York");
                var master = host.Client<IProcedureMasterManager>(session);

                // "All" comes first, followed by the provider's one category.
                Assert.Equal("All Visits", string.Join(" ", master.Load().Select(c => c.Description)));
                // The lower-case "off" matches the start of each description, and items and groups
                // come back together, ordered by description.
                Assert.Equal("Office consult 99214;Office visit 99213;Office wellness bundle WELL",
                    string.Join(";", master.Search(new SearchCriteria { ServiceItemDescription = "off" }).Select(p => p.ServiceItemDescription + " " + p.ServiceItemId)));
                // Searching by category returns only the item cross-referenced to it.
                Assert.Equal("99214", master.Search(new SearchCriteria { ServiceCategoryId = category }).Single().ServiceItemId);
                // A description that matches nothing yields an empty result.
                Assert.Empty(master.Search(new SearchCriteria { ServiceItemDescription = "x-ray" }));
            }
        }
    }
}
