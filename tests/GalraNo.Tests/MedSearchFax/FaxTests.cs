/*
 * Drives FaxEngine directly, without a host. Each test seeds a patient, a prescriber, a drug and a
 * prescription through Prescription. It writes the fax report definition into a temporary
 * directory that the fax preferences point to, then calls FaxToNumber or ValidToSend on an engine
 * with an in-process session. The faxing tests check the fax_result row, the .fmi control file and
 * the rendered .rpt document named after that row's id, plus the audit row. The send-check tests
 * look only at the returned errors.
 */
using System;
using System.IO;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Fax;
using GalraNo.Data;
using GalraNo.Engine.Fax;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.MedSearchFax
{
    /// <summary>Faxing a prescription (engine 130 over data access 087 and the report engine stand-in).</summary>
    [Collection("Database")]
    public class FaxTests
    {
        /// <summary>The stand-in's definition of the fax report (see stubs/CrystalDecisions).</summary>
        private const string Report =
            "table patient_medication\n" +
            "table fdb_medication ON fdb_medication.ndc_id = patient_medication.ndc_id\n" +
            "table fax_result ON fax_result.doc_id = patient_medication.uniq_id\n" +
            "formula Stop Date = NULLIF({patient_medication.date_stopped}, '')\n" +
            "parameter RxReferenceNumber\n";

        /// <summary>
        /// One prescriber id for the whole class. Prescription inserts it into each test's
        /// database, and every engine call receives it.
        /// </summary>
        private static readonly Guid Provider = Guid.NewGuid();

        /// <summary>
        /// Patient Ann Lee with an Amoxil prescription, prescriber Dr Stone, and the fax preferences:
        /// the report in dir (Dir_FAXLocal), the fax files written to queue (NPIReportLogoPath). The
        /// program joins paths with '\': without MONO_IOMAP its files land beside dir, so each test
        /// removes dir's parent.
        /// </summary>
        private static PatientMedication Prescription(TestDatabase db, string dir, string queue)
        {
            // The in-memory prescription handed to the engine, with ids matching the rows inserted
            // below. Tests change its fields (refills, stop date, quantity) without touching the
            // stored row.
            var medication = new PatientMedication
            {
                UniqueId = Guid.NewGuid(), PersonId = Guid.NewGuid(), EnterpriseId = "00001", PracticeId = "0001", LocationId = Guid.NewGuid(),
                MedicationName = "Amoxil 500 mg capsule", BrandName = "Amoxil", NDC_ID = "00093310901", RXRefills = "2", SigDescription = "Take 1 capsule 3 times a day",
                CreatedWhen = DateTime.Today, StartDate = DateTime.Today
            };
            // The address line is set here. The send-check test clears it afterwards.
            db.Execute("INSERT INTO person (person_id, first_name, last_name, date_of_birth, sex, address_line_1) VALUES (@id, 'Ann', 'Lee', '19800101', 'F', '5 Elm St')", "@id", medication.PersonId);
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name, address_line_1, city, state, zip) VALUES (@id, 'Ray', 'Stone', '9 Oak Ave', 'Hoboken', 'NJ', '07030')", "@id", Provider);
            // dea_id '0' here. The schedule II test changes it to '2'.
            db.Execute("INSERT INTO fdb_medication (ndc_id, medid, brand_name, generic_name, dea_id, available_ind) VALUES ('00093310901', 101, 'Amoxil', 'amoxicillin', '0', 'Y')");
            // date_stopped is stored as an empty string, which the report's Stop Date formula
            // turns into NULL through NULLIF.
            db.Execute("INSERT INTO patient_medication (uniq_id, person_id, enterprise_id, practice_id, medication_name, ndc_id, sig_desc, rx_refills, prescribed_else_ind, date_stopped) " +
                "VALUES (@id, @person, '00001', '0001', 'Amoxil 500 mg capsule', '00093310901', 'Take 1 capsule 3 times a day', '2', 'N', '')", "@id", medication.UniqueId, "@person", medication.PersonId);
            // Preference ids 1 and 2 tie the two names to the directory values inserted next,
            // under user_id -1.
            db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'Dir_FAXLocal'), (2, 'NPIReportLogoPath')");
            db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, @dir), (2, -1, @queue)", "@dir", dir, "@queue", queue);
            // Writes the report definition as Rxfax.rpt in the directory named by Dir_FAXLocal,
            // joining the path with '\' as the program does.
            File.WriteAllText(dir + @"\Rxfax.rpt", Report);
            // Both caches are reloaded so the engine reads the rows and preferences just inserted.
            ListCache.Refresh();
            PreferenceCache.Refresh(false);
            return medication;
        }

        private static FaxEngine Engine()
        {
            // The session's enterprise "00001" and practice "0001" match the seeded rows. Services
            // come from the root container.
            return new FaxEngine { Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = 5 }, ServiceContainer = RootServiceContainer.Instance };
        }

        /// <summary>
        /// A prescription faxed to a number becomes a pending fax_result row for the fax server, its
        /// control file and the report document of the prescription, and is audited.
        /// </summary>
        [Fact]
        public void FaxingAPrescriptionQueuesItForTheFaxServer()
        {
            // A unique temp root per test. Its "fax" child serves as both the report directory and
            // the queue directory.
            string root = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid());
            string dir = Directory.CreateDirectory(Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            {
                PatientMedication medication = Prescription(db, dir, dir);
                var details = new FaxDetails { DestinationFaxNo = "2015550199", PharmacyName = "River Pharmacy", PharmacyChiefName = "Pat Moss", FromName = "Ray Stone" };

                var result = Engine().FaxToNumber(medication, details, Provider);

                // Errors are checked before Succeeded so that a failure lists them.
                Assert.Empty(result.Errors);
                Assert.True(result.Succeeded);
                string fax;
                using (DatabaseClient client = db.Client())
                using (var rows = new SmartDataTable("SELECT fax_result_id, fax_status, to_fax, to_company, doc_type, doc_id FROM fax_result", client))
                {
                    // Exactly one fax row is written. Its fax_result_id names both the control
                    // file and the report file.
                    SmartRow row = rows.Single();
                    fax = row["fax_result_id"].GetString();
                    // Status, target number, company and document type, joined by spaces and
                    // compared in one string.
                    Assert.Equal("Pending 2015550199 River Pharmacy Erx", string.Join(" ", new[] { "fax_status", "to_fax", "to_company", "doc_type" }.Select(c => row[c].GetString())));
                    // doc_id holds the faxed prescription's id.
                    Assert.Equal(medication.UniqueId, new Guid(row["doc_id"].GetString()));
                }
                // The control file <id>.fmi holds key=value lines ending in CRLF.
                string control = File.ReadAllText(dir + "\\" + fax + ".fmi");
                Assert.Contains("FaxNumber=2015550199\r\n", control);
                Assert.Contains("RecordID=" + medication.UniqueId + "\r\n", control);
                string report = File.ReadAllText(dir + "\\" + fax + ".rpt");
                // Newlines are normalised to CRLF before the check. Only one record is rendered,
                // because the report's joins match just this prescription.
                Assert.Contains("Record 1\r\n", report.Replace(Environment.NewLine, "\r\n"));
                Assert.DoesNotContain("Record 2", report);
                Assert.Contains("patient_medication.sig_desc: Take 1 capsule 3 times a day", report);
                // fax_result values appear because the report joins fax_result on doc_id to the
                // prescription.
                Assert.Contains("fax_result.to_fax: 2015550199", report);
                // A no-op UPDATE whose affected-row count shows exactly one Erx audit row for this
                // number.
                Assert.Equal(1, db.Execute("UPDATE audit_fax_print SET description = description WHERE operation_type = 'Erx' AND fax_number = '2015550199'"));
            }
            Directory.Delete(root, true);
        }

        /// <summary>With the DEA preference at 2 (no DEA limit), a schedule II prescription is faxed with its report.</summary>
        [Fact]
        public void AScheduleTwoDrugIsFaxedWhenThePreferenceSetsNoDeaLimit()
        {
            string root = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid());
            string dir = Directory.CreateDirectory(Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            {
                PatientMedication medication = Prescription(db, dir, dir);
                // Makes the drug schedule '2' and sets DefaultDEASchedule to '2'. PreferenceCache
                // is refreshed again because Prescription already loaded it.
                db.Execute("UPDATE fdb_medication SET dea_id = '2'");
                db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (3, 'DefaultDEASchedule')");
                db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (3, -1, '2')");
                PreferenceCache.Refresh(false);

                // Only a number is given, with no pharmacy or sender names.
                var result = Engine().FaxToNumber(medication, new FaxDetails { DestinationFaxNo = "2015550199" }, Provider);

                Assert.Empty(result.Errors);
                string fax;
                using (DatabaseClient client = db.Client())
                using (var rows = new SmartDataTable("SELECT fax_result_id FROM fax_result", client))
                {
                    // The report file is named after the single fax row's id.
                    fax = rows.Single()["fax_result_id"].GetString();
                }
                Assert.Contains("patient_medication.sig_desc: Take 1 capsule 3 times a day", File.ReadAllText(dir + "\\" + fax + ".rpt"));
            }
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The send check passes a patient with no address line; only the fax check asks for the address.
        /// </summary>
        [Fact]
        public void TheSendCheckPassesAPatientWithNoAddressLine()
        {
            string root = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid());
            string dir = Directory.CreateDirectory(Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            {
                PatientMedication medication = SendCheckPrescription(db, dir);
                // The address is cleared only after seeding. The send check still passes.
                db.Execute("UPDATE person SET address_line_1 = NULL");

                // The second argument is null, so no fax details are passed to the send check.
                var result = Engine().ValidToSend(medication, null, Provider);

                Assert.Empty(result.Errors);
                Assert.True(result.Succeeded);
            }
            Directory.Delete(root, true);
        }

        /// <summary>The send check of a prescription with no refills given answers that refills are required.</summary>
        [Fact]
        public void TheSendCheckAsksForRefillsWhenNoneAreGiven()
        {
            string root = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid());
            string dir = Directory.CreateDirectory(Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            {
                PatientMedication medication = SendCheckPrescription(db, dir);
                // Refills are cleared only on the object passed in. The stored row still has '2',
                // so the check reads the object.
                medication.RXRefills = null;

                var result = Engine().ValidToSend(medication, null, Provider);

                Assert.False(result.Succeeded);
                // Exactly one error, with this exact text.
                Assert.Equal(new[] { "Refill(s) is required. Please select another medication." }, result.Errors);
            }
            Directory.Delete(root, true);
        }

        /// <summary>A prescription the send check passes: quantity and instruction given, the prescriber with an eRx record (SPI and phone).</summary>
        private static PatientMedication SendCheckPrescription(TestDatabase db, string dir)
        {
            // Prescription seeds the shared rows. The changes below add what the send check needs.
            PatientMedication medication = Prescription(db, dir, dir);
            medication.RXQuantity = "30";
            medication.RxSpecialInstruction = "";
            // The prescriber's eRx row with SPI and phone, followed by a list-cache refresh so
            // that the engine sees it.
            db.Execute("INSERT INTO erx_provider_mstr (provider_id, practice_id, spi_nbr, phone, require_supervisor_ind) VALUES (@id, '0001', '1234567890001', '2015550100', 'N')", "@id", Provider);
            ListCache.Refresh();
            return medication;
        }

        /// <summary>A fax number of other than 10 digits or a stopped medication is refused, and nothing is queued.</summary>
        [Fact]
        public void AFaxIsRefusedForABadNumberOrAStoppedMedication()
        {
            string root = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid());
            string dir = Directory.CreateDirectory(Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            {
                PatientMedication medication = Prescription(db, dir, dir);
                // Stopped yesterday on the object passed in, which makes the medication not
                // active.
                medication.StopDate = DateTime.Today.AddDays(-1);

                // "555-0199" is not a 10-digit number.
                var result = Engine().FaxToNumber(medication, new FaxDetails { DestinationFaxNo = "555-0199" }, Provider);

                Assert.False(result.Succeeded);
                Assert.Equal(new[] { "Amoxil is not listed as an active medication. Please select another medication.", "Fax No is not a valid number." },
                    result.Errors.Select(e => e.Split(new[] { " (Number" }, StringSplitOptions.None)[0]));
                // A DELETE that returns 0 shows that no fax row was written.
                Assert.Equal(0, db.Execute("DELETE FROM fax_result"));
            }
            Directory.Delete(root, true);
        }
    }
}
