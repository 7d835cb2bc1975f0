using System;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.Patient;
using GalraNo.Contract.Mobile.PersonLookup;
using GalraNo.Contract.Persons;
using GalraNo.Manager.Mobile.Patient;
using GalraNo.Manager.Mobile.PersonLookup;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Patients
{
    /// <summary>Finding a person (018) and adding and updating a patient (104) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class PatientTests
    {
        private static readonly Type[] Managers = { typeof(UserSecurityManager), typeof(PersonLookupManager), typeof(PatientManager) };

        /// <summary>
        /// Ann (privacy level 1) finds by last name the persons of her enterprise: her practice's patient
        /// and a person who is no patient yet, not the patient above her privacy level nor another
        /// enterprise's person; a search with no criterion is refused.
        /// </summary>
        [Fact]
        public void FindReturnsThePeopleTheUserMaySee()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                PatientRows.User(db);
                Guid patient = PatientRows.Person(db, "Lee", "Ann", 1, PatientRows.Enterprise, PatientRows.Practice);
                PatientRows.Person(db, "Lee", "Bo", 2, PatientRows.Enterprise, PatientRows.Practice);
                Guid person = PatientRows.Person(db, "Leeds", "Cy");
                PatientRows.Person(db, "Lee", "Di", 0, "00002");
                PatientRows.Person(db, "Kim", "Eve");
                var lookup = host.Client<IPersonLookupManager>(PatientRows.SignIn(db, host));

                var found = lookup.Find(new LookupFilter { LastName = "lee" }).ToArray();
                Assert.Equal(new[] { "Lee, Ann", "Leeds, Cy" }, found.Select(p => p.LastName + ", " + p.FirstName));
                Assert.Equal(new[] { patient, Guid.Empty }, found.Select(p => p.PatientPersonId));
                Assert.Equal(new[] { patient, person }, found.Select(p => p.PersonId));
                Assert.Equal(new DateTime(1980, 2, 15), found[0].DateOfBirth);
                Assert.Equal("Enter a name, date of birth, home phone or SSN to search for a person.",
                    Assert.ThrowsAny<FaultException>(() => lookup.Find(new LookupFilter())).Message);
            }
        }

        /// <summary>
        /// Ann may add and update patients; adding Ray Roe writes his person and patient rows with the
        /// practice's next medical record number and audits the new chart.
        /// </summary>
        [Fact]
        public void AddCreatesPersonAndPatientWithANewRecordNumber()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                PatientRows.User(db);
                var patients = host.Client<IPatientManager>(PatientRows.SignIn(db, host));
                PatientSettings settings = patients.GetSettings();
                Assert.True(settings.AddAllowed && settings.UpdateAllowed);

                PatientAddResult added = patients.Add(new PatientAddRequest
                {
                    Person = new Person { LastName = "Roe", FirstName = "Ray", DateOfBirth = new DateTime(1990, 1, 2), Sex = "M", HomePhone = "3025550100" }
                });

                Assert.True(added.AddResult.Succeeded);
                var confirmation = added.AddResult.ConfirmationMessages.Single();
                Assert.Equal("Roe,Ray", confirmation.ItemDescription);
                Assert.Equal(new[] { confirmation.ItemId + "|Roe|Ray|19900102|3025550100|00001|0001|Avery MD, Sam|1" },
                    PatientRows.Rows(db, "SELECT p.person_id, last_name, first_name, date_of_birth, home_phone, p.enterprise_id, c.practice_id, primarycare_prov_name, med_rec_nbr FROM person p JOIN patient c ON c.person_id = p.person_id"));
                Assert.Equal(new[] { "Chart|ChartCreated" }, PatientRows.Rows(db, "SELECT category, action FROM audit_event WHERE person_id = @id", "@id", confirmation.ItemId));
            }
        }

        /// <summary>Updating a patient's name and address changes the person row and audits each changed field.</summary>
        [Fact]
        public void UpdateChangesThePerson()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                PatientRows.User(db);
                Guid id = PatientRows.Person(db, "Lee", "Ann", 0, PatientRows.Enterprise, PatientRows.Practice);
                var patients = host.Client<IPatientManager>(PatientRows.SignIn(db, host));

                var result = patients.Update(new Person { PersonId = id, LastName = "Lee-Kim", FirstName = "Ann", City = "Dover", DateOfBirth = new DateTime(1980, 2, 15), Sex = "F", Ssn = "123456789" });

                Assert.True(result.Succeeded);
                Assert.Equal("Lee-Kim,Ann", result.ConfirmationMessages.Single().ItemDescription);
                Assert.Equal(new[] { "Lee-Kim|Ann|Dover|19800215|7" }, PatientRows.Rows(db, "SELECT last_name, first_name, city, date_of_birth, modified_by FROM person WHERE person_id = @id", "@id", id));
                Assert.Equal(new[] { "City||Dover", "Last Name|Lee|Lee-Kim" },
                    PatientRows.Rows(db, "SELECT t.field, t.old_value, t.new_value FROM audit_event_trail t JOIN audit_event e ON e.audit_id = t.audit_id WHERE e.action = 'PHIFieldAccessed' ORDER BY t.field"));
            }
        }
    }
}
