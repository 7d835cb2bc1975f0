using System;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.Patient;
using GalraNo.Contract.Persons;
using GalraNo.Contract.PersonLookup;
using GalraNo.DataAccess.PersonAccessibility;
using GalraNo.DataAccess.PersonLookup;
using GalraNo.Manager.Mobile.Patient;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Patients
{
    /// <summary>The rules a person search and a new patient rest on: who may be seen, duplicates, missing fields, rights.</summary>
    [Collection("Database")]
    public class PatientRulesTests
    {
        /// <summary>
        /// Ann's share type keeps her to patients flagged included (Ann) and never excluded ones (Bo);
        /// the add-to-inclusion right lifts the first, secure lookup both. A portal search counts only
        /// this practice's charts (Di's enterprise chart is another practice's) and enrolled patients.
        /// </summary>
        [Fact]
        public void FindKeepsToThePatientsTheUserMaySee()
        {
            using (var db = new TestDatabase())
            {
                string practice = PatientRows.Practice;
                Guid ann = PatientRows.Person(db, "Lee", "Ann", 0, PatientRows.Enterprise, practice);
                Guid bo = PatientRows.Person(db, "Lee", "Bo", 0, PatientRows.Enterprise, practice);
                PatientRows.Person(db, "Lee", "Cy", 0, PatientRows.Enterprise, practice);
                Guid di = PatientRows.Person(db, "Lee", "Di", 0, PatientRows.Enterprise, "0002");
                db.Execute("UPDATE person SET enterprise_chart_ind = 'Y' WHERE person_id = @id", "@id", di);
                db.Execute("UPDATE patient SET nxmd_enrollment = 'Y' WHERE person_id = @id", "@id", ann);
                db.Execute("INSERT INTO user_person_filter (enterprise_id, practice_id, person_id, user_id, incl_ind, excl_ind) VALUES (@e, @p, @ann, 7, 'Y', 'N'), (@e, @p, @bo, 7, 'Y', 'Y')",
                    "@e", PatientRows.Enterprise, "@p", practice, "@ann", ann, "@bo", bo);
                db.Execute("INSERT INTO user_pref (user_id, enterprise_id, practice_id, item_name, item_value) VALUES (7, @e, @p, 'PatientShareType', '1')", "@e", PatientRows.Enterprise, "@p", practice);
                var session = new InProcSession { EnterpriseId = PatientRows.Enterprise, PracticeId = practice, UserId = 7 };
                // Each person found as first name, starred when a chart the practice reaches makes them a patient.
                Func<FilterCriteria, bool, string> find = (criteria, portal) =>
                {
                    criteria.LastName = "Lee";
                    Rules rules = new PersonRules { Session = session }.GetRules(criteria, portal);
                    return string.Join(" ", new PersonLookupDataAccess().Find(criteria, rules).Select(p => p.FirstName + (p.PatientPersonId == Guid.Empty ? "" : "*")));
                };

                Assert.Equal("Ann*", find(new FilterCriteria(), false));
                Assert.Equal("Ann* Cy* Di*", find(new FilterCriteria { HasAdd2InclusionPermission = true }, false));
                Assert.Equal("Ann* Bo* Cy* Di", find(new FilterCriteria { HasSecureLookupPermission = true }, true));
                Assert.Equal("Ann*", find(new FilterCriteria { HasSecureLookupPermission = true, EnrollmentStatus = GaldaRelEnrollmentStatus.Included }, true));
            }
        }

        /// <summary>
        /// A new person duplicates a stored one with the same last name, sex and birth date, or the same
        /// SSN unless the practice leaves that SSN (or every SSN) out of the check.
        /// </summary>
        [Fact]
        public void DuplicateCheckMatchesDemographicsOrSsn()
        {
            using (var db = new TestDatabase())
            {
                PatientRows.Person(db, "Lee", "Ann");
                db.Execute("UPDATE person SET ssn = '999999999'");
                PatientRows.Person(db, "Kim", "Eve");
                var lookup = new PersonLookupDataAccess();
                Func<DuplicateCheckRequest, string> check = request =>
                {
                    request.EnterpriseId = PatientRows.Enterprise;
                    request.PracticeId = PatientRows.Practice;
                    return string.Join(" ", lookup.PerformDuplicateCheck(request).Select(p => p.FirstName));
                };

                Assert.Equal("Ann", check(new DuplicateCheckRequest { CheckDupeDemo = true, LastName = "lee", Sex = "F", DateOfBirth = new DateTime(1980, 2, 15) }));
                Assert.Equal("Eve", check(new DuplicateCheckRequest { CheckDupeSsn = true, Ssn = "123-45-6789" }));
                Assert.Equal("", check(new DuplicateCheckRequest { CheckDupeSsn = true, Ssn = "999999999", ExcludeSsn = "000-00-0000, 999-99-9999" }));
                Assert.Equal("", check(new DuplicateCheckRequest { CheckDupeSsn = true, Ssn = "123456789", ExcludeAllSsn = true }));
            }
        }

        /// <summary>
        /// Adding a person who duplicates a stored one returns the match and writes nothing until the user
        /// ignores duplicates; a person without a first name is refused.
        /// </summary>
        [Fact]
        public void AddRefusesDuplicateAndIncompletePatients()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientManager)))
            {
                PatientRows.User(db);
                Guid stored = PatientRows.Person(db, "Lee", "Ann");
                var patients = host.Client<IPatientManager>(PatientRows.SignIn(db, host));
                Func<string, bool, PatientAddResult> add = (first, ignoreDups) => patients.Add(new PatientAddRequest
                {
                    Person = new Person { LastName = "Lee", FirstName = first, DateOfBirth = new DateTime(1980, 2, 15), Sex = "F" },
                    IgnoreDups = ignoreDups
                });

                PatientAddResult refused = add("Amy", false);
                Assert.False(refused.AddResult.Succeeded);
                Assert.Equal(stored, refused.DuplicateCheckResults.Single().PersonId);
                Assert.Equal("A missing data value exception.", Assert.ThrowsAny<FaultException>(() => add(null, true)).Message);
                Assert.Equal(new[] { "1" }, PatientRows.Rows(db, "SELECT COUNT(*) FROM person"));

                Assert.True(add("Amy", true).AddResult.Succeeded);
                Assert.Equal(new[] { "Person|DupePersonIgnoreClicked", "Chart|ChartCreated" },
                    PatientRows.Rows(db, "SELECT category, action FROM audit_event WHERE action IN ('DupePersonIgnoreClicked', 'ChartCreated') ORDER BY event_time, action DESC"));
            }
        }

        /// <summary>A user without the add-patient rights is told so by GetSettings, and Add and Update give null.</summary>
        [Fact]
        public void UserWithoutRightsGetsNull()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientManager)))
            {
                PatientRows.User(db, '0');
                Guid id = PatientRows.Person(db, "Lee", "Ann");
                var patients = host.Client<IPatientManager>(PatientRows.SignIn(db, host));

                PatientSettings settings = patients.GetSettings();
                Assert.False(settings.AddAllowed || settings.UpdateAllowed);
                Assert.Null(patients.Add(new PatientAddRequest { Person = new Person { LastName = "Roe", FirstName = "Ray" } }));
                Assert.Null(patients.Update(new Person { PersonId = id, LastName = "Rowe" }));
                Assert.Equal(new[] { "Lee" }, PatientRows.Rows(db, "SELECT last_name FROM person"));
            }
        }
    }
}
