/*
 * Validates a patient medication before it is sent electronically or by fax and, for faxes,
 * records and generates the outgoing fax. ValidToSend runs the full Validate checks (patient,
 * prescriber, supervisor, medication, pharmacy), while ValidForFax, FaxToPharmacy and FaxToNumber
 * run the shorter ValidateFax. Both validators share ValidateDEALimit, which reads the universal
 * DEA preference and the medication master. FaxToPharmacy and FaxToNumber also check the
 * destination fax number and call PersistDataAndGenerateFaxReport only when every check passes.
 * Lookups come from ListCache lists and from data access services created with CreateService and
 * disposed by using blocks.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using RenvoVo.Server;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Pharmacies;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Fax;
using GalraNo.DataAccess.Fax;
using GalraNo.Contract.Persons;
using GalraNo.DataAccess.Persons;
using GalraNo.Contract.MedicationMaster;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.iFX.Cache;
using Pharmacy = GalraNo.Contract.Pharmacies.Pharmacy;
using Result = GalraNo.Contract.Erx.Result;

namespace GalraNo.Engine.Fax
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class FaxEngine : InProcServiceBase, IFaxEngine, IService
    {
        /// <summary>
        /// Report file name, joined to the local fax directory preference in
        /// PersistDataAndGenerateFaxReport to give the report path passed to report generation.
        /// </summary>
        private const string FAXRPTFILE = "Rxfax.rpt";

        public void Dispose()
        {
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsValidDestination(Guid pharmacyId)
        {
            return true;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Result ValidToSend(PatientMedication patientMedication, Pharmacy destination, Guid providerId)
        {
            // Succeeded is derived from the error list alone: it is true only when Validate
            // returned no messages.
            var result = new Result();
            result.Errors = Validate(patientMedication, destination, providerId);
            result.Succeeded = result.Errors.Count() == 0;
            return result;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Result ValidForFax(PatientMedication patientMedication, Pharmacy destination, Guid providerId)
        {
            var result = new Result();
            // ValidateFax requires a patient address but skips Validate's length limits, gender,
            // SPI, phone, supervisor, sig, quantity, duration and pharmacy checks.
            result.Errors = ValidateFax(patientMedication, providerId);
            result.Succeeded = result.Errors.Count() == 0;
            return result;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Result FaxToPharmacy(PatientMedication patientMedication, Pharmacy pharmacy, FaxDetails faxDetails, Guid providerId)
        {
            // Validation, fax-number check and persistence run in that order, and nothing is
            // written unless the first two produce no messages.
            var res = new Result();

            res.Errors = ValidateFax(patientMedication, providerId);

            // ValidateFax never looks at the destination number, so it is checked here, and an
            // empty return means the number is acceptable.
            string error = ValidateFaxDestination(faxDetails.DestinationFaxNo);
            if (!string.IsNullOrEmpty(error))
            {
                // Errors is an IEnumerable, so it is copied into a new list, the message appended,
                // and the list assigned back.
                var errors = res.Errors.ToList();
                errors.Add(error);
                res.Errors = errors;
            }

            res.Succeeded = !res.Errors.Any();
            if (!res.Succeeded)
            {
                // Returning here means no fax result row, report or audit entry is created for
                // invalid input.
                return res;
            }

            // This call replaces res.Errors with the messages returned by report generation, so
            // Succeeded must be computed again afterwards.
            PersistDataAndGenerateFaxReport(patientMedication, faxDetails, res);

            // A fax result row and audit entry already exist at this point even when report
            // generation returned messages.
            res.Succeeded = !res.Errors.Any();
            return res;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Result FaxToNumber(PatientMedication patientMedication, FaxDetails faxDetails, Guid providerId)
        {
            // Follows the same steps as FaxToPharmacy: ValidateFax, destination check, early
            // return on any message, then persistence whose messages become the result.
            var res = new Result();

            res.Errors = ValidateFax(patientMedication, providerId);
            string error = ValidateFaxDestination(faxDetails.DestinationFaxNo);

            if (!string.IsNullOrEmpty(error))
            {
                // Copies the validator's messages into a list so the fax-number message can be
                // appended before reassigning Errors.
                var errors = res.Errors.ToList();
                errors.Add(error);
                res.Errors = errors;
            }

            res.Succeeded = !res.Errors.Any();

            if (!res.Succeeded)
            {
                return res;
            }

            // Reached only with an empty error list; the returned messages from report generation
            // decide the final Succeeded value.
            PersistDataAndGenerateFaxReport(patientMedication, faxDetails, res);

            res.Succeeded = !res.Errors.Any();

            return res;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public ProviderDetails GetProviderDetails(PatientMedication patientMedication, Guid providerId)
        {
            // DefaultIfEmpty().First() yields null when no provider-practice row matches both the
            // provider and the medication's practice, and the first match is used when several do.
            var providerPractice = ListCache.Lists.ProviderPractices.Where(
                p => p.ProviderId == providerId && p.PracticeId == patientMedication.PracticeId)
                .DefaultIfEmpty().First();

            // Callers always get a ProviderDetails object; fields not found in the caches keep
            // their default values.
            var result = new ProviderDetails();

            if (providerPractice == null)
            {
                // With no provider-practice row, the result carries no ids or names at all.
                return result;
            }

            result.ProviderId = providerPractice.ProviderId;
            result.EnterpriseId = providerPractice.EnterpriseId;

            // A missing enterprise leaves EnterpriseName unset but does not stop the lookup.
            var enterprise = ListCache.Lists.Enterprises.Where(e => e.EnterpriseId == providerPractice.EnterpriseId)
                .FirstOrDefault();

            if (enterprise != null)
            {
                result.EnterpriseName = enterprise.EnterpriseName;
            }

            // The provider is looked up by the id from the practice row; if it is missing, the
            // result keeps the ids and enterprise name without name fields.
            var provider = ListCache.Lists.Providers.Where(p => p.ProviderId == providerPractice.ProviderId)
                .DefaultIfEmpty().First();

            if (provider == null)
            {
                return result;
            }

            result.FirstName = provider.FirstName;
            result.MiddleName = provider.MiddleName;
            result.LastName = provider.LastName;
            result.Degree = provider.Degree;
            return result;
        }

        /// <summary>
        /// Collects every failing rule instead of stopping at the first, in the order patient,
        /// prescriber, medication, pharmacy; an empty list means the medication may be sent.
        /// </summary>
        private IEnumerable<string> Validate(PatientMedication patientMedication, Pharmacy destination, Guid providerId)
        {
            var validationErrors = new List<string>();

            #region validate patient

            Person person = null;
            // The person is read through a data access service that is disposed before any field
            // is checked.
            using (var personService = CreateService<IPersonDataAccess>())
            {
                person = personService.Get(patientMedication.PersonId, Guid.Empty);
            }
            // When the person is not found, only this message is added and every other patient
            // check is skipped.
            if (person == null)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PERSON_NOT_FOUND, patientMedication.PersonId);
                validationErrors.Add(errorMessage.ToString());
            }
            else
            {
                // The else-if means an empty first name reports only the required message; the
                // 35-character limit applies otherwise, and the message carries the actual length,
                // e.g. 40.
                if (string.IsNullOrEmpty(person.FirstName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_FIRST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
                else if (person.FirstName.Length > 35)
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_FIRST_TOO_LONG, person.FirstName.Length);
                    validationErrors.Add(errorMessage.ToString());
                }

                // Same pattern as the first name: required first, then the 35-character limit with
                // the real length in the message.
                if (string.IsNullOrEmpty(person.LastName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_LAST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
                else if (person.LastName.Length > 35)
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_LAST_TOO_LONG, person.LastName.Length);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(person.Sex))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_GENDER_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                // DateTime.MinValue is treated as an unset date of birth.
                if (DateTime.Equals(person.DateOfBirth, DateTime.MinValue))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_DOB_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                // A missing AddressLine1 passes here (ValidateFax requires one); only its length
                // is limited.
                if (person.AddressLine1 != null && person.AddressLine1.Length > 35)
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_ADDRESS_TOO_LONG, person.AddressLine1.Length);
                    validationErrors.Add(errorMessage.ToString());
                }
            }

            #endregion validate patient

            #region validate prescriber

            IEnumerable<ErxProvider> erxProviders = null;
            // The query is lazy, so Count() and First() below each enumerate the cached list
            // again.
            erxProviders = ListCache.Lists.ErxProviders.Where(p => p.ProviderId == providerId
                && p.PracticeId == patientMedication.PracticeId);

            ErxProvider erxProvider = null;
            // Without an eRx provider row for this provider in the medication's practice, the SPI,
            // phone and supervisor checks are skipped.
            if (erxProviders.Count() == 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, patientMedication.ProviderId);
                validationErrors.Add(errorMessage.ToString());
            }
            else
            {
                erxProvider = erxProviders.First();

                if (string.IsNullOrEmpty(erxProvider.SpiNbr))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_SPI_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                // Either a phone or a fax number on the eRx provider is enough; only both missing
                // is an error.
                if (string.IsNullOrEmpty(erxProvider.Phone) && string.IsNullOrEmpty(erxProvider.Fax))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_PHONE_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                // Supervisor checks run only when the eRx provider is flagged as requiring one.
                if (erxProvider.RequireSupervisorInd)
                {
                    if (erxProvider.SupervisingProviderId == Guid.Empty)
                    {
                        var errorMessage = new StringBuilder();
                        errorMessage.AppendFormat(Resources.SUPERVISOR_REQUIRED);
                        validationErrors.Add(errorMessage.ToString());
                    }
                    else
                    {
                        // Each of the three lookups searches by supervisor id across all practices
                        // and requires a different non-empty identifier: national provider id, DEA
                        // number or SPI.
                        var supProvider = ListCache.Lists.Providers.Where(
                            p => p.ProviderId == erxProvider.SupervisingProviderId
                                && !string.IsNullOrEmpty(p.NationalProviderId)
                                ).DefaultIfEmpty().First();

                        var supProviderPractice = ListCache.Lists.ProviderPractices.Where(
                            p => p.ProviderId == erxProvider.SupervisingProviderId
                                && !string.IsNullOrEmpty(p.DeaNumber)
                                ).DefaultIfEmpty().First();

                        var supErxProvider = ListCache.Lists.ErxProviders.Where(
                            p => p.ProviderId == erxProvider.SupervisingProviderId
                                && !string.IsNullOrEmpty(p.SpiNbr)
                                ).DefaultIfEmpty().First();

                        // The supervisor is rejected only when all three lookups found nothing, so
                        // any one identifier is enough to pass.
                        if (supErxProvider == null && supProviderPractice == null && supProvider == null)
                        {
                            var errorMessage = new StringBuilder();
                            errorMessage.AppendFormat(Resources.SUPERVISOR_NOT_VALID);
                            validationErrors.Add(errorMessage.ToString());
                        }
                    }
                }
            }

            // This is a second, practice-independent lookup in the Providers list; when both
            // lookups fail, the not-found message is added twice.
            var provider = ListCache.Lists.Providers.Where(p => p.ProviderId == providerId);
            if (provider == null || provider.Count() == 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, providerId);
                validationErrors.Add(errorMessage.ToString());
            }
            else
            {
                // The first matching provider supplies the address and name fields checked below.
                Provider providerData = provider.First();

                if (string.IsNullOrEmpty(providerData.LastName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_LAST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.AddressLine1))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
                else if (providerData.AddressLine1.Length > 35)
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_TOO_LONG, providerData.AddressLine1.Length);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.City))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_CITY_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.State))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_STATE_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.ZipCode))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_ZIP_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
            }

            #endregion validate prescriber

            #region validate medication

            if (string.IsNullOrEmpty(patientMedication.MedicationName))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_NAME_REQUIRED);
                validationErrors.Add(errorMessage.ToString());
            }

            // A null or empty refill value reports the required message; the next check handles
            // length separately.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_REFILLS_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // More than three characters is rejected, so "999" passes and "1000" fails.
            if (patientMedication.RXRefills != null && patientMedication.RXRefills.Length > 3)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.REFILLS_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(errorMessage.ToString());
            }

            // SigDescription, RxSpecialInstruction and RXQuantity are read without null checks, so
            // each must be non-null before validation or a NullReferenceException results.
            if (patientMedication.SigDescription.Length > 140)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.SIG_TOO_LONG, patientMedication.SigDescription.Length, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // An empty sig reports blank; a sig of 141 or more characters reports too long, and
            // any newline is reported on its own.
            if (patientMedication.SigDescription.Length == 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.SIG_IS_BLANK, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            if (patientMedication.SigDescription.Contains("\n"))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.SIG_CONTAINS_NEWLINE, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // Special instructions may be up to 210 characters.
            if (patientMedication.RxSpecialInstruction.Length > 210)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.INSTRUCTIONS_TOO_LONG, patientMedication.RxSpecialInstruction.Length, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // Quantity text may be up to 15 characters.
            if (patientMedication.RXQuantity.Length > 15)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.QUANTITY_MAX_LENGTH, patientMedication.BrandName, 15);
                validationErrors.Add(errorMessage.ToString());
            }

            // Duration stays 0 when either date is unset, which always passes the length check
            // below.
            var duration = 0;
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                // Times of day are dropped so the count is in whole calendar days, inclusive of
                // both ends: start at 10:00 and stop at 08:00 two days later gives 2 + 1 = 3.
                var stopDate = new System.DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                var startDate = new System.DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);
                duration = (stopDate - startDate).Days + 1;
            }

            // The check is on the printed length, so 999 days passes and 1000 fails; a negative
            // duration such as -100 also fails because "-100" has four characters.
            if (duration.ToString().Length > 3)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.DURATION_MAX_LENGTH, patientMedication.BrandName, 3);
                validationErrors.Add(errorMessage.ToString());
            }

            if (patientMedication.IsPrescribedElse)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PRESCRIBED_ELSEWHERE, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // DEA and fax-permission messages are appended to the same list.
            ValidateDEALimit(patientMedication, validationErrors);

            // DateTime.Today has no time part, so a stop date on the current day passes and one on
            // any earlier day fails.
            if (patientMedication.StopDate != DateTime.MinValue && DateTime.Today > patientMedication.StopDate)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_IS_NOT_ACTIVE, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // An unset creation date counts as a missing written date.
            if (patientMedication.CreatedWhen == DateTime.MinValue)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_WRITTEN_DATE_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            #endregion validate medication

            #region validation Pharmacy Information

            // Pharmacy checks run only when a destination with a non-empty id is given; otherwise
            // none are applied.
            if (destination != null && destination.PharmacyId != Guid.Empty)
            {
                if (!IsValidDestination(destination.PharmacyId))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PHARMACY_NOT_SUPPORTED, destination.Name);
                    validationErrors.Add(errorMessage.ToString());
                }

                // An empty NCPDP id and an empty store name each add their own message.
                if (string.IsNullOrEmpty(destination.NcpdpId))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PHARMACY_NCPDPID_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(destination.Name))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PHARMACY_STORE_NAME_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
            }

            #endregion validation Pharmacy Information

            return validationErrors;
        }

        /// <summary>
        /// Applies the rules used before faxing: patient name, date of birth and a non-empty
        /// address, the prescriber's name and address from the Providers list, and basic medication
        /// checks with the DEA limit.
        /// </summary>
        private IEnumerable<string> ValidateFax(PatientMedication patientMedication, Guid providerId)
        {
            var validationErrors = new List<string>();

            #region validate patient
            Person person = null;
            using (var personService = CreateService<IPersonDataAccess>())
            {
                person = personService.Get(patientMedication.PersonId, Guid.Empty);
            }
            // A missing person adds one message and skips the other patient checks, as in
            // Validate.
            if (person == null)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PERSON_NOT_FOUND, patientMedication.PersonId);
                validationErrors.Add(errorMessage.ToString());
            }
            else
            {
                if (string.IsNullOrEmpty(person.FirstName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_FIRST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(person.LastName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_LAST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (DateTime.Equals(person.DateOfBirth, DateTime.MinValue))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_DOB_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                // Unlike Validate, the patient address is required here, but no length limits are
                // applied.
                if (string.IsNullOrEmpty(person.AddressLine1))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PATIENT_ADDRESS_MISSING);
                    validationErrors.Add(errorMessage.ToString());
                }
            }

            #endregion validate patient

            #region validate prescriber
            // Only the practice-independent Providers list is checked; the eRx provider and
            // supervisor rules from Validate are not applied.
            var provider = ListCache.Lists.Providers.Where(p => p.ProviderId == providerId);
            if (provider == null || provider.Count() == 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PRESCRIBER_NOT_FOUND, providerId);
                validationErrors.Add(errorMessage.ToString());
            }
            else
            {
                Provider providerData = provider.First();

                if (string.IsNullOrEmpty(providerData.LastName))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_LAST_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.AddressLine1))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.City))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_CITY_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.State))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_STATE_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }

                if (string.IsNullOrEmpty(providerData.ZipCode))
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(Resources.PRESCRIBER_ADDRESS_ZIP_REQUIRED);
                    validationErrors.Add(errorMessage.ToString());
                }
            }

            #endregion validate prescriber

            #region validate medication

            if (string.IsNullOrEmpty(patientMedication.MedicationName))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_NAME_REQUIRED);
                validationErrors.Add(errorMessage.ToString());
            }

            // Only presence of refills is checked here; the three-character limit belongs to
            // Validate.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_REFILLS_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            if (patientMedication.IsPrescribedElse)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.PRESCRIBED_ELSEWHERE, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            // The DEA preference, fax permission and schedule checks apply to faxes too.
            ValidateDEALimit(patientMedication, validationErrors);

            if (patientMedication.StopDate != DateTime.MinValue && DateTime.Today > patientMedication.StopDate)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_IS_NOT_ACTIVE, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            if (patientMedication.CreatedWhen == DateTime.MinValue)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.MEDICATION_WRITTEN_DATE_REQUIRED, patientMedication.BrandName);
                validationErrors.Add(errorMessage.ToString());
            }

            #endregion validate medication

            return validationErrors;
        }

        /// <summary>
        /// Returns a resource message when the number is missing or malformed and string.Empty when
        /// acceptable; callers test the result with IsNullOrEmpty.
        /// </summary>
        private string ValidateFaxDestination(string destinationFaxNo)
        {
            if (string.IsNullOrEmpty(destinationFaxNo))
            {
                return Resources.DESTINATION_FAX_NO_MISSING;
            }

            // If fax no is invalid
            var rx = new Regex(@"\d{10}");
            // The pattern is not anchored, so it succeeds when ten consecutive digits appear
            // anywhere: an eleven-digit string passes, while a number split by separators into
            // shorter digit runs fails.
            var match = rx.Match(destinationFaxNo);
            if (match.Length != 10 || !match.Success)
            {
                return Resources.INVALID_FAX_NO;
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends at most one message: out-of-range preference, fax not allowed, limit exceeded,
        /// or limit not checked.
        /// </summary>
        private void ValidateDEALimit(
            PatientMedication patientMedication, 
             System.Collections.Generic.List<string> validationErrors)
        {
            // The preference defaults to 0 when unset.
            int deaMax = PreferenceHelper.GetUniversalPreference<int>(0,
                UniversalPreferenceKey.DefaultDEASchedule);
            int patientMedDeaSchedule = 0;
            
            // Valid settings are 0, 2, 3, 4 and 5; 1, negatives and values above 5 add the
            // out-of-range message and skip all further checks.
            if (deaMax == 1 || deaMax > 5 || deaMax < 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendFormat(Resources.FAX_DEA_LIMIT_OUT_OF_RANGE, deaMax);
                validationErrors.Add(errorMessage.ToString());
                return;
            }

            if (deaMax == 0)
            {
                // 0 becomes 6, the same number used below for a medication with no DEA schedule,
                // so with this setting only unscheduled medications pass.
                deaMax = 6;
            }

            using (var medMasterService = CreateService<IMedicationMasterDataAccess>())
            {
                using (var appInfoService = CreateService<IApplicationInfoDataAccess>())
                {
                    // check if fax is allowed for the given medication
                    var dbVersion = new Version(appInfoService.GetDbVersion());
                    // The per-medication fax permission is checked only on databases at or above
                    // the version compared here; a refusal returns before the schedule check.
                    if (dbVersion.CompareTo(new Version("5.7.0.0")) >= 0 && !medMasterService.IsFaxAllowed(patientMedication.MedIdFromPatientMedication))
                    {
                        validationErrors.Add(Resources.FAX_NOT_ALLOWED);
                        return;
                    }
                }

                // check against dea limit
                if (deaMax != 2)
                {
                    // The medication is matched by NDC id; no match adds the not-checked message
                    // and logs an error.
                    MedicationMaster medicationMaster = medMasterService.GetMedicationByNdcId(patientMedication.NDC_ID);
                    if (medicationMaster != null)
                    {
                        // DeaId must be numeric when present, or Convert.ToInt32 throws; an empty
                        // DeaId counts as schedule 0.
                        patientMedDeaSchedule = !string.IsNullOrEmpty(medicationMaster.DeaId)
                            ? Convert.ToInt32(medicationMaster.DeaId)
                            : 0;

                        bool deaLimitExceeded = false;

                        // Unscheduled medications are mapped to 6 so they compare as the highest
                        // value.
                        if (patientMedDeaSchedule == 0)
                        {
                            patientMedDeaSchedule = 6;
                        }

                        // With limit 6 anything scheduled fails; otherwise a schedule below the
                        // limit fails, e.g. limit 3 rejects schedule 2 and accepts 3, 4, 5 and
                        // unscheduled (6).
                        if (deaMax == 6 && patientMedDeaSchedule != 6)
                        {
                            deaLimitExceeded = true;
                        }
                        else if (deaMax > patientMedDeaSchedule)
                        {
                            deaLimitExceeded = true;
                        }

                        if (deaLimitExceeded)
                        {
                            var errorMessage = new System.Text.StringBuilder();
                            // The message shows the medication's schedule (6 for unscheduled) and
                            // the limit, with a limit of 6 shown as 0, the preference value it
                            // came from.
                            errorMessage.AppendFormat(Resources.FAX_DEA_LIMIT_EXCEEDED, patientMedication.BrandName,
                                patientMedDeaSchedule, deaMax == 6 ? 0 : deaMax);
                            validationErrors.Add(errorMessage.ToString());
                        }
                    }
                    else
                    {
                        // Failing to find the medication counts as a validation error, so the fax
                        // is blocked rather than sent unchecked.
                        var errorMessage = new System.Text.StringBuilder();
                        errorMessage.AppendFormat(Resources.ERX_DEA_LIMIT_NOT_CHECKED, patientMedication.BrandName, 
                            patientMedication.NDC_ID);
                        validationErrors.Add(errorMessage.ToString());
                        GalraNo.Core.Logging.Logger.Error(string.Format("unable to validate dea limit for ndc ({0})",
                            patientMedication.NDC_ID));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the fax result row, generates the report and file, then writes an audit entry,
        /// all through one fax data access service; result.Errors is replaced by the generation
        /// messages.
        /// </summary>
        private void PersistDataAndGenerateFaxReport(PatientMedication patientMedication, FaxDetails faxDetails,
            Result result)
        {
            #region preferences

            // deaMax is passed to report generation as read, without the 0-to-6 mapping done in
            // ValidateDEALimit.
            var deaMax = PreferenceHelper.GetUniversalPreference<int>(0,
                UniversalPreferenceKey.DefaultDEASchedule);
            var downloadLogoOnDemand = PreferenceHelper.GetUniversalPreference<bool>(false,
                UniversalPreferenceKey.DownloadLogoOnDemand);
            var dirFax = PreferenceHelper.GetUniversalPreference<string>(string.Empty,
                UniversalPreferenceKey.Dir_FAXLocal);
            var npiLogoPath = PreferenceHelper.GetUniversalPreference<string>(string.Empty,
                UniversalPreferenceKey.NPIReportLogoPath);
            var companyName = PreferenceHelper.GetUniversalPreference<string>(string.Empty,
                UniversalPreferenceKey.NPIReportCompanyName);

            #endregion preferences

            // A new id for each call keys the fax result row and the report generation for this
            // fax.
            var faxId = Guid.NewGuid();
            // The report path is the local fax directory preference joined with the report file
            // name by a backslash.
            var rptFile = dirFax + @"\" + FAXRPTFILE;

            using (var faxService = CreateService<IFaxDataAccess>())
            {
                // The row is inserted with Pending status and the Erx record type before the
                // report exists, so it is present even when generation returns messages.
                faxService.AddToFaxResult(faxId, patientMedication.EnterpriseId, patientMedication.PracticeId, patientMedication.LocationId, Session.UserId,
                    faxDetails.PharmacyChiefName, faxDetails.PharmacyName, faxDetails.DestinationFaxNo, faxDetails.CoverPage,
                    FaxStatus.Pending.ToString(), FaxDataAccess.EnumFaxRecordType.Erx.ToString(),
                    faxDetails.PharmacyAddressLine1, faxDetails.PharmacyAddressLine2, faxDetails.PharmacyCity,
                    faxDetails.PharmacyState, faxDetails.PharmacyZip, patientMedication.PersonId,
                    faxDetails.Prefix1ForFax, faxDetails.IncludeCoverPage, patientMedication.EncounterId, patientMedication.UniqueId.ToString());

                // Assigning here discards any earlier messages in result.Errors; callers only
                // reach this point with an empty list.
                result.Errors = faxService.GenerateFaxReportAndFile(faxId, downloadLogoOnDemand, rptFile,
                    npiLogoPath, companyName, deaMax, faxDetails, patientMedication, faxDetails.CoverPage);

                // The audit entry is written after generation whether or not generation returned
                // messages.
                faxService.AddToAudit(patientMedication.PersonId, Session.UserId, faxDetails.CoverPage, FaxDataAccess.EnumFaxRecordType.Erx.ToString(),
                    faxDetails.PharmacyChiefName, patientMedication.EnterpriseId, patientMedication.PracticeId, faxDetails.DestinationFaxNo, patientMedication.EncounterId, patientMedication.UniqueId.ToString());
            }
        }
    }
}
