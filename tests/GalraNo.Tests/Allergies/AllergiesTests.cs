using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.AllergyMaster;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Data;
using GalraNo.Manager.Mobile.AllergyMaster;
using GalraNo.Manager.Mobile.PatientAllergy;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Allergies
{
    /// <summary>A patient's allergies (042) and the allergy master (036) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class AllergiesTests
    {
        /// <summary>An allergy as the app sends it once picked from the master, with one reaction of no severity.</summary>
        internal static PatientAllergyAddRequest Request(Guid person, Guid encounter, string id, int typeId, string description)
        {
            return new PatientAllergyAddRequest
            {
                PatientAllergy = new PatientAllergyMobile
                {
                    PersonId = person, EncounterId = encounter, LocationId = AllergyRows.Location, AllergyId = id, AllergyTypeId = typeId, LegacyTypeId = typeId,
                    Description = description, RxnDescList = new List<string> { "Hives" }, RxnSeverityCodeList = new List<string> { "" }
                }
            };
        }

        /// <summary>
        /// Ann adds an allergy to penicillin G (no drug of the patient's is at risk); the summary lists
        /// it with its reaction and confirms the add; she adds a deletion reason, which her reasons
        /// then list, and deletes the allergy with it, which leaves the summary empty and audits the
        /// removal with the reason.
        /// </summary>
        [Fact]
        public void AddedAllergyIsListedUntilDeletedWithAReason()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientAllergyManager)))
            {
                AllergyRows.Master(db);
                AllergyRows.User(db);
                var patient = AllergyRows.Patient(db);
                string session = AllergyRows.SignIn(host);
                AllergyRows.OpenChart(session, patient.Item1);
                var allergies = host.Client<IPatientAllergyManager>(session);

                PatientAllergyAddResultMobile added = allergies.Add(Request(patient.Item1, patient.Item2, "100", 1, "Penicillin G"));
                Assert.True(added.SuccessFlag);
                Assert.Empty(added.DrugInteractionProblems);

                PatientAllergySummaryMobile summary = allergies.GetSummary();
                PatientAllergyListiixlaTra listed = Assert.Single(summary.Allergies);
                Assert.Equal("Penicillin G: Hives, 2024-03-12", listed.Description + ": " + listed.RxnDesc + ", " + listed.EncounterDate.ToString("yyyy-MM-dd"));
                ConfirmationMessage confirmed = Assert.Single(summary.ConfirmationMessages);
                Assert.Equal(ConfirmationAction.Add + " " + listed.UniqueId, confirmed.ConfirmationAction + " " + confirmed.ItemId);

                allergies.AddAllergyDeletionReason("Entered in error");
                Assert.Equal(new[] { "Entered in error" }, allergies.GetReasonsByProviderId().Comments);
                allergies.Delete(listed.UniqueId, "Entered in error");
                Assert.Empty(allergies.GetSummary().Allergies);
                using (var client = db.Client())
                {
                    Assert.Equal("Entered in error", client.ExecuteSmartValue("SELECT t.new_value FROM audit_event_trail t JOIN audit_event e ON e.audit_id = t.audit_id " +
                        "WHERE e.action = 'AllergyRemoved' AND e.item_id = @id AND t.field = 'reason'", new SmartParam("@id", listed.UniqueId.ToString())).GetString());
                }
            }
        }

        /// <summary>
        /// A search by first letters offers the drug allergies, then the other allergies not deleted,
        /// each in name order; a search inside the names finds peanuts; a combination drug's base
        /// ingredients are its ingredients as drug-ingredient allergies.
        /// </summary>
        [Fact]
        public void SearchOffersDrugsThenOtherAllergies()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(AllergyMasterManager)))
            {
                AllergyRows.Master(db);
                AllergyRows.User(db);
                var master = host.Client<IAllergyMasterManager>(AllergyRows.SignIn(host));

                Assert.Equal(new[] { "100 Penicillin G (Drug ingredient)", "P1 Peanuts (Other)" },
                    master.Search("p", true).Select(a => a.AllergyId + " " + a.Description + " (" + a.AllergyType + ")"));
                Assert.Equal(new[] { "Peanuts" }, master.Search("NUT", false).Select(a => a.Description));
                var augmentin = master.Search("aug", true).Single();
                Assert.Equal(new[] { "200 Amoxicillin 1", "300 Clavulanate 1" },
                    master.GetBaseIngredients(augmentin).Select(a => a.AllergyId + " " + a.Description + " " + a.LegacyAllergyTypeId).OrderBy(a => a));
            }
        }
    }
}
