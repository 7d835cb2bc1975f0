using System;
using GalraNo.Core.ExceptionHandling;
using GalraNo.Audit.Client;
using GalraNo.Data;
using System.Configuration;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.GaldaRel.Auditing
{
	/// <summary>
	/// Wrapper API for logging next generation GaldaRel Audit events.
	/// </summary>
	public class Audit : IAdvancedAuditing
	{
		/// <summary>
		/// These credentials are static, so every caller shares them, and each SetContext call or
		/// connection-string parse overwrites them.
		/// </summary>
		private static string m_Dsn = string.Empty;
		private static string m_Uid = string.Empty;
		private static string m_Pwd = string.Empty;
		/// <summary>
		/// Every registered-context call looks up this name in AuditLog.Context, so it must stay
		/// the same string passed to AddContext in SetContext.
		/// </summary>
		public const string NCS_AUDIT_CONTEXT = "NCS AUDIT CONTEXT2";
		private static Audit _instance;
		/// <summary>
		/// Set once the named context has been registered and its settings loaded; it is never
		/// reset.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// While this is false, events go through the default AuditLog members; after the first
		/// SetContext call they go through the named context.
		/// </summary>
		private bool _useContext;

		/// <summary>
		/// Gets the single instance of the Audit object.
		/// </summary>
		/// <returns></returns>
		public static Audit GetInstance()
		{
			// The instance is created on first use. Every caller of GetInstance gets this one
			// object, so the context flags above apply to all of them.
			if (_instance == null)
			{
				_instance = new Audit();
			}

			return _instance;
		}

		/// <summary>
		/// Sets the audit context used for all future event logging.
		/// </summary>
		public void SetContext(
			string enterpriseId, 
			string practiceId, 
			string dsnName, 
			string dbUser, 
			string dbPwd, 
			string connectionString, 
			bool allEventsEnabled = true, 
			string productId = "NXMD", 
			string userId = "-50", 
			string userName = "NCS", 
			string contextName = "NCS")
		{
			// The context is registered and its settings loaded from connectionString only on the
			// first call. Later calls only change the identity values, and their connectionString
			// is ignored.
			if (!_isInitialized)
			{
				AuditLog.AddContext(NCS_AUDIT_CONTEXT);
				// The settings are loaded through the ODBC driver, so connectionString must be in
				// ODBC form.
				AuditLog.LoadAuditSettings(NCS_AUDIT_CONTEXT, DatabaseDriver.Odbc, connectionString);
				_isInitialized = true;
				_useContext = true;
			}
			// The credentials are stored before userId is parsed, so they are kept even when
			// parsing fails.
			try
			{
				m_Dsn = dsnName;
				m_Uid = dbUser;
				m_Pwd = dbPwd;
				// userId must be numeric, for example the default "-50". A non-numeric value
				// throws here, and the previous identity stays in effect for later events.
				AuditLog.SetContext(NCS_AUDIT_CONTEXT, productId, enterpriseId, practiceId, int.Parse(userId), userName);
			}
			catch (Exception exception)
			{
				// Turning ShowGUI off makes HandleException record the failure without showing a
				// dialog. The caller's setting is saved first and restored afterwards, so logging
				// never interrupts the user. Every catch block in this class uses the same
				// pattern.
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Splits on ';' and then on '=', and keeps the trimmed text after the first '='. For
		/// example, "User ID=sa;Password= x1 " sets m_Uid to "sa" and m_Pwd to "x1". A value that
		/// itself contains '=' is cut at that sign.
		/// </summary>
		private static void ParceConnectionString(string connectionString)
		{
			string[] strArrays = connectionString.Split(new char[] {';'});
			// string.Split always returns at least one element, so the loop runs even for an empty
			// string; the prefix tests then simply find nothing.
			if (strArrays.Length != 0)
			{
				for (int i = 0; i < strArrays.Length; i++)
				{
					// The prefix match is case-sensitive and runs before any trimming, so " User
					// ID=..." or "user id=..." is not picked up.
					if (strArrays[i].StartsWith("User ID"))
					{
						string[] strArrays1 = strArrays[i].Split(new char[] {'='});
						if (strArrays1.Length > 1)
						{
							m_Uid = strArrays1[1].Trim();
						}
					}
					if (strArrays[i].StartsWith("Password"))
					{
						string[] strArrays2 = strArrays[i].Split(new char[] {'='});
						if (strArrays2.Length > 1)
						{
							m_Pwd = strArrays2[1].Trim();
						}
					}
				}
			}
		}

		/// <summary>
		/// Logs the EHREnrollmentSent event when HEIR enrollment email is sent to patient 
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void EnrollmentSent(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				// TryParse does not throw. A null or malformed patientId becomes Guid.Empty, and
				// the event is still logged under that empty id. Other methods use new Guid(...),
				// which throws and drops the event instead.
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.Person.EnrollmentSent(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentSent(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the EHREnrollmentComplete event when the patient has successfully completed HEIR enrollment
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void EnrollmentCompleted(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.Person.EnrollmentCompleted(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentCompleted(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the EHRPasswordResetByPractice event when a practice user resets password for a patient via EHR
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void PasswordResetByPractice(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.PasswordResetByPractice(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.PasswordResetByPractice(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PasswordResetByPatient event when a patient changes their login password 
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		/// <param name="DestinationApp">The destination the password reset originated from</param>
		public void PasswordResetByPatient(string patientId, string personName = null, string DestinationApp = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.PasswordResetByPatient(personId, personName, DestinationApp);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.PasswordResetByPatient(personId, personName, DestinationApp);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the EHRAcountLockedByPractice event when a practice user locks a patient account via EHR
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void AcountLockedByPractice(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.AccountLockedByPractice(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.AccountLockedByPractice(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the EHRAccountUnlocked event when a practice user unlocks a patient account via EHR
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void AccountUnlockedByPractice(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.AccountUnLockedByPractice(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.AccountUnLockedByPractice(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PatientAccountLocked event when a patient account 
		/// has been locked out because too many login attempts 
		/// using an invalid login id and password
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		public void AccountLockedByFailedLogins(string patientId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.AccountLockedByFailedLogins(personId, personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.AccountLockedByFailedLogins(personId, personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PatientUnlockAccount event when a patient account has been unlocked because the 
		/// account was initially locked for too many login attempts using an 
		/// invalid login id and/or invalid passowrd
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="personName"></param>
		/// <param name="waitingPeriod"></param>
		public void AccountUnlockedAfterFailedLoginWaitingPeriod(string patientId, string personName = null, string waitingPeriod = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				if (!_useContext)
				{
					AuditLog.SystemAudit.AccountUnlockedAfterFailedLoginWaitingPeriod(personId, personName, waitingPeriod);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.AccountUnlockedAfterFailedLoginWaitingPeriod(personId, personName, waitingPeriod);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PatientSuccessfulLoginAttempt event when a login succeeds using the correct login id and password 
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="attemptNumber"></param>
		public void SuccessfulLoginAttempt(string patientId, int attemptNumber = 0)
		{
			try
			{
				// patientId is recorded as text inside the DataTrail without parsing, so any
				// value, including null, reaches the log.
				if (!_useContext)
				{
					AuditLog.ApplicationAccess.SuccessfulLogOn(attemptNumber, new DataTrail { Field = "patientId", NewValue = patientId });
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ApplicationAccess.SuccessfulLogOn(attemptNumber, new DataTrail { Field = "patientId", NewValue = patientId });
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PatientLogInAttemptInvalidLoginId event when a patient user is denied access 
		/// because the login ID doesn't exist in the database
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="practiceId"></param>
		/// <param name="productId"></param>
		/// <param name="enterpriseId"></param>
		/// <param name="attemptNumber"></param>
		/// <param name="invalidLoginId"></param>
		/// <param name="clientStationId"></param>
		public void FailedLoginAttempt(string patientId, string productId = null, string enterpriseId = null, string practiceId = null, int attemptNumber = 0, string invalidLoginId = null, string clientStationId = null)
		{
			try
			{
				// All identifying values are passed through as given. With the defaults,
				// productId, enterpriseId and practiceId are null and attemptNumber is 0.
				if (!_useContext)
				{
					AuditLog.ApplicationAccess.LogOnAttemptInvalidLoginId(productId, enterpriseId, practiceId, attemptNumber, invalidLoginId, clientStationId, new DataTrail {Field = "patientId", NewValue = patientId});
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ApplicationAccess.LogOnAttemptInvalidLoginId(productId, enterpriseId, practiceId, attemptNumber, invalidLoginId, clientStationId, new DataTrail { Field = "patientId", NewValue = patientId });
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the EHRGuardianAdded event when a patient is added as a guardian of a person via EHR
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="managerId"></param>
		/// <param name="NXPracticeId"></param>
		/// <param name="personName"></param>
		public void GuardianAdded(string patientId, string managerId, string NXPracticeId, string personName = null)
		{
			try
			{
				Guid personId;
				Guid.TryParse(patientId, out personId);
				// managerId is recorded as text in the DataTrail, not parsed. NXPracticeId is
				// accepted but not passed on.
				if (!_useContext)
				{
					AuditLog.Person.GuardianAdded(personId, personName, new DataTrail {Field = "managerId", NewValue = managerId});
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Person.GuardianAdded(personId, personName, new DataTrail { Field = "managerId", NewValue = managerId });
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the EHRGuardianAdded event when a patient is removed as a guardian of a person via EHR
    /// </summary>    
    public void GuardianRemoved(string patientId, string managerId, string NXPracticeId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.GuardianRemoved(personId, personName, new DataTrail{Field = "managerId", NewValue = managerId});
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.GuardianRemoved(personId, personName, new DataTrail { Field = "managerId", NewValue = managerId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHRDependentAdded event when a person is added as a dependent of a patient via EHR
    /// </summary>    
    public void DependentAdded(string patientId, string dependentId, string NXPracticeId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          // dependentId is kept as text in the DataTrail, and NXPracticeId is not passed on.
          AuditLog.Person.DependentAdded(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId });
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.DependentAdded(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHRDependentRemoved event when a person is removed as a dependent of a patient via EHR
    /// </summary>    
    public void DependentRemoved(string patientId, string dependentId, string NXPracticeId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.DependentRemoved(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId });
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.DependentRemoved(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHRAccountClosedOrUnEnrollAll event when deleting a patient from a practice via EHR 
    /// </summary>    
		public void AccountClosed(string patientId, string dependentId, string managerId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          // Both related ids go in as separate DataTrail entries, in the order dependent and then
          // manager. Either may be null.
          AuditLog.Person.AccountClosedOrUnEnrollAll(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId }, new DataTrail { Field = "managerId", NewValue = managerId });
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.AccountClosedOrUnEnrollAll(personId, personName, new DataTrail { Field = "dependentId", NewValue = dependentId }, new DataTrail { Field = "managerId", NewValue = managerId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHRUnEnrollFromPractice event when removing practice from EHR for the patient  
    /// </summary>    
		public void UnEnrollFromPractice(string patientId, string NXPracticeId, string personName = null, string DestinationApp = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.UnEnrollFromPractice(personId, personName, DestinationApp);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.UnEnrollFromPractice(personId, personName, DestinationApp);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHRUnEnrollPatientFromPractice event when an unenrollment happens
    /// </summary>    
		public void UnEnrollPatientFromPractice(string patientId, string dependentId, string managerId, string personName = null, string DestinationApp = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.UnEnrollPatientFromPractice(personId, personName, DestinationApp, new DataTrail { Field = "dependentId", NewValue = dependentId }, new DataTrail { Field = "managerId", NewValue = managerId });
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.UnEnrollPatientFromPractice(personId, personName, DestinationApp, new DataTrail { Field = "dependentId", NewValue = dependentId }, new DataTrail { Field = "managerId", NewValue = managerId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EnrollmentRequestReceived event when the practice sends a request to enroll
    /// </summary>    
    public void EnrollmentRequestReceived(string patientId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.EnrollmentRequestReceived(personId, personName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentRequestReceived(personId, personName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EnrollmentRequestApproved event when the patient accepts a request to enroll
    /// </summary>    
    public void EnrollmentRequestApproved(string patientId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.EnrollmentRequestApproved(personId, personName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentRequestApproved(personId, personName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EnrollmentRequestDenied event when the patient denies a request to enroll
    /// </summary>    
    public void EnrollmentRequestDenied(string patientId, string personName = null)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.EnrollmentRequestDenied(personId, personName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentRequestDenied(personId, personName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the EHREnrollmentRegenerated event when a practice user completes regeneration of an enrollment token
    /// </summary>    
		public void EnrollmentTokenRegenerated(string patientId, string personName, string NXPracticeId, string practiceName)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.Person.EnrollmentTokenReGenerated(personId, personName, NXPracticeId, practiceName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Person.EnrollmentTokenReGenerated(personId, personName, NXPracticeId, practiceName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartNewEncounterCreated event when a new encounter is staged via EHR workflow
    /// </summary>    
		public void EncounterCreated(string patientId, string personName, string encounterId, string NXPracticeId, string practiceName, string encounterNumber)
    {
      try
      {
        Guid personId;
        Guid.TryParse(patientId, out personId);
        Guid encId;
        // A malformed encounterId becomes Guid.Empty rather than throwing.
        Guid.TryParse(encounterId, out encId);
        if (!_useContext)
        {
          AuditLog.Encounter.NewEncounterCreated(personId, encId, personName, encounterNumber);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].Encounter.NewEncounterCreated(personId, encId, personName, encounterNumber);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartAppointmentRequest event when a patient makes an appointment request
    /// </summary> 
    public void AppointmentRequested(string appointmentId, string patientId, string patientName = null, string apptDateTime = null)
    {
		  try
		  {
		    if (!_useContext)
		    {
		      // Both patientId and apptDateTime are required despite the null defaults. new
		      // Guid(null) and DateTime.Parse(null) throw, the catch block runs, and no event is
		      // written. The date is parsed with the current culture.
		      AuditLog.Chart.AppointmentRequested(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime));
		    }
		    else
		    {
		      AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.AppointmentRequested(new Guid(patientId), patientName,
		        appointmentId, DateTime.Parse(apptDateTime));
		    }
		  }
		  catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartAppointmentResponded event when EHR responds an appointment request
    /// </summary> 
    public void AppointmentRespondedTo(string appointmentId, string patientId, string patientName = null, string status = null, string apptDateTime = null)
    {
		  try
		  {
		    if (!_useContext)
		    {
		      // Same requirement as AppointmentRequested: a missing or unparsable apptDateTime
		      // means nothing is logged. status may be null.
		      AuditLog.Chart.AppointmentRespondedToPatient(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime), status);
		    }
		    else
		    {
		      AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.AppointmentRespondedToPatient(new Guid(patientId),
		        patientName, appointmentId, DateTime.Parse(apptDateTime), status);
		    }
		  }
		  catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartAppointmentReminderSent event when an appointment reminder is sent via EHR
    /// </summary> 
    public void AppointmentReminderSent(string appointmentId, string patientId, string patientName = null, string apptDateTime = null)
    {
		  try
		  {
		    if (!_useContext)
		    {
		      AuditLog.Chart.AppointmentReminderSent(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime));
		    }
		    else
		    {
		      AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.AppointmentReminderSent(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime));
		    }
		  }
		  catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartAppointmentScheduledRealTime event when a follow up appointment is scheduled via EHR workflow
    /// </summary> 
    public void RealTimeAppointmentScheduled(string appointmentId, string patientId, string patientName = null, string apptDateTime = null)
    {
		  try
		  {
		    if (!_useContext)
		    {
		      AuditLog.Chart.AppointmentScheduledWithRealTime(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime));
		    }
		    else
		    {
		      AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.AppointmentScheduledWithRealTime(new Guid(patientId),
		        patientName, appointmentId, DateTime.Parse(apptDateTime));
		    }
		  }
		  catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartAppointmentCancelled event when an appointment is cancelled via EHR workflow
    /// </summary> 
		public void AppointmentCancelled(string appointmentId, string patientId, string patientName = null, string apptDateTime = null, string reason = null)
    {
		  try
		  {
		    if (!_useContext)
		    {
		      // reason is optional, but apptDateTime and patientId are not. A parse failure on
		      // either one skips the log entry.
		      AuditLog.Chart.AppointmentCancelled(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime), reason);
		    }
		    else
		    {
		      AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.AppointmentCancelled(new Guid(patientId), patientName, appointmentId, DateTime.Parse(apptDateTime), reason);
		    }
		  }
		  catch (Exception exception)
		  {
		    bool showGUI = ExceptionHandler.ShowGUI;
		    ExceptionHandler.ShowGUI = false;
		    ExceptionHandler.HandleException(exception);
		    ExceptionHandler.ShowGUI = showGUI;
		  }
    }

    /// <summary>
    /// GetSourceApp indexes its name array by each member's numeric value, so the order of these
    /// members must match that array. A new member needs a matching entry at the same position.
    /// </summary>
    public enum SourceApp
    {
      EHR,
      NCS,
      EPM,
      PatientPortal
    }

    public static string GetSourceApp(SourceApp source)
    {
      // The cast gives the array index. For example, SourceApp.PatientPortal is 3 and yields
      // "Patient Portal". A value outside 0 to 3 throws IndexOutOfRangeException, and there is no
      // catch here.
      return new []{"EHR","Galrano Communication Services", "EPM", "Patient Portal"}[(int)source];
    }

    /// <summary>
    /// Logs the ChartMessageSentPatient event when a patient sends a message
    /// </summary> 
		public void MessageSent(string MessageId, string patientId, string personName = null, string SourceApp = null, string DestinationApp = null)
    {
      try
      {
        if (!_useContext) 
        {
          // Only patientId is parsed and logged. MessageId is not used, so it may hold any value.
          AuditLog.SystemAudit.MessageSent(new Guid(patientId), personName, SourceApp, DestinationApp);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageSent(new Guid(patientId), personName, SourceApp, DestinationApp);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageReadSender event when a patient reads a message (for the first time)
    /// </summary> 
		public void MessageRead(string MessageId, string patientId, string personName = null, string appName = null)
    {
      try
      {
        if (!_useContext)
        {
          // This event is keyed on MessageId, not patientId, so MessageId must be a GUID string,
          // while patientId may be anything.
          AuditLog.SystemAudit.MessageRead(new Guid(MessageId), personName, appName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageRead(new Guid(MessageId), personName, appName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageReadeUnreadWithDesignatedPeriod event when a message has not been read within the designated period
    /// </summary> 
		public void MessageUnreadWithDesignatedPeriod(string MessageId, string patientId, string personName = null, string DestinationApp = null)
    {
      try
      {
        if (!_useContext)
        {
          // patientId must be a GUID string. MessageId is not passed to the audit call.
          AuditLog.SystemAudit.MessageUnreadWithDesignatedPeriod(new Guid(patientId), personName, DestinationApp);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageUnreadWithDesignatedPeriod(new Guid(patientId), personName, DestinationApp);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageForwarded event when a message is forwarded from one application to another
    /// </summary> 
    public void MessageForwarded(string MessageId, string patientId, string personName = null, string SourceApp = null, string DestinationApp = null)
    {
      try
      {
        if (!_useContext)
        {
          AuditLog.SystemAudit.MessageForwarded(new Guid(patientId), personName, SourceApp, DestinationApp);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageForwarded(new Guid(patientId), personName, SourceApp, DestinationApp);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageDeleted event when a patient/provider deletes a message
    /// </summary> 
    public void MessageDeletedBySender(string msgId, string patientId, string personName = null, string appName = null)
    {
      try
      {
        if (!_useContext)
        {
          // Only patientId is logged. msgId is not used, and a non-GUID patientId drops the event.
          AuditLog.SystemAudit.MessageDeletedBySender(new Guid(patientId), personName, appName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageDeletedBySender(new Guid(patientId), personName, appName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageDeleted event when a patient/provider deletes a message
    /// </summary> 
    public void MessageDeletedByRecipient(string msgId, string patientId, string personName = null, string appName = null)
    {
      try
      {
        if (!_useContext)
        {
          AuditLog.SystemAudit.MessageDeletedByRecipient(new Guid(patientId), personName, appName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageDeletedByRecipient(new Guid(patientId), personName, appName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageMarkedCompleted event when a patient/provider marks a message as completed
    /// </summary> 
    public void MessageMarkedCompleted(string msgId, string patientId, string personName = null)
    {
      try
      {
        Guid personId;
        // Unlike the other message methods, a bad patientId here is logged as Guid.Empty instead
        // of throwing.
        Guid.TryParse(patientId, out personId);
        if (!_useContext)
        {
          AuditLog.SystemAudit.MessageMarkedCompleted(personId, personName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageMarkedCompleted(personId, personName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
    /// Logs the ChartMessageMarkedUncompleted event when a patient/provider unmarks a message as completed
    /// </summary> 
    public void MessageMarkedUncompleted(string msgId, string patientId, string personName = null)
		{
			try
			{
				if (!_useContext)
				{
					// new Guid throws on a null or malformed patientId, so the event is skipped in
					// that case.
					AuditLog.SystemAudit.MessageMarkedUnCompleted(new Guid(patientId), personName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageMarkedUnCompleted(new Guid(patientId), personName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the ChartMessageMarkedAsDeleted event when a recipient deletes a message
		/// </summary> 
		public void MessageDeletedByReceipient(string msgId, string patientId, string personName = null, string appName = null)
		{
			try
			{
				if (!_useContext)
				{
					// This makes the same audit call as MessageDeletedByRecipient, so either name
					// produces the same event.
					AuditLog.SystemAudit.MessageDeletedByRecipient(new Guid(patientId), personName, appName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.MessageDeletedByRecipient(new Guid(patientId), personName, appName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the OnlinePracticeSettings event when an Online Practice Setting modified via EHR 
    /// </summary> 
    public void PracticeSettingsChange(string practiceId)
		{
			try
			{
				if (!_useContext)
				{
					// The practice id is recorded as text in a DataTrail field named "practice
					// id", so no format is enforced.
					AuditLog.SystemAudit.PracticeSettingsChange(new DataTrail {Field = "practice id", NewValue = practiceId});
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.PracticeSettingsChange(new DataTrail { Field = "practice id", NewValue = practiceId });
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the OnlinePracticeSettings event when an Online Practice Setting modified via EHR 
		/// </summary> 
		public void PracticeWebSettingsChange(string webSetting, string webSettingDescription, string userName, string oldValue, string newValue)
		{
			try
			{
				if (!_useContext)
				{
					// This branch also records the location, the old value and a description built
					// from the setting description and the user name. For example, "Online
					// Practice Settings Web Modules Bill Pay was modified by user jdoe".
					AuditLog.OnlinePracticeSettings.OnlinePracticeSettingsWebModules(webSetting, userName, new DataTrail { Location = "WebModules", Field = webSetting, OldValue = oldValue, NewValue = newValue, Description = string.Format("Online Practice Settings Web Modules {0} was modified by user {1}", webSettingDescription, userName)});
				}
				else
				{
					// This branch passes only the field name and the new value in the DataTrail.
					AuditLog.Context[NCS_AUDIT_CONTEXT].OnlinePracticeSettings.OnlinePracticeSettingsWebModules(webSetting, userName, new DataTrail { Field = webSetting, NewValue = newValue });
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the OnlinePracticePayments event when an Online Practice Setting Payments is modified via EHR 
    /// </summary> 
    public void PaymentConfigurationChanged(string practiceId)
    {
      try
      {
        if (!_useContext)
        {
					AuditLog.SystemAudit.PaymentConfigurationChange(new DataTrail { Field = "practice id", NewValue = practiceId });
        }
        else
        {
					AuditLog.Context[NCS_AUDIT_CONTEXT].SystemAudit.PaymentConfigurationChange(new DataTrail { Field = "practice id", NewValue = practiceId });
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
		/// Logs the ChartDocumentSentProvider event when a Letter, Summary Of Care, or a Patient Handout is sent via EHR
		/// </summary> 
		public void DocumentSentByProvider(string documentId, string patientId, string documentType, string documentName, string personName = null, string providerName = null)
		{
			try
			{
				if (!_useContext)
				{
					// Both documentId and patientId must be GUID strings. documentName is not
					// passed to this call.
					AuditLog.ChartSummary.DocumentSentByProvider(new Guid(patientId), personName, providerName, new Guid(documentId), documentType);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ChartSummary.DocumentSentByProvider(new Guid(patientId), personName, providerName, new Guid(documentId), documentType);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartDocumentReadByPatient event when a letter, PHR, summary of care or patient handout is read by a patient
    /// </summary> 
		public void DocumentReadByPatient(string documentId, string patientId, string documentType, string documentName, string personName = null, string providerName = null)
    {
      try
      {
        if (!_useContext)
        {
          // Here documentName is logged instead of documentType.
          AuditLog.ChartSummary.DocumentReadByPatient(new Guid(patientId), personName, new Guid(documentId), documentName);
        }
        else
        {
          AuditLog.Context[NCS_AUDIT_CONTEXT].ChartSummary.DocumentReadByPatient(new Guid(patientId), personName, new Guid(documentId), documentName);
        }
      }
      catch (Exception exception)
      {
        bool showGUI = ExceptionHandler.ShowGUI;
        ExceptionHandler.ShowGUI = false;
        ExceptionHandler.HandleException(exception);
        ExceptionHandler.ShowGUI = showGUI;
      }
    }

    /// <summary>
		/// Logs the ChartDocumentReadByGuardian event when a letter, PHR, summary of care or patient handout is read by a guardian
		/// </summary> 
		public void DocumentReadByGuardian(string documentId, string patientId, string documentType, string documentName, string personName = null, string guardianName = null)
		{
			try
			{
				if (!_useContext)
				{
					// guardianName may be null. The document and patient ids must parse as GUIDs,
					// or nothing is logged.
					AuditLog.ChartSummary.DocumentReadByGuardian(new Guid(patientId), personName, guardianName, new Guid(documentId), documentName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ChartSummary.DocumentReadByGuardian(new Guid(patientId), personName, guardianName, new Guid(documentId), documentName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
	  /// Logs a lab result event when a provider sends a lab result
	  /// </summary> 
    public void LabResultSentByProvider(string patientId, string procedureName, string testId = null, string personName = null, string providerName = null)
		{
			try
			{
				if (!_useContext)
				{
					AuditLog.Order.LabResultSentByProvider(new Guid(patientId), personName, providerName, new Guid(testId), procedureName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Order.LabResultSentByProvider(new Guid(patientId), personName, providerName, new Guid(testId), procedureName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the OrderLabResultReadByPatient event when the patient reads/acknowledge a lab result
		/// </summary> 
    public void LabResultReadByPatient(string patientId, string procedureName, string testId = null, string personName = null)
		{
			try
			{
				if (!_useContext)
				{
					// testId defaults to null, but new Guid(null) throws, so callers must supply a
					// GUID string for the event to be recorded.
					AuditLog.Order.LabResultReadByPatient(new Guid(patientId), personName, new Guid(testId), procedureName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Order.LabResultReadByPatient(new Guid(patientId), personName, new Guid(testId), procedureName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the OrderLabResultReadByGuardian event when a guardian reads/acknowledge a lab result
		/// </summary> 
    public void LabResultReadByGuardian(string managerId, string procedureName, string testId = null, string personName = null, string guardianName = null)
		{
			try
			{
				if (!_useContext)
				{
					// The first argument is built from managerId, which must be a GUID string, as
					// must testId.
					AuditLog.Order.LabResultReadByGuardian(new Guid(managerId), personName, guardianName, new Guid(testId), procedureName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Order.LabResultReadByGuardian(new Guid(managerId), personName, guardianName, new Guid(testId), procedureName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the PatientDocSentToPortalAllPagesViewedVerified event when provider sends HIM documents with verification
    /// </summary> 
		public void ICSImageSentToPatient(string patientId, string documentId, string pageId = null, string patientName = null)
    {
			try
			{
				if (!_useContext)
				{
					// pageId defaults to null but is parsed with new Guid, so omitting it throws
					// and skips the event.
					AuditLog.Ics.DocSentToPortalAllPagesViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Ics.DocSentToPortalAllPagesViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the PatientDocRecalledImageNotViewed event when an ICS document is recalled
    /// </summary> 
		public void ICSImageRecalled(string patientId, string documentId, string patientName = null, string pageId = null)
		{
			try
			{
				if (!_useContext)
				{
					// pageId has the same requirement here. It is optional in the signature but
					// must be a GUID string for anything to be logged.
					AuditLog.Ics.PortalDocRecalledImageNotViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Ics.PortalDocRecalledImageNotViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the DocRecalledImageViewedPortalPatientName event when a patient reads an ICS document
    /// </summary>
		public void ICSImageReadByPatient(string patientId, string documentId, string patientName = null, string pageId = null)
    {
			try
			{
				if (!_useContext)
				{
					// All three ids, patient, document and page, must parse as GUIDs.
					AuditLog.Ics.PortalDocRecalledImageViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Ics.PortalDocRecalledImageViewed(new Guid(patientId), new Guid(documentId), new Guid(pageId), patientName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		public void ICSImageSentNotVerifyingAllPages(string patientId, string documentId)
		{
		}

		public void ICSImageRecalledReadByPatient(string patientId, string documentId)
		{
		}

    /// <summary>
		/// Logs the PatientIMHFormSent event when an IMH form is sent by a gatekeeper
		/// </summary> 
		public void IMHFormSent(string formId, string patientId, string personName = null)
		{
			try
			{
				if (!_useContext)
				{
					// formId is passed through as text. Only patientId has to be a GUID.
					AuditLog.Person.IMHFormSent(new Guid(patientId), personName, formId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Person.IMHFormSent(new Guid(patientId), personName, formId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the PatientIMHFormCompletedAfterSent event when an IMH form is completed and resent
    /// </summary> 
    public void IMHFormCompleted(string formId, string patientId, string personName = null)
		{
			try
			{
				if (!_useContext)
				{
					AuditLog.Person.IMHFormCompleted(new Guid(patientId), personName, formId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Person.IMHFormCompleted(new Guid(patientId), personName, formId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the PatientMedRenewalReq event when a medication is requesting to renew
    /// </summary>
    public void MedicationRenewalRequestSent(string medicationId, string patientId, string personName = null, string medicationName = null)
		{
			try
			{
				if (!_useContext)
				{
					// Both medicationId and patientId must be GUID strings. The names are
					// optional.
					AuditLog.ChartSummary.MedicationRenewalRequestSent(new Guid(patientId), new Guid(medicationId), personName, medicationName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ChartSummary.MedicationRenewalRequestSent(new Guid(patientId), new Guid(medicationId), personName, medicationName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

		/// <summary>
		/// Logs the PatientMedRenewalReqResponse event when a practice responds to a medication renewal request
		/// </summary> 
		public void MedicationRenewalRequestResponded(string medicationId, string patientId, string personName = null, string medicationName = null)
		{
			try
			{
				if (!_useContext)
				{
					AuditLog.ChartSummary.MedicationRenewalRequestResponded(new Guid(patientId), new Guid(medicationId), personName, medicationName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].ChartSummary.MedicationRenewalRequestResponded(new Guid(patientId), new Guid(medicationId), personName, medicationName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartPhrRequested event when the patient requests PHR through the portal
    /// </summary> 
		public void RequestPHR(string documentId, string patientId, string patientName = null)
    {
			try
			{
				if (!_useContext)
				{
					// documentId is passed as text, so only patientId must be a GUID.
					AuditLog.Chart.PHRRequest(new Guid(patientId), patientName, documentId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.PHRRequest(new Guid(patientId), patientName, documentId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartPhrExport event when the patient has successfully exported a requested PHR
    /// </summary> 
		public void ExportPHR(string documentId, string patientId, string patientName = null)
    {
			try
			{
				if (!_useContext)
				{
					AuditLog.Chart.PHRExport(new Guid(patientId), patientName, documentId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.PHRExport(new Guid(patientId), patientName, documentId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartPhrRead event when the patient has successfully viewed a requested PHR
    /// </summary> 
		public void PHRRead(string documentId, string patientId, string patientName = null)
    {
			try
			{
				if (!_useContext)
				{
					AuditLog.Chart.PHRRead(new Guid(patientId), patientName, documentId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.PHRRead(new Guid(patientId), patientName, documentId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartPhrRequestFailed event when the PHR request fails
    /// </summary> 
		public void PHRRequestFailed(string documentId, string patientId, string patientName = null)
    {
			try
			{
				if (!_useContext)
				{
					AuditLog.Chart.PHRRequestFailed(new Guid(patientId), patientName, documentId);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.PHRRequestFailed(new Guid(patientId), patientName, documentId);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartRecallSent event when a recall entry is sent to the portal
    /// </summary> 
		public void RecallSent(string recallId, string patientId, string patientName = null, string recallItem = null, string sourceApp = null, string destApp = null)
    {
			try
			{
				if (!_useContext)
				{
					// recallId is not passed on. patientId must be a GUID, and the other values
					// may be null.
					AuditLog.Chart.RecallSent(new Guid(patientId), patientName, recallItem, sourceApp, destApp);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.RecallSent(new Guid(patientId), patientName, recallItem, sourceApp, destApp);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ChartRecallRead event when a recall entry is read by a patient
    /// </summary> 
		public void RecallRead(string recallId, string patientId, string patientName = null, string recallItem = null, string appName = null)
    {
			try
			{
				if (!_useContext)
				{
					// recallId is not passed on here either. A bad patientId skips the event.
					AuditLog.Chart.RecallRead(new Guid(patientId), patientName, recallItem, appName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Chart.RecallRead(new Guid(patientId), patientName, recallItem, appName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ARAcStatementSentToPatient event when a statement is sent to the patient
    /// </summary> 
		public void StatementSentToPatient(string statementId, string patientId, Guid accountId = new Guid(), string fullName = null, string accountNumber = null)
    {
			try
			{
				if (!_useContext)
				{
					// accountNumber defaults to null, but int.Parse(null) throws, so it must be
					// supplied as an integer within Int32 range. accountId defaults to Guid.Empty.
					AuditLog.Account.StatementsSentToPatient(accountId, fullName, int.Parse(accountNumber), new Guid(patientId));
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Account.StatementsSentToPatient(accountId, fullName, int.Parse(accountNumber), new Guid(patientId));
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the ARAcPaymentReceived event when a payment is received
    /// </summary> 
		public void PaymentReceived(string paymentId, string patientId, string accountId = null, string fullName = null, string accountNumber = null, string amount = null)
    {
			try
			{
				if (!_useContext)
				{
					// The event is keyed on accountId, which must be a GUID string despite its
					// null default. paymentId and patientId are not passed on. amount is passed as
					// text, without parsing.
					AuditLog.Account.PaymentReceived(new Guid(accountId), fullName, int.Parse(accountNumber), amount);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Account.PaymentReceived(new Guid(accountId), fullName, int.Parse(accountNumber), amount);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the TemplateSetAssignedPractice event when a set is assigned to a practice in Template Manager
    /// </summary> 
		public void TemplateSetAssigned(string templateId, string setId, string setName = null)
    {
			try
			{
				if (!_useContext)
				{
					// templateId must be an Int32 value in text form, for example "42", while
					// setId must be a GUID string. If either fails to parse, the event is not
					// logged.
					AuditLog.Template.TemplateSetAssigned(int.Parse(templateId), new Guid(setId), setName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Template.TemplateSetAssigned(int.Parse(templateId), new Guid(setId), setName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the TemplateSetPublishedPractice event when a set is published to a practice in Template Manager
    /// </summary>
		public void TemplateSetPublished(string templateId, string setId, string setName = null)
    {
			try
			{
				if (!_useContext)
				{
					// The same parsing rules as TemplateSetAssigned apply: templateId must be an
					// integer and setId a GUID.
					AuditLog.Template.TemplateSetPublished(int.Parse(templateId), new Guid(setId), setName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Template.TemplateSetPublished(int.Parse(templateId), new Guid(setId), setName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the TemplateTemplateAddedToSet event when a template has been added to a set
    /// </summary> 
		public void TemplateAddedToTemplateSet(string templateId, string setId, string templateName = null, string setName = null)
    {
			try
			{
				if (!_useContext)
				{
					// templateId is parsed with int.Parse and setId with new Guid; a failure in
					// either drops the event.
					AuditLog.Template.TemplateAddedToTemplateSet(int.Parse(templateId), new Guid(setId), templateName, setName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Template.TemplateAddedToTemplateSet(int.Parse(templateId), new Guid(setId), templateName, setName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the TemplateTemplateRemovedFromSet event when a template has been removed from a set
    /// </summary> 
		public void TemplateRemovedFromTemplateSet(string templateId, string setId, string templateName = null, string setName = null)
    {
			try
			{
				if (!_useContext)
				{
					// A non-integer templateId or a non-GUID setId throws here and is handled
					// silently.
					AuditLog.Template.TemplateRemovedFromTemplateSet(int.Parse(templateId), new Guid(setId), templateName, setName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Template.TemplateRemovedFromTemplateSet(int.Parse(templateId), new Guid(setId), templateName, setName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}

    /// <summary>
    /// Logs the AppObjTemplateViewerUsageAppDesignTbtCompleted event when a Template is imported in Template Manager
    /// </summary>
		public void CompletedTemplateImported(string templateId, string templateName = null, string appName = null)
    {
			try
			{
				if (!_useContext)
				{
					// Only templateId is parsed, so a null or non-numeric value is the only way
					// this call fails before reaching the audit log.
					AuditLog.Template.TemplateImportCompleted(int.Parse(templateId), templateName, appName);
				}
				else
				{
					AuditLog.Context[NCS_AUDIT_CONTEXT].Template.TemplateImportCompleted(int.Parse(templateId), templateName, appName);
				}
			}
			catch (Exception exception)
			{
				bool showGUI = ExceptionHandler.ShowGUI;
				ExceptionHandler.ShowGUI = false;
				ExceptionHandler.HandleException(exception);
				ExceptionHandler.ShowGUI = showGUI;
			}
		}
	}
}
