/*
 * Lets a mobile user add a patient or edit a person's demographics, both gated by one permission
 * position. Add can first run a duplicate lookup shaped by practice preferences. It then inserts
 * through patient data access inside a transaction, rereads the stored rows for a safety
 * comparison, commits, and records confirmation and audit entries. Update loads the stored person,
 * overwrites a fixed set of fields, saves and rereads inside a transaction, then audits
 * differences against a snapshot. Both paths read provider data from the session's mobile context
 * and write confirmation state back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extent = RenvoVo.Server.ServiceBase;
using PatientAddRequest = GalraNo.Contract.Mobile.Patient.PatientAddRequest;

using GalraNo.Audit.Client;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Mobile.Patient;
using GalraNo.Contract.Persons;
using GalraNo.Contract.PersonLookup;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Core.Logging;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Formatter;
using GalraNo.iFX.Contract;
using GalraNo.DataAccess.Persons;
using GalraNo.DataAccess.PersonLookup;
using GalraNo.DataAccess.ClinicalChart;
using RenvoVo.Server;
using System.ServiceModel;
using GalraNo.iFX.PermissionSets;

namespace GalraNo.Manager.Mobile.Patient {

    /// <summary>
    /// Mobile patient service; every operation reads the current user and context from Session.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientManager : Extent, IPatientManager, IService {

        /// <summary>
        /// Calls the base disposal only once, guarded by the Disposed flag.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose() {
            if (!Disposed) {
                base.Dispose();
            }
        }

        /// <summary>
        /// Both flags use the same permission position; they differ only in Add versus Update
        /// permission type.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientSettings GetSettings() {
            return new PatientSettings() {
                AddAllowed = Session.User.HasPermission(
                   PermissionType.Add,
                   PermissionTokenType.None,
                   PermPos.P4_Position_19),
                UpdateAllowed = Session.User.HasPermission(
                   PermissionType.Update,
                   PermissionTokenType.None,
                   PermPos.P4_Position_19)
            };
        }
              
        /// <summary>
        /// Returns null without permission. Returns early with DuplicateCheckResults filled when
        /// duplicates are found. Sets Succeeded false with one error when the insert yields an
        /// empty id, and true after a committed insert.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientAddResult Add(PatientAddRequest patientAddRequest) {
            if (!Session.User.HasPermission(PermissionType.Add,
                                         tokenType: PermissionTokenType.None,
                                         permPos: PermPos.P4_Position_19)) {
                // Missing permission is traced and answered with null rather than an exception.
                Logger.Trace(string.Format("user ({0}) does not have permission to add a patient", Session.User.UserId));
                return null;
            }

            // Checked only after permission, so an unauthorised caller gets null even with no
            // Person.
            if (patientAddRequest.Person == null) {
                throw new ArgumentException("PatientAddRequest.Person is required");
            }

            var results = new PatientAddResult() { AddResult = new ClinicalChartResultMobile() };

            // IgnoreDups skips the lookup entirely, and the skip is audited later when a new
            // person is created.
            if (!patientAddRequest.IgnoreDups) {
                results.DuplicateCheckResults = DuplicateCheck(patientAddRequest);
                // Any duplicate stops the add before a transaction starts, so nothing is written.
                if (!results.DuplicateCheckResults.IsNullOrEmpty()) {
                    return results;
                }
            }

            Guid patientId;
            // Person is shared by reference with the incoming request, so the assignments below
            // also change the caller's object.
            var addRequest = new GalraNo.Contract.ClinicalChart.PatientAddRequest() {
                Person = patientAddRequest.Person,
                Patient = new GalraNo.Contract.ClinicalChart.Patient()
            };

            using (var trans = SmartTransactionManager.Begin()) {

                using (var patientDac = CreateService<IPatientDataAccess>()) {
                    // Enterprise and practice come from the session user and replace whatever the
                    // client sent; the primary care provider comes from the mobile context.
                    addRequest.Person.EnterpriseId = Session.User.EnterpriseId;
                    addRequest.Person.PracticeId = Session.User.PracticeId;
                    addRequest.Person.PrimaryCareProviderId = Session.GetContext<MobileContext>().ProviderId;
                    addRequest.Person.PrimaryCareProviderName = Session.GetContext<MobileContext>().Provider.Description;

                    addRequest.Patient.PrintStmtIndicator = true;
                    addRequest.UserId = Session.User.UserId;
                    // A non-empty PersonId means the person already exists and only a patient
                    // record is added; this flag also selects the error text and whether the
                    // person is compared afterwards.
                    addRequest.AddPatientOnlyInd = patientAddRequest.Person.PersonId != Guid.Empty;

                    // The data access returns the new id, and Guid.Empty signals failure.
                    patientId = patientDac.Add(addRequest, trans.Id);
                }

                if (patientId == Guid.Empty) {
                    results.AddResult.Succeeded = false;
                    results.AddResult.Errors = new List<string>() { addRequest.AddPatientOnlyInd ? Resources.UNABLE_TO_CONVERT_PERSON_PATIENT : Resources.UNABLE_TO_ADD_NEW_PATIENT };
                    // Rolled back explicitly before the early return so a partial insert is not
                    // kept.
                    trans.Rollback();
                    return results;
                }

                // Both ids must be set before the comparisons, because each comparison rereads its
                // row by PersonId.
                addRequest.Person.PersonId = addRequest.Patient.PersonId = patientId;
                // Rereads the chart inside the same transaction and compares it for the user's
                // practice.
                PerformPatientSafetyComparison(addRequest.Patient, addRequest.Person.PracticeId, trans.Id);

                // The person row is compared only when this call created it.
                if (!addRequest.AddPatientOnlyInd) {
                    PerformPatientSafetyComparison(addRequest.Person, trans.Id);
                }

                // Commit comes after the comparisons, so an exception from a check leaves the
                // transaction uncommitted.
                trans.Commit();
            }

            results.AddResult.ConfirmationMessages = new List<ConfirmationMessage>() { 
                new ConfirmationMessage() {
                    // Example: "Smith", "Jane", "A" gives "Smith,Jane A"; with an empty middle
                    // name, Trim removes the trailing space to give "Smith,Jane". The item is not
                    // selectable, unlike in Update.
                    ConfirmationAction = ConfirmationAction.Add,
                    ItemDescription = string.Format("{0},{1} {2}", addRequest.Person.LastName, addRequest.Person.FirstName, addRequest.Person.MiddleName).Trim(),
                    ItemId = patientId,
                    ItemSelectable = false
                } 
            };
            // Marks the confirmation as a patient item and resets the context's message list to
            // empty.
            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.Patient;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            var name = Formatter.ToFullName(addRequest.Person.LastName, addRequest.Person.FirstName, addRequest.Person.MiddleName);
            // Dupe-ignore is audited only when the user bypassed the check and a new person was
            // created; chart creation is audited on every successful add.
            if (patientAddRequest.IgnoreDups && !addRequest.AddPatientOnlyInd) {
                AuditLog.Context[Session.SessionId].Person.DupePersonIgnoreClicked(patientId, name);
            }
            AuditLog.Context[Session.SessionId].Chart.ChartCreated(patientId, name);

            results.AddResult.Succeeded = true;
            return results;
        }

        /// <summary>
        /// Returns null without permission, throws on a null person or an empty PersonId, and
        /// otherwise returns the data layer's success flag.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResultMobile Update(Person personNew) {
            if (!Session.User.HasPermission(
                                        PermissionType.Update,
                                         tokenType: PermissionTokenType.None,
                                         permPos: PermPos.P4_Position_19)) {
                Logger.Trace(string.Format("user ({0}) does not have permission to update a patient", Session.User.UserId));
                return null;
            }

            if (personNew == null) {
                throw new ArgumentException("Person is required");
            }

            if (personNew.PersonId == Guid.Empty) {
                throw new ArgumentException("Person Id cannot be null or empty");
            }

            var results = new ClinicalChartResultMobile();
            Person originalPerson, person;
            using (var personDac = CreateService<IPersonDataAccess>()) {
                // Loaded with Guid.Empty as the transaction id, before the transaction begins.
                person = personDac.Get(personNew.PersonId, Guid.Empty);
                // Snapshot taken before any field is overwritten; AuditUpdateEvents diffs against
                // it.
                originalPerson = new Person(person);

                // Only these twelve fields come from the client; every other stored field keeps
                // its database value.
                person.FirstName = personNew.FirstName;
                person.LastName = personNew.LastName;
                person.MiddleName = personNew.MiddleName;
                person.AddressLine1 = personNew.AddressLine1;
                person.AddressLine2 = personNew.AddressLine2;
                person.City = personNew.City;
                person.State = personNew.State;
                person.Zip = personNew.Zip;
                person.HomePhone = personNew.HomePhone;
                person.DateOfBirth = personNew.DateOfBirth;
                person.Sex = personNew.Sex;
                person.Ssn = personNew.Ssn;

                using (var trans = SmartTransactionManager.Begin()) {
                    // The safety comparison and commit run whether or not Update reported success.
                    results.Succeeded = personDac.Update(person, Session.User.UserId, trans.Id);
                    // person is replaced by the reread row, so the confirmation and audit below
                    // reflect stored values, not the client's input.
                    person = PerformPatientSafetyComparison(person, trans.Id);  
                    trans.Commit();
                }
            }

            // A failed update returns with no confirmation message and no audit entries.
            if (!results.Succeeded) {
                return results;
            }

            results.ConfirmationMessages = new List<ConfirmationMessage>() { 
                new ConfirmationMessage() {
                   ConfirmationAction = ConfirmationAction.Update,
                   ItemDescription = string.Format("{0},{1} {2}", person.LastName, person.FirstName, person.MiddleName).Trim(),
                   ItemId = person.PersonId,
                   ItemSelectable = true
                }
            };
            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.Patient;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            AuditUpdateEvents(originalPerson, person);
            return results;
        }

        
        /// <summary>
        /// Writes one PHI field audit entry for each of the twelve edited fields whose old and new
        /// values differ, labelled by field name. The name passed in is built from the new values.
        /// </summary>
        private void AuditUpdateEvents(Person originalPerson, Person person) {
            var name = Formatter.ToFullName(person.LastName, person.FirstName, person.MiddleName);

            if (originalPerson.FirstName != person.FirstName) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "First Name", originalPerson.FirstName, person.FirstName);
            }
            if (originalPerson.LastName != person.LastName) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Last Name", originalPerson.LastName, person.LastName);
            }
            if (originalPerson.MiddleName != person.MiddleName) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Middle Name", originalPerson.MiddleName, person.MiddleName);
            }
            if (originalPerson.AddressLine1 != person.AddressLine1) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Address Line 1", originalPerson.AddressLine1, person.AddressLine1);
            }
            if (originalPerson.AddressLine2 != person.AddressLine2) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Address Line 2", originalPerson.AddressLine2, person.AddressLine2);
            }
            if (originalPerson.City != person.City) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "City", originalPerson.City, person.City);
            }
            if (originalPerson.State != person.State) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "State", originalPerson.State, person.State);
            }
            if (originalPerson.Zip != person.Zip) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Zip", originalPerson.Zip, person.Zip);
            }
            if (originalPerson.HomePhone != person.HomePhone) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Home Phone", originalPerson.HomePhone, person.HomePhone);
            }
            if (originalPerson.DateOfBirth != person.DateOfBirth) {
                // Dates are compared as values but logged with ToShortDateString, so the text
                // depends on the current culture.
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Date of Birth", originalPerson.DateOfBirth.ToShortDateString(), person.DateOfBirth.ToShortDateString());
            }
            if (originalPerson.Sex != person.Sex) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "Sex", originalPerson.Sex, person.Sex);
            }
            if (originalPerson.Ssn != person.Ssn) {
                AuditLog.Context[Session.SessionId].Person.PHIFieldAccessed(person.PersonId, name, "SSN", originalPerson.Ssn, person.Ssn);
            }
        }

        /// <summary>
        /// Rereads the person with the caller's transaction id so the comparison can see
        /// uncommitted writes from that transaction, runs the safety check, and returns the reread
        /// copy.
        /// </summary>
        private Person PerformPatientSafetyComparison(Person cachedPerson, Guid transactionId) {
            Person personFromDb;

            using (var demoDal = CreateService<IPersonDataAccess>())
            {
                personFromDb = demoDal.Get(cachedPerson.PersonId, transactionId);
            }

            PatientSafetyCheck.Check(cachedPerson, personFromDb);
            return personFromDb;
        }

        /// <summary>
        /// Get returns charts keyed by practice; the entry for the given practice id is compared
        /// with the one built in memory.
        /// </summary>
        private void PerformPatientSafetyComparison(GalraNo.Contract.ClinicalChart.Patient cachedPatient, string practiceId, Guid transactionId) {
            GalraNo.Contract.ClinicalChart.Patient chart;

            using (var patientDal = CreateService<IPatientDataAccess>()) {
                chart = patientDal.Get(cachedPatient.PersonId, false, transactionId)[practiceId];
            }

            PatientSafetyCheck.Check(cachedPatient, chart);
        }

        /// <summary>
        /// Builds a lookup request from session ids plus practice preferences, and sends only the
        /// fields each enabled check needs.
        /// </summary>
        private IEnumerable<DuplicateCheckResult> DuplicateCheck(PatientAddRequest patientAddRequest) {
            IEnumerable<DuplicateCheckResult> dupes;
            using (var personLookupDataAccess = CreateService<IPersonLookup>()) {
                DuplicateCheckRequest duplicateCheckRequest = new DuplicateCheckRequest {
                    EnterpriseId = Session.User.EnterpriseId,
                    PracticeId = Session.User.PracticeId
                };

                // Get the data from the Practice Prefence cache
                PracticePreference practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == duplicateCheckRequest.PracticeId);
                // Without a cached preference record for the user's practice, the add cannot
                // proceed and an exception is thrown.
                if (practicePreference is null) {
                    throw new ApplicationException($"PracticePreference record not found for practice id {duplicateCheckRequest.PracticeId}");
                }
                // Last name, sex and date of birth are sent only when the demographic check is
                // enabled.
                duplicateCheckRequest.CheckDupeDemo = practicePreference.Preference<bool>(PracticePreferenceKey.DupeDemoEnabled);
                if (duplicateCheckRequest.CheckDupeDemo) {
                    duplicateCheckRequest.LastName = patientAddRequest.Person.LastName;
                    duplicateCheckRequest.Sex = patientAddRequest.Person.Sex;
                    duplicateCheckRequest.DateOfBirth = patientAddRequest.Person.DateOfBirth;
                }

                duplicateCheckRequest.CheckDupeSsn = practicePreference.Preference<bool>(PracticePreferenceKey.DupeSSNEnabled);
                if (duplicateCheckRequest.CheckDupeSsn) {
                    // The SSN check needs both the preference and a non-empty SSN; for example, a
                    // preference of true with an empty SSN turns the check off, and no SSN is
                    // sent.
                    duplicateCheckRequest.CheckDupeSsn = string.IsNullOrEmpty(patientAddRequest.Person.Ssn) ? false : true;
                }
                if (duplicateCheckRequest.CheckDupeSsn) {
                    duplicateCheckRequest.Ssn = patientAddRequest.Person.Ssn;
                    // When SSN exclusion applies to all, the per-value exclusion preference is not
                    // read.
                    duplicateCheckRequest.ExcludeAllSsn = practicePreference.Preference<bool>(PracticePreferenceKey.DisableDupeSSNOnAll);
                    if (!duplicateCheckRequest.ExcludeAllSsn) {
                        duplicateCheckRequest.ExcludeSsn = practicePreference.Preference<string>(PracticePreferenceKey.ExcludeFromSSNCheck);
                    }
                }

                dupes = personLookupDataAccess.PerformDuplicateCheck(duplicateCheckRequest);
            }
            return dupes;
        }
    }
}
