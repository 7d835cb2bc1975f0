/*
 * Serves mobile vital-signs requests by creating a data access or engine service for each call and
 * disposing it afterwards. Reads pass the session user's enterprise and practice IDs where the
 * data layer needs them. Add is the one write path: it checks permissions, opens a transaction,
 * then either creates an encounter or finds the given one in the clinical chart. It then stamps
 * the record with session identity and saves it under the same transaction before committing.
 * Writes and the age lookup take the patient from MobileContext rather than from any argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.Core.Logging;
using GalraNo.Engine.PatientDemographics;
using GalraNo.Engine.PatientHistory;
using GalraNo.Engine.PatientVitalSigns;
using GalraNo.iFX.PermissionSets;
using GalraNo.DataAccess.PatientVitalSigns;
using GalraNo.Contract.EHR;
using GalraNo.iFX.Data;
using RenvoVo.Server;

namespace GalraNo.Manager.Mobile.PatientVitalSigns
{
	[IntranetServiceBehavior]
	public class PatientVitalSignsManager : ServiceBase, IPatientVitalSignsManager
	{
		/// <summary>
		/// Operation code checked with OperationAllowed before Add may create a new encounter for a
		/// request that supplied none.
		/// </summary>
		private const long AddEncounterOperation = 891L;

		#region Dispose

		[System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
		/// <summary>
		/// Dispose managed and unmanaged resources.
		/// </summary>
		public override void Dispose()
		{
			// Skips the base dispose when the object is already disposed, so a second call does
			// nothing.
			if (!base.Disposed)
				base.Dispose();
		}

		#endregion //Dispose

		public IEnumerable<Contract.PatientVitalSigns.PatientVitalSigns> GetVitalSigns(Guid personId, bool enterpriseChart)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			// If the created service does not implement IDisposable, the cast yields null and the
			// using block simply disposes nothing.
			using (da as IDisposable)
			{
				// Callers supply only the person and the enterprise-chart flag; enterprise and
				// practice scope always come from the session user.
				return da.GetVitalSigns(personId, enterpriseChart, Session.User.EnterpriseId, Session.User.PracticeId);
			}
		}

		public IEnumerable<string> Add(PatientVitalSignsAddRequest patientVitalSignsAddRequest)
		{
			IEnumerable<string> errors = null;

			// Check Permissions
			if (!Session.User.HasPermission(PermissionType.Write, PermissionTokenType.Allergy, PermPos.VitalSigns))
			{
				// A user without write permission gets null back with no exception, and nothing is
				// written.
				Logger.Trace($"user ({Session.User.UserId}) does not have permission to add a Vital Signs");
				return null;
			}


			// This check runs before any transaction exists, so a missing record throws without
			// opening one.
			if (patientVitalSignsAddRequest.PatientVitalSigns == null)
				throw new InvalidDataException("PatientVitalSigns is Null");

			// Both the encounter add and the vital-signs save receive this transaction's Id, so
			// they commit together. An exception anywhere before the commit skips it, and the
			// finally block disposes the transaction.
			var transaction = SmartTransactionManager.Begin();

			try
			{
				// Create an Encounter if the Provided encounterId is emtry guid
				if (patientVitalSignsAddRequest.PatientVitalSigns.EncounterId == Guid.Empty)
				{
					// Check User permissions to add an encounter
					if (!Session.User.OperationAllowed(AddEncounterOperation))
					{
						throw new ApplicationException(
							string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));
					}
					// Create a new Encounter.
					var pe = new PatientEncounter
					{
						PersonId = Session.GetContext<MobileContext>().PersonId,
						RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
						LocationId = patientVitalSignsAddRequest.EncounterLocationId,
						ClinicalIndicator = true,
						EncounterTimestamp = patientVitalSignsAddRequest.PatientVitalSigns.EncounterTimestamp
					};
					var engine = CreateService<IPatientHistoryEngine>();
					using (engine as IDisposable)
					{
						// The returned encounter replaces the local one, so its EncounterId is the
						// value assigned to the record below.
						pe = engine.Add(Session.GetContext<MobileContext>().PersonId, pe, false, transaction.Id);
					}
					// Check if the encounter is added
					if (pe == null)
					{
						throw new ApplicationException(
							string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
					}
					// set the encounterId Property.
					patientVitalSignsAddRequest.PatientVitalSigns.EncounterId = pe.EncounterId;
				}
				else
				{
					// Atleast one encounter must be available here and encounterId is passed
					var encounter = Session.GetContext<ClinicalContext>().Chart.Encounters.SingleOrDefault(en => en.EncounterId == patientVitalSignsAddRequest.PatientVitalSigns.EncounterId);
					// SingleOrDefault returns null when no chart encounter matches and throws if
					// more than one does. Either way the save never happens.
					if (encounter == null)
					{
						throw new ApplicationException(
							string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
					}

					// set the encounterId Property.
					patientVitalSignsAddRequest.PatientVitalSigns.EncounterId = encounter.EncounterId;
				}

				// Preparing PatientVitalSigns Contract to Save
				patientVitalSignsAddRequest.PatientVitalSigns.EnterpriseId = Session.User.EnterpriseId;
				// These identity fields are overwritten whatever the client sent.
				patientVitalSignsAddRequest.PatientVitalSigns.PracticeId = Session.User.PracticeId;
				patientVitalSignsAddRequest.PatientVitalSigns.MeasuredBy = Session.User.UserName;
				// The person comes from MobileContext, the same source used for a newly created
				// encounter.
				patientVitalSignsAddRequest.PatientVitalSigns.PersonId = Session.GetContext<MobileContext>().PersonId;

				// if SequenceNumber has empty guid means new record we need to create only one time else it should be same.	
				if (patientVitalSignsAddRequest.PatientVitalSigns.SequenceNumber == Guid.Empty)
				{
					// An existing SequenceNumber is kept, so resubmitting a record keeps its
					// identity; only an empty one gets a fresh Guid.
					patientVitalSignsAddRequest.PatientVitalSigns.SequenceNumber = Guid.NewGuid();
				}

				// Save PatientVitalSigns
				var da = CreateService<IPatientVitalSignsDataAccess>();
				using (da as IDisposable)
				{
					da.Add(patientVitalSignsAddRequest.PatientVitalSigns, transaction.Id);
				}
				// Reached only after both the optional encounter add and the save return without
				// throwing.
				transaction.Commit();
			}
			finally
			{
				transaction?.Dispose();
			}

			// errors is never assigned, so a completed add returns null, the same value as the
			// permission-denied path.
			return errors;
		}

		public PatientVitalSignsSettings GetPatientVitalSignsSettings()
		{
			var engine = CreateService<IPatientVitalSignsEngine>();
			using (engine as IDisposable)
			{
				return engine.GetPatientVitalSignsSettings();
			}
		}

		public PatientDetails GetPatientDetails(Guid personId)
		{
			var engine = CreateService<IPatientVitalSignsEngine>();
			using (engine as IDisposable)
			{
				// The age passed here comes from the MobileContext person, not from the personId
				// argument.
				return engine.GetPatientDetails(personId, GetPatientAge());
			}
		}

		public string GetFullMeasuredByName()
		{
			// Returns the same value that Add writes into MeasuredBy.
			return Session.User.UserName;
		}

		public Dictionary<string, double?> GetCarriedForwardHeight(Guid personId)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.GetCarriedForwardHeight(personId, Session.User.EnterpriseId, Session.User.PracticeId);
			}
		}

		public int GetGestationalWeeks(Guid encounterId, Guid personId)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.GetGestationalWeeks(encounterId, personId);
			}
		}

		public string GetLMP(Guid encounterId, Guid personId)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.GetLMP(encounterId, personId);
			}
		}

		public string GetMenopausalStage(Guid encounterId, Guid personId)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.GetMenopausalStage(encounterId, personId);
			}
		}

		public string GetLastMeasuredHeightDate(Guid personId)
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.GetLastMeasuredHeightDate(personId,Session.User.EnterpriseId,Session.User.PracticeId);
			}
		}

		public bool Is57DBNewColumnsAllowed()
		{
			var da = CreateService<IPatientVitalSignsDataAccess>();
			using (da as IDisposable)
			{
				return da.Is57DBNewColumnsAllowed();
			}
		}

		int GetPatientAge()
		{
			var age = 0;
			var engine = CreateService<IPatientDemographicsEngine>();
			using (engine as IDisposable)
			{
				var demographics = engine.Get(Session.GetContext<MobileContext>().PersonId);
				// Missing demographics leave the age at 0 rather than failing.
				if (demographics != null)
					age = demographics.AgeInYears;
			}
			return age;
		}
	}
}
