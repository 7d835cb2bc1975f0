/*
 * Serves a patient's medication list from the clinical chart held in the session's
 * ClinicalContext, and writes prescriptions, notes and related allergies through data-access
 * services. Get, GetActiveCount and IsDuplicateMedication query the in-memory chart without
 * touching the database; Get and GetActiveCount keep only the session practice's medications
 * unless the chart is an enterprise chart. Add, Renew and Update first save a custom sig through
 * the medication-master data access, then the medication through the patient-medication data
 * access, then any attached note keyed to the medication's UniqueId. StopMedication stamps today's
 * server date as the stop date and can record the drug as ineffective through MarkAsIneffective
 * before updating the record. ValidatePrescription and ValidatePrescriptionForRenew return lists
 * of messages instead of throwing, so a caller sees every failing field at once.
 */
namespace GalraNo.Engine.PatientMedication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GalraNo.Data;
    using GalraNo.DataAccess.ClinicalChart;
    using GalraNo.DataAccess.MedicationMaster;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.EHR;
    using GalraNo.Contract.Factory.ClinicalChart;
    using GalraNo.Contract.MedicationMaster;
    using GalraNo.Core;
    using GalraNo.Core.Logging;
    using GalraNo.iFX.Cache;
    using GalraNo.iFX.Core;
    using RenvoVo.Server;

    /// <summary>
    /// Every operation below runs with TransactionScopeRequired = false, so there is no ambient
    /// transaction; grouping of writes depends on the transactionId each method passes to its
    /// data-access calls.
    /// </summary>
    [IxlaTraAttribute, InProcServiceBehavior]
    public class PatientMedicationEngine : InProcServiceBase, IPatientMedicationEngine
    {
        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PatientMedication> Get(Guid personId)
        {
            IEnumerable<PatientMedication> patientMedications = null;
            // The chart is already loaded in the session context, so no data access occurs here;
            // the query returned below is deferred and runs only when the caller enumerates it.
            var chart = this.Session.GetContext<ClinicalContext>().Chart;

            // Falls back to false when the preference is not set, which takes the simpler else
            // branch.
            var lookBackPrescriptionsEnabled = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.LookBackPrescriptionsEnabled);
            if (lookBackPrescriptionsEnabled)
            {
                // Medications are grouped by RenewParentId, so an original prescription and its
                // renewals form one group, and each group contributes only the rows picked by the
                // three rules below. Example: a group holding one row stopped in the past and one
                // renewal started earlier with no stop date yields only the renewal under rule 1.
                patientMedications = chart.Medications
                    .Where(m => this.Session.PracticeId == m.PracticeId || chart.EnterpriseChart)
                    .GroupBy(m => m.RenewParentId)
                    .SelectMany(
                        g =>
                        {
                            IEnumerable<PatientMedication> results = null;

                            // -------------------------------------------------------------
                            // 1: Any active med for a given RenewParent takes priority. 
                            // -------------------------------------------------------------
                            results = g.Where(a => a.StartDate <= DateTime.Today && a.StopDate == DateTime.MinValue);
                            // Count() enumerates the group's filter; an empty result falls through
                            // to the next rule, while a non-empty one may return several rows for
                            // the same group.
                            if (results.Count() == 0)
                            {
                                // -------------------------------------------------------------
                                // 2: Check for prescriptions with a stop date in the future. 
                                // -------------------------------------------------------------
                                results = g.Where(a => a.StopDate > DateTime.Today);
                                // A row whose StopDate is MinValue never passes this test, so a
                                // group of rows with no stop date and a future start reaches rule
                                // 3.
                                if (results.Count() == 0)
                                {
                                    // -------------------------------------------------------------
                                    // 3: Otherwise return the most recent prescription. 
                                    // -------------------------------------------------------------
                                    results = g
                                         .Where(a => DateTime.Today >= a.StopDate)
                                        .OrderByDescending(a => a.StopDate)
                                        .ThenByDescending(a => a.OrgRefills)
                                        .Take(1);
                                }
                            }

                            return results;
                        })
                    .Select(m => m);
            }
            else
            {
                // Without look-back every visible row is returned, including stopped prescriptions
                // and each renewal of the same drug.
                patientMedications = chart.Medications
                    .Where(m => this.Session.PracticeId == m.PracticeId || chart.EnterpriseChart);
            }

            return patientMedications;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public int GetActiveCount(Guid personId)
        {
            IEnumerable<PatientMedication> actives = null;
            ClinicalChart clinicalChart = null;

            clinicalChart = this.Session.GetContext<ClinicalContext>().Chart;

            // Counts a medication as active when it has started by today and either has no stop
            // date (MinValue) or stops after today; the left join with DefaultIfEmpty keeps
            // medications with no matching encounter in the count.
            actives = from m in clinicalChart.Medications
                      join enc in clinicalChart.Encounters on m.EncounterId equals enc.EncounterId into temp
                      from e in temp.DefaultIfEmpty()
                      where this.Session.PracticeId == m.PracticeId || clinicalChart.EnterpriseChart
                      where m.StartDate <= DateTime.Today 
                      where m.StopDate == DateTime.MinValue || m.StopDate > DateTime.Today
                      select m;

            // Count() runs the whole query against the in-memory chart at this point.
            return actives.Count();
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Add(PatientMedication patientMedication, bool canCreateEncounter, Guid transactionId)
        {
            // Succeeded starts true and is cleared only on the early-return paths; Errors is
            // assigned only when a failure is recorded.
            ClinicalChartResult result = new ClinicalChartResult();
            result.Succeeded = true;
            var errors = new List<string>();

            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // A medication without an id is rejected before anything is written, because the
                // id also becomes its RenewParentId and the MedicationId of its note.
                if (patientMedication.UniqueId == Guid.Empty)
                {
                    result.Succeeded = false;
                    errors.Add(Resources.ADD_ERR_UNIQUE_ID_NOT_SET);
                    result.Errors = errors;
                    return result;
                }

                // Making the new medication its own RenewParentId starts a fresh renew group,
                // which is the key Get groups by.
                patientMedication.RenewParentId = patientMedication.UniqueId;
                patientMedication.SourceProductId = Session.ProductId.ToString();

                using (var mDataAccess = this.CreateService<IMedicationMasterDataAccess>())
                {
                    // A sig failure is only logged and does not stop the add. A new custom sig
                    // whose id matches CustomDosageId is saved and its returned id replaces
                    // CustomDosageId; any other case saves the provider sig details from the
                    // medication itself.
                    try
                    {
                        // Save custome sig info
                        if (patientMedication.CustomSig != null && patientMedication.CustomSig.UniqueId == patientMedication.CustomDosageId && patientMedication.CustomSig.IsNew)
                        {
                            patientMedication.CustomDosageId = mDataAccess.SaveCustomDosageOrder(patientMedication.CustomSig, transactionId);
                        }
                        else
                        {
                            mDataAccess.SaveProviderSigDetails(patientMedication, transactionId);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                    }
                }

                // This check runs after the sig step, so a missing NDC_ID returns failure even
                // though the sig save has already been attempted.
                if (string.IsNullOrEmpty(patientMedication.NDC_ID))
                {
                    result.Succeeded = false;
                    errors.Add(Resources.ADD_ERR_INVALID_NDC_ID);
                    result.Errors = errors;
                    return result;
                }

                var success = false;
                try
                {
                    // An exception from the data access becomes a failed result carrying the
                    // exception message rather than propagating to the caller.
                    success = dataAccess.Add(patientMedication, canCreateEncounter, this.Session.UserId.ToString(), transactionId);
                }
                catch (Exception e)
                {
                    result.Succeeded = false;
                    errors.Add(e.Message);
                    result.Errors = errors;
                    return result;
                }

                // The note is written only when the add reported success, and it is tied to the
                // medication by copying UniqueId into Note.MedicationId.
                if (success && patientMedication.Note != null)
                {
                    // onl making this change for prescription since it is not done on the previous save
                    patientMedication.Note.MedicationId = patientMedication.UniqueId;
                    dataAccess.AddNote(patientMedication.Note, transactionId);
                }
            }

            return result;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedication GetMedicationToRenew(PatientMedication patientMedication)
        {
            PatientMedication newMed = new PatientMedication(patientMedication);
            // Counts the supply in whole calendar days, inclusive of both ends, ignoring time of
            // day. Example: start on day 1 and stop on day 10 gives 9 + 1 = 10 days; no stop date
            // gives 0.
            int originalSupply = newMed.StopDate != DateTime.MinValue ? (new DateTime(newMed.StopDate.Year, newMed.StopDate.Month, newMed.StopDate.Day) - new DateTime(newMed.StartDate.Year, newMed.StartDate.Month, newMed.StartDate.Day)).Days + 1 : 0;
            newMed.StartDate = DateTime.Today;
            if (originalSupply > 0)
            {
                // The renewal keeps the same length counted from today: with 10 days of supply the
                // new stop date is today plus 9. When there was no stop date, or the stop came
                // before the start, the copied StopDate is left as is.
                newMed.StopDate = newMed.StartDate.AddDays(originalSupply - 1);
            }

            // Clears the prescribed-elsewhere and sample details so the renewal starts as an
            // ordinary prescription.
            newMed.IsPrescribedElse = false;
            newMed.PrescribedElseLocation = string.Empty;
            newMed.IsSample = false;
            newMed.LotNumber = string.Empty;
            newMed.ExpirationDate = string.Empty;

            using (var dataAccess = this.CreateService<IMedicationMasterDataAccess>())
            {
                // Replaces the copied MedId with the id returned by GetGenericMedId.
                newMed.MedIdFromPatientMedication = dataAccess.GetGenericMedId(newMed.MedIdFromPatientMedication);
            }

            return newMed;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Renew(Guid providerId, Guid locationId, PatientMedication patientMedication, out PatientMedication medToRenew, bool canCreateEncounter, Guid transactionId)
        {
            ClinicalChartResult result = new ClinicalChartResult();
            result.Succeeded = true;

            // Works on a copy carrying the caller's provider and location and the session
            // practice; the out parameter hands that copy, with its new id, back to the caller.
            medToRenew = new PatientMedication(patientMedication)
            {
                ProviderId = providerId,
                LocationId = locationId,
                PracticeId = this.Session.PracticeId
            };

            // Generic substitution is allowed exactly when the prescription is not marked
            // dispense-as-written.
            medToRenew.IsGenericAllowed = !medToRenew.DispenseAsWritten;

            // "PRN" in any letter case is stored as "PR"; DeaRefillLimitCheck treats any refill
            // value starting with "PR" as PRN, so both forms are recognised there.
            if (medToRenew.RXRefills != null && medToRenew.RXRefills.ToUpper() == "PRN")
            {
                medToRenew.RXRefills = "PR";
            }

            // Any failure saving the custom sig is discarded without logging, and the renew
            // continues.
            if (patientMedication.CustomSig != null)
            {
                using (var dataAccess = this.CreateService<IMedicationMasterDataAccess>())
                {
                    try
                    {
                        // Save custome sig info
                        patientMedication.CustomDosageId = dataAccess.SaveCustomDosageOrder(patientMedication.CustomSig, transactionId);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // The data access returns the new medication's id; Guid.Empty is treated as no
                // record created, so no note is written.
                Guid newMedicationId = dataAccess.Renew(medToRenew, canCreateEncounter, this.Session.UserId.ToString(), transactionId);
                medToRenew.UniqueId = newMedicationId;

                if (newMedicationId != Guid.Empty && medToRenew.Note != null)
                {
                    medToRenew.Note.MedicationId = medToRenew.UniqueId;
                    // The note gets a fresh NoteId rather than the one it carried in.
                    medToRenew.Note.NoteId = System.Guid.NewGuid();
                    dataAccess.AddNote(medToRenew.Note, transactionId);
                }
            }

            // Succeeded is always true here; a failure inside dataAccess.Renew surfaces as an
            // exception, since that call has no try block.
            return result;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Update(PatientMedication patientMedication, Guid transactionId)
        {
            ClinicalChartResult result = new ClinicalChartResult();
            result.Succeeded = true;

            // Same silent sig save as Renew, writing the returned id into CustomDosageId before
            // the medication is updated so the update stores it.
            if (patientMedication.CustomSig != null)
            {
                using (var dataAccess = this.CreateService<IMedicationMasterDataAccess>())
                {
                    try
                    {
                        // Save custome sig info
                        patientMedication.CustomDosageId = dataAccess.SaveCustomDosageOrder(patientMedication.CustomSig, transactionId);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // The note is added only when the update reports success; the returned result
                // stays Succeeded either way.
                bool success = dataAccess.Update(patientMedication, transactionId);
                if (success && patientMedication.Note != null)
                {
                    patientMedication.Note.MedicationId = patientMedication.UniqueId;
                    dataAccess.AddNote(patientMedication.Note, transactionId);
                }
            }

            return result;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedication GetPatientMedicationFromMedicationMaster(MedicationMaster med)
        {
            // Builds a PatientMedication from a master record through the factory; nothing is read
            // from or written to storage.
            var patientMed = ClinicalChartFactory.ConvertPatientMedication(med);
            return patientMed;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ValidationErrorMessage> ValidatePrescription(
            PatientMedication med,
            ValidationPreferences prefs)
        {
            // parse parameters
            bool sigRequired = prefs.SigRequired;
            // Each check below adds its own message and none returns early, so the caller receives
            // every failing field in one list.
            bool stopDateRequired = prefs.StopDateRequired;
            bool diagnosisRequired = prefs.DiagnosisRequired;
            bool allowNonNumericQtyVal = prefs.AllowNonNumericQuantity;

            // perform validation against schema constraints and business rules
            List<ValidationErrorMessage> messages = new List<ValidationErrorMessage>();

            // Sig is required field unless IsPrescribedElse is flagged. 
            if (sigRequired && !med.IsPrescribedElse && string.IsNullOrEmpty(med.SigDescription) && med.CustomSig == null && !med.PRNIndicator )
            {
                // Besides the prescribed-elsewhere case, a missing sig description is also
                // accepted when a custom sig is attached or the PRN indicator is set.
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_SIG_REQUIRED,
                    ValidationErrorFieldType.Sig));
            }

            // Stop Date is required field unless IsPrescribedElse is flagged. 
            if (stopDateRequired && med.StopDate == DateTime.MinValue && !med.IsPrescribedElse)
            {
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_STOP_DATE_REQUIRED,
                    ValidationErrorFieldType.StopDate));
            }

            // Diagnosis Code is required field unless IsPrescribedElse is flagged. 
            if (diagnosisRequired && string.IsNullOrEmpty(med.DiagnosisCode) && !med.IsPrescribedElse)
            {
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_DIAGNOSIS_REQUIRED,
                    ValidationErrorFieldType.Diagnosis));
            }

            // Start Date is required field unless IsPrescribedElse is flagged. 
            if (!med.IsPrescribedElse && med.StartDate == DateTime.MinValue)
            {
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_START_DATE_REQUIRED,
                    ValidationErrorFieldType.StartDate));
            }

            // Start Date cannot be later than the Stop Date
            if (!med.IsPrescribedElse && (DateTime.Compare(med.StartDate, med.StopDate) > 0)
                && med.StartDate > DateTime.MinValue && med.StopDate > DateTime.MinValue)
            {
                // Compared only when both dates are set, so an unset stop date (MinValue) never
                // counts as earlier than the start.
                messages.Add(CreateValidationErrorMessage(
                    string.Format(Resources.VLD_ERR_START_DATE_GT_STOP_DATE, med.StartDate.ToShortDateString(), med.StopDate.ToShortDateString()),
                    ValidationErrorFieldType.StartDate));
            }

            // Qty Prescribed is required, must be numeric and limited to two 
            // decimal places. 
            if (string.IsNullOrEmpty(med.RXQuantity))
            {
                // To give a provider complete flexibility over the format and 
                // value of prescription quantity, allow the field to be blank 
                // if AllowNonNumericQtyVal flag is true.
                if (!allowNonNumericQtyVal && !med.IsPrescribedElse)
                {
                    // A blank quantity is accepted when non-numeric quantities are allowed or the
                    // medication is prescribed elsewhere.
                    messages.Add(CreateValidationErrorMessage(
                        Resources.VLD_ERR_QTY_REQUIRED,
                        ValidationErrorFieldType.Quantity));
                }
            }
            else
            {
                // The same two conditions that allow a blank quantity also turn off numeric
                // checking of a non-blank one.
                var validateQty = true;

                if (allowNonNumericQtyVal || med.IsPrescribedElse)
                {
                    validateQty = false;
                }

                if (validateQty)
                {
                    decimal qtyPrescribed = 0.0M;
                    // A value that fails to parse under the current culture leaves qtyPrescribed
                    // at 0 and is reported as invalid. Examples: "30" and "2.5" pass, "abc" and
                    // "0" fail, and "100000" exceeds the 99999 ceiling.
                    decimal.TryParse(med.RXQuantity, out qtyPrescribed);
                    if (qtyPrescribed <= 0.0M || qtyPrescribed > 99999.0M)
                    {
                        messages.Add(CreateValidationErrorMessage(
                            Resources.VLD_ERR_QTY_INVALID,
                            ValidationErrorFieldType.Quantity));
                    }
                }
            }

            // Prior Authorization Date, if specified, must be a valid. 
            if (med.PriorAuthorizationIndicator
                && !med.IsPrescribedElse
                && med.PriorAuthorizationDate == DateTime.MinValue)
            {
                // Applies only when prior authorization is indicated; the date counts as missing
                // when it is still MinValue.
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_PRIOR_AUTH_DATE_INVALID,
                    ValidationErrorFieldType.PriorAuthorizationDate));
            }

            // Provider is a required field.
            if (med.ProviderId == Guid.Empty)
            {
                // Provider and location are required even for medications prescribed elsewhere.
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_PROVIDER_REQUIRED,
                    ValidationErrorFieldType.Provider));
            }

            // Location is a required field.
            if (med.LocationId == Guid.Empty)
            {
                messages.Add(CreateValidationErrorMessage(
                    Resources.VLD_ERR_LOCATION_REQUIRED,
                    ValidationErrorFieldType.Location));
            }

            int refillQty;
            // With the PRN indicator set, refill count checks are skipped here;
            // DeaRefillLimitCheck still inspects RXRefills.
            if (!med.PRNIndicator)
            {
                // Refill Qty is required, must be numeric and limited to between 0 
                if (!int.TryParse(med.RXRefills, out refillQty))
                {
                    // When parsing fails, int.TryParse sets refillQty to 0, so the range check
                    // below passes and only the non-numeric message is added. Example: "abc"
                    // yields one message, "150" yields only the range message.
                    messages.Add(CreateValidationErrorMessage(
                        string.Format(Resources.VLD_ERR_REFILL_QTY_NON_NUMERIC, med.RXRefills),
                        ValidationErrorFieldType.RefillQty));
                }

                // Refill Qty is required, must be numeric and limited to between 0 
                // and 99. An exception is made when the Prescibed Elsewhere flag is 
                // set, in which case this field can be < 0. 
                if (refillQty < 0 || refillQty > 99)
                {
                    if (med.IsPrescribedElse == false)
                    {
                        messages.Add(CreateValidationErrorMessage(
                            Resources.VLD_ERR_REFILL_QTY_INVALID,
                            ValidationErrorFieldType.RefillQty));
                    }
                }
            }

            // Validate that the prescription does not exceed DEA refill limits
            var deaValidationMessage = DeaRefillLimitCheck(med, prefs.DeaId, prefs.CheckDeaRefillLimit, prefs.DeaRefillLimitUserOverride);
            // The DEA check yields at most one message, added after all field messages.
            if (deaValidationMessage != null)
            {
                messages.Add(deaValidationMessage);
            }

            return messages;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ValidationErrorMessage> ValidatePrescriptionForRenew(
            PatientMedication med,
            ValidationPreferences prefs)
        {
            // Renew validation checks only whether the medication is still available in the
            // medication master; prefs is not consulted.
            var messages = new List<ValidationErrorMessage>();

            // Check if medication is available
            if (!IsMedicationAvailable(med))
            {
                messages.Add(
                    CreateValidationErrorMessage(
                        string.Format(Resources.VLD_ERR_NO_LONGER_AVAILABLE, med.MedIdFromPatientMedication, med.NDC_ID),
                        ValidationErrorFieldType.MedicationName));
            }

            return messages;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public bool IsDuplicateMedication(PatientMedication med, Guid personId)
        {
            bool isDupe = false;

            // find all prescriptions for a single drug and return
            // currently defined as matching medication master drug and start date
            var chart = this.Session.GetContext<ClinicalContext>().Chart;

            // A duplicate is another chart row with the same NDC_ID, GCN_SeqNo and MedId starting
            // on the same calendar day; excluding the same UniqueId keeps an edited record from
            // matching itself. Unlike Get, this search is not limited to the session practice.
            var dupMeds = chart.Medications
                .Where(m =>
                    m.NDC_ID == med.NDC_ID &&
                    m.GCN_SeqNo == med.GCN_SeqNo &&
                    m.MedIdFromPatientMedication == med.MedIdFromPatientMedication &&
                    m.StartDate.Date == med.StartDate.Date &&
                    m.UniqueId != med.UniqueId);

            // Any single match is enough to report a duplicate.
            if (dupMeds.Count() > 0)
            {
                isDupe = true;
            }

            return isDupe;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public RxNoteType GetLastNote(Guid uniqueId, Guid personId)
        {
            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // Pass-through to the data access; the service is disposed once the note is read.
                return dataAccess.GetLastNote(uniqueId, personId);
            }
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult StopMedication(PatientMedication patientMedication, bool markAsIneffective, Guid transactionId)
        {
            ClinicalChartResult retVal = new ClinicalChartResult();

            ServerDateTime serverTime = null;
            // Reads the current time from the main database and expresses it in the session's time
            // zone, so the stop date follows the user's calendar day rather than the application
            // server clock.
            using (var dataClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                serverTime = new ServerDateTime(dataClient.TimeZoneDbHelper, dataClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone);
            }

            // Only the date part is kept, so the stop date has no time component.
            patientMedication.StopDate = serverTime.ServerTime.Date;

            if (markAsIneffective == true)
            {
                // Runs after StopDate is set because MarkAsIneffective copies StopDate into the
                // allergy's onset date; its note and allergy are written before the medication
                // update.
                this.MarkAsIneffective(patientMedication, transactionId);
            }
            
            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // The update's return value is not checked; the result below is marked succeeded
                // regardless.
                dataAccess.Update(patientMedication, transactionId);
            }

            retVal.Succeeded = true;

            return retVal;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public void MarkAsIneffective(PatientMedication patientMedication, Guid transactionId)
        {
            // A Stop-type note with fixed resource text records why the medication ended, keyed by
            // the medication's UniqueId.
            RxNote rxNote = new RxNote
            {
                NoteId = Guid.NewGuid(),
                MedicationId = patientMedication.UniqueId,
                Note = Resources.NOTE_TEXT_MARK_INEFFECTIVE,
                NoteType = RxNoteTypeId.Stop
            };

            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                dataAccess.AddNote(rxNote, transactionId);
            }

            // Records the drug as an allergy keyed by its HICLSeqNo, carrying over the person,
            // practice, encounter, location and provider of the medication, with the brand name as
            // comment and the stop date as onset.
            PatientAllergy patientAllergy = new PatientAllergy
            {
                UniqueId = Guid.NewGuid(),
                AllergyId = patientMedication.HICLSeqNo.ToString(),
                AllergyTypeId = 6,
                LegacyTypeId = 6,
                EnterpriseId = patientMedication.EnterpriseId,
                PracticeId = patientMedication.PracticeId,
                PersonId = patientMedication.PersonId,
                EncounterId = patientMedication.EncounterId,
                LocationId = patientMedication.LocationId,
                ProviderId = patientMedication.ProviderId,
                AllergyComment = patientMedication.BrandName,
                RxnDesc = Resources.ALLERGY_INEFFECTIVE_DESC,
                Description = Resources.ALLERGY_INEFFECTIVE_DESC,
                DateOnset = patientMedication.StopDate
            };

            using (var allergyDataAccess = this.CreateService<IPatientAllergyDataAccess>())
            {
                // Written under Guid.Empty as the transaction id.
                allergyDataAccess.Add(patientAllergy, Guid.Empty);
            }
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public void AddNote(RxNote note, Guid transactionId)
        {
            using (var dataAccess = this.CreateService<IPatientMedicationDataAccess>())
            {
                // Pass-through to the data access without filling in NoteId or MedicationId, so
                // the caller must set both.
                dataAccess.AddNote(note, transactionId);
            }
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<RxNoteType> GetRxNoteTypes()
        {
            // A new list of the five note types is built on each call, with display names taken
            // from resources.
            var types = new List<RxNoteType>()
            {
                new RxNoteType(RxNoteTypeId.None, Resources.NOTE_TYPE_NONE),
                new RxNoteType(RxNoteTypeId.General, Resources.NOTE_TYPE_GENERAL),
                new RxNoteType(RxNoteTypeId.Patient, Resources.NOTE_TYPE_PATIENT),
                new RxNoteType(RxNoteTypeId.Prescribe, Resources.NOTE_TYPE_PRESCRIBE),
                new RxNoteType(RxNoteTypeId.Stop, Resources.NOTE_TYPE_STOP)
            };
            return types;
        }

        /// <summary>
        /// Nothing is held between calls; each method creates and disposes its own data-access
        /// services in using blocks.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns at most one message; when several conditions match, the last assignment wins.
        /// Example: RXRefills "PR" with deaId "1", the limit check on, no user override and a
        /// nonzero MedId first sets the PRN message, which the refill-quantity message then
        /// replaces.
        /// </summary>
        private static ValidationErrorMessage DeaRefillLimitCheck(PatientMedication med, string deaId, bool checkDeaRefillLimit, bool deaRefillLimitUserOverride)
        {
            // Any refill text starting with "PR" in any case, such as "PR" or "PRN", counts as
            // PRN.
            bool isPRN = !string.IsNullOrEmpty(med.RXRefills) && med.RXRefills.ToUpper().StartsWith("PR");
            ValidationErrorMessage validationMessage = null;

            // DEA refill limit checks only necessary on normal prescriptions
            if (med.IsPrescribedElse == false && !string.IsNullOrEmpty(med.RXRefills))
            {
                // A zero MedId is flagged, but later assignments or the early return below can
                // replace this message.
                if (med.MedIdFromPatientMedication == 0)
                {
                    validationMessage = CreateValidationErrorMessage(Resources.VLD_ERR_DEA_MEDID_REQUIRED, ValidationErrorFieldType.MedicationName);
                }

                int refillQty = -1;

                // If refills are not PRN (or non-numeric) and refills are within DEA limit of 5,
                // skip all further checks
                if (!isPRN && int.TryParse(med.RXRefills, out refillQty) && ((refillQty <= 5) && (refillQty >= 0)))
                {
                    // A numeric refill count from 0 to 5 that is not PRN ends the check with no
                    // message. Example: "3" returns null, while "6", "-1" or "abc" continue.
                    return null;
                }

                // DEA ID '0' is installatin default (no DEA ID) 
                if (deaId != "0")
                {
                    // PRN not allowed field-wide in any case
                    if (isPRN)
                    {
                        // PRN refills are flagged only when a DEA ID other than "0" is given and
                        // the limit check is on; a null deaId also passes the "0" test.
                        if (checkDeaRefillLimit)
                        {
                            validationMessage = CreateValidationErrorMessage(Resources.VLD_ERR_DEA_PRN_DUR_SETTING, ValidationErrorFieldType.RefillQtyPRN);
                        }
                    }
                }

                // PRN may or may not be selected

                // if the setting says refills capped to 5
                if (checkDeaRefillLimit && deaRefillLimitUserOverride == false &&  med.MedIdFromPatientMedication > 0)
                {
                    // Reached for PRN, non-numeric and out-of-range counts alike; the message
                    // shows the entered refills with the cap of 5, and applies only when the limit
                    // check is on, the user has no override and the MedId is positive.
                    validationMessage = CreateValidationErrorMessage(
                        string.Format(Resources.VLD_ERR_DEA_REFILL_QTY, med.RXRefills, 5),
                        ValidationErrorFieldType.RefillQty);
                }
            }

            // return
            return validationMessage;
        }

        /// <summary>
        /// Pairs message text with the field it belongs to so the caller can attach it to that
        /// field.
        /// </summary>
        private static ValidationErrorMessage CreateValidationErrorMessage(string message, ValidationErrorFieldType fieldType)
        {
            ValidationErrorMessage validationMessage = new ValidationErrorMessage()
            {
                Message = message,
                FieldType = fieldType
            };

            return validationMessage;
        }

        /// <summary>
        /// Asks the medication master whether the MedId is still available; the data-access service
        /// lives only for this one call.
        /// </summary>
        private bool IsMedicationAvailable(PatientMedication med)
        {
            bool isMedicationAvailable;
            using (var dataAccess = this.CreateService<IMedicationMasterDataAccess>())
            {
                isMedicationAvailable = dataAccess.MedicationAvailablityCheck(med.MedIdFromPatientMedication);
            }
            return isMedicationAvailable;
        }
    }
}
