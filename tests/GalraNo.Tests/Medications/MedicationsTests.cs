/*
 * Drives the patient medication manager, and in one test the medication master manager, over a
 * TestHost. Each test seeds a user and a patient with an open encounter through MedicationRows,
 * opens the chart to get a session, and calls the manager through a client bound to that session.
 * The tests cover listing and detail, add-renew-stop with notes, turning a search hit into a
 * prescription with its sig, duplicate and allergy review with audits, faxing, the right to create
 * encounters, and a pediatric dose check. Outcomes are read from the returned objects and, where
 * the manager writes rows, counted with no-op UPDATE statements.
 */
using System;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.MedicationMaster;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientMedication;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Medications
{
    /// <summary>A patient's medications and prescriptions (009) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class MedicationsTests
    {
        /// <summary>
        /// A fresh host per test serving the user-security, clinical-chart and patient-medication
        /// managers.
        /// </summary>
        private static TestHost Host()
        {
            return new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientMedicationManager));
        }

        /// <summary>
        /// The chart's current prescription is listed as active and the one stopped in January as
        /// inactive; the detail of the current one, its information (note types, last note), the open
        /// encounters, the patient's default pharmacy and the prescriber's details come back.
        /// </summary>
        [Fact]
        public void ChartMedicationsAreListedWithTheirDetail()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                // Every test seeds the user rows before it opens a chart.
                MedicationRows.User(db);
                // encounter is the patient's open encounter, which seeded prescriptions are
                // attached to.
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                // The current prescription started three days ago, written yyyyMMdd as stored,
                // with no stop date.
                Guid current = MedicationRows.Prescription(db, person, encounter, DateTime.Today.AddDays(-3).ToString("yyyyMMdd"), null);
                // A second prescription with start and stop dates given. Its stop date is the one
                // the inactive list must show.
                MedicationRows.Prescription(db, person, encounter, "20240101", "20240110");
                Guid pharmacy = Guid.NewGuid();
                // A pharmacy set up for faxing, placed in the patient's first pharmacy slot. The
                // list cache is refreshed below so the manager sees it.
                db.Execute("INSERT INTO pharmacy_mstr (pharmacy_id, name, ncpdp_id, city, state, fax, rx_by_fax_ind, delete_ind) VALUES (@id, 'Corner Drugs', '1234567', 'Springfield', 'IL', '2175550100', 'Y', 'N')", "@id", pharmacy);
                db.Execute("UPDATE patient SET pharmacy_code_1_id = @id WHERE person_id = @person", "@id", pharmacy, "@person", person);
                GalraNo.iFX.Cache.ListCache.Refresh();
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));

                var settings = meds.GetSettings();
                // Four settings joined with spaces: add allowed, fax allowed, eRx not allowed, and
                // a quantity length of 10.
                Assert.Equal("True True False 10", settings.AddAllowed + " " + settings.FaxAllowed + " " + settings.eRxAllowed + " " + settings.RxQuantityMaxLength);
                var summary = meds.GetSummary();
                Assert.Equal(new[] { "Amoxil 500 mg capsule" }, summary.ActiveMedications.Select(m => m.MedicationName));
                // The stopped prescription is identified by its stop date alone.
                Assert.Equal(new[] { new DateTime(2024, 1, 10) }, summary.InActiveMedications.Select(m => m.StopDate));
                PatientMedicationMobile detail = meds.GetDetail(current).PatientMedicationMobile;
                // The sig, quantity 30 and the read-only flag False, joined by spaces.
                Assert.Equal("Take 1 capsule 3 times a day 30 False", detail.SigDescription + " " + detail.RXQuantity + " " + detail.IsReadOnly);
                MedicationInformation info = meds.GetMedicationInformation(detail);
                Assert.Equal(5, info.RxNoteTypes.Count());
                Assert.Equal(new[] { encounter }, meds.ActiveEncounters().Select(e => e.EncounterId));
                // The default pharmacy comes back by name with PharmacyType 1.
                Assert.Equal(new[] { "Corner Drugs 1" }, meds.GetPatientDefaultPharmacies(person).Select(p => p.Name + " " + p.PharmacyType));
                // Provider details are asked for with a contract PatientMedication built from the
                // mobile detail. First name, last name and enterprise name are joined by spaces.
                Assert.Equal("Sam Avery Clinics", string.Join(" ", new[] { meds.GetProviderDetails(new GalraNo.Contract.ClinicalChart.PatientMedication(detail)) }.Select(p => p.FirstName + " " + p.LastName + " " + p.EnterpriseName)));
            }
        }
    
        /// <summary>
        /// A prescription added with a note is listed as active and confirmed; its renewal starts
        /// today for the same ten days and becomes a new prescription of the same renewal chain, in
        /// today's new encounter, which the chart then lists;
        /// stopping the renewal ends it today, and a note added to it is its last note.
        /// </summary>
        [Fact]
        public void PrescriptionIsAddedRenewedAndStopped()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                MedicationRows.User(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));
                PatientMedicationMobile amoxil = MedicationRows.Amoxil(person, encounter);
                // A Prescribe-type note travels with the new medication on Add.
                amoxil.Note = new RxNote { NoteType = RxNoteTypeId.Prescribe, Note = "Take with food" };

                // EncounterLocationId is sent alongside the encounter already set on the
                // medication.
                ClinicalChartResultMobile added = meds.Add(new PatientMedicationAddRequest { PatientMedication = amoxil, EncounterLocationId = MedicationRows.Location });
                Assert.True(added.Succeeded);
                // Exactly one confirmation, an Add for the new prescription's id.
                Assert.Equal(ConfirmationAction.Add + " " + amoxil.UniqueId, string.Join(",", added.ConfirmationMessages.Select(c => c.ConfirmationAction + " " + c.ItemId)));
                Assert.Equal(new[] { amoxil.UniqueId }, meds.GetSummary().ActiveMedications.Select(m => m.UniqueId));

                // The renewal draft is built from the stored detail, not from the object that was
                // sent.
                PatientMedicationMobile toRenew = meds.GetMedicationToRenew(meds.GetDetail(amoxil.UniqueId).PatientMedicationMobile);
                // Start today and stop today plus 9 days: ten days counting both ends, the same
                // length as the original.
                Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddDays(9) }, new[] { toRenew.StartDate, toRenew.StopDate });
                PatientMedicationRenewResult renewed = meds.Renew(toRenew);
                Assert.True(renewed.ClinicalChartResult.Succeeded);
                // The single confirmation's item id is the renewal's new id.
                Guid renewal = renewed.ClinicalChartResult.ConfirmationMessages.Single().ItemId;
                Assert.NotEqual(amoxil.UniqueId, renewal);
                PatientMedicationMobile renewedMed = meds.GetDetail(renewal).PatientMedicationMobile;
                // RenewParentId links the renewal back to the first prescription.
                Assert.Equal(amoxil.UniqueId, renewedMed.RenewParentId);
                // The renewal got a new encounter, listed after the seeded one.
                Assert.Equal(new[] { encounter, renewedMed.EncounterId }, meds.ActiveEncounters().Select(e => e.EncounterId));

                Assert.True(meds.StopMedication(renewedMed, false).Succeeded);
                // A Stop-type note added to the renewal after stopping it.
                meds.AddNote(new RxNote { NoteId = Guid.NewGuid(), MedicationId = renewal, NoteType = RxNoteTypeId.Stop, Note = "Rash" });
                // Stopping ends the renewal today.
                Assert.Equal(DateTime.Today, meds.GetDetail(renewal).PatientMedicationMobile.StopDate);
                // GetMedicationInformation is called twice, once for the type and once for the
                // text of the last note.
                Assert.Equal("Stop Rash", meds.GetMedicationInformation(renewedMed).LastNoteType + " " + meds.GetMedicationInformation(renewedMed).LastNote);
            }
        }
    
        /// <summary>
        /// Amoxicillin is found in the medication master with its two strengths; the picked search
        /// hit becomes a prescription with its default direction worked out (3 a day for 10 days:
        /// 30 capsules); the direction's custom form gives its own sig text back; quantity units and
        /// the unit of the NDC come from the capsule form.
        /// </summary>
        [Fact]
        public void SearchHitBecomesAPrescriptionWithItsSig()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                MedicationRows.User(db);
                // Seeds the drug master rows for MedId 1234 and GcnSeqNo 2001 that the calls below
                // look up.
                MedicationRows.Search(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));

                var master = meds.GetMedicationMaster(1234).Single();
                Assert.Equal("amoxicillin 500 mg capsule oral", master.MedIdDesc + " " + master.MedRouteDesc);
                // Both strengths, ordered 250 mg then 500 mg.
                Assert.Equal(new[] { "amoxicillin 250 mg capsule", "amoxicillin 500 mg capsule" }, meds.GetMedicationStregths(1234).Select(m => m.MedDescription));
                Assert.Equal("Amoxil", meds.GetMedicationName(1234, 2001));

                // The search hit is built by hand for the 500 mg generic.
                var hit = new SearchResultMobile { MedId = 1234, MedName = "amoxicillin", MedIdDesc = master.MedIdDesc, GcnSeqNo = 2001, HiclSeqNo = 500, GenericMedName = "amoxicillin", IsGenericInd = true, MedStrength = "500", MedStrengthUom = "mg" };
                PatientMedicationMobile med = meds.GetMedicationFromSearchResult(hit);
                // POEOStrId 77, quantity 30 and duration 10. Traced: 1 capsule every 8 hours is 3
                // a day, and 3 × 10 days = 30. Stop is today plus 9.
                Assert.Equal("77 30 10 " + DateTime.Today.AddDays(9).ToString("yyyy-MM-dd"), med.POEOStrId + " " + med.RXQuantity + " " + med.Duration + " " + med.StopDate.ToString("yyyy-MM-dd"));
                // This sig text has two spaces after "route". The sig built back from the custom
                // order below has one.
                Assert.Equal("take 1 capsule by oral route  every 8 hours for 10 days", med.SigDescription);
                // Assigning sig key 77 to a fresh Amoxil medication yields the same sig text as
                // the search hit.
                Assert.Equal(med.SigDescription, meds.AssignFdbSigToPatientMedicationMobile(MedicationRows.Amoxil(person, encounter), 77).SigDescription);

                CustomDosageOrder custom = meds.GetCustomDosageOrderFromSig(new MobileSig { SigKey = 77 }, 2001);
                // GCN 2001, quantity 1 and interval 8, read from sig 77.
                Assert.Equal("2001 1 8", custom.GcnSeqNo + " " + custom.Quantity + " " + custom.Interval);
                Assert.Equal("take 1 capsule by oral route every 8 hours for 10 days", meds.GetSigFromCustomDosageOrder(custom).Sig);
                var settings = meds.GetCustomDosageOrderSettings();
                // Quantity units in the order Capsule, Tablet.
                Assert.Equal(new[] { "Capsule", "Tablet" }, settings.QuantityOptions.Select(u => u.UnitDescription));
                Assert.Equal("Capsule", meds.GetRxUnitCodeByNdcId(MedicationRows.Amoxicillin));
            }
        }

        /// <summary>
        /// Amoxicillin for a patient who takes it already and is allergic to penicillin G (its
        /// allergy group): the same drug on the same start day is a duplicate, the review warns of
        /// the duplicate and the allergy, and the override of both and a cancelled review are audited.
        /// </summary>
        [Fact]
        public void ReviewWarnsOfTheDuplicateAndTheAllergyAndIsAudited()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                MedicationRows.User(db);
                // Allergy master rows, including the allergy '100' used below.
                GalraNo.Tests.Allergies.AllergyRows.Master(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                // A prescription starting today, the same day as the new Amoxil, which the
                // duplicate check compares against.
                MedicationRows.Prescription(db, person, encounter, DateTime.Today.ToString("yyyyMMdd"), null);
                // An allergy row with an empty date_resolved.
                db.Execute("INSERT INTO patient_allergy (uniq_id, enterprise_id, practice_id, person_id, allergy_id, allergy_type_id, date_resolved) VALUES (@id, @e, @p, @person, '100', 1, '')",
                    "@id", Guid.NewGuid(), "@e", MedicationRows.Enterprise, "@p", MedicationRows.Practice, "@person", person);
                // One override comment in use for the provider. It is the only entry the override
                // list returns.
                db.Execute("INSERT INTO dur_audit_override_xref (provider_id, sort_order, comments, in_use_ind) VALUES (@p, 1, 'Tolerated before', 'Y')", "@p", MedicationRows.Provider);
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));
                PatientMedicationMobile amoxil = MedicationRows.Amoxil(person, encounter);

                Assert.True(meds.IsDuplicateMedication(amoxil, person));
                // Moving the start one day later is enough to make the same drug no duplicate.
                amoxil.StartDate = DateTime.Today.AddDays(1);
                Assert.False(meds.IsDuplicateMedication(amoxil, person));
                // UniqueId and RenewParentId are both the new medication's id.
                var criteria = new DURCriteria { GcnSeqNo = 2001, HiclSeqNo = 500, MedId = 1234, NdcId = MedicationRows.Amoxicillin, BrandName = "Amoxil", GenericName = "amoxicillin", UniqueId = amoxil.UniqueId, RenewParentId = amoxil.UniqueId };
                var problems = meds.RunDrugUtilizationReview(criteria).ToList();
                // Warning types are sorted so that the check does not depend on the order the
                // review returns them in.
                Assert.Equal("DrugAllergy DrugDuplicate", string.Join(" ", problems.Select(p => p.WarningType).OrderBy(w => w)));
                Assert.Equal(new[] { "Tolerated before" }, meds.GetAuditOverrideList());

                problems.ForEach(p => p.OverrideText = "Tolerated before");
                DURAuditInformation audit = meds.CreateDURAudit(problems);
                // AuditMask is the bitwise OR of the two warning types.
                Assert.Equal((int)(WarningType.DrugAllergy | WarningType.DrugDuplicate), audit.AuditMask);
                Guid cancel = meds.CreateDURCancelAudit(criteria, "Chose another drug");
                // No-op UPDATE counts: two audit rows under the audit id carry the override text.
                Assert.Equal(2, db.Execute("UPDATE dur_audit SET dur_action = dur_action WHERE audit_id = @a AND override_text = 'Tolerated before'", "@a", audit.AuditId));
                // The cancelled review writes one row with its reason.
                Assert.Equal(1, db.Execute("UPDATE dur_audit SET dur_action = dur_action WHERE audit_id = @a AND override_text = 'Chose another drug'", "@a", cancel));
            }
        }

        /// <summary>
        /// The current prescription faxed to the patient's pharmacy and to a number becomes two
        /// pending fax rows for the fax server; a number of other than 10 digits is refused.
        /// </summary>
        [Fact]
        public void PrescriptionIsFaxedToThePharmacyAndToANumber()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fax-" + Guid.NewGuid());
            // The same directory serves for the report and the queue.
            string dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "fax")).FullName;
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                MedicationRows.User(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                Guid current = MedicationRows.Prescription(db, person, encounter, DateTime.Today.ToString("yyyyMMdd"), null);
                // The patient and prescriber addresses that the fax check asks for.
                db.Execute("UPDATE person SET address_line_1 = '5 Elm St'");
                db.Execute("UPDATE provider_mstr SET address_line_1 = '9 Oak Ave', city = 'Hoboken', state = 'NJ', zip = '07030'");
                db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'Dir_FAXLocal'), (2, 'NPIReportLogoPath')");
                db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, @dir), (2, -1, @dir)", "@dir", dir);
                // This report definition joins only the prescription and the drug, with no
                // fax_result table.
                System.IO.File.WriteAllText(dir + @"\Rxfax.rpt", "table patient_medication\ntable fdb_medication ON fdb_medication.ndc_id = patient_medication.ndc_id\nformula Stop Date = NULLIF({patient_medication.date_stopped}, '')\nparameter RxReferenceNumber\n");
                GalraNo.iFX.Cache.PreferenceCache.Refresh(false);
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));
                // The fax calls take the contract PatientMedication, built from the mobile detail.
                var med = new GalraNo.Contract.ClinicalChart.PatientMedication(meds.GetDetail(current).PatientMedicationMobile);
                var pharmacy = new GalraNo.Contract.Pharmacies.Pharmacy { PharmacyId = Guid.NewGuid(), Name = "Corner Drugs", Fax = "2175550100" };

                Assert.False(meds.GetFaxUniversalPreferences().EnableFaxCoverPage);
                Assert.Empty(meds.FaxToPharmacy(med, pharmacy, new GalraNo.Contract.Fax.FaxDetails { DestinationFaxNo = "2175550100", PharmacyName = "Corner Drugs" }).Errors);
                Assert.Empty(meds.FaxToNumber(med, new GalraNo.Contract.Fax.FaxDetails { DestinationFaxNo = "2015550199", PharmacyName = "River Pharmacy" }).Errors);
                // "555-0199" is refused, so it adds no row.
                Assert.False(meds.FaxToNumber(med, new GalraNo.Contract.Fax.FaxDetails { DestinationFaxNo = "555-0199" }).Succeeded);
                // A no-op UPDATE counts two pending rows for this prescription, one for each
                // accepted number.
                Assert.Equal(2, db.Execute("UPDATE fax_result SET fax_status = fax_status WHERE fax_status = 'Pending' AND doc_id = @id AND to_fax IN ('2175550100', '2015550199')", "@id", current));
            }
            System.IO.Directory.Delete(root, true);
        }

        /// <summary>
        /// A prescription sent without an encounter gets a new encounter of its own when the user
        /// may create encounters, and is refused when not (rights are read at sign-in).
        /// </summary>
        [Fact]
        public void AddWithoutEncounterNeedsTheRightToCreateOne()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                MedicationRows.User(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter);
                var meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));
                // Guid.Empty as the encounter makes the manager create one on Add.
                var request = new PatientMedicationAddRequest { PatientMedication = MedicationRows.Amoxil(person, Guid.Empty), EncounterLocationId = MedicationRows.Location };

                Assert.True(meds.Add(request).Succeeded);
                Assert.NotEqual(encounter, meds.GetDetail(request.PatientMedication.UniqueId).PatientMedicationMobile.EncounterId);
                // Overwrites group_perms row seq_no 2 with 900 '0' characters. After that the user
                // may not create encounters.
                db.Execute("UPDATE group_perms SET info = @o WHERE seq_no = 2", "@o", new string('0', 900));
                GalraNo.iFX.Cache.ListCache.Refresh();
                request.PatientMedication = MedicationRows.Amoxil(person, Guid.Empty);
                // The chart is reopened after the cache refresh so that the new session reads the
                // changed rights.
                meds = host.Client<IPatientMedicationManager>(MedicationRows.OpenChart(host, person));
                // The refusal reaches the client as a WCF FaultException carrying the message.
                var refused = Assert.ThrowsAny<System.ServiceModel.FaultException>(() => meds.Add(request));
                Assert.Equal("Insufficient permissions to create an Encounter", refused.Message);
            }
        }

        /// <summary>
        /// The medication master manager (126) turns a search hit into its drug under the hit's name,
        /// and warns when the prescriber's own direction (500 mg every 6 hours: 2000 mg a day) exceeds
        /// the children's maximum (1000 mg a day) for a five-year-old.
        /// </summary>
        [Fact]
        public void MasterManagerGivesTheDrugAndWarnsOfAChildOverdose()
        {
            // This host serves the medication master manager in place of the patient medication
            // manager.
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(GalraNo.Manager.Mobile.MedicationMaster.MedicationMasterManager)))
            {
                MedicationRows.User(db);
                MedicationRows.Search(db);
                Guid person = MedicationRows.Patient(db, out Guid encounter), sig = Guid.NewGuid();
                // The prescriber's own direction for GCN 2001: take 500 mg every 6 hours.
                db.Execute("INSERT INTO fdb_med_dosage_order_custom (uniq_id, provider_id, gcn_seqno, admin_direction, route_description_code, route, dosage_form_amount_low, dosage_form_amount_unit_low, dosage_low, dosage_unit_low, interval_low, interval_unit_low) " +
                    "VALUES (@id, @p, 2001, 'take', 2, 'oral', '1', 'capsule', 500, 'mg', 6, 'hour')", "@id", sig, "@p", MedicationRows.Provider);
                // Links the custom direction to the provider and GCN 2001.
                db.Execute("INSERT INTO fdb_med_provider_sig_xref (uniq_id, provider_id, custom_dosage_uniq_id, gcn_seqno, usage_count) VALUES (@id, @p, @sig, 2001, 1)", "@id", Guid.NewGuid(), "@p", MedicationRows.Provider, "@sig", sig);
                // Pediatric maximum of 1000 mg a day for GCN 2001, with ages 0 to 0.
                db.Execute("INSERT INTO ped_dosing (gcn_seqno, pdm_mnage, pdm_mxage, pdm_mxd, doseu_desc) VALUES (2001, 0, 0, 1000, 'mg')");
                var master = host.Client<IMedicationMasterManager>(MedicationRows.OpenChart(host, person));

                var drug = master.GetMedicationFromSearchResult(new SearchResultMobile { MedId = 1234, MedName = "amoxicillin", MedIdDesc = "amoxicillin 500 mg capsule", GcnSeqNo = 2001, HiclSeqNo = 500, MedStrength = "500", MedStrengthUom = "mg" });
                // The drug takes the hit's description as its name, and the NDC comes from the
                // seeded master.
                Assert.Equal("amoxicillin 500 mg capsule " + MedicationRows.Amoxicillin, drug.MedicationName + " " + drug.NdcId);
                // Age 5 years (1900 days) is below the pediatric age of 18.
                var child = new DosingCriteria { GcnSeqNo = 2001, CustomSigId = sig, PatientAgeInYears = 5, PatientAgeInDays = 1900, PediatricAgeInYears = 18, GeriatricAgeInYears = 65 };
                // 500 mg × (24 ÷ 6) = 2000 mg a day, reported against the 1000 mg maximum.
                Assert.Equal("2000 mg > > 1000 mg", master.ValidateDosing(child));
            }
        }
    }
}
