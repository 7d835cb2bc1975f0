/*
 * Validates a patient medication for electronic prescribing and, when it passes, builds a
 * new-prescription message for a pharmacy and records it for later export. ValidToSend and
 * SendToPharmacy read the database version on each call and use it to pick one of three
 * SureScripts paths: 4.20, 8.1E, or the 106 path for any other version. Each path has its own
 * validator and sender. Validators collect every failing rule as a message string rather than
 * stopping at the first, drawing on the person store, the shared ListCache lists and the
 * medication master. Each sender re-runs its validator, fills a request, writes XML, then adds
 * history, export and audit rows through one Erx data-access service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Pharmacies;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.Erx;
using GalraNo.Erx;
using GalraNo.Erx.Data;
using GalraNo.iFX.Cache;
using GalraNo.DataAccess.Persons;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Core.Logging;

using RenvoVo.Server;

namespace GalraNo.Engine.Erx
{
    /// <summary>
    /// In-process service behind IErxEngine. It declares no fields, so each call reads its state
    /// from ListCache, PreferenceCache, the Session and data-access services made by CreateService.
    /// Calls share nothing except what those caches hold.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class ErxEngine : InProcServiceBase, IErxEngine
    {
        /// <summary>
        /// Reports whether the cached pharmacy list has a row with this id that may receive an
        /// electronic prescription. Because &amp;&amp; binds tighter than ||, the parenthesised
        /// test passes in either of two cases. In the first, the pharmacy is enrolled across today,
        /// is not mail order and is not deleted. In the second, its fax indicator is "y", on its
        /// own. Example: an unenrolled row with RxByFaxInd "Y" still returns true.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsValidDestination(Guid pharmacyId)
        {
            // Indicators are lowered before comparing, so "N" and "n" match alike. The dates are
            // compared with DateTime.Today, which has no time part, so an enroll date of today
            // with a time later than midnight is not yet counted as enrolled.
            var pharmacies = from pl in ListCache.Lists.Pharmacies
                             where pl.PharmacyId == pharmacyId && (pl.SurescriptsEnrollDate <= DateTime.Today &&
                             pl.SurescriptsUnenrollDate >= DateTime.Today && pl.MailOrderInd.ToLower() == "n" && pl.DeleteInd.ToLower() == "n" || pl.RxByFaxInd.ToLower() == "y")
                             select pl;
                            

            // Any ends at the first match; an unknown id, or a row failing both branches, gives
            // false.
            return pharmacies.Any();
        }

        /// <summary>
        /// Same test as IsValidDestination, with one more condition in the enrolled branch:
        /// PharmacyModel must be non-null and contain 'M'. The null test sits before Contains, so
        /// rows without a model fail that branch instead of throwing. The fax branch still stands
        /// alone and passes whatever the model.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsValidDestinationMailOrder(Guid pharmacyId)
        {
            var pharmacies = from pl in ListCache.Lists.Pharmacies
                             where pl.PharmacyId == pharmacyId && (pl.SurescriptsEnrollDate <= DateTime.Today && 
                             pl.SurescriptsUnenrollDate >= DateTime.Today && pl.MailOrderInd.ToLower() == "n" &&
                             pl.PharmacyModel != null && pl.PharmacyModel.Contains('M') && pl.DeleteInd.ToLower() == "n" || pl.RxByFaxInd.ToLower() == "y")
                             select pl;
            return pharmacies.Any();
        }

        /// <summary>
        /// Checks, without sending, whether the medication could be e-prescribed to this
        /// destination by the given provider. The validator is picked by format version. If it
        /// reports nothing, a second gate asks the medication master whether eRx is allowed for the
        /// medication. Succeeded is true only when the final list is empty. SigRequired is only
        /// passed through; the validators use it to decide whether a blank sig is an error.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Result ValidToSend(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            // The version is read from the database on each call, so a schema change shows up on
            // the next call.
            SureScripts.Version version = this.GetSureScriptsFormatVersion();

            Result result = new Result();

            // Only 4.20 and 8.1E are matched by name; every other value, including any new value
            // the helper may return, falls through to the 106 validator.
            if (version == SureScripts.Version._4_20)
            {
                result.Errors = this.ValidatePerSureScriptsVersion420Format(patientMedication, destination, providerId, SigRequired);
            }
            else if (version == SureScripts.Version._8_1E)
            {
                result.Errors = this.ValidatePerSureScriptsVersion81EFormat(patientMedication, destination, providerId, SigRequired);
            }
            else
            {
                result.Errors = this.ValidatePerSureScriptsVersion106Format(patientMedication, destination, providerId, SigRequired);
            }

            // The med-master gate runs only when format validation found nothing, so a medication
            // failing both reports only its format errors.
            if (!result.Errors.Any())
            {
                // Prevent sending medication if ERX_ALLOWED_IND is false in med master.
                var da = CreateService<IApplicationInfoDataAccess>();
                using (da as IDisposable)
                {
                    var currentVersion = new Version(da.GetDbVersion());
                    if (currentVersion.CompareTo(new Version("5.7.0.0")) >= 0)
                    {
                        // The med-master service is disposed at the end of its using block. As
                        // with each "using (x as IDisposable)" here, nothing is disposed if the
                        // service does not implement IDisposable, because using on a null
                        // reference does nothing.
                        var mda = CreateService<IMedicationMasterDataAccess>();
                        using (mda as IDisposable)
                        {
                            // Prevent medication from being sent if ERX_ALLOWED_IND is false in the med-master.
                            if (!mda.IsErxAllowed(patientMedication.MedIdFromPatientMedication))
                            {
                                // A new one-item list replaces the validator's result, which is
                                // always empty when this branch runs, so no earlier message is
                                // dropped.
                                result.Errors = new List<string>()
                                {
                                    Resources.ERX_NOT_ALLOWED
                                };
                            }
                        }
                    }
                }
            }

            result.Succeeded = !result.Errors.Any();

            return result;
        }

        /// <summary>
        /// Sends one medication to a pharmacy in the format matching the database version, with the
        /// same three-way split as ValidToSend. Each sender re-validates and returns the errors
        /// without sending, so callers need not call ValidToSend first. This path runs only the
        /// format validator, not the med-master eRx gate that ValidToSend adds. Rows that vanish
        /// between validation and building the request raise exceptions rather than errors.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Result SendToPharmacy(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            SureScripts.Version version = this.GetSureScriptsFormatVersion();

            // Every branch below assigns result, so the null start value never reaches the caller.
            Result result = null;

            if (version == SureScripts.Version._4_20)
            {
                result = this.SendToPharmacyPerSureScriptsVersion420Format(patientMedication, destination, providerId, SigRequired);
            }
            else if (version == SureScripts.Version._8_1E)
            {
                result = this.SendToPharmacyPerSureScriptsVersion81EFormat(patientMedication, destination, providerId, SigRequired);
            }
            else
            {
                result = this.SendToPharmacyPerSureScriptsVersion106Format(patientMedication, destination, providerId, SigRequired);
            }

            return result;
        }

        /// <summary>
        /// Collects every rule violation for the 4.20 format as display strings; an empty list
        /// means the medication may be sent. It never returns early. Each section appends its own
        /// messages, so one call can report many problems: patient, eRx prescriber and supervisor,
        /// general prescriber row, medication fields, DEA limit, dates and pharmacy. The person
        /// comes from the database; prescriber, supervisor and pharmacy rows come from ListCache.
        /// </summary>
        private IEnumerable<string> ValidatePerSureScriptsVersion420Format(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            List<string> validationErrors = new List<string>();

            // get person.
            GalraNo.Contract.Persons.Person person = null;
            // The person is fetched by the medication's PersonId, with Guid.Empty as the second
            // argument, and the service is released right after.
            IPersonDataAccess pda = CreateService<IPersonDataAccess>();
            using (pda as IDisposable)
            {
                person = pda.Get(patientMedication.PersonId, Guid.Empty);
            }

            // A missing person adds one error and skips every patient field check, so none of them
            // touches a null person.
            if (person == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PERSON_NOT_FOUND, patientMedication.PersonId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                // Each name is either required or capped at 35 characters, never both, because of
                // the else-if. An empty name reports only "required". Example: a 36-character
                // first name adds PATIENT_FIRST_TOO_LONG with 36 as its format argument.
                if (string.IsNullOrEmpty(person.FirstName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.FirstName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_TOO_LONG, person.FirstName.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(person.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.LastName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_TOO_LONG, person.LastName.Length);
                    validationErrors.Add(sb.ToString());
                }
                // Sex only has to be non-empty here; the 106 sender later maps only M and F.
                if (string.IsNullOrEmpty(person.Sex))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_GENDER_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // A DateOfBirth equal to DateTime.MinValue, the default of an unfilled DateTime,
                // counts as unset.
                if (System.DateTime.Equals(person.DateOfBirth, DateTime.MinValue))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_DOB_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // The patient address is optional; only a non-null line longer than 35 characters
                // is rejected.
                if (person.AddressLine1 != null && person.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_ADDRESS_TOO_LONG, person.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.ErxProvider> erxProviders = null;

            // The eRx row must match both the providerId argument and the medication's practice,
            // so enrollment in another practice does not count. The query is deferred, so Count
            // and First below each scan the cached list again.
            erxProviders = from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId
                           select p;

            if (erxProviders.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, patientMedication.ProviderId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                // When several rows match, only the first in cache order is checked.
                var erxProvider = erxProviders.First();
                
                if (string.IsNullOrEmpty(erxProvider.SpiNbr))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_SPI_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // Phone and fax are alternatives; the error appears only when both are empty.
                if(string.IsNullOrEmpty(erxProvider.Phone) && string.IsNullOrEmpty(erxProvider.Fax))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_PHONE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // Both dates are rebuilt from their date parts, so time of day is ignored.
                // Enrollment must start today or earlier and end today or later. Example: an
                // unenroll date of yesterday fails, one of today passes. Breaking either bound
                // adds a single message.
                if (new DateTime(erxProvider.EnrollDate.Year, erxProvider.EnrollDate.Month, erxProvider.EnrollDate.Day) > DateTime.Today ||
                    new DateTime(erxProvider.UnenrollDate.Year, erxProvider.UnenrollDate.Month, erxProvider.UnenrollDate.Day) < DateTime.Today)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_NOT_ENROLLED);
                    validationErrors.Add(sb.ToString());
                }
                // Bit 0 of the service level must be set; higher bits are ignored. Example: level
                // 7 (binary 111) passes, while level 6 (binary 110) fails and its value is placed
                // in the message.
                if ((erxProvider.SureScriptsServiceLevel & 1) == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_CANNOT_ERX, erxProvider.SureScriptsServiceLevel);
                    validationErrors.Add(sb.ToString());
                }

                // validate supervisor data if needed.
                if (erxProvider.RequireSupervisorInd)
                {
                    // When the eRx row requires a supervisor, an empty supervising id is its own
                    // error and no lookup is tried.
                    if (erxProvider.SupervisingProviderId == Guid.Empty)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat(Resources.SUPERVISOR_REQUIRED);
                        validationErrors.Add(sb.ToString());
                    }
                    else
                    {
                        // Each of the three queries looks for the supervisor with one non-empty
                        // identifier in one list: an NPI in Providers, a DEA number in
                        // ProviderPractices, an SPI in ErxProviders. None of them filters by
                        // practice.
                        var spOne =
                            from p in ListCache.Lists.Providers
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.NationalProviderId)
                            select p;

                        var spTwo =
                            from p in ListCache.Lists.ProviderPractices
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.DeaNumber)
                            select p;

                        var spThree =
                            from p in ListCache.Lists.ErxProviders
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.SpiNbr)
                            select p;

                        // DefaultIfEmpty().First() gives null instead of throwing when a list has
                        // no match, so each variable is either the first match or null.
                        var supervisorOne = spOne.DefaultIfEmpty().First();
                        var supervisorTwo = spTwo.DefaultIfEmpty().First();
                        var supervisorThree = spThree.DefaultIfEmpty().First();

                        // The supervisor passes if any one of the three identifiers exists; the
                        // error fires only when all three lookups are null. The sender later
                        // applies a stricter join, so a supervisor accepted here can still be
                        // rejected at send time.
                        if (supervisorThree == null && supervisorTwo == null && supervisorOne == null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat(Resources.SUPERVISOR_NOT_VALID);
                            validationErrors.Add(sb.ToString());
                        }
                    }
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.Provider> providers = null;

            // This second prescriber check uses the general Providers list and is independent of
            // the eRx lookup above. A provider absent from both lists therefore gets
            // PRESCRIBER_NOT_FOUND twice.
            providers = from p in ListCache.Lists.Providers
                        where p.ProviderId == providerId
                        select p;

            if (providers == null || providers.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, providerId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                // As with the eRx row, only the first match is checked if the cache holds
                // duplicates.
                var provider = providers.First();

                // Last name, address line, city, state and zip are each required. The address line
                // is also capped at 35 characters, which is reported only when a line is present.
                if (string.IsNullOrEmpty(provider.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.AddressLine1))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (provider.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_TOO_LONG, provider.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.City))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_CITY_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.State))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_STATE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.ZipCode))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_ZIP_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }

            // validate medication data.
            if (string.IsNullOrEmpty(patientMedication.MedicationName))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_NAME_REQUIRED);
                validationErrors.Add(sb.ToString());
            }
            // Refills is a string. Empty or null reports "required"; more than three characters
            // reports the max-length error. So "999" passes and "1000" fails. The null guard on
            // the length test means a null value gets only the first error.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_REFILLS_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RXRefills != null && patientMedication.RXRefills.Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.REFILLS_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            // SigDescription and RxSpecialInstruction are read without null checks, so callers
            // must supply at least empty strings. The sig is capped at 140 characters, special
            // instructions at 210.
            if (patientMedication.SigDescription.Length > 140)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_TOO_LONG, patientMedication.SigDescription.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // A blank sig is an error only when the caller asked for a sig and the medication is
            // not flagged PRN; PRN medications may go out with no sig.
            if (patientMedication.SigDescription.Length == 0)
            {
                if (SigRequired && !patientMedication.PRNIndicator)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.SIG_IS_BLANK, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            // The sig must be one line; a '\n' anywhere adds SIG_CONTAINS_NEWLINE.
            if (patientMedication.SigDescription.Contains("\n"))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_CONTAINS_NEWLINE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RxSpecialInstruction.Length > 210)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.INSTRUCTIONS_TOO_LONG, patientMedication.RxSpecialInstruction.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // COL-2813: Advanced Tab - 'QS' is NOT supported for logic calculation and required for valid quantity.
            decimal i;
            // "QS" is rejected by an exact, case-sensitive match, and any other value must parse
            // as a decimal under the current culture. An empty quantity fails TryParse, so it gets
            // QUANTITY_NON_NUMERIC as well as QUANTITY_NOT_SET below. Example: "30" passes, "30
            // tabs" fails.
            if (patientMedication.RXQuantity.Equals("QS") || !decimal.TryParse(patientMedication.RXQuantity, out i))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NON_NUMERIC, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }
            if (patientMedication.RXQuantity.Length == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NOT_SET, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // The cap counts characters of the raw string, so a 16-character value fails even when
            // it parses.
            if (patientMedication.RXQuantity.Length > 15)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_MAX_LENGTH, patientMedication.BrandName, 15);
                validationErrors.Add(sb.ToString());
            }

            // Get the number of days.
            int numberOfDays = 0;

            // Days are counted inclusively, and only when both dates are set. Example: a start on
            // the 1st and a stop on the 10th of one month give a difference of 9, plus 1, so 10.
            // With either date at MinValue the count stays 0.
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime endingDateDateOnly = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime startingDateDateOnly = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);

                numberOfDays = (endingDateDateOnly - startingDateDateOnly).Days + 1;
            }

            // The limit counts the characters of the day count as text. So 999 passes and 1000
            // fails, and a minus sign counts as a character.
            if (numberOfDays.ToString().Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.DURATION_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            // If med is prescribed elsewhere, this is not allowed.
            if (patientMedication.IsPrescribedElse)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBED_ELSEWHERE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // Validate against the "DEA Prescribing Limitation".
            this.ValidateDEALimit(patientMedication, validationErrors);

            // Check for inactive medication.
            // If the end date is not a min value, and the end date is in the past...
            if (patientMedication.StopDate != DateTime.MinValue)
            {
                // DateTime.Today has no time part while StopDate may have one. A stop date of
                // today at any hour is still active. Only stop dates from yesterday or earlier, by
                // calendar day, are reported.
                if (DateTime.Today > patientMedication.StopDate)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.MEDICATION_IS_NOT_ACTIVE, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            // Check that the written date is present and not the min value.
            if (patientMedication.CreatedWhen == DateTime.MinValue)
            {
                // CreatedWhen serves as the written date; the 106 path later sends it as
                // WrittenDate, and MinValue counts as missing.
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_WRITTEN_DATE_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // validate pharmacy destination data.
            if (destination != null)
            {
                // A null destination skips all pharmacy checks, so validation alone does not
                // require a pharmacy. The destination rule is the same cached-list test that
                // IsValidDestination gives to outside callers.
                if (!this.IsValidDestination(destination.PharmacyId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NOT_SUPPORTED, destination.Name);
                    validationErrors.Add(sb.ToString());
                }

                // The NCPDP id and store name are checked even after IsValidDestination failed, so
                // one bad pharmacy can add up to three messages.
                if (string.IsNullOrEmpty(destination.NcpdpId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NCPDPID_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(destination.Name))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_STORE_NAME_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }

            // The list is returned as IEnumerable; callers test it with Any and may enumerate it
            // more than once.
            return validationErrors;
        }

        /// <summary>
        /// Applies the same rules, limits and messages as the 4.20 validator, in the same order. It
        /// is called from ValidToSend's 8.1E branch and from the 8.1E sender, so a rule change here
        /// affects only that format.
        /// </summary>
        private IEnumerable<string> ValidatePerSureScriptsVersion81EFormat(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            List<string> validationErrors = new List<string>();

            // get person.
            GalraNo.Contract.Persons.Person person = null;
            IPersonDataAccess pda = CreateService<IPersonDataAccess>();
            using (pda as IDisposable)
            {
                // The person is read here and read again by the 8.1E sender. A person removed
                // between the two reads shows up there as an exception, not as a validation error.
                person = pda.Get(patientMedication.PersonId, Guid.Empty);
            }

            if (person == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PERSON_NOT_FOUND, patientMedication.PersonId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                if (string.IsNullOrEmpty(person.FirstName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.FirstName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_TOO_LONG, person.FirstName.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(person.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.LastName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_TOO_LONG, person.LastName.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(person.Sex))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_GENDER_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (System.DateTime.Equals(person.DateOfBirth, DateTime.MinValue))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_DOB_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (person.AddressLine1 != null && person.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_ADDRESS_TOO_LONG, person.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.ErxProvider> erxProviders = null;

            erxProviders = from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId
                           select p;

            // With no eRx enrollment for this provider in the medication's practice, the SPI,
            // phone, enrollment, service-level and supervisor checks are all skipped.
            if (erxProviders.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, patientMedication.ProviderId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                var erxProvider = erxProviders.First();

                if (string.IsNullOrEmpty(erxProvider.SpiNbr))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_SPI_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(erxProvider.Phone) && string.IsNullOrEmpty(erxProvider.Fax))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_PHONE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // Example: an enrollment starting tomorrow fails even if unenrollment is years
                // away. The bounds are joined with ||, so breaking one or both adds one
                // PRESCRIBER_NOT_ENROLLED.
                if (new DateTime(erxProvider.EnrollDate.Year, erxProvider.EnrollDate.Month, erxProvider.EnrollDate.Day) > DateTime.Today ||
                    new DateTime(erxProvider.UnenrollDate.Year, erxProvider.UnenrollDate.Month, erxProvider.UnenrollDate.Day) < DateTime.Today)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_NOT_ENROLLED);
                    validationErrors.Add(sb.ToString());
                }
                // Only the lowest bit is tested: levels 1, 3 and 5 pass; 0, 2 and 4 fail.
                if ((erxProvider.SureScriptsServiceLevel & 1) == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_CANNOT_ERX, erxProvider.SureScriptsServiceLevel);
                    validationErrors.Add(sb.ToString());
                }

                // validate supervisor data if needed.
                if (erxProvider.RequireSupervisorInd)
                {
                    // Requiring a supervisor without naming one stops here, before any of the
                    // three lookups.
                    if (erxProvider.SupervisingProviderId == Guid.Empty)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat(Resources.SUPERVISOR_REQUIRED);
                        validationErrors.Add(sb.ToString());
                    }
                    else
                    {
                        var spOne =
                            from p in ListCache.Lists.Providers
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.NationalProviderId)
                            select p;

                        var spTwo =
                            from p in ListCache.Lists.ProviderPractices
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.DeaNumber)
                            select p;

                        var spThree =
                            from p in ListCache.Lists.ErxProviders
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.SpiNbr)
                            select p;

                        // If the supervisor appears in several rows of one list, only whether the
                        // first exists matters.
                        var supervisorOne = spOne.DefaultIfEmpty().First();
                        var supervisorTwo = spTwo.DefaultIfEmpty().First();
                        var supervisorThree = spThree.DefaultIfEmpty().First();

                        if (supervisorThree == null && supervisorTwo == null && supervisorOne == null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat(Resources.SUPERVISOR_NOT_VALID);
                            validationErrors.Add(sb.ToString());
                        }
                    }
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.Provider> providers = null;

            // Like the 4.20 path, this general Providers lookup runs whether or not the eRx row
            // was found.
            providers = from p in ListCache.Lists.Providers
                        where p.ProviderId == providerId
                        select p;

            if (providers == null || providers.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, providerId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                var provider = providers.First();

                // Only the first Providers row with this id is checked when duplicates exist.
                if (string.IsNullOrEmpty(provider.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.AddressLine1))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (provider.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_TOO_LONG, provider.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.City))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_CITY_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.State))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_STATE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.ZipCode))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_ZIP_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }

            // validate medication data.
            if (string.IsNullOrEmpty(patientMedication.MedicationName))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_NAME_REQUIRED);
                validationErrors.Add(sb.ToString());
            }
            // Null and empty refills both give "required"; the length rule below runs only for a
            // non-null value.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_REFILLS_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RXRefills != null && patientMedication.RXRefills.Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.REFILLS_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.SigDescription.Length > 140)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_TOO_LONG, patientMedication.SigDescription.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // The blank-sig rule depends on both the SigRequired argument and PRNIndicator; with
            // SigRequired false any blank sig passes.
            if (patientMedication.SigDescription.Length == 0)
            {
                if (SigRequired && !patientMedication.PRNIndicator)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.SIG_IS_BLANK, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            if (patientMedication.SigDescription.Contains("\n"))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_CONTAINS_NEWLINE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RxSpecialInstruction.Length > 210)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.INSTRUCTIONS_TOO_LONG, patientMedication.RxSpecialInstruction.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // COL-2813: Advanced Tab - 'QS' is NOT supported for logic calculation and required for valid quantity.
            decimal i;
            // The decimal parsed into i is discarded in this format, so 8.1E accepts a quantity of
            // zero, which the 106 validator rejects.
            if (patientMedication.RXQuantity.Equals("QS") || !decimal.TryParse(patientMedication.RXQuantity, out i))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NON_NUMERIC, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }
            if (patientMedication.RXQuantity.Length == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NOT_SET, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RXQuantity.Length > 15)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_MAX_LENGTH, patientMedication.BrandName, 15);
                validationErrors.Add(sb.ToString());
            }

            // Get the number of days.
            int numberOfDays = 0;

            // Hours and minutes are dropped before subtracting. A start late one evening and a
            // stop early the next morning still count as 2 days.
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime endingDateDateOnly = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime startingDateDateOnly = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);

                numberOfDays = (endingDateDateOnly - startingDateDateOnly).Days + 1;
            }

            // A stop date before the start gives zero or a negative count. Example: -99 has three
            // characters and passes, while -100 has four and fails.
            if (numberOfDays.ToString().Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.DURATION_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            // If med is prescribed elsewhere, this is not allowed.
            if (patientMedication.IsPrescribedElse)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBED_ELSEWHERE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // Validate against the "DEA Prescribing Limitation".
            this.ValidateDEALimit(patientMedication, validationErrors);

            // Check for inactive medication.
            // If the end date is not a min value, and the end date is in the past...
            if (patientMedication.StopDate != DateTime.MinValue)
            {
                // A stop date left at MinValue means open-ended and never marks the medication
                // inactive.
                if (DateTime.Today > patientMedication.StopDate)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.MEDICATION_IS_NOT_ACTIVE, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            // Check that the written date is present and not the min value.
            if (patientMedication.CreatedWhen == DateTime.MinValue)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_WRITTEN_DATE_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // validate pharmacy destination data.
            if (destination != null)
            {
                // The pharmacy is judged by its cached row, looked up by id. The NCPDP id and name
                // checks below read the object passed in, which may differ from the cache.
                if (!this.IsValidDestination(destination.PharmacyId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NOT_SUPPORTED, destination.Name);
                    validationErrors.Add(sb.ToString());
                }

                if (string.IsNullOrEmpty(destination.NcpdpId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NCPDPID_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(destination.Name))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_STORE_NAME_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }



            // Same list contract as the 4.20 validator; an empty list means sendable.
            return validationErrors;
        }

        /// <summary>
        /// Applies the 4.20 rules plus one more: a quantity that parses as zero adds
        /// QUANTITY_MUST_NOT_BE_ZERO. ValidToSend and the 106 sender use it whenever the version is
        /// neither 4.20 nor 8.1E.
        /// </summary>
        private IEnumerable<string> ValidatePerSureScriptsVersion106Format(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            List<string> validationErrors = new List<string>();

            // get person.
            GalraNo.Contract.Persons.Person person = null;
            IPersonDataAccess pda = CreateService<IPersonDataAccess>();
            using (pda as IDisposable)
            {
                // The 106 sender reads this person again and copies address, phones, ids, name,
                // birth date and sex from that second read.
                person = pda.Get(patientMedication.PersonId, Guid.Empty);
            }

            if (person == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PERSON_NOT_FOUND, patientMedication.PersonId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                if (string.IsNullOrEmpty(person.FirstName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.FirstName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_FIRST_TOO_LONG, person.FirstName.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(person.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (person.LastName.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_LAST_TOO_LONG, person.LastName.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(person.Sex))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_GENDER_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (System.DateTime.Equals(person.DateOfBirth, DateTime.MinValue))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_DOB_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (person.AddressLine1 != null && person.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PATIENT_ADDRESS_TOO_LONG, person.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.ErxProvider> erxProviders = null;

            erxProviders = from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId
                           select p;

            // A provider with no eRx row for the medication's practice gets this one message and
            // none of the enrollment or supervisor checks.
            if (erxProviders.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, patientMedication.ProviderId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                var erxProvider = erxProviders.First();

                if (string.IsNullOrEmpty(erxProvider.SpiNbr))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_SPI_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(erxProvider.Phone) && string.IsNullOrEmpty(erxProvider.Fax))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_PHONE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                // Enrollment is judged by calendar day on both ends, the same as the other
                // formats.
                if (new DateTime(erxProvider.EnrollDate.Year, erxProvider.EnrollDate.Month, erxProvider.EnrollDate.Day) > DateTime.Today ||
                    new DateTime(erxProvider.UnenrollDate.Year, erxProvider.UnenrollDate.Month, erxProvider.UnenrollDate.Day) < DateTime.Today)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_NOT_ENROLLED);
                    validationErrors.Add(sb.ToString());
                }
                if ((erxProvider.SureScriptsServiceLevel & 1) == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_CANNOT_ERX, erxProvider.SureScriptsServiceLevel);
                    validationErrors.Add(sb.ToString());
                }

                // validate supervisor data if needed.
                if (erxProvider.RequireSupervisorInd)
                {

                    // The supervisor rules only run when RequireSupervisorInd is set; an empty
                    // supervising id ends them with SUPERVISOR_REQUIRED.
                    if (erxProvider.SupervisingProviderId == Guid.Empty)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat(Resources.SUPERVISOR_REQUIRED);
                        validationErrors.Add(sb.ToString());
                    }
                    else
                    {
                        var spOne =
                            from p in ListCache.Lists.Providers
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.NationalProviderId)
                            select p;

                        var spTwo =
                            from p in ListCache.Lists.ProviderPractices
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.DeaNumber)
                            select p;

                        var spThree =
                            from p in ListCache.Lists.ErxProviders
                            where p.ProviderId == erxProvider.SupervisingProviderId && !string.IsNullOrEmpty(p.SpiNbr)
                            select p;

                        // Each supervisor variable is the first match or null; only all three
                        // being null is an error.
                        var supervisorOne = spOne.DefaultIfEmpty().First();
                        var supervisorTwo = spTwo.DefaultIfEmpty().First();
                        var supervisorThree = spThree.DefaultIfEmpty().First();

                        if (supervisorThree == null && supervisorTwo == null && supervisorOne == null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat(Resources.SUPERVISOR_NOT_VALID);
                            validationErrors.Add(sb.ToString());
                        }
                    }
                }
            }

            // test for valid provider data.
            IEnumerable<GalraNo.iFX.Cache.Provider> providers = null;

            // The general Providers row checked here supplies the email, NPI, degree and license
            // fields the 106 sender copies into the request.
            providers = from p in ListCache.Lists.Providers
                        where p.ProviderId == providerId
                        select p;

            if (providers == null || providers.Count() == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, providerId);
                validationErrors.Add(sb.ToString());
            }
            else
            {
                var provider = providers.First();

                if (string.IsNullOrEmpty(provider.LastName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_LAST_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.AddressLine1))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                else if (provider.AddressLine1.Length > 35)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_TOO_LONG, provider.AddressLine1.Length);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.City))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_CITY_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.State))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_STATE_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(provider.ZipCode))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PRESCRIBER_ADDRESS_ZIP_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }

            // validate medication data.
            if (string.IsNullOrEmpty(patientMedication.MedicationName))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_NAME_REQUIRED);
                validationErrors.Add(sb.ToString());
            }
            // Refills may be empty here but, if validation is skipped, SetMedication would send
            // "0" in its place.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_REFILLS_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RXRefills != null && patientMedication.RXRefills.Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.REFILLS_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            // The sig limits match the other formats: at most 140 characters, not blank unless PRN
            // or not required, and no newline.
            if (patientMedication.SigDescription.Length > 140)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_TOO_LONG, patientMedication.SigDescription.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.SigDescription.Length == 0)
            {
                if (SigRequired && !patientMedication.PRNIndicator)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.SIG_IS_BLANK, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            if (patientMedication.SigDescription.Contains("\n"))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.SIG_CONTAINS_NEWLINE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            if (patientMedication.RxSpecialInstruction.Length > 210)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.INSTRUCTIONS_TOO_LONG, patientMedication.RxSpecialInstruction.Length, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // COL-2813: Advanced Tab - 'QS' is NOT supported for logic calculation and required for valid quantity.
            decimal i;
            // Example: "QS" fails the exact match, "qs" fails parsing, "2.5" passes both. The same
            // variable i is reused by the zero check below.
            if (patientMedication.RXQuantity.Equals("QS") || !decimal.TryParse(patientMedication.RXQuantity, out i))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NON_NUMERIC, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }
            if (patientMedication.RXQuantity.Length == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_NOT_SET, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // The quantity is parsed again. "0", "0.00" and "-0" all equal decimal zero and fail.
            // Values that do not parse, "QS" included, were already reported and skip this check.
            if (decimal.TryParse(patientMedication.RXQuantity, out i) && i == new Decimal(0))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_MUST_NOT_BE_ZERO, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // A quantity can break several rules at once; for example, a 16-digit zero reports
            // both zero and length errors.
            if (patientMedication.RXQuantity.Length > 15)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.QUANTITY_MAX_LENGTH, patientMedication.BrandName, 15);
                validationErrors.Add(sb.ToString());
            }

            // Get the number of days.
            int numberOfDays = 0;

            // The same inclusive day count is computed again in SetMedication and sent as
            // DaysSupplied, so the two must agree.
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime endingDateDateOnly = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime startingDateDateOnly = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);

                numberOfDays = (endingDateDateOnly - startingDateDateOnly).Days + 1;
            }

            if (numberOfDays.ToString().Length > 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.DURATION_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(sb.ToString());
            }

            // If med is prescribed elsewhere, this is not allowed.
            if (patientMedication.IsPrescribedElse)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.PRESCRIBED_ELSEWHERE, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // Validate against the "DEA Prescribing Limitation".
            this.ValidateDEALimit(patientMedication, validationErrors);

            // Check for inactive medication.
            // If the end date is not a min value, and the end date is in the past...
            if (patientMedication.StopDate != DateTime.MinValue)
            {
                // Only stop dates strictly before today, by calendar day, make the medication
                // inactive.
                if (DateTime.Today > patientMedication.StopDate)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.MEDICATION_IS_NOT_ACTIVE, patientMedication.BrandName);
                    validationErrors.Add(sb.ToString());
                }
            }

            // Check that the written date is present and not the min value.
            if (patientMedication.CreatedWhen == DateTime.MinValue)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.MEDICATION_WRITTEN_DATE_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(sb.ToString());
            }

            // validate pharmacy destination data.
            if (destination != null)
            {
                // The pharmacy rule is shared with the other formats through IsValidDestination.
                if (!this.IsValidDestination(destination.PharmacyId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NOT_SUPPORTED, destination.Name);
                    validationErrors.Add(sb.ToString());
                }

                if (string.IsNullOrEmpty(destination.NcpdpId))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_NCPDPID_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
                if (string.IsNullOrEmpty(destination.Name))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Resources.PHARMACY_STORE_NAME_REQUIRED);
                    validationErrors.Add(sb.ToString());
                }
            }

            // Returned as the List built above, typed as IEnumerable.
            return validationErrors;
        }

        /// <summary>
        /// Adds at most one message when the medication's DEA schedule is outside what the
        /// universal prescribing-limit preference allows. Only 0 and 2 to 5 are accepted; 1,
        /// negatives and values above 5 add ERX_DEA_LIMIT_OUT_OF_RANGE and return. A value of 2
        /// skips the medication lookup, so no schedule is rejected. Otherwise the schedule comes
        /// from the med master by NDC, and a missing row adds ERX_DEA_LIMIT_NOT_CHECKED and is
        /// logged without throwing.
        /// </summary>
        private void ValidateDEALimit(PatientMedication patientMedication, List<string> validationErrors)
        {
            int erxMaxAllowedSchedule = PreferenceHelper.GetUniversalPreference<int>(0, UniversalPreferenceKey.EPSPrescribingDEALimit);
            // Example: a stored 1 or 7 stops here, and the message shows the stored value.
            if (erxMaxAllowedSchedule == 1 || erxMaxAllowedSchedule > 5 || erxMaxAllowedSchedule < 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(Resources.ERX_DEA_LIMIT_OUT_OF_RANGE, erxMaxAllowedSchedule);
                validationErrors.Add(sb.ToString());
                return;
            }

            // Based off the documentation the preference means.
            // Install Default:  0 -> All Controlled substances with Drug code "ER" can be prescribed.
            // 2 -> Excludes all non-controlled substances (equivalent to option 5).
            // 3 -> Schedule III to Schedule V substances that are Drug Code "ER" can be prescribed.
            // 4 -> Schedule IV to Schedule V substances that are Drug Code "ER" can be prescribed.
            // 5 -> Schedule V substances that are Drug Code "ER" can be prescribed only.
            // In code below the following apply:
            // 0 is the same as 1
            // 1 is the same as 6
            // So the extra step to move 0 to 6 makes a cleaner comparison below.
            if (erxMaxAllowedSchedule == 0)
            {
                // The internal 6 lies above every schedule number (1 to 5), so the comparisons
                // below can treat "no controlled substances allowed" as the highest limit.
                erxMaxAllowedSchedule = 6;
            }

            // Unless the preference indicates that only non-controlled medications are allowed.
            if (erxMaxAllowedSchedule != 2)
            {
                // The med master is read only for limits 0 (now 6) and 3 to 5.
                IMedicationMasterDataAccess mda = CreateService<IMedicationMasterDataAccess>();
                using (mda as IDisposable)
                {
                    var medMaster = mda.GetMedicationByNdcId(patientMedication.NDC_ID);

                    if(medMaster != null)
                    {
                        // DeaId is converted with Convert.ToInt32, so it must hold a plain
                        // integer; null or empty means non-controlled and becomes 0 here, then 6
                        // below.
                        int drugSchedule = string.IsNullOrEmpty(medMaster.DeaId) ? 0 : Convert.ToInt32(medMaster.DeaId);
                        bool medExceedsLimit = false;

                        // The braced block after this line is not governed by the if; it runs for
                        // every drug. Worked cases: limit 3 with schedule 2 gives 3 > 2, exceeded;
                        // limit 3 with schedule 4 passes; limit 0 (now 6) with schedule 5 is
                        // exceeded by the first test; limit 0 with a non-controlled drug (6)
                        // passes both.
                        if (drugSchedule == 0) drugSchedule = 6;
                        {
                            if (erxMaxAllowedSchedule == 6 && drugSchedule != 6)
                            {
                                medExceedsLimit = true;
                            }
                            else if (erxMaxAllowedSchedule > drugSchedule)
                            {
                                medExceedsLimit = true;
                            }
                        }        

                        if (medExceedsLimit)
                        {
                            StringBuilder sb = new StringBuilder();
                            // The message shows the limit as stored, turning the internal 6 back
                            // into 0, together with the drug's schedule.
                            sb.AppendFormat(Resources.ERX_DEA_LIMIT_EXCEEDED, patientMedication.BrandName, drugSchedule, erxMaxAllowedSchedule == 6 ? 0 : erxMaxAllowedSchedule);
                            validationErrors.Add(sb.ToString());
                        }
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat(Resources.ERX_DEA_LIMIT_NOT_CHECKED, patientMedication.BrandName, patientMedication.NDC_ID);
                        validationErrors.Add(sb.ToString());
                        // The NDC is logged while validation carries on; the caller sees the same
                        // fact as a message in the list.
                        Logger.Error(String.Format("unable to validate dea limit for ndc ({0})", patientMedication.NDC_ID));
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs the 4.20 validator and returns its errors unchanged if there are any. Otherwise
        /// it fills a 4.20 NewRxRequest in a fixed order: substitution and flags, patient,
        /// prescriber, agent, supervisor, pharmacy, medication, then transaction ids. The
        /// prescriber's eRx, practice and provider rows must all exist or it throws. It then writes
        /// XML and, when writing reports success, records history, export and audit rows under one
        /// message id.
        /// </summary>
        private Result SendToPharmacyPerSureScriptsVersion420Format(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            Result result = new Result()
            {
                Errors = this.ValidatePerSureScriptsVersion420Format(patientMedication, destination, providerId, SigRequired)
            };
            result.Succeeded = !result.Errors.Any();

            // if item is not valid, bail out.
            if (!result.Succeeded)
            {
                return result;
            }

            // create empty error list.
            List<string> errors = new List<string>();
            GalraNo.Engine.Erx.SureScripts._4_20.NewRxRequest rxRequest = new GalraNo.Engine.Erx.SureScripts._4_20.NewRxRequest();
            
            // set the substitution preference here.
            PracticePreference preference =
                PreferenceCache.Groups.Practice
                .Where(p => p.PracticeId == Session.PracticeId)
                .DefaultIfEmpty()
                .First();
            // Generic substitution is requested only when the session's practice has
            // DefaultMedsToGeneric on and the medication is neither already generic nor
            // dispense-as-written. The practice comes from the Session, not from the medication,
            // and a practice with no preference row leaves it off.
            if (preference != null && preference.Preference<bool>(PracticePreferenceKey.DefaultMedsToGeneric) && !patientMedication.IsGenericSelected && !patientMedication.DispenseAsWritten)
            {
                rxRequest.SubstituteGenericForBrand = true;
            }

            // InternalPharmacy takes a universal boolean preference, read with a default of false;
            // Stat is always false on this path.
            rxRequest.InternalPharmacy = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EPSSendPatientSsn);
            rxRequest.Stat = false;

            // set patient data.
            IPersonDataAccess pda2 = CreateService<IPersonDataAccess>();
            using (pda2 as IDisposable)
            {
                var person = pda2.Get(patientMedication.PersonId, Guid.Empty);

                // Validation already looked this person up, so null here means the row vanished
                // between the two reads. It is thrown, not returned as an error.
                if (person == null)
                {
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), person ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.PersonId));
                }

                rxRequest.SetPatient(person);
            }

            // get prescriber data.
            var prescriber =
                ListCache.Lists.ErxProviders.Where(p => p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId)
                .DefaultIfEmpty()
                .First();

            // The lookup repeats the validator's provider-and-practice filter, so it normally
            // finds a row. Each of the three row checks that follow throws with the medication's
            // UniqueId and the pharmacy id in the text.
            if (prescriber == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), erx provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var enterprise =
                ListCache.Lists.Enterprises.Where(e => e.EnterpriseId == prescriber.EnterpriseId)
                .DefaultIfEmpty()
                .FirstOrDefault();

            var practiceProvider =
                ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == prescriber.ProviderId && p.PracticeId == prescriber.PracticeId)
                .DefaultIfEmpty()
                .First();

            // The practice row is matched on the eRx row's own provider and practice ids.
            if (practiceProvider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), practice provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var provider =
                ListCache.Lists.Providers.Where(p => p.ProviderId == prescriber.ProviderId)
                .DefaultIfEmpty()
                .First();

            if (provider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            // SetPrescriber receives the three prescriber rows only after all three are known to
            // be non-null.
            rxRequest.SetPrescriber(prescriber, practiceProvider, provider);

            // add prescriber agent if allowed.
            IErxDataAccess da = CreateService<IErxDataAccess>();
            using (da as IDisposable)
            {
                // An agent is added whenever the stored relationship for the medication's provider
                // is anything but "SELF", compared ignoring case. The relationship string must not
                // be null, since ToUpper is called on it. The session user must be in the cached
                // user list, or First throws.
                if (!da.GetUserProviderRelationship(patientMedication.ProviderId).ToUpper().Equals("SELF"))
                {
                    var user =
                        ListCache.Lists.Users.Where(p => p.UserId == Session.UserId)
                        .First();

                    rxRequest.SetPrescriberAgent(user);
                }

                // COL 20880:  ERx - Require Supervisor for Controlled Medication.
                if (prescriber.RequireSupervisorInd)
                {
                    // This join is stricter than the validator's supervisor test. The supervisor
                    // must have rows in ProviderPractices, Providers and ErxProviders and belong
                    // to the prescriber's practice. It also needs at least one of DEA, NPI or SPI,
                    // must not require a supervisor itself and must not be deleted. Example: a
                    // supervisor with an NPI but no ErxProviders row passes validation yet fails
                    // here.
                    var spInfo =
                        from pp in ListCache.Lists.ProviderPractices
                        join pm in ListCache.Lists.Providers on pp.ProviderId equals pm.ProviderId
                        join pe in ListCache.Lists.ErxProviders on pp.ProviderId equals pe.ProviderId
                        where pp.ProviderId == prescriber.SupervisingProviderId && pp.PracticeId == prescriber.PracticeId &&
                            (!string.IsNullOrEmpty(pp.DeaNumber) || !string.IsNullOrEmpty(pm.NationalProviderId) || !string.IsNullOrEmpty(pe.SpiNbr)) &&
                            pe.RequireSupervisorInd == false && pm.DeleteInd == false
                        select pp;

                    var supervisor = spInfo.DefaultIfEmpty().First();

                    // This failure is returned, not thrown. The still-empty errors list gets one
                    // message and replaces the validator's empty list, and nothing is written.
                    if (supervisor == null)
                    {
                        errors.Add(Resources.SUPERVISOR_NOT_VALID);
                        result.Errors = errors;
                        result.Succeeded = false;
                        return result;
                    }

                    // The three supervisor rows are read again by the supervisor's provider and
                    // practice. The ErxProviders lookup adds a practice filter the join lacked, so
                    // it can be null, and SetSupervisor receives the values as found.
                    var supervisorProvider =
                        ListCache.Lists.ErxProviders.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingPracticeProvider =
                        ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingProvider =
                        ListCache.Lists.Providers.Where(p => p.ProviderId == supervisor.ProviderId)
                        .DefaultIfEmpty()
                        .First();

                    rxRequest.SetSupervisor(supervisorProvider, supervisingPracticeProvider, supervisingProvider);
                }

                // The pharmacy is taken from the destination object as passed in, not from the
                // cache.
                rxRequest.SetPharmacy(destination);

                // get medication from master using ndc id.
                IMedicationMasterDataAccess mda = CreateService<IMedicationMasterDataAccess>();
                GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = null;
                using (mda as IDisposable)
                {
                    // Validation's DEA check already failed on a missing NDC unless the limit
                    // preference was 2. So this throw is reached only when that lookup was skipped
                    // or the row vanished since.
                    medicationMaster = mda.GetMedicationByNdcId(patientMedication.NDC_ID);
                }

                if (medicationMaster == null)
                {
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), medication ndc ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.NDC_ID));
                }

                // ProviderId, PersonId and PharmacyId set on the request are read back later for
                // the history row.
                rxRequest.SetMedication(patientMedication, medicationMaster);
                rxRequest.ProviderId = providerId;
                rxRequest.PersonId = patientMedication.PersonId;
                rxRequest.PharmacyId = destination.PharmacyId;

                // A fresh GUID becomes the message id. The history, export and audit calls below
                // read it back through rxRequest.Header.MessageId, so all three rows share it.
                rxRequest.SetTransactionData(destination.NcpdpId, prescriber.SpiNbr, Guid.NewGuid(), string.Empty);
                rxRequest.SetIds(patientMedication.EnterpriseId, patientMedication.PracticeId, Session.UserId.ToString());

                // COL-11577 Get ERX Settings
                SureScriptsSettings theSettings = null;
                var sursda = CreateService<ISureScriptsSettingsDataAccess>();
                using (sursda as IDisposable)
                {
                    // The SureScripts settings are loaded on every send and handed to the writer.
                    theSettings = sursda.GetSettings();
                }

                // excute or log reqest...
                GalraNo.Engine.Erx.SureScripts._4_20.NewRxRequestWriter requestWriter
                    = new GalraNo.Engine.Erx.SureScripts._4_20.NewRxRequestWriter(rxRequest.EnrollmentType) {Settings = theSettings};

                // The three records are written only when WriteXML returns true. The returned
                // result carries only the validation and supervisor outcome; WriteXML's return
                // value is not placed in it.
                if (requestWriter.WriteXML(rxRequest))
                {
                    string enrollmentStatus = rxRequest.EnrollmentType.ToString();
                    // The message type is read back from the XML just written, so it matches
                    // whatever the writer produced for this enrollment type.
                    string messageType = new GalraNo.Engine.Erx.SureScripts._4_20.MessageIdentifier(requestWriter.Xml).GetMessageType().ToString();

                    // add to erx history.
                    da.AddToErxHistory(enrollmentStatus, messageType, requestWriter.Xml,
                        rxRequest.Header.MessageId, rxRequest.PharmacyId, rxRequest.ProviderId, rxRequest.PersonId, rxRequest.OrderId);

                    // add to ssme for batch processing.
                    da.AddToSureScriptsMsgExport(requestWriter.Xml, messageType, rxRequest.Header.MessageId, "P");
                    
                    // add to medication audit for dsaved populations.
                    da.AuditSentMedication(patientMedication, destination.PharmacyId, destination.Name, rxRequest.Header.MessageId);
                }
            }

            // Reaching here means validation passed; result is the object built at the top, with
            // Succeeded true.
            return result;
        }

        /// <summary>
        /// Same flow as the 4.20 sender, using the 8.1E request, writer and message identifier. The
        /// difference is the message id: it is kept in a local Guid, passed to SetTransactionData
        /// as a string, and the same local value is handed to the history, export and audit calls.
        /// </summary>
        private Result SendToPharmacyPerSureScriptsVersion81EFormat(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            Result result = new Result()
            {
                Errors = this.ValidatePerSureScriptsVersion81EFormat(patientMedication, destination, providerId, SigRequired)
            };
            result.Succeeded = !result.Errors.Any();

            // if item is not valid, bail out.
            if (!result.Succeeded)
            {
                return result;
            }

            // create empty error list.
            List<string> errors = new List<string>();
            GalraNo.Engine.Erx.SureScripts._8_1E.NewRxRequest rxRequest = new GalraNo.Engine.Erx.SureScripts._8_1E.NewRxRequest();

            // set the substitution preference here.
            PracticePreference preference =
                PreferenceCache.Groups.Practice
                .Where(p => p.PracticeId == Session.PracticeId)
                .DefaultIfEmpty()
                .First();
            // The practice preference is found with DefaultIfEmpty().First(), so a practice with
            // no preference row gives null and leaves substitution off.
            if (preference != null && preference.Preference<bool>(PracticePreferenceKey.DefaultMedsToGeneric) && !patientMedication.IsGenericSelected && !patientMedication.DispenseAsWritten)
            {
                rxRequest.SubstituteGenericForBrand = true;
            }

            rxRequest.InternalPharmacy = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EPSSendPatientSsn);
            rxRequest.Stat = false;

            // set patient data.
            IPersonDataAccess pda2 = CreateService<IPersonDataAccess>();
            using (pda2 as IDisposable)
            {
                var person = pda2.Get(patientMedication.PersonId, Guid.Empty);

                if (person == null)
                {
                    // Thrown rather than returned; SendToPharmacy does not catch it, so the
                    // exception reaches the caller.
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), person ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.PersonId));
                }

                rxRequest.SetPatient(person);
            }

            // get prescriber data.
            var prescriber =
                ListCache.Lists.ErxProviders.Where(p => p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId)
                .DefaultIfEmpty()
                .First();

            // Found by the same filter the 8.1E validator used, so null means the cache changed
            // between validation and send.
            if (prescriber == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), erx provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var enterprise =
                ListCache.Lists.Enterprises.Where(e => e.EnterpriseId == prescriber.EnterpriseId)
                .DefaultIfEmpty()
                .FirstOrDefault();

            var practiceProvider =
                ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == prescriber.ProviderId && p.PracticeId == prescriber.PracticeId)
                .DefaultIfEmpty()
                .First();

            // Every row lookup here must succeed before SetPrescriber can run; each failure stops
            // the send with an exception.
            if (practiceProvider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), practice provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var provider =
                ListCache.Lists.Providers.Where(p => p.ProviderId == prescriber.ProviderId)
                .DefaultIfEmpty()
                .First();

            if (provider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            rxRequest.SetPrescriber(prescriber, practiceProvider, provider);

            // add prescriber agent if allowed.
            IErxDataAccess da = CreateService<IErxDataAccess>();
            using (da as IDisposable)
            {
                // The data-access service opened here stays open for the rest of the send and also
                // writes the history, export and audit rows.
                if (!da.GetUserProviderRelationship(patientMedication.ProviderId).ToUpper().Equals("SELF"))
                {
                    var user =
                        ListCache.Lists.Users.Where(p => p.UserId == Session.UserId)
                        .First();

                    rxRequest.SetPrescriberAgent(user);
                }

                // COL 20880:  ERx - Require Supervisor for Controlled Medication.
                if (prescriber.RequireSupervisorInd)
                {
                    var spInfo =
                        from pp in ListCache.Lists.ProviderPractices
                        join pm in ListCache.Lists.Providers on pp.ProviderId equals pm.ProviderId
                        join pe in ListCache.Lists.ErxProviders on pp.ProviderId equals pe.ProviderId
                        where pp.ProviderId == prescriber.SupervisingProviderId && pp.PracticeId == prescriber.PracticeId &&
                            (!string.IsNullOrEmpty(pp.DeaNumber) || !string.IsNullOrEmpty(pm.NationalProviderId) || !string.IsNullOrEmpty(pe.SpiNbr)) &&
                            pe.RequireSupervisorInd == false && pm.DeleteInd == false
                        select pp;

                    // A null supervisor means no row passed every condition of the join; returning
                    // here writes no history, export or audit rows.
                    var supervisor = spInfo.DefaultIfEmpty().First();

                    if (supervisor == null)
                    {
                        errors.Add(Resources.SUPERVISOR_NOT_VALID);
                        result.Errors = errors;
                        result.Succeeded = false;
                        return result;
                    }

                    var supervisorProvider =
                        ListCache.Lists.ErxProviders.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingPracticeProvider =
                        ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingProvider =
                        ListCache.Lists.Providers.Where(p => p.ProviderId == supervisor.ProviderId)
                        .DefaultIfEmpty()
                        .First();

                    rxRequest.SetSupervisor(supervisorProvider, supervisingPracticeProvider, supervisingProvider);
                }

                rxRequest.SetPharmacy(destination);

                // get medication from master using ndc id.
                IMedicationMasterDataAccess mda = CreateService<IMedicationMasterDataAccess>();
                GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = null;
                using (mda as IDisposable)
                {
                    medicationMaster = mda.GetMedicationByNdcId(patientMedication.NDC_ID);
                }

                // As in the 4.20 sender, this throw is reached only when the validator's DEA
                // lookup did not run or the row has since vanished.
                if (medicationMaster == null)
                {
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), medication ndc ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.NDC_ID));
                }

                rxRequest.SetMedication(patientMedication, medicationMaster);
                rxRequest.ProviderId = providerId;
                rxRequest.PersonId = patientMedication.PersonId;
                rxRequest.PharmacyId = destination.PharmacyId;
                // Keeping the id in a local means it is never parsed back from the request; the
                // three records below receive this exact value.
                Guid messageId = Guid.NewGuid();

                rxRequest.SetTransactionData(destination.NcpdpId, prescriber.SpiNbr, messageId.ToString() , string.Empty);
                rxRequest.SetIds(patientMedication.EnterpriseId, patientMedication.PracticeId, Session.UserId.ToString());

                // COL-11577 Get ERX Settings
                SureScriptsSettings theSettings = null;
                var sursda = CreateService<ISureScriptsSettingsDataAccess>();
                using (sursda as IDisposable)
                {
                    theSettings = sursda.GetSettings();
                }

                // excute or log reqest...
                GalraNo.Engine.Erx.SureScripts._8_1E.NewRxRequestWriter requestWriter
                    = new GalraNo.Engine.Erx.SureScripts._8_1E.NewRxRequestWriter(rxRequest.EnrollmentType) {Settings = theSettings};

                // Records are written only for a successful write; the returned result is not
                // changed by it.
                if (requestWriter.WriteXML(rxRequest))
                {
                    string enrollmentStatus = rxRequest.EnrollmentType.ToString();
                    string messageType = new GalraNo.Engine.Erx.SureScripts._8_1E.MessageIdentifier(requestWriter.Xml).GetMessageType().ToString();

                    // add to erx history.
                    da.AddToErxHistory(enrollmentStatus, messageType, requestWriter.Xml, 
                        messageId, rxRequest.PharmacyId, rxRequest.ProviderId, rxRequest.PersonId, rxRequest.OrderId);

                    // add to ssme for batch processing.
                    da.AddToSureScriptsMsgExport(requestWriter.Xml, messageType, messageId, "P");

                    // add to medication audit for dsaved populations.
                    da.AuditSentMedication(patientMedication, destination.PharmacyId, destination.Name, messageId);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the request for every other version directly on the GalraNo.Erx request object
        /// instead of through Set* helpers. It copies patient, prescriber, supervisor and pharmacy
        /// fields one by one, calls SetMedication, fills the header and writes schema
        /// NewRxRequest_v5_1. The writer's XML string is recorded with no success test, and the
        /// enrollment status and message type are fixed strings.
        /// </summary>
        private Result SendToPharmacyPerSureScriptsVersion106Format(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, Guid providerId, bool SigRequired)
        {
            Result result = new Result()
            {
                Errors = this.ValidatePerSureScriptsVersion106Format(patientMedication, destination, providerId, SigRequired)
            };
            result.Succeeded = !result.Errors.Any();

            // if item is not valid, bail out.
            if (!result.Succeeded)
            {
                return result;
            }

            // create empty error list.
            List<string> errors = new List<string>();
            GalraNo.Erx.NewRxRequest rxRequest = new GalraNo.Erx.NewRxRequest();

            PracticePreference preference =
                PreferenceCache.Groups.Practice
                .Where(p => p.PracticeId == Session.PracticeId)
                .DefaultIfEmpty()
                .First();
            // epresecribing needs to default meds to generic flag is on and the prescriber did not specify dispense as written
            if (preference != null && preference.Preference<bool>(PracticePreferenceKey.DefaultMedsToGeneric) && !patientMedication.IsGenericSelected && !patientMedication.DispenseAsWritten)
            {
                // The value set here is read by SetMedication to decide whether to look for a
                // generic, and SetMedication then overwrites it with !DispenseAsWritten.
                rxRequest.MedicationPrescribed.SubstitutionAllowed = true;
            }
            else
            {
                rxRequest.MedicationPrescribed.SubstitutionAllowed = false;
            }

            // Read once before the person is loaded; when true the patient's Ssn is added as a
            // second patient id.
            bool sendSsn = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EPSSendPatientSsn);

            // set patient data.
            IPersonDataAccess pda2 = CreateService<IPersonDataAccess>();
            using (pda2 as IDisposable)
            {
                var person = pda2.Get(patientMedication.PersonId, Guid.Empty);

                if (person == null)
                {
                    // Raised with the medication, pharmacy and person ids in its text; nothing has
                    // been written yet.
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), person ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.PersonId));
                }

                // send patient address data.
                rxRequest.Patient.Address.AddressLine1 = person.AddressLine1;
                rxRequest.Patient.Address.AddressLine2 = person.AddressLine2;
                rxRequest.Patient.Address.City = person.City;
                rxRequest.Patient.Address.State = person.State;
                rxRequest.Patient.Address.Zip = person.Zip;

                bool primaryUsed = false;

                string phone = string.Empty;
                string extension = string.Empty;
                // Default contact order is H, D, A, S, C, E. E matches no case below and falls to
                // the default, so it adds nothing.
                string priority = "HDASEC";
                char[] sequence = priority.ToArray();
                enumSureScriptsCNType phoneType = enumSureScriptsCNType.High_Priority_Sureripts;

                // A custom ContactSeq moves to the front and the rest of the default order
                // follows. Splitting the default string on the custom letters and joining the
                // pieces drops those letters. Example: "CD" splits "HDASEC" into "H", "ASE" and
                // "", which join to "HASE", giving "CDHASE".
                if (!string.IsNullOrWhiteSpace(person.ContactSeq))
                    sequence = (person.ContactSeq + string.Join(string.Empty, priority.Split(person.ContactSeq.ToArray()))).ToArray();

                // send primary and secondary phone.
                for (int i = 0; i < sequence.Length; i++)
                {
                    // Each letter picks one phone field and its type; only D and A also set an
                    // extension.
                    switch (sequence[i])
                    {
                        case 'H':
                            phoneType = enumSureScriptsCNType.CallBackPhoneNumber;
                            phone = person.HomePhone;
                            break;
                        case 'D':
                            phoneType = enumSureScriptsCNType.EmergencyDepartmentPhone;
                            phone = person.DayPhone;
                            extension = person.DayPhoneExt;
                            break;
                        case 'A':
                            phoneType = enumSureScriptsCNType.Alternate;
                            phone = person.AltPhone;
                            extension = person.AltPhoneExt;
                            break;
                        case 'S':
                            phoneType = enumSureScriptsCNType.CallBackPhoneNumber;
                            phone = person.SecondaryHomePhone;
                            break;
                        case 'C':
                            phoneType = enumSureScriptsCNType.HomePhone;
                            phone = person.CellPhone;
                            break;
                        default:
                            phoneType = enumSureScriptsCNType.High_Priority_Sureripts;
                            phone = string.Empty;
                            break;
                    }

                    // The default case leaves the type at High_Priority_Sureripts, which this test
                    // treats as "no phone" and skips.
                    if (phoneType != enumSureScriptsCNType.High_Priority_Sureripts)
                    {
                        // The first non-blank phone in the sequence is sent as primary, always
                        // typed Alternate whatever field it came from. Each later non-blank phone
                        // keeps its mapped type. A blank phone does not use up the primary slot.
                        if (!primaryUsed && !string.IsNullOrWhiteSpace(phone))
                        {
                            // Primary phone.
                            rxRequest.Patient.ContactNumbers.Add(new ContactNumber(phone, enumSureScriptsCNType.Alternate, extension));
                            primaryUsed = true;
                        }
                        else if (!string.IsNullOrWhiteSpace(phone))
                        {
                            // Secondary phone.
                            rxRequest.Patient.ContactNumbers.Add(new ContactNumber(phone, phoneType, extension));
                        }
                    }
                }

                // add patient id as an id.
                rxRequest.Patient.PatientIds.Add(new Identification(person.PersonId.ToString(), enumSureScriptsIDType.Proprietary));

                // send ssn if flag is tru.e.
                if (sendSsn)
                {
                    // When the preference is on, the SSN is added as a second id after the
                    // proprietary person id.
                    rxRequest.Patient.PatientIds.Add(new Identification(person.Ssn, enumSureScriptsIDType.SocialSecurityNumber));
                }

                // send patient full name.
                rxRequest.Patient.Name.FirstName = person.FirstName;
                rxRequest.Patient.Name.LastName = person.LastName;
                rxRequest.Patient.Name.MiddleName = person.MiddleName;
                rxRequest.Patient.Name.SuffixName = person.Suffix;
                rxRequest.Patient.Name.PrefixName = person.Prefix;

                // send other patient data.
                rxRequest.Patient.DateOfBirth = person.DateOfBirth;
                // Sex was required by validation, so ToUpper has a value; anything other than M or
                // F leaves Gender at the request's default.
                if (person.Sex.ToUpper().Equals("M"))
                {
                    rxRequest.Patient.Gender = enumSureScriptsGender.Male;
                }
                else if (person.Sex.ToUpper().Equals("F"))
                {
                    rxRequest.Patient.Gender = enumSureScriptsGender.Female;
                }
            }

            // get prescriber data.
            var prescriber =
                ListCache.Lists.ErxProviders.Where(p => p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId)
                .DefaultIfEmpty()
                .First();

            // As in the other senders, the prescriber must be found again with the validator's
            // filter, or the send throws.
            if (prescriber == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), erx provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var practiceProvider =
                ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == prescriber.ProviderId && p.PracticeId == prescriber.PracticeId)
                .DefaultIfEmpty()
                .First();

            if (practiceProvider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), practice provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            var provider =
                ListCache.Lists.Providers.Where(p => p.ProviderId == prescriber.ProviderId)
                .DefaultIfEmpty()
                .First();

            if (provider == null)
            {
                throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), provider ({2}) not found",
                    patientMedication.UniqueId, destination.PharmacyId, providerId));
            }

            // send address data.
            rxRequest.Prescriber.Address.AddressLine1 = prescriber.AddressLine1;
            // Address lines, phone and fax come from the eRx provider row; name, email, NPI,
            // degree and license come from the Providers row; the DEA number comes from the
            // practice row.
            rxRequest.Prescriber.Address.AddressLine2 = prescriber.AddressLine2;
            rxRequest.Prescriber.Address.City = prescriber.City;
            rxRequest.Prescriber.Address.State = prescriber.State;
            rxRequest.Prescriber.Address.Zip = prescriber.Zip;

            // send contact numbers.
            if (!string.IsNullOrWhiteSpace(prescriber.Phone))
            {
                // Office phone and fax are each added only when not blank; validation required at
                // least one of them.
                rxRequest.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Phone, enumSureScriptsCNType.OfficePhone));
            }
            if (!string.IsNullOrWhiteSpace(prescriber.Fax))
            {
                rxRequest.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Fax, enumSureScriptsCNType.PlaceofServiceFaxPhone));
            }

            // email.
            rxRequest.Prescriber.EmailAddress = provider.Email;

            // Here is where we add the DEA
            rxRequest.Prescriber.PrescriberIDs.Add(new Identification(practiceProvider.DeaNumber, enumSureScriptsIDType.DEANumber));
            // Here is where we add the NPI
            rxRequest.Prescriber.PrescriberIDs.Add(new Identification(provider.NationalProviderId, enumSureScriptsIDType.NPI));

            // send full name.
            rxRequest.Prescriber.Name.FirstName = provider.FirstName;
            rxRequest.Prescriber.Name.LastName = provider.LastName;
            rxRequest.Prescriber.Name.MiddleName = provider.MiddleName;
            // When the degree preference is on, the provider's degree goes in the name suffix. A
            // state license id is added only if OtherLicDescription equals "CTP", ignoring case.
            // OtherLicDescription is read without a null check, so it must be set whenever this
            // preference is on.
            bool useDegree = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EPSUsePrescriberDegree);
            if (useDegree)
            {
                rxRequest.Prescriber.Name.SuffixName = provider.Degree;
                // Here is where we add the CTP license
                if(provider.OtherLicDescription.ToUpper().Equals("CTP"))
                    rxRequest.Prescriber.PrescriberIDs.Add(new Identification(provider.OtherLicId, enumSureScriptsIDType.StateIssuedLicenseNumber));
            }

            // add prescriber agent if allowed.
            IErxDataAccess da = CreateService<IErxDataAccess>();
            using (da as IDisposable)
            {
                // Any relationship other than "SELF" puts the session user's name in the agent
                // fields; the user must be in the cache, or First throws.
                if (!da.GetUserProviderRelationship(patientMedication.ProviderId).ToUpper().Equals("SELF"))
                {
                    var user =
                        ListCache.Lists.Users.Where(p => p.UserId == Session.UserId)
                        .First();

                    // MiddleInitial fills the agent's middle name.
                    rxRequest.Prescriber.AgentName.FirstName = user.FirstName;
                    rxRequest.Prescriber.AgentName.LastName = user.LastName;
                    rxRequest.Prescriber.AgentName.MiddleName = user.MiddleInitial;
                }

                // COL 20880:  ERx - Require Supervisor for Controlled Medication.
                if (prescriber.RequireSupervisorInd)
                {
                    // The same strict supervisor join as the other senders: same practice, at
                    // least one identifier, not itself supervised, not deleted.
                    var spInfo =
                        from pp in ListCache.Lists.ProviderPractices
                        join pm in ListCache.Lists.Providers on pp.ProviderId equals pm.ProviderId
                        join pe in ListCache.Lists.ErxProviders on pp.ProviderId equals pe.ProviderId
                        where pp.ProviderId == prescriber.SupervisingProviderId && pp.PracticeId == prescriber.PracticeId &&
                            (!string.IsNullOrEmpty(pp.DeaNumber) || !string.IsNullOrEmpty(pm.NationalProviderId) || !string.IsNullOrEmpty(pe.SpiNbr)) &&
                            pe.RequireSupervisorInd == false && pm.DeleteInd == false
                        select pp;

                    var supervisor = spInfo.DefaultIfEmpty().First();

                    if (supervisor == null)
                    {
                        errors.Add(Resources.SUPERVISOR_NOT_VALID);
                        result.Errors = errors;
                        result.Succeeded = false;
                        return result;
                    }

                    // supervisingProvider is read below without a null check. The join already
                    // required a Providers row with this id, so it is found.
                    // supervisingPracticeProvider is null-checked before its DEA number is used.
                    var supervisorProvider =
                        ListCache.Lists.ErxProviders.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingPracticeProvider =
                        ListCache.Lists.ProviderPractices.Where(p => p.ProviderId == supervisor.ProviderId && p.PracticeId == supervisor.PracticeId)
                        .DefaultIfEmpty()
                        .First();

                    var supervisingProvider =
                        ListCache.Lists.Providers.Where(p => p.ProviderId == supervisor.ProviderId)
                        .DefaultIfEmpty()
                        .First();

                    // Set address data.
                    rxRequest.Supervisor.Address.AddressLine1 = supervisingProvider.AddressLine1;
                    rxRequest.Supervisor.Address.AddressLine2 = supervisingProvider.AddressLine2;
                    rxRequest.Supervisor.Address.City = supervisingProvider.City;
                    rxRequest.Supervisor.Address.State = supervisingProvider.State;
                    rxRequest.Supervisor.Address.Zip = supervisingProvider.ZipCode;

                    // Set contact info.
                    if (!string.IsNullOrWhiteSpace(supervisingProvider.PhoneNumber))
                    {
                        // The supervisor's phone is sent as Alternate when not blank. The NPI is
                        // always added, the DEA number only when a practice row was found.
                        rxRequest.Supervisor.ContactNumbers.Add(new ContactNumber(supervisingProvider.PhoneNumber, enumSureScriptsCNType.Alternate));
                    }
                    rxRequest.Supervisor.EmailAddress = supervisingProvider.Email;

                    // Set ids.
                    rxRequest.Supervisor.PrescriberIDs.Add(new Identification(supervisingProvider.NationalProviderId, enumSureScriptsIDType.NPI));
                    rxRequest.Supervisor.Name.FirstName = supervisingProvider.FirstName;
                    rxRequest.Supervisor.Name.MiddleName = supervisingProvider.MiddleName;
                    rxRequest.Supervisor.Name.LastName = supervisingProvider.LastName;
                    if (supervisingPracticeProvider != null)
                    {
                        rxRequest.Supervisor.PrescriberIDs.Add(new Identification(supervisingPracticeProvider.DeaNumber, enumSureScriptsIDType.DEANumber));
                    }
                }

                // The chief pharmacist's name goes in as last name, with the other name parts
                // blank.
                rxRequest.Pharmacy.Pharmacist.FirstName = string.Empty;
                rxRequest.Pharmacy.Pharmacist.LastName = destination.ChiefPharmName;
                rxRequest.Pharmacy.Pharmacist.MiddleName = string.Empty;
                rxRequest.Pharmacy.Pharmacist.SuffixName = string.Empty;
                rxRequest.Pharmacy.Pharmacist.PrefixName = string.Empty;

                // set address data.
                rxRequest.Pharmacy.Address.AddressLine1 = destination.AddressLine1;
                rxRequest.Pharmacy.Address.AddressLine2 = destination.AddressLine2;
                rxRequest.Pharmacy.Address.City = destination.City;
                rxRequest.Pharmacy.Address.State = destination.State;
                rxRequest.Pharmacy.Address.Zip = destination.Zip;

                // set contact data.
                if (!string.IsNullOrWhiteSpace(destination.PhoneNumber))
                {
                    // The pharmacy phone is typed Alternate and the fax as place-of-service fax;
                    // each is added only when not blank.
                    rxRequest.Pharmacy.ContactNumbers.Add(new ContactNumber(destination.PhoneNumber, enumSureScriptsCNType.Alternate));
                }
                if (!string.IsNullOrWhiteSpace(destination.Fax))
                {
                    rxRequest.Pharmacy.ContactNumbers.Add(new ContactNumber(destination.Fax, enumSureScriptsCNType.PlaceofServiceFaxPhone));
                }

                // set name and ids.
                rxRequest.Pharmacy.StoreName = destination.Name;
                // Two ids name the pharmacy: its NCPDP id, which the header also uses as the
                // recipient, and its internal id as a proprietary id.
                rxRequest.Pharmacy.PharmacyIDs.Add(new Identification(destination.NcpdpId, enumSureScriptsIDType.NCPDPID));
                rxRequest.Pharmacy.PharmacyIDs.Add(new Identification(destination.PharmacyId.ToString(), enumSureScriptsIDType.Proprietary));

                // get medication from master using ndc id.
                IMedicationMasterDataAccess mda = CreateService<IMedicationMasterDataAccess>();
                GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = null;
                using (mda as IDisposable)
                {
                    medicationMaster = mda.GetMedicationByNdcId(patientMedication.NDC_ID);
                }

                if (medicationMaster == null)
                {
                    // Reached only if the validator's DEA lookup was skipped or the NDC row
                    // vanished since validation.
                    throw new Exception(string.Format("unable to send medication ({0}) to pharmacy ({1}), medication ndc ({2}) not found",
                        patientMedication.UniqueId, destination.PharmacyId, patientMedication.NDC_ID));
                }

                // set medication.
                this.SetMedication(patientMedication, medicationMaster, rxRequest);

                // Message data
                Guid messageId = Guid.NewGuid();
                // The header routes the message from the prescriber's SPI to the pharmacy's NCPDP
                // id. Test and authenticate flags are always false. MessageID is the string form
                // of a fresh GUID.
                rxRequest.Header.RxReferenceNumber = string.Empty;
                rxRequest.Header.To = destination.NcpdpId;
                rxRequest.Header.ToMailType = enumERxMailType.NCPDP;
                rxRequest.Header.From = prescriber.SpiNbr;
                rxRequest.Header.FromMailType = enumERxMailType.Provider_Id;
                rxRequest.Header.MessageID = messageId.ToString();
                rxRequest.Header.RelatesToMessageID = string.Empty;
                rxRequest.Header.TestMessageInd = false;
                rxRequest.Header.AuthenticateInd = false;

                // excute or log reqest...
                GalraNo.Erx.NewRxRequestWriter requestWriter 
                    = new GalraNo.Erx.NewRxRequestWriter(enumMessageSchema.NewRxRequest_v5_1) ;
                // This writer returns the XML string directly; the code records it without
                // checking it.
                string request = requestWriter.WriteXML(rxRequest);
                string enrollmentStatus = "SURESCRIPTS";
                string messageType = "NewRx";

                // add to erx history.
                var messageGuid = Guid.Parse(rxRequest.Header.MessageID);
                // Guid.Parse reads back both header ids. MessageID came from messageId above, and
                // PrescriberOrderNumber was set by SetMedication from the medication's UniqueId,
                // so SetMedication must run before this call or the parse throws.
                da.AddToErxHistory(enrollmentStatus, messageType, request, 
                    messageGuid, destination.PharmacyId, providerId, patientMedication.PersonId, Guid.Parse(rxRequest.Header.PrescriberOrderNumber));

                // add to ssme for batch processing.
                da.AddToSureScriptsMsgExport(request, messageType, messageGuid, "P");

                // add to medication audit for dsaved populations.
                da.AuditSentMedication(patientMedication, destination.PharmacyId, destination.Name, messageGuid);
            }

            return result;
        }

        /// <summary>
        /// Reads the database version string and converts it with VersionHelper.ConvertToVersion;
        /// the data-access object is released before the value is returned. ValidToSend and
        /// SendToPharmacy each call this once per request.
        /// </summary>
        private SureScripts.Version GetSureScriptsFormatVersion()
        {
            SureScripts.Version version;

            IApplicationInfoDataAccess da = CreateService<IApplicationInfoDataAccess>();
            using (da as IDisposable)
            {
                string dbVersion = da.GetDbVersion();
                version = SureScripts.VersionHelper.ConvertToVersion(dbVersion);
            }

            return version;
        }

        /// <summary>
        /// Moves the patient medication data into the NewRxRequest.
        /// </summary>
        /// <param name="patientMedication">Medication object containing patient specific configuration.</param>
        /// <param name="medicationMaster">Medication master entry for the medication.</param>
        /// <param name="rxRequest">Object that will be used to build the ERX XML.</param>
        private void SetMedication(PatientMedication patientMedication, GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster,
            GalraNo.Erx.NewRxRequest rxRequest)
        {
            // Refills MUST be a default value if it is NULL.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                // An empty or null refill count is replaced with "0" before being copied to
                // Refills.Quantity below.
                patientMedication.RXRefills = "0";
            }

            string medicationName = patientMedication.MedicationName;
            bool genericUsed = false;
            // SubstitutionAllowed still holds the value the 106 sender set from the practice
            // preference, so a generic is looked for only when that preference applied.
            // GenericAvailable has the final say; when it returns false, the prescribed name
            // stays.
            if (rxRequest.MedicationPrescribed.SubstitutionAllowed && !patientMedication.DispenseAsWritten)
            {
                IMedicationMasterDataAccess mda = CreateService<IMedicationMasterDataAccess>();
                bool canSendGeneric = true;
                using (mda as IDisposable)
                {
                   // Prevent the GENERIC from being sent if ERX_ALLOWED_IND is false in the med-master for the generic.
                   canSendGeneric = mda.GenericAvailable(patientMedication.MedIdFromPatientMedication);
                }

                if (canSendGeneric)
                {
                    medicationName = patientMedication.GenericName;
                    genericUsed = true;
                }
            }

            // dosage form text.
            string medicationFormText = string.Empty;

            // Form text and the longer description are filled only for a generic. Example: generic
            // name "X", dose "10 mg" and form "tablet" give "X 10 mg tablet". For a non-generic
            // medication the description is just the name and the form text is empty.
            if (genericUsed)
            {
                medicationFormText = medicationMaster.Form;
            }

            // combine med name, dose and form to build description.
            string medicationDescription = medicationName;

            if (genericUsed)
            {
                medicationDescription = string.Format("{0} {1} {2}", medicationName, medicationMaster.Dose, medicationMaster.Form);
            }

            // The NDC goes out as the product code with qualifier "ND"; the unit code fills both
            // the quantity qualifier and the potency unit.
            rxRequest.MedicationPrescribed.DrugCoded.ProductCode = patientMedication.NDC_ID;
            rxRequest.MedicationPrescribed.DrugCoded.ProductCodeQualifier = "ND";
            rxRequest.MedicationPrescribed.MedName = medicationName;
            rxRequest.MedicationPrescribed.FormText = medicationFormText;
            rxRequest.MedicationPrescribed.Quantity.Value = patientMedication.RXQuantity;
            rxRequest.MedicationPrescribed.Quantity.Qualifier = patientMedication.RxUnitCode;
            rxRequest.MedicationPrescribed.DrugDescription = medicationDescription;
            rxRequest.MedicationPrescribed.Quantity.PotencyUnitCode = patientMedication.RxUnitCode;

            string directions = string.Empty;
            // A universal boolean preference, default false, picks which sig form leads. When it
            // is true the coded sig wins and the description is the fallback; when false the
            // description wins and the codes are the fallback. An empty preferred value always
            // falls back to the other.
            bool sendAsCoded = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EPSSendPatientSsn);
            if (sendAsCoded)
            {
                if (!string.IsNullOrEmpty(patientMedication.SigCodes))
                {
                    directions = patientMedication.SigCodes;
                }
                else
                {
                    directions = patientMedication.SigDescription;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(patientMedication.SigDescription))
                {
                    directions = patientMedication.SigDescription;
                }
                else
                {
                    directions = patientMedication.SigCodes;
                }
            }

            // get the rx number of days.
            int numberOfDays = 0;

            // Same inclusive count as the validators; it goes out as DaysSupplied text, and is "0"
            // when either date is unset.
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime endingDateDateOnly = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime startingDateDateOnly = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);

                numberOfDays = (endingDateDateOnly - startingDateDateOnly).Days + 1;
            }

            string specialInstructions = patientMedication.RxSpecialInstruction;

            rxRequest.MedicationPrescribed.Directions = directions;
            // This overwrites the flag set by the sender, so the message carries
            // !DispenseAsWritten whatever the practice preference. The preference has already
            // shaped the generic choice above.
            rxRequest.MedicationPrescribed.SubstitutionAllowed = !patientMedication.DispenseAsWritten;
            // Written date is the medication's creation date without its time. LastFilledDate is
            // trimmed the same way, so an unset value goes out as the MinValue date.
            rxRequest.MedicationPrescribed.WrittenDate = new DateTime(patientMedication.CreatedWhen.Year, patientMedication.CreatedWhen.Month, patientMedication.CreatedWhen.Day);
            rxRequest.MedicationPrescribed.LastFillDate = new DateTime(patientMedication.LastFilledDate.Year, patientMedication.LastFilledDate.Month, patientMedication.LastFilledDate.Day);
            rxRequest.MedicationPrescribed.DaysSupplied = numberOfDays.ToString();
            rxRequest.MedicationPrescribed.Note = specialInstructions;
            rxRequest.MedicationPrescribed.Refills.Quantity = patientMedication.RXRefills;
            // The refill type is always PRN and MedType always New on this path.
            rxRequest.MedicationPrescribed.Refills.RefillType = enumSureScriptRefillType.PRN;
            rxRequest.MedicationPrescribed.MedType = enumSureScriptsMedType.New;
            // The medication's UniqueId becomes both the order number and UniqID; the sender later
            // parses the order number back as a Guid for the history row.
            rxRequest.Header.PrescriberOrderNumber = patientMedication.UniqueId.ToString();
            rxRequest.MedicationPrescribed.UniqID = patientMedication.UniqueId.ToString();
        }

    }
}
