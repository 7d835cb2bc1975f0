/*
 * Implements the encounter service over two data paths: the patient chart held in the session's
 * clinical context, and encounter and patient data access services created per call. Add fills
 * server-side fields, settles the guarantor, applies practice default preferences and product
 * overrides, links the newest prior encounters, then stores through data access.
 * GetUnlockedEncounterForToday and GetEncounter prefer the session chart and fall back to data
 * access, and the former calls Add when nothing is found. Update and Delete pass straight through
 * to data access.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
namespace GalraNo.Engine.PatientHistory
{
	[IxlaTra, InProcServiceBehavior]
	public class PatientHistoryEngine : InProcServiceBase, IPatientHistoryEngine
	{
		private static string STR_FILTER_BILLABLE_ENCOUNTERS = "Filter Billable Encounters";

		private static string STR_FILTER_OPTICAL_ENCOUNTERS = "Filter Optical Encounters";

		/// <summary>
		/// Reports only whether the session chart holds any allergy recorded against encounterId;
		/// HasAllergies keeps its default otherwise.
		/// </summary>
		public EncounterSummary GetEncounterSummary(Guid personId, Guid encounterId, SummaryFilterCriteria filterCriteria)
		{
			ClinicalChart chart = base.Session.GetContext<ClinicalContext>().Chart;
			EncounterSummary encounterSummary = new EncounterSummary();
			// The ordering has no effect on the count; a single matching allergy is enough.
			if (
				(from s in chart.Allergies
				where s.EncounterId == encounterId
				orderby s.DateOnset
				select s).Count() > 0)
			{
				encounterSummary.HasAllergies = true;
			}
			return encounterSummary;
		}
		/// <summary>
		/// TransactionScopeRequired false means WCF does not wrap the call in a transaction scope;
		/// smartTransactionId is handed on to the data access Add instead.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public PatientEncounter Add(Guid currentPersonId, PatientEncounter patientEncounter, bool addPatientEncounterOnlyIndicator, Guid smartTransactionId)
		{
			// Carries default-fill flags and prior encounter ids to the data access Add; they stay
			// at their defaults when addPatientEncounterOnlyIndicator is true.
			EncounterAddSettings encounterAddSettings = new EncounterAddSettings();
			patientEncounter.EnterpriseId = base.Session.EnterpriseId;
			patientEncounter.PracticeId = base.Session.PracticeId;
			// A new id is generated here, so any id the caller sent is replaced.
			patientEncounter.EncounterId = Guid.NewGuid();
			patientEncounter.CreatedBy = base.Session.UserId;
			patientEncounter.ModifiedBy = base.Session.UserId;
			patientEncounter.CaseId = Guid.Empty.ToString();
			// SingleOrDefault throws if the local site list holds more than one entry; a null or
			// blank SiteId stops the add before anything is written.
			LocalSiteInfo localSiteInfo = ListCache.Lists.LocalSites.SingleOrDefault();
			if (localSiteInfo.SiteId == null || localSiteInfo.SiteId == "")
			{
				throw new ApplicationException("Local_site_info.Site_id cannot be empty or null.");
			}
			patientEncounter.SiteId = localSiteInfo.SiteId;
			patientEncounter.EncounterStatus = "U";
			patientEncounter.SourceProductId = base.Session.ProductId.ToString();
			Patient patient = null;
			List<PatientEncounter> list = null;
			// When the encounter is for the person passed as current, prior encounters and the
			// patient row come from the session chart; otherwise both are read through data access
			// for the encounter's person.
			if (patientEncounter.PersonId == currentPersonId)
			{
				ClinicalChart chart = base.Session.GetContext<ClinicalContext>().Chart;
				if (chart.Encounters.Count() > 0)
				{
					list = new List<PatientEncounter>();
				}
				foreach (PatientEncounter encounter in chart.Encounters)
				{
					list.Add(encounter);
				}
				patient = (from p in chart.Patients
				where p.PracticeId == base.Session.PracticeId
				select p).SingleOrDefault();
			}
			else
			{
				IEncounterHistoryDataAccess encounterHistoryDataAccess = CreateService<IEncounterHistoryDataAccess>();
				// The as cast yields null when the service is not IDisposable, and a using block
				// over null skips disposal, so this pattern works either way.
				using (encounterHistoryDataAccess as IDisposable)
				{
					Dictionary<Guid, PatientEncounter> history = encounterHistoryDataAccess.GetHistory(patientEncounter.PersonId, false);
					list = history.Values.ToList();
				}
				IPatientDataAccess patientDataAccess = CreateService<IPatientDataAccess>();
				using (patientDataAccess as IDisposable)
				{
					// SingleOrDefault throws if the lookup returns more than one entry for the
					// person.
					patient = patientDataAccess.Get(patientEncounter.PersonId, false, Guid.Empty).SingleOrDefault().Value;
				}
			}
			// Normalizes the empty cases so the queries below run on an empty list and the
			// guarantor step gets an empty patient.
			if (list == null)
			{
				list = new List<PatientEncounter>();
			}
			if (patient == null)
			{
				patient = new Patient();
			}
			// Runs before the preference block so the guarantor is settled even when only the
			// encounter is being added.
			DoGuarantorLogic(patientEncounter, patient.GuarId, patient.GuarType);
			if (!addPatientEncounterOnlyIndicator)
			{
				PatientEncounter previousEncounter = null;
				PatientEncounter previousBillableEncounter = null;
				IEnumerable<PracticeDefaultsPreference> preferencesCollection = PreferenceCache.Groups.PracticeDefaults.Where((PracticeDefaultsPreference s) => s.PracticeId == base.Session.PracticeId);
				// Exactly one PracticeDefaults preference must exist for the session practice;
				// zero, or two or more, abort the add.
				if (preferencesCollection.Count() != 1)
				{
					throw new ApplicationException("PracticeDefaults record not found or wrong count for practice_id (" + base.Session.PracticeId + ").");
				}
				PracticeDefaultsPreference practiceDefaultsPreference = preferencesCollection.First();
				encounterAddSettings.DefaultEncounterDetailsIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.FillClinicalDetails);
				encounterAddSettings.DefaultEncounterInsuranceIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.FillInsurance);
				encounterAddSettings.DefaultEncounterDiagsIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.FillDiagnosis);
				patientEncounter.BillableIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.AutoClaim);
				patientEncounter.ClinicalIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.AutoChart);
				patientEncounter.OpticalIndicator = practiceDefaultsPreference.Preference<bool>(PracticeDefaultsKey.AutoOptical);
				// Product overrides win over preferences: with AutoClaim false, a Billing session
				// still gets BillableIndicator true, and a Dispense session gets both
				// ClinicalIndicator and OpticalIndicator true.
				if (base.Session.ProductId == SourceApplication.Dispense || base.Session.ProductId == SourceApplication.EyeCare)
				{
					patientEncounter.ClinicalIndicator = true;
				}
				if (base.Session.ProductId == SourceApplication.Billing)
				{
					patientEncounter.BillableIndicator = true;
				}
				if (base.Session.ProductId == SourceApplication.Dispense)
				{
					patientEncounter.OpticalIndicator = true;
				}
				// Newest first by BillableTimestamp, so First picks the latest prior encounter of
				// this person in this practice; with timestamps 10:00 and 14:00 the 14:00 one is
				// chosen.
				IEnumerable<PatientEncounter> previousEncounters = from s in list
				where s.PracticeId == base.Session.PracticeId && s.PersonId == patientEncounter.PersonId
				orderby s.BillableTimestamp descending
				select s;
				if (previousEncounters != null && previousEncounters.Count() > 0)
				{
					previousEncounter = previousEncounters.First();
					encounterAddSettings.PreviousEncounterId = previousEncounter.EncounterId;
				}
				// Same ordering limited to billable encounters, so this id differs from
				// PreviousEncounterId whenever the latest encounter is not billable.
				IEnumerable<PatientEncounter> previousBillableEncounters = from s in list
				where s.PracticeId == base.Session.PracticeId && s.PersonId == patientEncounter.PersonId && s.BillableIndicator
				orderby s.BillableTimestamp descending
				select s;
				if (previousBillableEncounters != null && previousBillableEncounters.Count() > 0)
				{
					previousBillableEncounter = previousBillableEncounters.First();
					encounterAddSettings.PreviousBillableEncounterId = previousBillableEncounter.EncounterId;
				}
				// Copying from the previous encounter happens only when one was found and the
				// FillClinicalDetails preference is on.
				if (encounterAddSettings.PreviousEncounterId != Guid.Empty && encounterAddSettings.DefaultEncounterDetailsIndicator && previousEncounter != null)
				{
					FillEncounterFieldsFromPreviousEncounter(patientEncounter, previousEncounter);
				}
				encounterAddSettings.CopyEncounterPayersIndicator = true;
			}
			// The data access Add returns the stored encounter, which replaces the local reference
			// and is what the caller receives.
			IEncounterHistoryDataAccess encounterHistoryDataAccess2 = CreateService<IEncounterHistoryDataAccess>();
			using (encounterHistoryDataAccess2 as IDisposable)
			{
				patientEncounter = encounterHistoryDataAccess2.Add(patientEncounter, encounterAddSettings, smartTransactionId);
			}
			return patientEncounter;
		}

		/// <summary>
		/// Fills the guarantor only when the encounter lacks either part: the patient's guarantor
		/// is used if its id is set, otherwise the person becomes their own guarantor with type P.
		/// For example, an encounter without a guarantor, for a patient whose GuarId is empty, ends
		/// with GuarId equal to PersonId.
		/// </summary>
		private void DoGuarantorLogic(PatientEncounter encounter, Guid guarantorId, string guarantorType)
		{
			if (encounter.GuarId == Guid.Empty || encounter.GuarType == null || encounter.GuarType == "")
			{
				if (guarantorId == Guid.Empty)
				{
					encounter.GuarId = encounter.PersonId;
					encounter.GuarType = "P";
				}
				else
				{
					encounter.GuarId = guarantorId;
					encounter.GuarType = guarantorType;
				}
			}
			// Rechecked because a patient guarantor id paired with a null or blank type still
			// leaves the pair incomplete, which throws.
			if (encounter.GuarId == Guid.Empty || encounter.GuarType == null || encounter.GuarType == "")
			{
				throw new ApplicationException("Invalid guar_id and/or guar_type values.  Both of these must be set.");
			}
		}

		/// <summary>
		/// Copies Remarks and GuarType from the previous encounter only where the new encounter
		/// holds null, so values the caller supplied are kept.
		/// </summary>
		private void FillEncounterFieldsFromPreviousEncounter(PatientEncounter encounter, PatientEncounter previousEncounter)
		{
			if (encounter.Remarks == null)
			{
				encounter.Remarks = previousEncounter.Remarks;
			}
			if (encounter.GuarType == null)
			{
				encounter.GuarType = previousEncounter.GuarType;
			}
		}
		[OperationBehavior(TransactionScopeRequired = false)]
		public PatientEncounter GetUnlockedEncounterForToday(Guid personId, Guid providerId, Guid locationId, bool clinical, Guid smartTransactionId)
		{
			// Today is the database server's current time in UTC, compared by UTC date with each
			// encounter's timestamp.
			DateTime serverUtcNow = TimeZoneDbHelper.CreateInstance(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString).ServerNow.ToUniversalTime();
			IEnumerable<PatientEncounter> source = null;
			// Passed to Add as the current person: equal to personId when the session chart is
			// used, so Add also reads that chart; set to Guid.Empty otherwise, so Add goes to data
			// access.
			Guid importingSessionId = personId;
			if (base.Session.GetContext<ClinicalContext>() != null && base.Session.GetContext<ClinicalContext>().Chart.PersonId == personId)
			{
				ClinicalChart chart = base.Session.GetContext<ClinicalContext>().Chart;
				// SingleOrDefault throws if more than one option matches this product, key and
				// practice.
				ConfigurationOption configurationOption = (from opt in ListCache.Lists.ConfigOptions
				where opt.AppName == base.Session.ProductId.ToString() && opt.KeyName == "AllowSharedEncounters" && opt.InstanceName == base.Session.PracticeId
				select opt).SingleOrDefault();
				// When the practice's AllowSharedEncounters option for this product is TRUE in any
				// case, only today's unlocked encounters from the same source product qualify;
				// otherwise any unlocked encounter dated today does.
				if (configurationOption != null && configurationOption.OptionValue.ToUpper() == "TRUE")
				{
					source = (from s in chart.Encounters
					where s.EncounterTimestamp.ToUniversalTime().Date == serverUtcNow.ToUniversalTime().Date && !s.LockedIndicator && s.SourceProductId.ToUpper() == base.Session.ProductId.ToString().ToUpper()
					orderby s.EncounterTimestamp descending
					select s).Take(1);
				}
				else
				{
					source = (from s in chart.Encounters
					where s.EncounterTimestamp.ToUniversalTime().Date == serverUtcNow.ToUniversalTime().Date && !s.LockedIndicator
					orderby s.EncounterTimestamp descending
					select s).Take(1);
				}
			}
			else
			{
				importingSessionId = Guid.Empty;
				IEncounterHistoryDataAccess encounterHistoryDataAccess = CreateService<IEncounterHistoryDataAccess>();
				using (encounterHistoryDataAccess as IDisposable)
				{
					// A result from data access is returned as is; null falls through to creating
					// a new encounter.
					PatientEncounter unlockedEncounterForToday = encounterHistoryDataAccess.GetUnlockedEncounterForToday(personId);
					if (unlockedEncounterForToday != null)
					{
						return unlockedEncounterForToday;
					}
				}
			}
			// source stays null on the data access path, so that path always reaches creation when
			// nothing was returned.
			if (source != null && source.Count() != 0)
			{
				return source.ElementAt(0);
			}
			// The new encounter carries only these fields; Add fills the rest and applies
			// preferences because the only-encounter flag is false.
			PatientEncounter encounter = new PatientEncounter
			{
				PersonId = personId,
				RenderingProviderId = providerId,
				LocationId = locationId,
				ClinicalIndicator = clinical
			};
			return Add(importingSessionId, encounter, false, smartTransactionId);
		}
		[OperationBehavior(TransactionScopeRequired = false)]
		public ClinicalChartResult Delete(Guid personId, Guid encounterId)
		{
			// No session or chart work happens here; the result comes straight from data access,
			// as in Update.
			IEncounterHistoryDataAccess encounterHistoryDataAccess = CreateService<IEncounterHistoryDataAccess>();
			using (encounterHistoryDataAccess as IDisposable)
			{
				return encounterHistoryDataAccess.Delete(personId, encounterId);
			}
		}
		[OperationBehavior(TransactionScopeRequired = false)]
		public ClinicalChartResult Update(PatientEncounter encounter, Guid smartTransactionId)
		{
			IEncounterHistoryDataAccess encounterHistoryDataAccess = CreateService<IEncounterHistoryDataAccess>();
			using (encounterHistoryDataAccess as IDisposable)
			{
				return encounterHistoryDataAccess.Update(encounter, smartTransactionId);
			}
		}
		[OperationBehavior(TransactionScopeRequired = false)]
		public PatientEncounter GetEncounter(Guid encounterId)
		{
			// Looks in the session chart first, tolerating a missing context or chart, and queries
			// data access only when the encounter is not found there.
			ClinicalContext clinicalContext = base.Session.GetContext<ClinicalContext>();
			PatientEncounter patientEncounter = (clinicalContext == null || clinicalContext.Chart == null) ? null : clinicalContext.Chart.Encounters.FirstOrDefault((PatientEncounter e) => e.EncounterId == encounterId);
			if (patientEncounter != null)
			{
				return patientEncounter;
			}
			IEncounterHistoryDataAccess encounterHistoryDataAccess = CreateService<IEncounterHistoryDataAccess>();
			using (encounterHistoryDataAccess as IDisposable)
			{
				return encounterHistoryDataAccess.GetEncounter(encounterId);
			}
		}
	}
}
