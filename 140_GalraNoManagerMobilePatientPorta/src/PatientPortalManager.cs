/*
 * Serves the mobile patient portal by handing each request to a data-access or patient-history
 * service obtained through CreateService. Every service sits in a using block, so it is disposed
 * as soon as its one call returns. Most list queries are scoped by the session user's practice id
 * and the user id as a string. RespondToRequest and SendMessage share a chart step: when the item
 * is to be added to the chart, they check the encounter-creation permission. They then reuse
 * today's unlocked encounter for the mobile context's provider and location, or create one through
 * CreateNewEncounter, and store its id on the item before passing it on.
 */
namespace GalraNo.Manager.Mobile.PatientPortal
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;

	using RenvoVo.Server;

	using GalraNo.iFX.Contract;
	using GalraNo.iFX.Data;

	using GalraNo.Contract.Mobile.PatientPortal;


	using GalraNo.DataAccess.PatientPortal;
	using GalraNo.Engine.PatientHistory;





	/// <summary>
	/// PatientPortal service manager
	/// </summary>
    [IntranetServiceBehavior]
	public class PatientPortalManager : ServiceBase, IPatientPortalManager
	{
		#region Disposal

		/// <summary>
		/// Runs outside a transaction scope, and the Disposed check keeps base.Dispose from running
		/// a second time on an already disposed instance.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired=false)]
    	public override void Dispose()
    	{
    		if (!Disposed)
				base.Dispose();
    	}

		#endregion


		#region Dashboard

		/// <summary>
		/// The result is held in a local and returned after the using block, so the data-access
		/// service is disposed before the caller receives the summary.
		/// </summary>
		public Summary GetPatientPortalSummary()
		{
			Summary summary = null;

			using(ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
			{
				summary = da.GetPatientPortalSummary();
			}

			return summary;
		}

		#endregion

		#region Communications

        /// <summary>
        /// Inbox, outbox, draft, deleted and scheduled queries all follow this shape: same data
        /// access, same practice id, and the user id converted with ToString.
        /// </summary>
        public MessagesSummary GetInboxItems()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetInboxItems(Session.User.PracticeId, Session.User.UserId.ToString()); 
            }
        }

        public MessagesSummary GetOutboxItems()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetOutboxItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public MessagesSummary GetDraftItems()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetDraftItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public MessagesSummary GetDeletedItems()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetDeletedItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public MessagesSummary GetScheduledItems()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetScheduledItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        /// <summary>
        /// Fetched by message id alone; no practice or user id is passed here, unlike the list
        /// queries above.
        /// </summary>
        public MessageDetail GetMessageDetail(string messageId)
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetMessageDetail(messageId);
            }
        }

        /// <summary>
        /// Resolves patient information from an encounter id only, with no session scoping applied
        /// in this method.
        /// </summary>
        public PatientInfo GetPatientInfoFromEncounterId(string encounterId)
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetPatientInfoFromEncounterId(encounterId);
            }
        }

		#endregion

		#region Prescriptions

		/// <summary>
		/// Prescription lists use the prescriptions data access but the same practice and
		/// user-id-string scoping as the message lists.
		/// </summary>
		public PrescriptionsSummary GetPrescriptionInboxItems()
        {
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.GetPrescriptionInboxItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public PrescriptionsSummary GetPrescriptionOutboxItems()
        {
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.GetPrescriptionOutboxItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public PrescriptionsSummary GetPrescriptionDeletedItems()
        {
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.GetPrescriptionDeletedItems(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        public PrescriptionDetail GetPrescriptionDetail(string prescriptionId)
        {
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.GetPrescriptionDetail(prescriptionId);
            }
        }

        /// <summary>
        /// The note goes straight to AddNote, and its boolean result is returned unchanged.
        /// </summary>
        public bool AddPrescriptionNote(GaldaRelNote pNote)
        {
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.AddNote(pNote);
            }
        }

        public bool RespondToRequest(RequestResponse requestResponse)
        {
            // Only here is the chart step taken; unlike SendMessage, PatientId is not compared
            // with Guid.Empty before the lookup.
            if (requestResponse.AddToChart)
            {
                // The permission check comes first, so a user without encounter-create rights gets
                // an ApplicationException before any encounter is read or created and before the
                // response is sent.
                if (!this.Session.User.OperationAllowed((long)Operations.Patient_EncounterCreate))
                    throw new ApplicationException(string.Format(System.Globalization.CultureInfo.CurrentUICulture, "You do not have permission to add patient encounters."));
                using (var pheManager = CreateService<IPatientHistoryEngine>())
                {
                    
                    // Looks up an unlocked encounter for today matching the patient and the
                    // provider and location held in the session's mobile context.
                    var todaysEncounter = pheManager.GetUnlockedEncounterForToday(requestResponse.PatientId, this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId, this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().LocationId, true, Guid.Empty);
                    if (todaysEncounter != null)
                    {
                        requestResponse.EncounterId = todaysEncounter.EncounterId;
                    }
                    else //Create a new encounter for the patient
                    {
                        // If creation returns null, EncounterId keeps whatever value the request
                        // already carried.
                        var newEncounter = CreateNewEncounter(requestResponse.PatientId);
                        if (newEncounter != null)
                            requestResponse.EncounterId = newEncounter.EncounterId;
                    }

                }
            }

            // Runs whether or not the chart step ran; the data access receives the request with
            // any encounter id set above.
            using (IPrescriptionsDataAccess da = CreateService<IPrescriptionsDataAccess>())
            {
                return da.RespondToRequest(requestResponse);
            }
        }

        /// <summary>
        /// Builds a clinical encounter stamped with the local current time and the mobile context's
        /// provider and location, adds it through the patient-history engine under this
        /// transaction's id, and commits.
        /// </summary>
        private Contract.ClinicalChart.PatientEncounter CreateNewEncounter(Guid patientId)
        {
            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                Contract.ClinicalChart.PatientEncounter encounter = new Contract.ClinicalChart.PatientEncounter()
                {
                    PersonId = patientId,
                    RenderingProviderId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId,
                    LocationId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().LocationId,
                    ClinicalIndicator = true,
                    EncounterTimestamp = DateTime.Now,
                };
                using (var pheManager = CreateService<IPatientHistoryEngine>())
                    encounter = pheManager.Add(patientId, encounter, false, transaction.Id);
                // Commit is reached only after Add returns; if Add throws, the using block
                // disposes the transaction without this call.
                transaction.Commit();
                return encounter;
            }
        }

		#endregion

        public bool SendMessage(NewMessage msgItem)
        {
            //If message is to be added to the chart, then create an encounter for today if not already there
            if (msgItem.AddToChart && msgItem.PatientId != Guid.Empty)
            {
                // Reached only when AddToChart is set and a non-empty PatientId is present; a
                // message without a patient skips the permission check and the encounter step
                // entirely.
                if (!this.Session.User.OperationAllowed((long)Operations.Patient_EncounterCreate))
                    throw new ApplicationException(string.Format(System.Globalization.CultureInfo.CurrentUICulture, "You do not have permission to add patient encounters."));
                using (var pheManager = CreateService<IPatientHistoryEngine>())
                {
                    var todaysEncounter = pheManager.GetUnlockedEncounterForToday(msgItem.PatientId, this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId, this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().LocationId, true, Guid.Empty);
                    if (todaysEncounter != null)
                    {
                        msgItem.EncounterId = todaysEncounter.EncounterId;
                    }
                    else //Create a new encounter for the patient
                    {
                        // Same fallback as RespondToRequest: a null result leaves EncounterId as
                        // the client sent it.
                        var newEncounter = CreateNewEncounter(msgItem.PatientId);
                        if (newEncounter != null)
                            msgItem.EncounterId = newEncounter.EncounterId;
                    }

                }
            }
            // Provider and location are always overwritten from the mobile context as strings, so
            // values sent by the client in these fields are discarded.
            msgItem.ProviderId = this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId.ToString();
            msgItem.LocationId = this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().LocationId.ToString();
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.SendMessage(msgItem);
            }
        }

        /// <summary>
        /// Scoped by the session's practice id but by the caller-supplied patient id string and
        /// attachment type.
        /// </summary>
        public List<GalraNo.Contract.Mobile.PatientPortal.Attachment> GetAttachments(string patientId, PPCommAttachmentType attachmentType)
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetAttachments(Session.User.PracticeId, patientId, attachmentType);
            }
        }

        /// <summary>
        /// Scoped to the current practice and user in the same way as the message lists.
        /// </summary>
        public List<GalraNo.Contract.Mobile.PatientPortal.GaldaRelUser> GetSenderList()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetSenderList(Session.User.PracticeId, Session.User.UserId.ToString());
            }
        }

        /// <summary>
        /// Takes no practice or user arguments, so every caller receives the same default response
        /// list.
        /// </summary>
        public List<GalraNo.Contract.Mobile.PatientPortal.DefaultResponse> GetDefaultResponses()
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetDefaultResponses();
            }
        }

        /// <summary>
        /// The search text is passed through as given, with no session scoping applied in this
        /// method.
        /// </summary>
        public SearchUsersResult GetUsers(String searchText)
        {
            using (ICommunicationsDataAccess da = CreateService<ICommunicationsDataAccess>())
            {
                return da.GetUsers(searchText);
            }
        }
	}
}
