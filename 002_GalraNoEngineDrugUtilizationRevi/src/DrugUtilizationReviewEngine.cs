/*
 * Screens a new prescription, a new allergy or a new diagnosis against the patient's chart and
 * drug reference data, and turns each finding into a DrugInteractionProblem alert.
 * PerformDrugUtilizationReview runs the individual checks in turn (UDM, contraindication,
 * drug-to-allergy, drug-to-drug, duplicate, UDA, ineffective, pediatric, geriatric), unions their
 * lists and orders them by SeverityLevel. Most checks take a snapshot from GetDURPreferences, and
 * several read the chart from the session's ClinicalContext. The Create* helpers each build one
 * alert, filter it by severity thresholds and practice visibility, and append it unless an equal
 * alert is already listed. The audit methods persist alerts or cancellations under an audit id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using GalraNo.Contract.EHR;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.DataAccess.DrugUtilizationReview;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.iFX.Cache;
using RenvoVo.Server;
using GalraNo.iFX.Core;
using GalraNo.Core;
using GalraNo.Data;

namespace GalraNo.Engine.DrugUtilizationReview
{
    /// <summary>
    /// Runs in process; each method opens its data access service through CreateService inside a
    /// using block, so the instance is disposed before the method returns. The chart is whatever
    /// ClinicalContext the Session holds at call time.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class DrugUtilizationReviewEngine : InProcServiceBase, IDrugUtilizationReviewEngine
    {

        #region Fields

        /// <summary>
        /// User preference keys read in GetDURPreferences with the session's enterprise, practice
        /// and user ids. They come in pairs of a boolean Use flag and a level; when the flag is
        /// true, the Display helpers compare against the universal default level instead of the
        /// user's own level.
        /// </summary>
        private const string DUR_USE_CONTRAINDICATION_LEVEL_PREF = "MED_COND_INTX_LEV_USED";
        private const string DUR_CONTRAINDICATION_DIRECT_LEVEL_PREF = "MED_DIRCOND_INTX_LEVEL";
        private const string DUR_CONTRAINDICATION_RELATED_LEVEL_PREF = "MED_RELCOND_INTX_LEVEL";
        private const string DUR_USE_GERIATRIC_PRECAUTIONS_LEVEL_PREF = "MED_GER_INTER_LVL_DEFUSED";
        private const string DUR_GERIATRIC_PRECAUTIONS_LEVEL_PREF = "MED_GER_INTERACTION_LEVEL";
        private const string DUR_USE_PEDIATRIC_PRECAUTIONS_LEVEL_PREF = "MED_PED_INTER_LVL_DEFUSED";
        private const string DUR_PEDIATRIC_PRECAUTIONS_LEVEL_PREF = "MED_PED_INTERACTION_LEVEL";
        /// <summary>
        /// Allergy pair: when the DEFUSED flag is true, CreateDrugToAllergyProblem uses the
        /// universal allergy level instead of this user level.
        /// </summary>
        private const string MED_ALLERGY_INTERACTION_LEVEL = "MED_ALLERGY_INTERACTION_LEVEL";
        private const string MED_ALLERGY_INTER_LVL_DEFUSED = "MED_ALLERGY_INTER_LVL_DEFUSED";
        /// <summary>
        /// Drug-to-drug pair, read with the literal 9 where the other levels pass 3;
        /// CreateDrugToDrugProblem uses the universal level when the DEFUSED flag is true.
        /// </summary>
        private const string MED_INTERACTION_LEVEL = "MED_INTERACTION_LEVEL";
        private const string MED_INTER_LVL_DEFUSED = "MED_INTER_LVL_DEFUSED";

        #endregion  Fields

        #region MOBILE_INVISIBLE_METHOD

        /// <summary>
        /// Builds a fresh snapshot on every call; nothing is cached here, so the extra call inside
        /// PerformDrugToDrugCheck reads every key again. Universal settings come by
        /// UniversalPreferenceKey, user settings by the string constants above, scoped to the
        /// session's enterprise, practice and user.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DURPreferences GetDURPreferences()
        {
            // Each level acts as an inclusive ceiling in the code that reads it: an alert is kept
            // when its SeverityLevel is less than or equal to the chosen level. With level 3,
            // severities 1, 2 and 3 pass and 9 does not; with the drug-to-drug level 9, all of 1,
            // 2, 3 and 9 pass.
            return new DURPreferences
            {
                CheckInteraction = PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.CheckDrugInteraction),
                CheckContraindications = PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.CheckPrescribingContraindications),
                CheckDuplicateMeds = PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.CheckDuplicateMedications),
                IsCheckUDM = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.CheckUDM),
                IncludeStoppedToday = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.IncludeNotCurrentMeds),
                TextRequiredForContraindication = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.RequireTextForContra),
                TextRequiredForAllergy = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.RequireTextForAllergy),
                TextRequiredForDrug = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.RequireTextForDrug),
                TextRequiredForDuplicateMedication = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.RequireTextForDuplicates),
                ContraindicationDirectLevelDefault = PreferenceHelper.GetUniversalPreference<int>(3, UniversalPreferenceKey.MedDirCondInLEv),
                ContraindicationRelatedLevelDefault = PreferenceHelper.GetUniversalPreference<int>(3, UniversalPreferenceKey.MedRelCondInLev),
                GeriatricAge = PreferenceHelper.GetUniversalPreference<int>(65, UniversalPreferenceKey.NomGeriatricAge),
                GeriatricPrecautionLevelDefault = PreferenceHelper.GetUniversalPreference<int>(3, UniversalPreferenceKey.MedGerInterLvl),
                PediatricPrecautionLevelDefault = PreferenceHelper.GetUniversalPreference<int>(3, UniversalPreferenceKey.MedPediInterLvl),

                UseContraindicationLevel = PreferenceHelper.GetUserPreference<bool>(false, DUR_USE_CONTRAINDICATION_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                ContraindicationDirectLevel = PreferenceHelper.GetUserPreference<int>(3, DUR_CONTRAINDICATION_DIRECT_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                ContraindicationRelatedLevel = PreferenceHelper.GetUserPreference<int>(3, DUR_CONTRAINDICATION_RELATED_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                UseGeriatricPrecautionsLevel = PreferenceHelper.GetUserPreference<bool>(false, DUR_USE_GERIATRIC_PRECAUTIONS_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                GeriatricPrecautionLevel = PreferenceHelper.GetUserPreference<int>(3, DUR_GERIATRIC_PRECAUTIONS_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                UsePediatricPrecautionsLevel = PreferenceHelper.GetUserPreference<bool>(false, DUR_USE_PEDIATRIC_PRECAUTIONS_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                PediatricPrecautionLevel = PreferenceHelper.GetUserPreference<int>(3, DUR_PEDIATRIC_PRECAUTIONS_LEVEL_PREF,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                MedAllergyInteractionLevel = PreferenceHelper.GetUserPreference<int>(3, MED_ALLERGY_INTERACTION_LEVEL,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                MedAllergyInterLvlDiffused = PreferenceHelper.GetUserPreference<bool>(false, MED_ALLERGY_INTER_LVL_DEFUSED,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                medInteractionLevel = PreferenceHelper.GetUserPreference<int>(9, MED_INTERACTION_LEVEL,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                medInterLvlDefuesd = PreferenceHelper.GetUserPreference<bool>(false, MED_INTER_LVL_DEFUSED,
                    this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId),
                medInteractionLevelDefault = PreferenceHelper.GetUniversalPreference<int>(9, UniversalPreferenceKey.MedInterLevel),
                MedAllergyInteractionLevelDefault = PreferenceHelper.GetUniversalPreference<int>(3, UniversalPreferenceKey.MedAllergyInterLevel)
            };
        }

        #endregion

        // General Functions
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformAllergyToDrugInteractionsCheck(DURAllergyCriteria durCriteria)
        {
            // Starts as an empty list so the early return hands back an empty sequence rather than
            // null.
            IEnumerable<DrugInteractionProblem> interactionProblemList = new List<DrugInteractionProblem>();
            // PersonId is assigned again after the copy constructor, so the copy carries the
            // caller's person id whatever that constructor copies.
            var newDurCriteria = new DURAllergyCriteria(durCriteria) { PersonId = durCriteria.PersonId };
            var preferences = this.GetDURPreferences();
            // Only an explicit false CheckInteraction stops here; a null preferences object falls
            // through to PerformAllergyToDrugCheck.
            if (preferences != null && !preferences.CheckInteraction)
            {
                return interactionProblemList;
            }

            // PerformAllergyToDrugCheck takes a sequence of criteria, so the single copy is
            // wrapped in a one-item list.
            List<DURAllergyCriteria> durAllergyCriteriaList = new List<DURAllergyCriteria>();
            durAllergyCriteriaList.Add(newDurCriteria);
            interactionProblemList = PerformAllergyToDrugCheck(durAllergyCriteriaList, preferences);

            return interactionProblemList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformContraindicationsCheckForNewDiagnosis(PatientDiagnosis patientDiagnosis)
        {
            // No CheckInteraction or CheckContraindications gate applies on this path; each
            // contraindication the data layer returns for the diagnosis is screened only by end
            // date and Display level.
            IEnumerable<DrugInteractionProblem> interactionProblemList = new List<DrugInteractionProblem>();
            
            // get Preferences
            DURPreferences preferences = this.GetDURPreferences();
            
            interactionProblemList = PerformContraindicationsCheckForAllMeds(patientDiagnosis, preferences);

            return interactionProblemList;
        }

        /// <summary>
        /// Main entry for a new prescription. Order matters: the new-med UDM check runs first
        /// because its result decides whether the contraindication, allergy and drug-to-drug checks
        /// run at all; the remaining checks run regardless of it.
        /// </summary>
        public IEnumerable<DrugInteractionProblem> PerformDrugUtilizationReview(DURCriteria durCriteria)
        {
            IEnumerable<DrugInteractionProblem> interactionProblemList = new List<DrugInteractionProblem>();

            // Each result starts as an empty list so a skipped check still contributes nothing,
            // rather than null, to the Union chain below.
            IEnumerable<DrugInteractionProblem> DUPList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> CIList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> DtoAList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> DtoDList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> DMList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> IEList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> UDMList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> UDAList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteractionProblem> PCList = new List<DrugInteractionProblem>();   // Pediatric Precautions
            IEnumerable<DrugInteractionProblem> GCList = new List<DrugInteractionProblem>();   // Geriarti Precautions

            // Set-up the object that we'll use for our checking
            var newDurCriteria = new DURCriteria(durCriteria) { PersonId = durCriteria.PersonId };

            // get Preferences
            DURPreferences preferences = this.GetDURPreferences();
            // Same gate as the allergy entry point: CheckInteraction false returns the empty list
            // before any check runs, including the duplicate and UDM checks.
            if (preferences != null && !preferences.CheckInteraction)
            {
                return interactionProblemList;
            }

            // PerformNewMedUDMCheck returns an alert only when IsCheckUDM is true and the NDC
            // starts with UDM, so the condition below holds exactly when that list is empty.
            // Example: a UDM-prefixed NDC with IsCheckUDM on yields one alert, and the three
            // clinical checks are skipped.
            DUPList = PerformNewMedUDMCheck(newDurCriteria, preferences);
            if (!((DUPList != null) && (DUPList.Count() > 0) && preferences.IsCheckUDM))  // Don't throw adverse alert if user "mistakenly" prescribes UDM eventhough UDMs are deactivated in Admin
            {
                // Contraindication and drug-to-allergy checks use the same copied criteria; each
                // builds its own list, so their relative order does not change either result.
                CIList = PerformContraindicationsCheck(newDurCriteria, preferences);
                DtoAList = PerformDrugToAllergyCheck(newDurCriteria, preferences);

                // Collapses drug-to-allergy alerts sharing Description and SeverityLevel, keeping
                // the first in list order. Two alerts that differ only in Cause or Warning become
                // one entry.
                DtoAList = DtoAList.GroupBy(z => new { z.Description, z.SeverityLevel }).Select(z => z.First());

                DtoDList = PerformDrugToDrugCheck(newDurCriteria, preferences);
            }

            // Duplicate Medication check
            DMList = PerformDuplicateMedicationCheck(newDurCriteria, preferences);

            // Reads the universal CheckUDM key directly rather than through the snapshot; when on,
            // every current UDM medication on the chart gets an alert, not only the new one.
            if (PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.CheckUDM))
            {
                UDMList = PerformUDMCheck(newDurCriteria, preferences);
            }

            // UDA alerts list the chart's allergies with AllergyTypeId 5; this check takes no
            // preferences.
            if (PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.CheckUDA))
            {
                UDAList = PerformUDACheck(newDurCriteria);
            }

            // Ineffective alerts come from allergies recorded against this drug's HICL sequence
            // number.
            IEList = PerformIneffectiveCheck(newDurCriteria, preferences);

            // Precaution checks are skipped when DisableMeaningfulUse is set. A user level of 0
            // skips the respective check before any lookup, even though Display would otherwise
            // compare against the universal default when the Use flag is on.
            if (!newDurCriteria.DisableMeaningfulUse)
            {
                PCList = (preferences.PediatricPrecautionLevel == 0) ? PCList : PerformPediatricPrecautionsCheck(newDurCriteria, preferences);
                GCList = (preferences.GeriatricPrecautionLevel == 0) ? GCList : PerformGeriatricPrecautionsCheck(newDurCriteria, preferences);
            }

            // Combine and Sort the warnings
            interactionProblemList = DUPList.Union(CIList).Union(DtoAList).Union(DtoDList).Union(DMList).Union(UDMList).Union(UDAList).Union(IEList).Union(PCList).Union(GCList);
            interactionProblemList = interactionProblemList.OrderBy(dip => dip.SeverityLevel);

            return interactionProblemList;
        }

        /// <summary>
        /// Performs duplicate medication checking
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="prefs"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformDuplicateMedicationCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Finds current chart medications that duplicate the prescription, at most one alert
            // per NDC for UDM drugs or per HICL sequence number for others. Returns empty when
            // CheckDuplicateMeds is off or no chart is loaded.
            var interactionProblemList = new List<DrugInteractionProblem>();

            if (prefs.CheckDuplicateMeds)
            {
                var chart = this.Session.GetContext<ClinicalContext>().Chart;
                if (chart != null)
                {
                    IEnumerable<PatientMedication> medicationList = chart.Medications;
                    // Keeps medications with no stop date (MinValue) or a future stop date, and a
                    // stop date of today only when IncludeStoppedToday is true; past stop dates
                    // are dropped. The query is lazy and is evaluated again by the nested renewal
                    // loop below.
                    medicationList = medicationList.Where(med => (med.StopDate == DateTime.MinValue || ((med.StopDate.Date >= DateTime.Now.Date && prefs.IncludeStoppedToday) || (med.StopDate.Date > DateTime.Now.Date && !prefs.IncludeStoppedToday))));

                    bool isUdm = false;
                    // A null NdcId skips this block, leaving isUdm false and sending the drug down
                    // the HICL comparison. A non-UDM drug without a positive HiclSeqNo cannot be
                    // compared, so one not-enough-info alert is returned at once; the list is
                    // still empty, so the duplicate test cannot block it.
                    if (criteria.NdcId != null)
                    {
                        isUdm = criteria.NdcId.ToUpper().StartsWith("UDM");
                        if (!(isUdm || (criteria.HiclSeqNo > 0)))
                        {
                            var dip = new DrugInteractionProblem();
                            dip.Description = Resources.DUR_WARNING_NOT_ENOUGH_INFO;
                            if (!IsDuplicateProblem(interactionProblemList, dip))
                            {
                                interactionProblemList.Add(dip);
                                return interactionProblemList;
                            }
                        }
                    }

                    // Record which NDC and HICL values already produced an alert, so each value
                    // yields at most one duplicate alert however many chart entries share it.
                    List<string> ndcProcessedList = new List<string>();
                    List<int> hicSeqnProcessedList = new List<int>();
                    bool selectedAlreadyFound = false;
                    foreach (PatientMedication patMedItem in medicationList)
                    {
                        // Matches on both GCN, with GcnSeqNo cast to double for the comparison,
                        // and UniqueId; because the flag is set only once, this is a one-time
                        // skip.
                        if (prefs.IsReviewMode && !selectedAlreadyFound && patMedItem.GCN_SeqNo == (double)criteria.GcnSeqNo && patMedItem.UniqueId == criteria.UniqueId)
                        {
                            //prvent the 1st occurance of a selected duplicate from being caught by itself...
                            //let it be caught as other duplicates occuring latter in the list by not setting this flag to true
                            selectedAlreadyFound = true;
                        }
                        else
                        {
                            // Set when this entry has been renewed into a child with more original
                            // refills; such a parent is left out of duplicate checking.
                            bool renewCick = false;

                            //ignore parent renewed medications
                            if (patMedItem.UniqueId == patMedItem.RenewParentId)
                            {
                                int parentRefill = string.IsNullOrEmpty(patMedItem.OrgRefills) ? 0 : Convert.ToInt32(patMedItem.OrgRefills);
                                foreach (PatientMedication p in medicationList)
                                {
                                    if (p.UniqueId != patMedItem.UniqueId && p.RenewParentId == patMedItem.UniqueId)
                                    {
                                        int childRefill = string.IsNullOrEmpty(p.OrgRefills) ? 0 : Convert.ToInt32(p.OrgRefills);
                                        if (childRefill > parentRefill)
                                        {
                                            renewCick = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!renewCick)
                            {
                                // For UDM drugs the NDC strings must match exactly, including
                                // case; HICL numbers are not compared on this path.
                                if (isUdm)
                                {
                                    if (criteria.NdcId == patMedItem.NDC_ID)
                                    {
                                        bool alreadySelected = false;
                                        foreach (var selectedNdcItem in ndcProcessedList)
                                        {
                                            // They have selected already
                                            if (selectedNdcItem == patMedItem.NDC_ID)
                                            {
                                                alreadySelected = true;
                                                break;
                                            }
                                        }
                                        if (!alreadySelected)
                                        {
                                            // With UDM checking on, a match yields a UDM alert for
                                            // the new drug instead of a duplicate alert, and the
                                            // NDC is not recorded, so later matches rely on
                                            // IsDuplicateProblem to avoid repeats.
                                            if (prefs.IsCheckUDM)
                                            {
                                                var drugName = criteria.GenericIndicator ? criteria.GenericName : criteria.BrandName;
                                                CreateUDMAlert(0, criteria.NdcId, drugName, ref interactionProblemList);
                                            }
                                            else
                                            {
                                                CreateDuplicateMedProblem(patMedItem, criteria, ref interactionProblemList, prefs.TextRequiredForDuplicateMedication);
                                                ndcProcessedList.Add(patMedItem.NDC_ID);
                                            }
                                        }

                                    }
                                }
                                else if (patMedItem.HICLSeqNo == criteria.HiclSeqNo && patMedItem.UniqueId != criteria.UniqueId)
                                {
                                    bool alreadySelected = false;
                                    foreach (var selectedHicItem in hicSeqnProcessedList)
                                    {
                                        // They have selected already
                                        if (selectedHicItem == patMedItem.HICLSeqNo)
                                        {
                                            alreadySelected = true;
                                            break;
                                        }
                                    }
                                    if (!alreadySelected)
                                    {
                                        // Entries sharing the prescription's RenewParentId belong
                                        // to its renewal chain and are not reported. The HICL is
                                        // recorded only when an alert is created, so a later entry
                                        // with the same HICL from another chain can still alert.
                                        if (patMedItem.RenewParentId != criteria.RenewParentId)
                                        {
                                            CreateDuplicateMedProblem(patMedItem, criteria, ref interactionProblemList, prefs.TextRequiredForDuplicateMedication);
                                            hicSeqnProcessedList.Add(patMedItem.HICLSeqNo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return interactionProblemList;
        }

        /// <summary>
        /// Creates alerts for the patient's current UDM medications
        /// </summary>
        /// <param name="criteria">DUR Criteria</param>
        /// <param name="prefs">DUR preference</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformUDMCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Lists every current UDM medication on the chart, one alert each. criteria is not
            // read, which is why the allergy path can pass null.
            var interactionProblemList = new List<DrugInteractionProblem>();
            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            if (chart != null)
            {
                IEnumerable<PatientMedication> medicationList = chart.Medications;
                IEnumerable<PatientMedication> udmList = null;
                // As in other checks, a StopDate of MinValue is treated as current here, so
                // medications with no stop date are included. A null NDC_ID on any medication
                // throws.
                if (prefs.IncludeStoppedToday)
                {
                    udmList = medicationList.Where(m => (m.StopDate == DateTime.MinValue || m.StopDate.Date >= DateTime.Now.Date) && m.NDC_ID.ToUpper().StartsWith("UDM"));
                }
                else
                {
                    udmList = medicationList.Where(m => (m.StopDate == DateTime.MinValue || m.StopDate.Date > DateTime.Now.Date) && m.NDC_ID.ToUpper().StartsWith("UDM"));
                }
                if (udmList != null)
                {
                    string drugName;
                    foreach (var med in udmList)
                    {
                        // The alert names the generic or brand name by the medication's own
                        // IsGenericSelected and carries severity 0.
                        drugName = med.IsGenericSelected ? med.GenericName : med.BrandName;
                        CreateUDMAlert(0, med.NDC_ID, drugName, ref interactionProblemList);
                    }
                }
            }
            return interactionProblemList;
        }

        /// <summary>
        /// Creates alerts for the patient's unspecified drug allergies
        /// </summary>
        /// <param name="criteria">DUR Criteria</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformUDACheck(DURCriteria criteria)
        {
            // criteria is not read; each chart allergy with AllergyTypeId 5 yields one alert, and
            // allergies with the same description collapse to one through the duplicate test.
            var interactionProblemList = new List<DrugInteractionProblem>();
            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            if (chart != null)
            {
                IEnumerable<PatientAllergy> unspecifiedAllergies = chart.Allergies.Where(a => a.AllergyTypeId == 5);
                if (unspecifiedAllergies != null)
                {
                    foreach (var allergy in unspecifiedAllergies)
                    {
                        CreateUDAAlert(0, allergy, ref interactionProblemList);
                    }
                }
            }

            return interactionProblemList;
        }

        /// <summary>
        /// Create allergy alert for Ineffective Medication which entered as allergies
        /// </summary>
        /// <param name="criteria">DUR Criteria</param>
        /// <param name="prefs">DUR preference</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformIneffectiveCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // A loaded chart is required to proceed, but the allergies themselves come from the
            // data layer by PersonId, not from the chart.
            var interactionProblemList = new List<DrugInteractionProblem>();

            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            if (chart != null)
            {
                IEnumerable<PatientAllergy> ineffectiveMeds = null;

                using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                {
                    ineffectiveMeds = durDAform.GetIneffectiveAllergies(criteria.PersonId);
                }
                if (ineffectiveMeds != null)
                {
                    // AllergyId is compared as text with HiclSeqNo.ToString(), so HICL 1234
                    // matches "1234" but not "01234". Resolution dates follow the same rule as
                    // stop dates: unresolved or future kept, today only with IncludeStoppedToday.
                    ineffectiveMeds = ineffectiveMeds.Where(a =>
                                        a.AllergyId == criteria.HiclSeqNo.ToString() &&
                                        (
                                            (a.DateResolved == DateTime.MinValue) || ((a.DateResolved.Date >= DateTime.Now.Date && prefs.IncludeStoppedToday) ||
                                            (a.DateResolved.Date > DateTime.Now.Date && !prefs.IncludeStoppedToday))));

                    foreach (var pa in ineffectiveMeds)
                    {
                        CreateIneffectiveMedAlert(0, pa, ref interactionProblemList);
                    }
                }
            }
            return interactionProblemList;
        }

        /// <summary>
        /// perform Drug Mentioned QA UDM check
        /// </summary>
        /// <param name="criteria">DUR Criteria</param>
        /// <param name="prefs">DUR preference</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformNewMedUDMCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Produces at most one alert, for the new drug only, when UDM checking is on and its
            // NDC begins with UDM in any letter case.
            var interactionProblemList = new List<DrugInteractionProblem>();
            if (prefs.IsCheckUDM)
            {
                if (criteria.NdcId != null && criteria.NdcId.ToUpper().StartsWith("UDM"))
                {
                    string name = criteria.GenericIndicator ? criteria.GenericName : criteria.BrandName;
                    CreateUDMAlert(0, criteria.NdcId, name, ref interactionProblemList);
                }
            }
            return interactionProblemList;
        }

        /// <summary>
        /// Performs pediatric precaution checking
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="prefs"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformPediatricPrecautionsCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Looks up pediatric precautions by HICL sequence number when reprndc_ind is set and
            // by GCN sequence number otherwise, then keeps rows whose day range covers the
            // patient's age.
            var interactionProblemList = new List<DrugInteractionProblem>();

            IEnumerable<PediatricPrecaution> precautionList = null;

            using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
            {
                if (criteria.reprndc_ind)
                {
                    precautionList = durDAform.GetPediatricPrecautionsByHiclSeqNo(criteria.HiclSeqNo);
                }
                else
                {
                    precautionList = durDAform.GetPediatricPrecautions(criteria.GcnSeqNo);
                }
            }
            if (precautionList != null)
            {
                // Both bounds are inclusive and in days. Example: MinAge 0, MaxAge 365 and a
                // 200-day-old patient keep the row; at 366 days it is dropped.
                precautionList = precautionList.Where(p => (criteria.PatientAgeInDays >= p.MinAge && criteria.PatientAgeInDays <= p.MaxAge));

                foreach (PediatricPrecaution precaution in precautionList)
                {
                    CreatePediatricPrecautionAlert(precaution, criteria, prefs, ref interactionProblemList);
                }
            }

            return interactionProblemList;
        }

        /// <summary>
        /// Performs geriatric precaution checking
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="prefs"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformGeriatricPrecautionsCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Runs only when the patient is strictly older than GeriatricAge: with 65, a
            // 65-year-old gets no geriatric alerts and a 66-year-old does. Unlike the pediatric
            // check, the returned rows are not filtered by age range.
            var interactionProblemList = new List<DrugInteractionProblem>();

            IEnumerable<GeriatricPrecaution> precautionList = null;

            if (criteria.PatientAgeInYears > prefs.GeriatricAge)
            {
                using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                {
                    if (criteria.reprndc_ind)
                    {
                        // Same lookup choice as the pediatric check: HICL when reprndc_ind is set,
                        // otherwise GCN.
                        precautionList = durDAform.GetGeriatricPrecautionsByHiclSeqNo(criteria.HiclSeqNo);
                    }
                    else
                    {
                        precautionList = durDAform.GetGeriatricPrecautions(criteria.GcnSeqNo);
                    }
                }
                if (precautionList != null)
                {
                    foreach (GeriatricPrecaution precaution in precautionList)
                    {
                        CreateGeriatricPrecautionAlert(precaution, criteria, prefs, ref interactionProblemList);
                    }
                }
            }

            return interactionProblemList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> GetAuditOverrideList(Guid providerId)
        {
            // Pass-through to the data layer for the provider's audit override list; whatever it
            // returns, including null, is handed back unchanged.
            IEnumerable<string> auditOverrideList = null;

            using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
            {
                auditOverrideList = durDAform.GetAuditOverrideList(providerId);
            }

            return auditOverrideList;
        }

        /// <summary>
        /// Cancels the DUR audit.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="reasonText">The reason text.</param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid CreateDURCancelAudit(DURCriteria criteria, string reasonText, Guid transactionId)
        {
            // Builds a cause of UniqueId, NDC and GCN joined by pipes, with an empty middle part
            // when NdcId is null (GCN 42 gives "<UniqueId>||42"); the cause text is the generic or
            // brand name per GenericIndicator. With no criteria both stay empty.
            string cause = string.Empty;
            string causeText = string.Empty;

            if (criteria != null)
            {
                cause = string.Format("{0}|{1}|{2}", criteria.UniqueId, criteria.NdcId != null ? criteria.NdcId : string.Empty, criteria.GcnSeqNo.ToString());
                causeText = criteria.GenericIndicator ? criteria.GenericName : criteria.BrandName;
            }
            // With no criteria, an empty person id is passed and a new audit id is created.
            return GenerateDURCancelAudit(criteria != null ? criteria.PersonId : Guid.Empty, cause, causeText, reasonText, transactionId);
        }

        /// <summary>
        /// Cancels the DUR allergy audit.
        /// </summary>
        /// <param name="personId">The person id.</param>
        /// <param name="allergyId">The allergy id.</param>
        /// <param name="reasonText">The reason text.</param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid CreateDURAllergyCancelAudit(Guid personId, string allergyId, string reasonText, Guid transactionId)
        {
            // The allergy id serves as both cause and cause text of the cancellation audit.
            return GenerateDURCancelAudit(personId, allergyId, allergyId, reasonText, transactionId);
        }

        /// <summary>
        /// Cancels the DUR diagnosis audit.
        /// </summary>
        /// <param name="personId">The person id.</param>
        /// <param name="icd9Code">The icd9 code.</param>
        /// <param name="reasonText">The reason text.</param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid CreateDURDiagnosisCancelAudit(Guid personId, string icd9Code, string reasonText, Guid transactionId)
        {
            // The diagnosis code serves as both cause and cause text of the cancellation audit.
            return GenerateDURCancelAudit(personId, icd9Code, icd9Code, reasonText, transactionId);
        }

        /// <summary>
        /// Creates the DUR audit.
        /// </summary>
        /// <param name="problemList">The problem list.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList, Guid transactionId)
        {
            // Gives every problem in the batch one new audit id and returns that id with the
            // summed mask.
            var durAuditInfo = new DURAuditInformation();
            Guid auditId = Guid.NewGuid();
            int auditMask = 0;

            foreach (DrugInteractionProblem dip in problemList)
            {
                // The mask is the sum of the numeric WarningType values, counting a type once per
                // problem, so two problems of the same type add its value twice. problemList is
                // enumerated here and again inside SaveDURAudit.
                auditMask += (int)dip.WarningType;
            }

            // SaveDURAudit writes one row per problem under auditId before the info object is
            // filled.
            SaveDURAudit(problemList, auditId, transactionId);

            durAuditInfo.AuditId = auditId;
            durAuditInfo.AuditMask = auditMask;

            return durAuditInfo;
        }

        /// <summary>
        /// Given a DAM List checks its interaction with the allergies
        /// </summary>
        /// <param name="criteria">DUR Criteria</param>
        /// <param name="prefs">DUR Preferences</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformDrugToAllergyCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Screens the new drug against the patient's recorded allergies. The alerts come from
            // Drug2AllergyCheck, which compares the patient's allergy rows with the drug's allergy
            // master rows; passing true there puts each alert's allergy id in Cause.
            var interactionProblemList = new List<DrugInteractionProblem>();

            var chart = this.Session.GetContext<ClinicalContext>().Chart;
            if (chart != null)
            {
                // damList holds the drug's ingredient codes from the cached lists, rawDAMList the
                // allergy master rows for the drug's HICL, and patientAllergyDAMList the patient's
                // recorded allergies in the same shape.
                IEnumerable<DrugAllergyMaster> damList = null;
                IEnumerable<DrugAllergyMaster> patientAllergyDAMList = null;
                IEnumerable<DrugAllergyMaster> rawDAMList = null;

                //get all the ingreedients with SQN number

                using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                {
                    // This left-joins the drug's ingredient list to the ingredient codes. An entry
                    // with no matching code leaves j null and is skipped.
                    damList = from a in ListCache.Lists.IngredientToListEntries where a.ListSequenceNumber == criteria.HiclSeqNo
                        join code in ListCache.Lists.IngredientCodes on a.IngredientCodeSequenceNumber equals code.SequenceNumber into temp from j in temp.DefaultIfEmpty() where j != null
                        select new DrugAllergyMaster()
                        {
                            // Each ingredient yields its sequence number and root code, the two
                            // values a patient AllergyId is compared with below.
                            HicSeqn = j.SequenceNumber,
                            HicRoot = j.IngredientCodeRoot
                        };
                    //Patient Allergies info with SQN and Root
                    rawDAMList = durDAform.GetMedicationDAMList(criteria.HiclSeqNo);
                    patientAllergyDAMList = durDAform.GetPatientAllergyDAMList(criteria.PersonId);
                }

                if (damList != null)
                {
                    //Go thru the patients allergies list and get their allergy group and cross sensitivites OF THE INGREDIENT FORMS OF THOSE ALLERGIES
                    foreach (DrugAllergyMaster dam in damList)
                    {
                        // The chart allergies are re-read and filtered for every ingredient, using
                        // the same date rule as for medications.
                        IEnumerable<PatientAllergy> allergies = chart.Allergies;
                        allergies = allergies.Where(pa =>
                                                    ((pa.DateResolved == DateTime.MinValue) || ((pa.DateResolved.Date >= DateTime.Now.Date && prefs.IncludeStoppedToday) ||
                                                    (pa.DateResolved.Date > DateTime.Now.Date && !prefs.IncludeStoppedToday))));

                        foreach (PatientAllergy pa in allergies)
                        {
                            // Only allergies with AllergyTypeId 1 whose AllergyId equals the
                            // ingredient's sequence number or root, as text, are copied onto the
                            // ingredient entry.
                            if (string.IsNullOrEmpty(pa.AllergyId))
                                continue;

                            if (pa.AllergyId != dam.HicSeqn.ToString() && pa.AllergyId != dam.HicRoot.ToString())
                                continue;

                            if (pa.AllergyTypeId != 1)
                                continue;

                            dam.AllergyId = pa.AllergyId;
                            dam.Description = pa.Description;
                        }
                    }
                }
                else
                {
                    // This branch names only the drug: severity -1 makes
                    // CreateDrugToAllergyProblem use the description as WarningDetail, and the
                    // allergy id is the drug's HICL number as text.
                    var drugName = !criteria.GenericIndicator ? criteria.BrandName : criteria.GenericName;
                    var dam = new DrugAllergyMaster();
                    dam.AllergyId = criteria.HiclSeqNo.ToString();
                    dam.Description = drugName;

                    //-1 for severity level to display only drug name
                    CreateDrugToAllergyProblem(-1, dam, prefs, ref interactionProblemList, true);
                }

                // IncludeStoppedToday also decides which resolved patient allergies still count in
                // this comparison.
                Drug2AllergyCheck(patientAllergyDAMList, rawDAMList, prefs, ref interactionProblemList, prefs.IncludeStoppedToday, true);
            }

            return interactionProblemList;
        }

        /// <summary>
        /// Given a list of DAMs, check each Allergy One At A Time to see if RX Matches it.
        /// </summary>
        /// <param name="criteria">a DURAllergyCriteria meain for the rx being matched in data access layer (NDCID)</param>
        /// <param name="prefs">DUR user preferences</param>
        /// <returns>list of of drug interactions to drug allergies</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformAllergyToDrugCheck(IEnumerable<DURAllergyCriteria> criteria, DURPreferences prefs)
        {

            // Screens newly entered allergies against the patient's current medications. Criteria
            // with a non-numeric AllergyId or an AllergyTypeId other than 1 or 3 are skipped.
            var interactionProblemList = new List<DrugInteractionProblem>();

            foreach (DURAllergyCriteria criteriaItem in criteria)
            {
                IEnumerable<DrugAllergyMaster> checkingDAMList = null;
                int allergyId = 0;
                if (!int.TryParse(criteriaItem.AllergyId, out allergyId))
                    continue;

                if (criteriaItem.AllergyTypeId == 1 || criteriaItem.AllergyTypeId == 3)
                {
                    using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                    {
                        // Allergy master rows for the allergy id come first; when there are none,
                        // the patient's own allergy rows carrying the same id are used instead, so
                        // a recorded allergy without master rows can still be matched.
                        checkingDAMList = durDAform.GetAllergyToDrugInteractions(allergyId);
                        if (checkingDAMList == null || checkingDAMList.Count() == 0)
                        {
                            checkingDAMList = durDAform.GetPatientAllergyDAMList(criteriaItem.PersonId);
                            checkingDAMList = (checkingDAMList.Where(a => a.AllergyId == allergyId.ToString()));
                        }
                    }
                    if (checkingDAMList != null)
                    {
                        // AllergyToDrugCheck loads the patient's medications itself and requires
                        // only that a chart is loaded.
                        AllergyToDrugCheck(criteriaItem.PersonId, checkingDAMList, prefs, ref interactionProblemList, prefs.IncludeStoppedToday);
                    }
                }
            }

            // udm
            if (PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.CheckUDM))
            {
                var udmList = PerformUDMCheck(null, prefs);
                if (udmList != null && udmList.Any())
                {
                    interactionProblemList.AddRange(udmList);
                }
            }

            return interactionProblemList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformDrugToDrugCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Looks up interactions between the new drug and the patient's drugs, by HICL when
            // reprndc_ind is set (also passing IncludeStoppedToday) and by GCN otherwise, plus the
            // clinical effect code-to-text map used to phrase each alert.
            var interactionProblemList = new List<DrugInteractionProblem>();
            IEnumerable<DrugInteraction> interactionList = null;
            IDictionary<string, string> m_ClinicalEffectCodeXrefList = null;


            using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
            {
                if (criteria.reprndc_ind)
                {
                    interactionList = durDAform.GetPatientDrugInteractionListByHiclSeqNo(criteria.PersonId.ToString(),
                        this.Session.EnterpriseId, criteria.HiclSeqNo, prefs.IncludeStoppedToday);
                }
                else
                {
                    interactionList = durDAform.GetPatientDrugInteractionList(criteria.PersonId, criteria.GcnSeqNo);
                }
                m_ClinicalEffectCodeXrefList = durDAform.GetClinicalEffectCodes();
            }
            if (interactionList != null)
            {
                // Interactions with drugs stopped in the past are dropped; a drug stopped today is
                // kept only with IncludeStoppedToday.
                interactionList = interactionList.Where(d => ((d.DateStopped == DateTime.MinValue) || (((d.DateStopped.Date > DateTime.Now.Date) && !prefs.IncludeStoppedToday) || ((d.DateStopped.Date >= DateTime.Now.Date) && prefs.IncludeStoppedToday))));

                // A second snapshot supplies the drug-to-drug level threshold, while prefs still
                // supplies the text-required flag and the date rule.
                var durPrefs = GetDURPreferences();
                foreach (DrugInteraction drugInteraction in interactionList)
                {
                    CreateDrugToDrugProblem(drugInteraction, ref interactionProblemList, prefs.TextRequiredForDrug, m_ClinicalEffectCodeXrefList, durPrefs);
                }
            }

            return interactionProblemList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformContraindicationsCheck(DURCriteria criteria, DURPreferences prefs)
        {
            // Returns empty unless CheckContraindications is on and the loaded chart has at least
            // one diagnosis.
            var interactionProblemList = new List<DrugInteractionProblem>();

            if (prefs.CheckContraindications)
            {
                IEnumerable<Contraindication> intxList = null;

                var chart = this.Session.GetContext<ClinicalContext>().Chart;
                // chart is checked for null here, as in the other checks.
                if (chart != null && chart.Diagnosis != null && chart.Diagnosis.Count() > 0)
                {

                    using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                    {
                        // The HICL lookup takes the person id as text plus the enterprise and
                        // IncludeStoppedToday; the GCN lookup takes the GCN as text and the NDC.
                        if (criteria.reprndc_ind)
                        {
                            intxList = durDAform.GetByPatientIDAndHiclSeqNo(criteria.PersonId.ToString(),
                                this.Session.EnterpriseId, criteria.HiclSeqNo, prefs.IncludeStoppedToday);
                        }
                        else
                        {
                            intxList = durDAform.GetByPatientIdAndNewDiagnosis(criteria.PersonId,
                                criteria.GcnSeqNo.ToString(), criteria.NdcId);
                        }

                    }
                    if (intxList != null)
                    {
                        intxList = intxList.Where(m => ((m.EndDate == DateTime.MinValue || (((m.EndDate.Date >= DateTime.Now.Date) && prefs.IncludeStoppedToday) || ((m.EndDate.Date > DateTime.Now.Date) && !prefs.IncludeStoppedToday)))));
                        foreach (Contraindication contraindication in intxList)
                        {
                            // SelectedGeneric is set from GenericIndicator before the alert is
                            // built, so GenerateWarning names the drug by the prescriber's generic
                            // or brand choice.
                            contraindication.SelectedGeneric = criteria.GenericIndicator;
                            CreateContraIndicationProblem(contraindication, criteria, chart.Diagnosis, prefs, ref interactionProblemList);
                        }
                    }
                }
            }

            return interactionProblemList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformContraindicationsCheckForAllMeds(PatientDiagnosis patientDiagnosis, DURPreferences prefs)
        {
            // Screens a new diagnosis against the patient's drugs by the diagnosis code; the alert
            // text uses the diagnosis's own description.
            var interactionProblemList = new List<DrugInteractionProblem>();

            IEnumerable<Contraindication> intxList = null;

            using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
            {
                intxList = durDAform.GetByDiagnosisCode(patientDiagnosis.PersonId, patientDiagnosis.IcdCodeId);
            }
            if (intxList != null)
            {
                // Same end-date rule as the other checks.
                intxList = intxList.Where(c => ((c.EndDate == DateTime.MinValue) || (((c.EndDate.Date > DateTime.Now.Date) && !prefs.IncludeStoppedToday) || ((c.EndDate.Date >= DateTime.Now.Date) && prefs.IncludeStoppedToday))));
                if (intxList != null)
                {
                    foreach (Contraindication contraindication in intxList)
                    {
                        CreateContraIndicationProblem(contraindication, prefs, patientDiagnosis.Description, ref interactionProblemList);
                    }
                }
            }
            return interactionProblemList;
        }

        #region NON operation behavior interface members

        /// <summary>
        /// Holds nothing to release; data access services are disposed inside each method.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion NON operation behavior interface members

        #region Private helper methods
        /// <summary>
        /// True when any listed medication has the prescription's GCN sequence number.
        /// </summary>
        private bool IsDuplicateMedication(IEnumerable<PatientMedication> medicationList, DURCriteria criteria)
        {
            IEnumerable<PatientMedication> queryResult = medicationList.Where(s => s.GCN_SeqNo == criteria.GcnSeqNo);
            if (queryResult != null)
            {
                if (queryResult.Count() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a severity-2 duplicate alert. Cause and CauseText describe the existing chart
        /// medication, while WarningDetail names the new drug.
        /// </summary>
        private void CreateDuplicateMedProblem(PatientMedication patMedItem, DURCriteria criteria, ref List<DrugInteractionProblem> interactionProblemList, bool textRequiredForDuplicateMedication)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.Description = Resources.DUR_DESC_DUPLICATE;
            interactionProblem.IsRequired = textRequiredForDuplicateMedication;
            interactionProblem.Cause = patMedItem.GCN_SeqNo.ToString();
            interactionProblem.CauseText = !patMedItem.IsGenericSelected ? patMedItem.BrandName : patMedItem.GenericName;
            interactionProblem.Warning = Resources.DUR_DESC_DUPLICATE;
            interactionProblem.WarningType = WarningType.DrugDuplicate;
            interactionProblem.EventType = EventType.DrugDuplicate;
            interactionProblem.SeverityLevel = 2;
            // Generic choice shows the generic name, falling back to the chart medication's
            // generic when the new one is empty; brand choice shows "Brand (Generic)", e.g. "B
            // (g)", and "B ()" when the generic name is empty.
            var drugName = criteria.GenericIndicator ? string.IsNullOrEmpty(criteria.GenericName) ? patMedItem.GenericName : criteria.GenericName : criteria.BrandName + " (" + criteria.GenericName + ")";
            var warningDetail = string.Format(Resources.DUR_WARNING_DETAIL_DUPLICATE, drugName);
            interactionProblem.WarningDetail = warningDetail;
            // Since the test compares CauseText, severity, detail and type, two chart entries with
            // the same name and the same new drug yield one alert.
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem))
            {
                interactionProblemList.Add(interactionProblem);
            }

        }

        /// <summary>
        /// Severity comes from the caller, and every call here passes 0; a null NDC is recorded as
        /// cause "0". The duplicate test then keeps one alert per drug name.
        /// </summary>
        private void CreateUDMAlert(int severityLevel, string ndc, string medName, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            String warningDetail = string.Format(Resources.DUR_WARNING_DETAIL_UDM, medName);
            interactionProblem.SeverityLevel = severityLevel;
            interactionProblem.Cause = ndc == null ? "0" : ndc;
            interactionProblem.CauseText = medName;
            interactionProblem.WarningType = WarningType.UDMAlert;
            interactionProblem.EventType = EventType.UDMAlert;
            interactionProblem.Warning = Resources.DUR_WARNING_UDM;
            interactionProblem.Description = Resources.DUR_DESC_UDM;
            interactionProblem.IsRequired = false;
            interactionProblem.WarningDetail = warningDetail;
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem))
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// The allergy description forms both CauseText and the formatted detail, so two allergies
        /// with the same description give one alert.
        /// </summary>
        private void CreateUDAAlert(int severityLevel, PatientAllergy pa, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            String warningDetail = string.Format(Resources.DUR_WARNING_DETAIL_UDA, pa.Description);
            interactionProblem.SeverityLevel = severityLevel;
            interactionProblem.Cause = pa.AllergyId;
            interactionProblem.CauseText = pa.Description;
            interactionProblem.WarningType = WarningType.UDAAlert;
            interactionProblem.EventType = EventType.UDAAlert;
            interactionProblem.Warning = Resources.DUR_WARNING_UDA;
            interactionProblem.Description = Resources.DUR_DESC_UDA;
            interactionProblem.IsRequired = false;
            interactionProblem.WarningDetail = warningDetail;
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem))
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// The detail combines the allergy comment with the onset date in the current culture's
        /// short date format.
        /// </summary>
        private void CreateIneffectiveMedAlert(int severityLevel, PatientAllergy pa, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            String warningDetail = string.Format(Resources.DUR_WARNING_DETAIL_INEFFECTIVE, pa.AllergyComment, pa.DateOnset.ToShortDateString());
            interactionProblem.SeverityLevel = severityLevel;
            interactionProblem.Cause = pa.AllergyId;
            interactionProblem.CauseText = string.Format(Resources.DUR_CAUSE_TEXT_INEFFECTIVE, pa.AllergyComment);
            interactionProblem.WarningType = WarningType.IneffectiveMedAlert;
            interactionProblem.EventType = EventType.IneffectiveMedAlert;
            interactionProblem.Warning = Resources.DUR_WARNING_INEFFECTIVE;
            interactionProblem.Description = Resources.DUR_DESC_INEFFECTIVE;
            interactionProblem.IsRequired = false;
            interactionProblem.WarningDetail = warningDetail;
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem))
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// Builds a pediatric alert: severity from the precaution row, cause from the
        /// prescription's GCN, Warning as a severity lead-in plus an age-range phrase, and
        /// WarningDetail as the precaution text. It is added only when Display passes.
        /// </summary>
        private void CreatePediatricPrecautionAlert(PediatricPrecaution precaution, DURCriteria criteria, DURPreferences prefs, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.SeverityLevel = precaution.SeverityLevel;
            interactionProblem.Cause = criteria.GcnSeqNo.ToString();
            interactionProblem.IsRequired = false;
            interactionProblem.WarningType = WarningType.PediatricPrecaution;
            interactionProblem.EventType = EventType.PediatricPrecaution;
            interactionProblem.Description = Resources.DUR_DESC_PED_PRECAUTION;
            StringBuilder sb = new StringBuilder();
            switch (precaution.SeverityLevel)
            {
                case 1:
                    sb.Append(Resources.DUR_WARNING_PED_PRECAUTION_SL_1);
                    break;
                case 2:
                    sb.Append(Resources.DUR_WARNING_PED_PRECAUTION_SL_2);
                    break;
                case 3:
                    sb.Append(Resources.DUR_WARNING_PED_PRECAUTION_SL_3);
                    break;
                default:
                    sb.Append(Resources.DUR_WARNING_PED_PRECAUTION_SL_DEFAULT);
                    break;
            }
            // When the generic name is wanted but empty, it is looked up by NDC in the medication
            // master; if that returns null, CauseText stays unset.
            if (criteria.GenericIndicator)
            {
                if (string.IsNullOrEmpty(criteria.GenericName))
                {
                    using (IMedicationMasterDataAccess medMasterDA = this.CreateService<IMedicationMasterDataAccess>())
                    {
                        var medicationMaster = new MedicationMaster();
                        medicationMaster = medMasterDA.GetMedicationByNdcId(criteria.NdcId);
                        if (medicationMaster != null)
                        {
                            interactionProblem.CauseText = medicationMaster.GenericName;
                        }
                    }
                }
                else
                {
                    interactionProblem.CauseText = criteria.GenericName;
                }
            }
            else
            {
                interactionProblem.CauseText = criteria.BrandName;
            }

            // Picks the age phrase from how the day bounds convert. Example: MinAge 0, MaxAge 360
            // gives months 0 and 12 and years 0 and 0, so the months form with "0" and "12".
            if (GetAgeInMonths(precaution.MinAge) >= 0 && GetAgeInMonths(precaution.MaxAge) > 0 &&
                GetAgeInYears(precaution.MinAge) == 0 && GetAgeInYears(precaution.MaxAge) <= 1)
            {
                sb.Append(string.Format(Resources.DUR_WARNING_PED_PRECAUTION_END_MM, GetAgeInMonths(precaution.MinAge).ToString(), GetAgeInMonths(precaution.MaxAge).ToString()));
            }
            else if (GetAgeInMonths(precaution.MinAge) > 0 && GetAgeInYears(precaution.MinAge) == 0 && GetAgeInYears(precaution.MaxAge) > 1)
            {
                sb.Append(string.Format(Resources.DUR_WARNING_PED_PRECAUTION_END_MY, GetAgeInMonths(precaution.MinAge).ToString(), GetAgeInYears(precaution.MaxAge).ToString()));
            }
            else if (GetAgeInYears(precaution.MinAge) >= 0 && GetAgeInYears(precaution.MaxAge) > 0)
            {
                sb.Append(string.Format(Resources.DUR_WARNING_PED_PRECAUTION_END_YY, GetAgeInYears(precaution.MinAge).ToString(), GetAgeInYears(precaution.MaxAge).ToString()));
            }
            else
            {
                sb.Append(string.Format(Resources.DUR_WARNING_PED_PRECAUTION_END_DD, precaution.MinAge.ToString(), precaution.MaxAge.ToString()));
            }

            interactionProblem.Warning = sb.ToString();
            interactionProblem.WarningDetail = precaution.Precaution;

            // Display compares the precaution severity with the universal or user pediatric level;
            // a hidden alert is built but not added.
            interactionProblem.Display = Display(precaution, prefs.UsePediatricPrecautionsLevel,
                prefs.PediatricPrecautionLevelDefault, prefs.PediatricPrecautionLevel);
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem) && interactionProblem.Display)
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// Builds a geriatric alert whose Warning is a severity sentence, a newline, then the organ
        /// systems flagged on the precaution; WarningDetail is the precaution comment.
        /// </summary>
        private void CreateGeriatricPrecautionAlert(GeriatricPrecaution precaution, DURCriteria criteria,
            DURPreferences prefs, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.Cause = criteria.GcnSeqNo.ToString();
            interactionProblem.Description = Resources.DUR_DESC_GER_PRECAUTION;
            interactionProblem.IsRequired = false;
            interactionProblem.WarningType = WarningType.GeriatricPrecaution;
            interactionProblem.EventType = EventType.GeriatricPrecaution;
            string causeText = string.Empty;
            // Name resolution follows the pediatric alert, but every name is upper-cased and a
            // null master lookup leaves an empty string.
            if (criteria.GenericIndicator)
            {
                if (string.IsNullOrEmpty(criteria.GenericName))
                {
                    using (IMedicationMasterDataAccess medMasterDA = this.CreateService<IMedicationMasterDataAccess>())
                    {
                        var medicationMaster = new MedicationMaster();
                        medicationMaster = medMasterDA.GetMedicationByNdcId(criteria.NdcId);
                        if (medicationMaster != null)
                        {
                            causeText = medicationMaster.GenericName.ToUpper();
                        }
                    }
                }
                else
                {
                    causeText = criteria.GenericName.ToUpper();
                }
            }
            else
            {
                causeText = criteria.BrandName.ToUpper();
            }

            interactionProblem.CauseText = causeText;

            StringBuilder sb = new StringBuilder();
            // Severities 1 and 2 insert the drug name; any other severity inserts the severity
            // number instead.
            switch (precaution.SeverityLevel)
            {
                case 1:
                    sb.Append(string.Format(Resources.DUR_WARNING_GER_PRECAUTION_SL_1, causeText));
                    break;
                case 2:
                    sb.Append(string.Format(Resources.DUR_WARNING_GER_PRECAUTION_SL_2, causeText));
                    break;
                default:
                    sb.Append(string.Format(Resources.DUR_WARNING_GER_PRECAUTION_SL_DEFAULT, precaution.SeverityLevel.ToString()));
                    break;
            }
            sb.Append("\n");
            sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_ORGAN_SYSTEM);
            // Each flagged organ system is appended with a trailing ", "; e.g. renal and hepatic
            // give the organ label, the renal text, ", ", the hepatic text, ", ".
            if (precaution.RenalIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_RNL);
                sb.Append(", ");
            }
            if (precaution.HepaticIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_HEP);
                sb.Append(", ");
            }
            if (precaution.CardiovascularIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_CARD);
                sb.Append(", ");
            }
            if (precaution.PulmonaryIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_PULM);
                sb.Append(", ");
            }
            if (precaution.NeurologicIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_NEUR);
                sb.Append(", ");
            }
            if (precaution.EndocrineIndicator)
            {
                sb.Append(Resources.DUR_WARNING_GER_PRECAUTION_END);
                sb.Append(", ");
            }

            //get rid of the last ", "
            if (sb.ToString().Substring(sb.Length - 2, 1) == ",")
            {
                sb.Remove(sb.Length - 2, 2);
            }

            sb.Append(".");

            interactionProblem.Warning = sb.ToString();
            interactionProblem.WarningDetail = precaution.Comment;


            // Same inclusive threshold rule as the pediatric alert.
            interactionProblem.Display = Display(precaution, prefs.UseGeriatricPrecautionsLevel,
                prefs.GeriatricPrecautionLevelDefault, prefs.GeriatricPrecautionLevel);
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem) && interactionProblem.Display)
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// Converts days to whole months only when the count is at least 30 and sits on, or one day
        /// short of, a multiple of 30; anything else gives 0. Examples: 60 gives 2, 89 gives 3
        /// because 89 / 30 rounds up, 75 gives 0, 29 gives 0.
        /// </summary>
        private int GetAgeInMonths(int ageInDays)
        {
            if (ageInDays >= 30)
            {
                if (ageInDays % 30 == 0 || ageInDays % 30 == 29)
                {
                    return (int)Math.Round((double)ageInDays / 30);
                }
            }

            return 0;
        }

        /// <summary>
        /// Same rule with 365-day years: 730 gives 2, 1094 gives 3, 400 gives 0, 364 gives 0.
        /// </summary>
        private int GetAgeInYears(int ageInDays)
        {
            if (ageInDays >= 365)
            {
                if (ageInDays % 365 == 0 || ageInDays % 365 == 364)
                {
                    return (int)Math.Round((double)ageInDays / 365);
                }
            }

            return 0;
        }

        /// <summary>
        /// Saves the selected Drug Utilization Reivew audit.
        /// </summary>
        /// <param name="dipList">The list of DrugInteractionProblem.</param>
        /// <param name="auditId">The audit id.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <returns></returns>
        private bool SaveDURAudit(IEnumerable<DrugInteractionProblem> dipList, Guid auditId, Guid transactionId)
        {
            // Opens a separate data access service for each problem and writes one audit row per
            // problem under the shared audit and transaction ids. Returns true once the loop
            // completes; an empty list writes nothing.
            foreach (var dip in dipList)
            {
                using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                {
                    durDAform.AddMedDURAudit(dip, auditId, transactionId);
                }
            }

            return true;
        }

        /// <summary>
        /// Generates the DUR cancel audit.
        /// </summary>
        /// <param name="cause">The cause.</param>
        /// <param name="causeText">The cause text.</param>
        /// <param name="reasonText">The reason text.</param>
        /// <returns></returns>
        private Guid GenerateDURCancelAudit(Guid personId, string cause, string causeText, string reasonText, Guid transactionId)
        {
            // Wraps the cancellation in one problem flagged required and displayed, with
            // OverrideText holding the reason and CreatedBy the session user.
            var drugInteractionProblem = new DrugInteractionProblem();
            drugInteractionProblem.IsRequired = true;
            drugInteractionProblem.Display = true;
            drugInteractionProblem.Warning = "Rx Cancelled in DUR";
            drugInteractionProblem.EventType = EventType.DURCancelled;
            drugInteractionProblem.Cause = cause;
            drugInteractionProblem.CauseText = causeText;
            drugInteractionProblem.OverrideText = reasonText;
            drugInteractionProblem.CreatedBy = this.Session.UserId;

            var problemList = new List<DrugInteractionProblem>();
            problemList.Add(drugInteractionProblem);
            // The audit id is the person id when one is given; only an empty person id gets a
            // fresh Guid, so repeated cancellations for the same person share an audit id.
            Guid auditId = personId;
            if (auditId == Guid.Empty)
            {
                auditId = Guid.NewGuid();
            }
            SaveDURAudit(problemList, auditId, transactionId);
            return auditId;
        }

        /// <summary>
        /// Builds one allergy alert for either direction. isDrugToAllergy true (new drug against
        /// recorded allergies) puts the allergy id in Cause and uses allergy or intolerance wording
        /// with the reaction; false (new allergy against a current medication) puts the description
        /// in Cause and uses allergy-to-drug wording.
        /// </summary>
        private void CreateDrugToAllergyProblem(int severityLevel, DrugAllergyMaster dam, DURPreferences prefs, ref List<DrugInteractionProblem> interactionProblemList, bool isDrugToAllergy)
        {
            var interactionProblem = new DrugInteractionProblem();

            interactionProblem.SeverityLevel = severityLevel;
            interactionProblem.IsRequired = prefs.TextRequiredForAllergy;

            if (isDrugToAllergy)
            {
                interactionProblem.Cause = dam.AllergyId;
            }
            else
            {
                interactionProblem.Cause = dam.Description;
            }
            interactionProblem.WarningType = WarningType.DrugAllergy;
            interactionProblem.EventType = EventType.DrugAllergy;

            if (isDrugToAllergy)
            {
                // Intolerance "Y" picks the intolerance wording; any other value, including null,
                // picks the allergy wording.
                interactionProblem.Warning = string.Format(Resources.DUR_WARNING_DETAIL_DRUG_TO_ALLERGY,
                    dam.Intolerance == "Y" ? Resources.INTOLERANCE_TEXT : Resources.ALLERGY_TEXT_DUR, dam.Description);
            }
            else
            {
                interactionProblem.Warning = string.Format(Resources.DUR_WARNING_ALLERGY_TO_DRUG,
                    dam.Description == null ? string.Empty : "- " + dam.Description);
            }

            interactionProblem.OverrideText = string.Empty;

            if (isDrugToAllergy)
            {
                interactionProblem.Description = dam.Intolerance == "Y" ?
                    string.Format(Resources.INTOLERANCE, dam.Description == null ? string.Empty : dam.Description) :
                    string.Format(Resources.ALLERGY_TEXT, dam.Description == null ? string.Empty : dam.Description);

                // Append Reaction Information for Drug to Allergy
                interactionProblem.Description = interactionProblem.Description + " : " + string.Format(Resources.REACTION, (string.IsNullOrEmpty(dam.reactions) ? Resources.UNSPECIFIED : dam.reactions));
            }
            else
            {
                interactionProblem.Description = string.Format(Resources.DUR_WARNING_DETAIL_ALLERGY_TO_DRUG, dam.Description);
            }

            // For this hack to add the drug name only message, used a serverity Level of -1
            if (severityLevel == -1)
            {
                interactionProblem.WarningDetail = dam.Description;
            }
            else
            {
                // Severities 1 to 3 map to fixed detail texts; any other severity leaves
                // WarningDetail unset.
                if (isDrugToAllergy)
                {
                    switch (severityLevel)
                    {
                        case 1:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_1;
                            break;
                        case 2:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_2;
                            break;
                        case 3:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_3;
                            break;

                        // Bycping case/fix for new CC items
                        case -1:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_DEFAULT;
                            break;
                    }
                }
                else
                {
                    switch (severityLevel)
                    {
                        case 1:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_1;
                            break;
                        case 2:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_2;
                            break;
                        case 3:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_SEV_3;
                            break;

                        // Bycping case/fix for new CC items
                        case -1:
                            interactionProblem.WarningDetail = Resources.DUR_DESC_DRUG_TO_ALLERGY_DEFAULT;
                            break;
                    }
                }
            }

            // CauseText is empty on every allergy alert.
            interactionProblem.CauseText = string.Empty;

            // The DEFUSED flag picks the universal allergy level over the user's, and the alert is
            // kept only when its severity is at or below it. Example: level 3 keeps severities -1
            // through 3; level 1 keeps only -1 and 1.
            int medDurInteractionLevelDefault = prefs.MedAllergyInterLvlDiffused ? prefs.MedAllergyInteractionLevelDefault : prefs.MedAllergyInteractionLevel;
            if (medDurInteractionLevelDefault >= severityLevel)
            {
                // When the enterprise disallows screen alerts and the row's PracticeId differs
                // from the session practice, the alert is kept but marked restricted and its texts
                // replaced with a generic enterprise-wide message.
                bool enterpriseDURAlert = PreferenceCache.Groups.Enterprise.SingleOrDefault(
                    p => p.EnterpriseId == Session.EnterpriseId).Preference<bool>(EnterprisePreferenceKey.AllowScreenAlerts);
                if (!enterpriseDURAlert)
                {
                    if (dam.PracticeId != Session.PracticeId)
                    {
                        interactionProblem.IsRestricted = true;
                        interactionProblem.Description = "Patient Allergy or Intolerance Interaction";
                        interactionProblem.Warning = string.Empty;
                        interactionProblem.WarningDetail = "An allergy or intolerance or cross sensitivity to this drug is recorded elsewhere within the enterprise.";
                    }
                }

                // The row's practice id travels with the alert whether or not it was restricted.
                interactionProblem.practiceId = dam.PracticeId;

                if (!IsDuplicateProblemDUR(interactionProblemList, interactionProblem))
                    {
                    interactionProblemList.Add(interactionProblem);
                }
            }
        }

        /// <summary>
        /// Screens each of the patient's current medications against an allergy's master rows.
        /// Medications come from PatientMedicationDataAccess for the person, and each medication's
        /// allergy master rows are tagged with its PracticeId for the cross-practice check.
        /// </summary>
        private void AllergyToDrugCheck(Guid personId, IEnumerable<DrugAllergyMaster> checkingDAMList, DURPreferences prefs, ref List<DrugInteractionProblem> drugInteractionProblems, bool includeStoppedToday)
        {
            //RULES:
            // 1) Same HIC_SEQN = 1 (Class 1)
            // 2) Same Allergy Group = 2 (Class 2)
            // 3) Same Cross Sensitivity = 3 (Class 3)
            if (checkingDAMList != null)
            {
                var chart = this.Session.GetContext<ClinicalContext>().Chart;
                ServerDateTime dtm = null;
                // The cut-off date is the database server's current time in the session time zone,
                // not the local clock the other checks use.
                using (var dbClient = new Data.DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dtm = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone);
                }
                if (chart != null)
                {
                    IPatientMedicationDataAccess PatDA = new PatientMedicationDataAccess(this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId.ToString());
                    IDictionary<Guid, PatientMedication> patientMedications = PatDA.Get(personId, true);
                    IList<PatientMedication> patientMedicationsToCheck = new List<PatientMedication>();
                    foreach (PatientMedication pm in patientMedications.Values)
                    {
                        patientMedicationsToCheck.Add(pm);
                    }
                    // && binds tighter than ||, so this reads: no stop date, or stopped after the
                    // start of today without IncludeStoppedToday, or on or after it with
                    // IncludeStoppedToday.
                    foreach (PatientMedication patientMedication in patientMedicationsToCheck.Where(m => (m.StopDate == DateTime.MinValue || (m.StopDate > dtm.ServerTime.Date && !includeStoppedToday || (m.StopDate >= dtm.ServerTime.Date && includeStoppedToday == true)))))
                    {
                        IEnumerable<DrugAllergyMaster> DAMList = null;
                        using (IDrugUtilizationReviewDataAccess durDAform = this.CreateService<IDrugUtilizationReviewDataAccess>())
                        {
                            DAMList = durDAform.GetDrugToAllergyInteractions(patientMedication.HICLSeqNo);
                            foreach (DrugAllergyMaster dam in DAMList)
                            {
                                dam.PracticeId = patientMedication.PracticeId;
                            }
                        }
                        if (DAMList != null)
                        {
                            //Go thru the patients allergies list and get their allergy group and
                            //cross sensitivites OF THE INGREDIENT FORMS OF THOSE ALLERGIES
                            DrugToAllergyCheck(DAMList, checkingDAMList, prefs, ref drugInteractionProblems, includeStoppedToday, false);
                        }
                    }
                }


            }
        }


        /// <summary>
        /// For each active patient allergy row, finds the best match class over all checking rows
        /// and raises at most one alert for it.
        /// </summary>
        private void DrugToAllergyCheck(IEnumerable<DrugAllergyMaster> patientAllergyDAMList, IEnumerable<DrugAllergyMaster> checkingDAMList, DURPreferences prefs, ref List<DrugInteractionProblem> drugInteractionProblems, bool includeStoppedToday, bool drugToAllergyCheck)
        {
            //RULES:
            // 1) Same HIC_SEQN = 1 (Class 1)
            // 2) Same Allergy Group = 2 (Class 2)
            // 3) Same Cross Sensitivity = 3 (Class 3)
            if (patientAllergyDAMList != null && patientAllergyDAMList.Count() > 0 && checkingDAMList != null && checkingDAMList.Count() > 0)
            {
                //Filter empty disc
                patientAllergyDAMList = patientAllergyDAMList.Where(pa => ((pa.DateResolved == DateTime.MinValue) || (((pa.DateResolved.Date > DateTime.Now.Date) && !includeStoppedToday) || ((pa.DateResolved.Date >= DateTime.Now.Date) && includeStoppedToday == true))));
                foreach (DrugAllergyMaster patDam in patientAllergyDAMList)
                {
                    // loc keeps the best class seen so far: class 1 overrides anything, class 2
                    // replaces only 0 or 3, class 3 only 0. Example: rows matching by cross
                    // sensitivity, then group, then sequence number move loc 3, 2, 1; the reverse
                    // order settles on 1 at once.
                    int loc = 0;
                    //Go thru the patients allergies list and get their allergy group and
                    //cross sensitivites OF THE INGREDIENT FORMS OF THOSE ALLERGIES
                    foreach (DrugAllergyMaster checkDam in checkingDAMList)
                    {
                        //check all of the medications that the pat has to see if any meds they are taking
                        //belong to the allergized meds HIC_SEQN, Allergy Group or Cross Sensitivity
                        if (patDam.HicSeqn == checkDam.HicSeqn || patDam.HicRoot == checkDam.HicSeqn || (checkDam.HicSeqn == 0 && patDam.HicSeqn == checkDam.HicRoot))
                        {
                            loc = 1;//class 1
                        }
                        else if (patDam.AllergyGroup == checkDam.AllergyGroup && loc != 1)
                        {
                            loc = 2;//class 2
                        }
                        else if (patDam.CrossSensitivity == checkDam.CrossSensitivity && loc == 0)
                        {
                            loc = 3;  //class 3
                        }
                    }
                    if (loc > 0)
                    {
                        CreateDrugToAllergyProblem(loc, patDam, prefs, ref drugInteractionProblems, drugToAllergyCheck);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DrugToAllergyCheck, loc starts afresh for each pair, so one patient allergy can
        /// raise an alert per matching drug row at that row's own class, leaving merging to the
        /// duplicate test in CreateDrugToAllergyProblem.
        /// </summary>
        private void Drug2AllergyCheck(IEnumerable<DrugAllergyMaster> patientAllergyDAMList, IEnumerable<DrugAllergyMaster> checkingDAMList, DURPreferences prefs, ref List<DrugInteractionProblem> drugInteractionProblems, bool includeStoppedToday, bool drugToAllergyCheck)
        {
            //RULES:
            // 1) Same HIC_SEQN = 1 (Class 1)
            // 2) Same Allergy Group = 2 (Class 2)
            // 3) Same Cross Sensitivity = 3 (Class 3)
            if (patientAllergyDAMList != null && patientAllergyDAMList.Count() > 0 && checkingDAMList != null && checkingDAMList.Count() > 0)
            {
                patientAllergyDAMList = patientAllergyDAMList.Where(pa => ((pa.DateResolved == DateTime.MinValue) || (((pa.DateResolved.Date > DateTime.Now.Date) && !includeStoppedToday) || ((pa.DateResolved.Date >= DateTime.Now.Date) && includeStoppedToday == true))));
                foreach (DrugAllergyMaster patDam in patientAllergyDAMList)
                {
                    //Go thru the patients allergies list and get their allergy group and
                    //cross sensitivites OF THE INGREDIENT FORMS OF THOSE ALLERGIES
                    foreach (DrugAllergyMaster checkDam in checkingDAMList)
                    {
                        //check all of the medications that the pat has to see if any meds they are taking
                        //belong to the allergized meds HIC_SEQN, Allergy Group or Cross Sensitivity
                        int loc = 0;
                        // Class 1 compares the patient's AllergyId text with the drug row's
                        // sequence number or root, e.g. "512" matches HicSeqn 512.
                        if (patDam.AllergyId == checkDam.HicSeqn.ToString() || patDam.AllergyId == checkDam.HicRoot.ToString())
                        {
                            loc = 1;//class 1
                        }
                        else if (patDam.AllergyGroup == checkDam.AllergyGroup)
                        {
                            loc = 2;//class 2
                        }
                        else if (patDam.CrossSensitivity == checkDam.CrossSensitivity)
                        {
                            loc = 3;  //class 3
                        }
                        if (loc > 0)
                        {
                            CreateDrugToAllergyProblem(loc, patDam, prefs, ref drugInteractionProblems, drugToAllergyCheck);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a drug-to-drug alert whose severity is the interaction level and whose detail
        /// text, chosen for level 1, 2, 3, 9 or any other, wraps the action string built from the
        /// clinical effects.
        /// </summary>
        private void CreateDrugToDrugProblem(DrugInteraction drugInteraction,
                                             ref List<DrugInteractionProblem> interactionProblemList,
                                             bool textRequiredForDrugToDrugInteraction, IDictionary<string, string> m_ClinicalEffectCodeXrefList,
                                             DURPreferences durPrefs)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.Description = Resources.DUR_DESC_DRUG_TO_DRUG;
            interactionProblem.IsRequired = textRequiredForDrugToDrugInteraction;
            interactionProblem.Cause = drugInteraction.GCNSeqNo.ToString();
            interactionProblem.CauseText = drugInteraction.MedicationName;
            interactionProblem.WarningType = WarningType.DrugDrug;
            interactionProblem.EventType = EventType.DrugDrug;
            interactionProblem.SeverityLevel = drugInteraction.Level;
            interactionProblem.MonographTitle = drugInteraction.MonographTitle;
            interactionProblem.MonographText = drugInteraction.Monograph;
            interactionProblem.Warning = string.Format(Resources.DUR_WARNING_DRUG_TO_DRUG, drugInteraction.Description, drugInteraction.ClinicalEffect, drugInteraction.Level);
            string warningDetail = string.Empty;


            switch (interactionProblem.SeverityLevel)
            {
                case 1:
                    warningDetail = Resources.DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_1;
                    break;
                case 2:
                    warningDetail = Resources.DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_2;
                    break;
                case 3:
                    warningDetail = Resources.DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_3;
                    break;
                case 9:
                    warningDetail = Resources.DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_9;
                    break;
                default:
                    warningDetail = Resources.DUR_WARNING_DETAIL_DRUG_TO_DRUG_DEFAULT;
                    break;
            }

            interactionProblem.WarningDetail = String.Format(warningDetail, GetActionString(drugInteraction, m_ClinicalEffectCodeXrefList));


            // medInterLvlDefuesd picks the universal drug interaction level over the user's; the
            // alert is kept when its level is at or below it, so 9 keeps levels 1, 2, 3 and 9.
            int medDurInteractionLevelDefault = durPrefs.medInterLvlDefuesd ? durPrefs.medInteractionLevelDefault : durPrefs.medInteractionLevel;
            if (medDurInteractionLevelDefault >= interactionProblem.SeverityLevel)
            {
                bool enterpriseDURAlert = PreferenceCache.Groups.Enterprise.SingleOrDefault(
                    p => p.EnterpriseId == Session.EnterpriseId).Preference<bool>(EnterprisePreferenceKey.AllowScreenAlerts);
                // With enterprise screen alerts off and the interacting drug from another
                // practice, the texts are replaced with a generic message; unlike the allergy
                // alert, IsRestricted is not set.
                if (!enterpriseDURAlert)
                {
                    if (drugInteraction.PracticeId != Session.PracticeId)
                    {
                        // make the allergy scrub
                        interactionProblem.Description = "Drug Interaction";
                        interactionProblem.Warning = string.Empty;
                        interactionProblem.WarningDetail = "There is an interaction to a drug prescribed elsewhere in the enterprise.";
                    }
                }

                // Four-field duplicate test, where CauseText is the interacting medication's name.
                if (!IsDuplicateProblem(interactionProblemList, interactionProblem))
                    {
                    interactionProblemList.Add(interactionProblem);
                }
            }
        }

        #region Action String Build Methods

        /// <summary>
        /// Splits the description at its first "/" into two drug names, then builds one action line
        /// per clinical effect code. The description must contain "/", since an IndexOf of -1 makes
        /// Substring throw.
        /// </summary>
        private string GetActionString(DrugInteraction drugInteraction, IDictionary<string, string> m_ClinicalEffectCodeXrefList)
        {
            string csFormer;
            string csLatter;
            int nIndex = drugInteraction.Description.IndexOf("/");
            csFormer = drugInteraction.Description.Substring(0, nIndex);
            csLatter = drugInteraction.Description.Substring(nIndex + 1);

            if (!drugInteraction.ClinicalEffect.Contains(","))
            {
                // The halves are passed in swapped order. Trace with description "A/B": here
                // csFormer is "A" and csLatter "B"; inside BuildActionString its csFormer is "B"
                // and its csLatter "A".
                return (BuildActionString(csLatter, csFormer, drugInteraction.ClinicalEffect,
                                                          m_ClinicalEffectCodeXrefList, drugInteraction.Description));
            }
            else
            {
                string csAction = string.Empty;
                // Comma-separated codes each yield a line already ending in CRLF, and another CRLF
                // goes between them, so lines are separated by an empty line.
                string[] strActions = drugInteraction.ClinicalEffect.Split(',');

                for (int i = 0; i < strActions.Length; i++)
                {
                    string s = strActions[i];
                    csAction += BuildActionString(csLatter, csFormer, s, m_ClinicalEffectCodeXrefList, drugInteraction.Description);
                    if (i < strActions.Length - 1)
                    {
                        csAction += "\r\n";
                    }
                }
                return csAction;
            }

        }

        /// <summary>
        /// Codes ending in F or L name a direction. Continuing "A/B": an F code gives "A -
        /// &lt;effect&gt; B." and an L code gives "B - &lt;effect&gt; A."; any other code gives
        /// "A/B - &lt;effect&gt;.". Codes missing from the map get an unspecified-effect text.
        /// </summary>
        private string BuildActionString(string csFormer, string csLatter, string Code,
            IDictionary<string, string> m_ClinicalEffectCodeXrefList, string m_Description)
        {
            if (Code.EndsWith("F") || Code.EndsWith("L"))
            {
                string construct = string.Format("{0} - {1} {2}.\r\n", (Code.EndsWith("F") ? csLatter : csFormer), (m_ClinicalEffectCodeXrefList.ContainsKey(Code) ? m_ClinicalEffectCodeXrefList[Code].ToString() : "unspecified clinical effect"), (Code.EndsWith("F") ? csFormer : csLatter));
                return construct;
            }

            return (m_Description + " - " + (m_ClinicalEffectCodeXrefList.ContainsKey(Code) ? m_ClinicalEffectCodeXrefList[Code].ToString() : "Unspecified clinical effect") + ".\r\n");
        }

        /// <summary>
        /// Maps the exact clinical effect codes below to resource texts; a null interaction, a null
        /// effect or any other code, including a comma-separated list, yields an empty string.
        /// </summary>
        private string GetClinicalEffectDescription(DrugInteraction drugInteraction)
        {
            string defaultText = string.Empty;
            if (drugInteraction != null && drugInteraction.ClinicalEffect != null)
            {
                switch (drugInteraction.ClinicalEffect)
                {
                    case "INF":
                        defaultText = Resources.CLINICAL_EFFECT_INF_DESC;
                        break;
                    case "DEF":
                        defaultText = Resources.CLINICAL_EFFECT_DEF_DESC;
                        break;
                    case "INL":
                        defaultText = Resources.CLINICAL_EFFECT_INL_DESC;
                        break;
                    case "DEL":
                        defaultText = Resources.CLINICAL_EFFECT_DEL_DESC;
                        break;
                    case "ARF":
                        defaultText = Resources.CLINICAL_EFFECT_ARF_DESC;
                        break;
                    case "ARL":
                        defaultText = Resources.CLINICAL_EFFECT_ARL_DESC;
                        break;
                    case "MAR":
                        defaultText = Resources.CLINICAL_EFFECT_MAR_DESC;
                        break;
                    case "MXF":
                        defaultText = Resources.CLINICAL_EFFECT_MXF_DESC;
                        break;
                    case "MXL":
                        defaultText = Resources.CLINICAL_EFFECT_MXL_DESC;
                        break;
                }
            }
            return defaultText;
        }
        #endregion

        /// <summary>
        /// Builds a contraindication alert for a new prescription against the chart's diagnoses.
        /// CauseText names the drug plus " Rx" by IsGenericOK, while the detail names it by
        /// SelectedGeneric.
        /// </summary>
        private void CreateContraIndicationProblem(Contraindication patContraInd, DURCriteria criteria, IEnumerable<PatientDiagnosis> patDiagList, DURPreferences prefs, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.Description = Resources.DUR_DESC_CONTRAINDICATION;
            interactionProblem.IsRequired = prefs.TextRequiredForContraindication;
            interactionProblem.Cause = patContraInd.icd_code;
            interactionProblem.WarningType = WarningType.DrugCondition;
            interactionProblem.EventType = EventType.DrugCondition;
            interactionProblem.SeverityLevel = patContraInd.SeverityLevel;
            string causeText = string.Empty;
            // The diagnosis text comes from the first chart diagnosis with the contraindication's
            // ICD code; with no match it stays empty.
            IEnumerable<PatientDiagnosis> icdList = patDiagList.Where(d => d.IcdCodeId == patContraInd.icd_code);
            if (icdList.Count() > 0)
            {
                causeText = icdList.First().UserDescription;
            }
            interactionProblem.CauseText = (criteria.IsGenericOK ? patContraInd.GenericName : patContraInd.BrandName) + " Rx";

            interactionProblem.Warning = string.Format(Resources.DUR_WARNING_CONTRAINDICATION, "");
            interactionProblem.WarningDetail = interactionProblem.Warning;

            // The detail is regenerated only for displayed alerts; hidden alerts keep the plain
            // warning but are not added.
            interactionProblem.Display = Display(patContraInd, prefs.UseContraindicationLevel,
                prefs.ContraindicationDirectLevelDefault, prefs.ContraindicationDirectLevel,
                prefs.ContraindicationRelatedLevelDefault, prefs.ContraindicationRelatedLevel);
            if (interactionProblem.Display)
            {
                interactionProblem.WarningDetail = GenerateWarning(patContraInd, causeText);
            }

            // Cross-practice rows get the same generic-text treatment as drug-to-drug alerts when
            // enterprise screen alerts are off.
            bool enterpriseDURAlert = PreferenceCache.Groups.Enterprise.SingleOrDefault(
                    p => p.EnterpriseId == Session.EnterpriseId).Preference<bool>(EnterprisePreferenceKey.AllowScreenAlerts);
            if (!enterpriseDURAlert)
            {
                if (patContraInd.PracticeId != Session.PracticeId)
                {
                    interactionProblem.Description = "Contraindication";
                    interactionProblem.Warning = string.Empty;
                    interactionProblem.WarningDetail = "There is a contraindication to a diagnosis/problem recorded elsewhere in the enterprise.";
                }
            }
            if (!IsDuplicateProblem(interactionProblemList, interactionProblem) && interactionProblem.Display)
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// Overload for a new diagnosis: Cause and CauseText use the brand name, the Warning
        /// includes the ICD code, and no cross-practice replacement is applied. SelectedGeneric is
        /// not set here, so GenerateWarning uses whatever the row carries.
        /// </summary>
        private void CreateContraIndicationProblem(Contraindication patContraInd, DURPreferences prefs, string patientDiagnosisDescription, ref List<DrugInteractionProblem> interactionProblemList)
        {
            var interactionProblem = new DrugInteractionProblem();
            interactionProblem.Description = Resources.DUR_DESC_CONTRAINDICATION;
            interactionProblem.IsRequired = prefs.TextRequiredForContraindication;
            interactionProblem.Cause = patContraInd.BrandName;
            interactionProblem.WarningType = WarningType.DrugCondition;
            interactionProblem.EventType = EventType.DrugCondition;
            interactionProblem.SeverityLevel = patContraInd.SeverityLevel;
            interactionProblem.CauseText = patContraInd.BrandName + " Rx";
            interactionProblem.Warning = string.Format(Resources.DUR_WARNING_CONTRAINDICATION, patContraInd.icd_code);
            interactionProblem.WarningDetail = interactionProblem.Warning;

            interactionProblem.Display = Display(patContraInd, prefs.UseContraindicationLevel,
                prefs.ContraindicationDirectLevelDefault, prefs.ContraindicationDirectLevel,
                prefs.ContraindicationRelatedLevelDefault, prefs.ContraindicationRelatedLevel);
            if (interactionProblem.Display)
            {
                interactionProblem.WarningDetail = GenerateWarning(patContraInd, patientDiagnosisDescription);
            }

            if (!IsDuplicateProblem(interactionProblemList, interactionProblem) && interactionProblem.Display)
            {
                interactionProblemList.Add(interactionProblem);
            }
        }

        /// <summary>
        /// NavCode 1 marks a direct match, phrased as "&lt;diagnosis&gt; exists."; any other code
        /// uses the related-condition text with the contraindicated condition and its code, e.g.
        /// description D and code C1 become "D (C1)" next to the patient's diagnosis. Severities 1
        /// and 2 have their own texts; others use the default.
        /// </summary>
        private string GenerateWarning(Contraindication contraindication, string diagnosisDescription)
        {
            string warning = string.Empty;
            string condition = diagnosisDescription;

            if (contraindication.NavCode != 1)
            {
                condition = string.Format(Resources.DUR_WARNING_DETAIL_CONTRAINDICATION_ADDITIONAL,
                    contraindication.Description + " (" + contraindication.icd_code + ")", diagnosisDescription);
            }
            else
            {
                condition += " exists.";
            }
            switch (contraindication.SeverityLevel)
            {
                case 1:
                    warning = string.Format(Resources.DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_1, contraindication.SelectedGeneric ? contraindication.GenericName : contraindication.BrandName, condition);
                    break;
                case 2:
                    warning = string.Format(Resources.DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_2, contraindication.SelectedGeneric ? contraindication.GenericName : contraindication.BrandName, condition);
                    break;
                default:
                    warning = string.Format(Resources.DUR_WARNING_DETAIL_CONTRAINDICATION_DEFAULT, contraindication.SelectedGeneric ? contraindication.GenericName : contraindication.BrandName, condition);
                    break;
            }
            return warning;
        }

        /// <summary>
        /// NavCode 1 uses the direct levels and every other code the related levels; the Use flag
        /// chooses the universal default over the user level. Example: severity 2 with user direct
        /// level 1 is hidden, but shown when the flag is on and the universal level is 3.
        /// </summary>
        private bool Display(Contraindication contraindication, bool useContraindicationLevel,
            int contraindicationDURDirectLevel, int contraindicationDirectLevel, int contraindicationDURRelatedLevel,
            int contraindicationRelatedLevel)
        {
            int level = 0;
            bool primary = (contraindication.NavCode == 1) ? true : false;

            if (primary)
            {
                level = useContraindicationLevel ? contraindicationDURDirectLevel : contraindicationDirectLevel;
            }
            else
            {
                level = useContraindicationLevel ? contraindicationDURRelatedLevel : contraindicationRelatedLevel;
            }

            return (contraindication.SeverityLevel <= level);
        }

        /// <summary>
        /// Geriatric alerts show when their severity is at or below the chosen level.
        /// </summary>
        private bool Display(GeriatricPrecaution precaution, bool useGeriatricPrecautionLevel, int geriatricDURPrecautionLevel,
            int geriatricPrecautionLevel)
        {
            int level = useGeriatricPrecautionLevel ? geriatricDURPrecautionLevel : geriatricPrecautionLevel;

            return (precaution.SeverityLevel <= level);
        }

        /// <summary>
        /// Returns if the pediatric precaution should be displayed as an alert
        /// </summary>
        /// <param name="precaution">an instance of PediatricPrecaution</param>
        /// <param name="usePediatricPrecautionLevel">is usePediatricPrecautionLevel default or user preference</param>
        /// <param name="pediatricDURPrecautionLevel">the default pediatric precaution level</param>
        /// <param name="pediatricPrecautionLevel">the pediatric precaution level user preference</param>
        private bool Display(PediatricPrecaution precaution, bool usePediatricPrecautionLevel, int pediatricDURPrecautionLevel,
            int pediatricPrecautionLevel)
        {
            int level = usePediatricPrecautionLevel ? pediatricDURPrecautionLevel : pediatricPrecautionLevel;

            return (precaution.SeverityLevel <= level);
        }

        /// <summary>
        /// Determines if the given item is already in the problems list
        /// </summary>
        /// <param name="interactionProblemList">the list of problems already identified for this RX</param>
        /// <param name="itemToCheck">the new item to check in the list</param>
        /// <returns>false if the problem is not already in the list</returns>
        private bool IsDuplicateProblem(IEnumerable<DrugInteractionProblem> interactionProblemList, DrugInteractionProblem itemToCheck)
        {
            IEnumerable<DrugInteractionProblem> duplicateProblemsList = interactionProblemList.Where(s =>
                s.CauseText == itemToCheck.CauseText &&
                s.SeverityLevel == itemToCheck.SeverityLevel &&
                s.WarningDetail == itemToCheck.WarningDetail &&
                s.WarningType == itemToCheck.WarningType);

            if (duplicateProblemsList != null)
            {
                if (duplicateProblemsList.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds Warning and Description to the comparison; the allergy alerts need this because
        /// their CauseText is always empty, so two different allergies of equal severity and detail
        /// still stay apart.
        /// </summary>
        private bool IsDuplicateProblemDUR(IEnumerable<DrugInteractionProblem> interactionProblemList, DrugInteractionProblem itemToCheck)
        {
            IEnumerable<DrugInteractionProblem> duplicateProblemsList = interactionProblemList.Where(s =>
                s.CauseText == itemToCheck.CauseText &&
                s.SeverityLevel == itemToCheck.SeverityLevel &&
                s.WarningDetail == itemToCheck.WarningDetail &&
                s.WarningType == itemToCheck.WarningType &&
                s.Warning == itemToCheck.Warning &&
                s.Description == itemToCheck.Description);

            if (duplicateProblemsList != null)
            {
                if (duplicateProblemsList.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
