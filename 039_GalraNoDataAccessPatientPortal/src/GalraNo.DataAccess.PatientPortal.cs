/*
 * Reads and updates medication renewal requests for a patient portal, one short-lived database
 * connection per call. The three list operations load the practice's prescription routing rules
 * for a user, fetch renewal transactions and map each one to a flat listing. The detail read
 * fetches one transaction, joins in its notes, line items, patient, medications and pharmacy, and
 * on first view stamps it as read. AddNote and RespondToRequest load a transaction, change its
 * notes or state and save it as the session user. RespondToRequest can also chart the medications
 * and export the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.GaldaRel;
using GalraNo.GaldaRel.Communications;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Documents;
using GalraNo.GaldaRel.Medications;
using GalraNo.GaldaRel.Practice;
using RenvoVo.Server;
using GalraNo.Core;

namespace GalraNo.DataAccess.PatientPortal
{
    /// <summary>
    /// The public operations take no transaction scope. Each opens its own DatabaseClient and
    /// ClientDatabaseConnection and disposes both before returning, so no connection or loaded
    /// object is kept between calls.
    /// </summary>
    [RenvoVo.Server.IxlaTra]
	[RenvoVo.Server.InProcServiceBehavior]
	public class PrescriptionsDataAccess : InProcServiceBase, IPrescriptionsDataAccess
	{

	    #region IPrescriptionsDataAccess Members

	    /// <summary>
	    /// Returns an empty Prescriptions list, not null, when the user's routing rules match no
	    /// renewals. The practice comes from Session.PracticeId.
	    /// </summary>
	    [OperationBehavior(TransactionScopeRequired = false)]
	    public Contract.Mobile.PatientPortal.PrescriptionsSummary GetPrescriptionInboxItems(string practiceId, string userId)
	    {
	        var prescriptions = new List<PrescriptionListing>();

	        using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
	        {
	            using (var db = new ClientDatabaseConnection(dbClient))
	            {
	                var practice = new GaldaRelPractice(db, Session.PracticeId);

	                // Routing rules for the Prescription category decide which renewals reach this
	                // user. The inbox, outbox and deleted lists each build them the same way.
	                var rules = new UserRoutingRulesCollection(db, userId, practice.Id, MessageCategories.Prescription);
	                // The two true flags pick the inbox variant of this collection constructor.
	                // The deleted list calls the same constructor without them.
	                var prescRenewals = new MedRenewalTransCollection(db, userId, practice.Id, rules, true, true);

	                PrescriptionListing prescListing = null;
	                foreach (var renewal in prescRenewals)
	                {
	                    prescListing = GetPrescriptionData(renewal);
	                    prescriptions.Add(prescListing);
	                }
	            }
	        }

	        return new Contract.Mobile.PatientPortal.PrescriptionsSummary() { Prescriptions = prescriptions };
	    }


	    /// <summary>
	    /// Matches the inbox read except for the query. LoadOutbox receives the practice id and
	    /// routing rules but not userId, which reaches it only through the rules.
	    /// </summary>
	    [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Mobile.PatientPortal.PrescriptionsSummary GetPrescriptionOutboxItems(string practiceId, string userId)
		{
            var prescriptions = new List<PrescriptionListing>();

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var db = new ClientDatabaseConnection(dbClient))
                {
                    var practice = new GaldaRelPractice(db, Session.PracticeId);

                    var rules = new UserRoutingRulesCollection(db, userId, practice.Id, MessageCategories.Prescription);
                    var prescRenewals = MedRenewalTransCollection.LoadOutbox(db, practice.Id, rules); 
                    PrescriptionListing prescListing = null;
                    foreach (var renewal in prescRenewals)
                    {
                        prescListing = GetPrescriptionData(renewal);
                        prescriptions.Add(prescListing);
                    }

                }
            }

            return new Contract.Mobile.PatientPortal.PrescriptionsSummary() { Prescriptions = prescriptions };
		}

        /// <summary>
        /// The IsDeleted test runs in memory after the full collection is loaded. Renewals that are
        /// not deleted are read but never returned.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Mobile.PatientPortal.PrescriptionsSummary GetPrescriptionDeletedItems(string practiceId, string userId)
        {
            var prescriptions = new List<PrescriptionListing>();

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var db = new ClientDatabaseConnection(dbClient))
                {
                    var practice = new GaldaRelPractice(db, Session.PracticeId);

                    var rules = new UserRoutingRulesCollection(db, userId, practice.Id, MessageCategories.Prescription);
                    // This overload, without the inbox flags, yields both deleted and live
                    // renewals. The loop below keeps only the deleted ones.
                    var prescRenewals = new MedRenewalTransCollection(db, userId, practice.Id, rules);

                    PrescriptionListing prescListing = null;
                    foreach (var renewal in prescRenewals)
                    {
                        if (renewal.IsDeleted)
                        {
                            prescListing = GetPrescriptionData(renewal);
                            prescriptions.Add(prescListing);
                        }
                    }

                }
            }

            return new Contract.Mobile.PatientPortal.PrescriptionsSummary() { Prescriptions = prescriptions };
        }

		/// <summary>
		/// The result is filled in stages. The private helper copies the transaction's fields, then
		/// this method adds request reason, patient, medication lines and pharmacy, and may save
		/// ReadWhen. Any exception is logged and rethrown, so callers get either a full detail or
		/// an exception.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public Contract.Mobile.PatientPortal.PrescriptionDetail GetPrescriptionDetail(string prescriptionId)
		{
			PrescriptionDetail result = null;

			try
			{
				using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
				{
					using (var db = new ClientDatabaseConnection(dbClient))
					{
						// The plain id lookup runs first. The overload with the extra true flag is
						// used only when it finds nothing.
						var renewals = new MedRenewalTransCollection(db, prescriptionId);
						MedicationRenewalTransaction trans = (from r in renewals select r).FirstOrDefault();
                        if(trans == null)
                        {
                            renewals = new MedRenewalTransCollection(db, prescriptionId, true);
                            trans =  (from r in renewals select r).FirstOrDefault();
                        }
						// Notes must be loaded before the helper call, because the helper builds
						// Comments from trans.Notes. Children supply the LineItems read below.
						trans.LoadNotes(db);
                        trans.LoadChildren(db);
						result = GetPrescriptionDetail(trans);

						//Add the Request Reason as a Comment
						StringBuilder reason = new StringBuilder();
						// This replaces the RequestReason the helper copied. With a decoded reason
						// "Needs refill", the string becomes "<local request time>:", a newline,
						// then "Needs refill". Trim removes the trailing blank lines.
						reason.Append(trans.RequestDate.GetLocalDateTime().ToString());
						reason.AppendLine(":");
						reason.AppendLine(trans.getDecodedReason());
						reason.AppendLine();
						result.RequestReason = reason.ToString().Trim();

						//Create the task description
						result.TaskDescription = trans.ToString(db);

						//Building a prescription request
						result.TaskCategoryId = "977e81e6-3d29-4b6b-ad10-e57a9bd75981";

						//Add patient info
						var patient = new GaldaRelPatient(db, trans.PatientId);
						if (patient != null)
						{
							result.PatientName = patient.BuildNameString();
							// The two address lines are trimmed separately and joined with one
							// space. City, state and zip are joined with ", ".
							result.PatientAddress = patient.AddressLine1.Trim() + " " + patient.AddressLine2.Trim();
							result.PatientCityStateZip = patient.City + ", " + patient.State + ", " + patient.Zip;
							result.PatientDOB = patient.DateOfBirth == null ? "(unknown)" : patient.DateOfBirth.Value.ToShortDateString();
							// Phone fields are set only when non-empty. An absent phone keeps the
							// DTO's default value and is never given an empty string.
							if (!String.IsNullOrEmpty(patient.HomePhone))
							{
								result.PatientHomePhone = patient.HomePhone;
							}
							if (!String.IsNullOrEmpty(patient.WorkPhone))
							{
								result.PatientWorkPhone = patient.WorkPhone;
							}

						    // Only line items not marked deleted are included. Each one is matched
						    // to the patient's medication list by PatientMedicationId.
						    result.MedicationRequests = new List<MedicationRequest>();

						    var medications = new PatientMedicationCollection(db, patient);
                            var medRequestList = trans.LineItems.Where(itm => !itm.IsDeleted);
						    foreach (var medLineItem in medRequestList)
						    {
						        // SingleOrDefault throws if two medications share the id. A line
						        // item with no matching medication is skipped and gets no
						        // MedicationRequest.
						        var patMed = medications.SingleOrDefault(md => md.Id == medLineItem.PatientMedicationId);
						        if (patMed != null)
						        {
                                    var medRequest = new MedicationRequest();
                                    medRequest.Id = medLineItem.Id;
                                    medRequest.MedicationName = patMed.BuildFullNameString();
                                    medRequest.Status = MedicationRenewalStatus.Active;
                                    medRequest.Dose = patMed.BuildDoseString();

                                    // A missing start date or DateTime.MinValue gives an empty
                                    // string, not a formatted minimum date.
                                    medRequest.StartDate = (patMed.StartDate.HasValue && (patMed.StartDate != DateTime.MinValue)) ? patMed.StartDate.Value.ToShortDateString() : String.Empty;

                                    medRequest.Refills = patMed.RxRefills;
						            medRequest.IsDeleted = patMed.IsDeleted;
						            medRequest.StopDate = patMed.StopDate;

						            //Add Inactive flag 
                                    if (patMed.IsDeleted)
                                    {
                                        medRequest.MedicationName = patMed.BuildFullNameString() + " (Inactive)";
                                    }
                                    else
                                    {
                                        // A medication counts as active when it has no stop date
                                        // or its stop date is now or later. A stop date of
                                        // yesterday fails the test and adds the " (Inactive)"
                                        // suffix to the name set above.
                                        if ((patMed.StopDate == null) || ((patMed.StopDate != null) && ((DateTime.Compare(patMed.StopDate.Value, DateTime.Now) >= 0) && (!patMed.IsDeleted))))
                                        {
                                            medRequest.MedicationName = patMed.BuildFullNameString();
                                        }
                                        else
                                        {
                                            medRequest.MedicationName = patMed.BuildFullNameString() + " (Inactive)";
                                        }
                                    }

						            medRequest.PrescribingProvider = medLineItem.ProviderFirstName + " " + medLineItem.ProviderLastName;

						            // The status starts as Active. ApprovedWithChanges becomes
						            // Changed, Approved stays Active, Rejected becomes Denied, and
						            // any other item status keeps the Active default.
						            if (medLineItem.Status == MedicationRenewalItemStatus.ApprovedWithChanges)
						            {
						                medRequest.Status = MedicationRenewalStatus.Changed;
						            }
						            else if (medLineItem.Status == MedicationRenewalItemStatus.Approved)
						            {
						                medRequest.Status = MedicationRenewalStatus.Active;
						            }
						            else if (medLineItem.Status == MedicationRenewalItemStatus.Rejected)
						            {
						                medRequest.Status = MedicationRenewalStatus.Denied;
						            }

						            result.MedicationRequests.Add(medRequest);
						        }
						    }
						}

				
						//Add pharmacy info
						IPharmacyInfo pharmacyInfo = null;
						try
						{

							// With no PharmacyId, the first alternate pharmacy for AltPharmacyId
							// is used. If that lookup returns none, the detail carries no pharmacy
							// fields.
							if (String.IsNullOrEmpty(trans.PharmacyId))
							{
								var altPharmacies = new PatientAlternatePharmacyCollection(db, trans.AltPharmacyId);
								if (altPharmacies.Count > 0)
								{
									pharmacyInfo = altPharmacies[0];
								}
							}
							else
							{
								pharmacyInfo = new PharmacyDefinition(db, trans.PharmacyId);
							}
						}
						catch (GalraNo.GaldaRel.ObjectNotFoundException ex)
						{
							// A missing pharmacy record is logged, not rethrown, so the detail
							// still comes back without pharmacy data. Other exceptions reach the
							// outer catch.
							pharmacyInfo = null;
							Logger.Error(String.Format("Exception: {0} ; Stack Trace: {1}", ex.Message, ex.StackTrace));
						}

						if (pharmacyInfo != null)
						{
							// This overwrites the PharmacyId the helper copied. When an alternate
							// pharmacy was used, the field holds that pharmacy's Id.
							result.PharmacyId = pharmacyInfo.Id; 
							result.PharmacyName = pharmacyInfo.Name;
							result.PharmacyAddress = pharmacyInfo.Address.AddressLine1;
							result.PharmacyCityStateZip = pharmacyInfo.Address.City + ", " + pharmacyInfo.Address.State + ", " + pharmacyInfo.Address.Zip;
							if (!String.IsNullOrEmpty(pharmacyInfo.Phone))
							{
								result.PharmacyPhone = pharmacyInfo.Phone;
							}
							if (!String.IsNullOrEmpty(pharmacyInfo.AlternatePhone))
							{
								result.PharmacyAlternatePhone = pharmacyInfo.AlternatePhone;
							}
						}

						//Update the Read When if it is null
						if (trans.ReadWhen == null)
						{
							// Reading the detail is also a write. The first view stamps ReadWhen
							// in UTC and saves the transaction as the session user. Later views
							// leave it unchanged, and RespondToRequest clears it again when a
							// request is forwarded.
							trans.ReadWhen = DateTime.UtcNow;
							var emrUser = new EmrUser();
							emrUser.Id = Session.UserId.ToString();
							emrUser.EnterpriseId = Session.EnterpriseId;
							emrUser.PracticeId = Session.PracticeId;
							trans.Save(db, emrUser);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logging here records the message and stack trace before rethrowing. Callers
				// still get the exception after both database objects are disposed.
				Logger.Error(String.Format("Exception: {0} ; Stack Trace: {1}", ex.Message, ex.StackTrace));
				throw ex;
			}

			return result;            
		}

		/// <summary>
		/// Returns false when no renewal matches note.RequestId. Otherwise it returns the result of
		/// Save.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public bool AddNote(GaldaRelNote note)
		{
			using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				using (var db = new ClientDatabaseConnection(dbClient))
				{
					var col = new MedRenewalTransCollection(db, note.RequestId);
					if (col.Any())
					{
						MedicationRenewalTransaction item = col.First();
						// Existing notes are loaded before the insert. Without them, saving might
						// persist a Notes list holding only the new note.
						item.LoadNotes(db);

						var objectNote = new GaldaRelObjectNote();
						objectNote.ObjectId = note.RequestId;
						objectNote.Text = note.Text;
						objectNote.Type = GaldaRelObjectNoteTypes.EncounterNote;
                        objectNote.CreatedByFirstName = note.CreatedByFirstName;
				        objectNote.CreatedByLastName = note.CreatedByLastName;

						// Index 0 puts the newest note first. GetPrescriptionDetail prints notes
						// in list order, so it appears at the top of Comments.
						item.Notes.Insert(0, objectNote);

						//Save the change
						var emrUser = new EmrUser();
						emrUser.Id = Session.UserId.ToString();
						emrUser.EnterpriseId = Session.EnterpriseId;
						emrUser.PracticeId = Session.PracticeId;
						return item.Save(db, emrUser);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// There are two paths. A forwarded request gets a forward note and is reassigned. An
		/// answered request records the response and marks each line item Approved or Rejected.
		/// Both paths save, may chart the medications, and only answered requests are exported.
		/// Returns false when no renewal matches, otherwise the last of Save or Export.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public bool RespondToRequest(RequestResponse requestResponse)
		{
			EmrUser user = null;
			var retval = false;

			using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				using (var db = new ClientDatabaseConnection(dbClient))
				{
					var col = new MedRenewalTransCollection(db, requestResponse.RequestId.ToString());
					var renewal = col.FirstOrDefault();
					if (renewal == null)
						return retval;
					renewal.LoadNotes(db);

					user = new EmrUser();
					user.Id = Session.UserId.ToString();
					user.EnterpriseId = Session.EnterpriseId;
					user.PracticeId = Session.PracticeId;

					if (col.Any())
					{
					    if (requestResponse.IsForwarded)
					    {
					        var forwardNote = new GaldaRelObjectNote();
					        forwardNote.ObjectId = requestResponse.RequestId.ToString();
					        forwardNote.Type = GaldaRelObjectNoteTypes.EncounterNote;
					        forwardNote.CreatedByFirstName = requestResponse.ResponseNote.CreatedByFirstName;
					        forwardNote.CreatedByLastName = requestResponse.ResponseNote.CreatedByLastName;
					        // The note text prefers the assignee's name, then the id, then a
					        // generic text. An empty name and AssignedToId "42" give "(Forwarded
					        // this item to user with Id 42)".
					        if (!String.IsNullOrEmpty(requestResponse.AssignedToName))
					        {
					            forwardNote.Text = String.Format("(Forwarded this item to user {0})", requestResponse.AssignedToName);
					        }
					        else if (!String.IsNullOrEmpty(requestResponse.AssignedToId))
					        {
					            forwardNote.Text = String.Format("(Forwarded this item to user with Id {0})", requestResponse.AssignedToId);
					        }
					        else
					        {
					            forwardNote.Text = "(Forwarded this item)";
					        }
					        renewal.Notes.Insert(0, forwardNote);

                            // A non-blank response note is inserted at index 0 after the forward
                            // note. It therefore ends up above the forward note.
                            if (!String.IsNullOrWhiteSpace(requestResponse.ResponseNote.Text))
                            {
					            var objectNote = new GaldaRelObjectNote();
					            objectNote.ObjectId = requestResponse.RequestId.ToString();
					            objectNote.Text = requestResponse.ResponseNote.Text;
					            objectNote.Type = GaldaRelObjectNoteTypes.EncounterNote;
					            objectNote.CreatedByFirstName = requestResponse.ResponseNote.CreatedByFirstName;
					            objectNote.CreatedByLastName = requestResponse.ResponseNote.CreatedByLastName;
					            renewal.Notes.Insert(0, objectNote);
                            }

					        renewal.AssignedTo = requestResponse.AssignedToId;
					        // This is Enum.Parse called through the enum type, so AssignedToType
					        // must name an EmrPrincipalTypes member. Any other string throws
					        // before anything is saved.
					        renewal.AssignedToType = (EmrPrincipalTypes)EmrPrincipalTypes.Parse(typeof(EmrPrincipalTypes), requestResponse.AssignedToType);
					        // ReadWhen is cleared so that the next GetPrescriptionDetail call
					        // stamps it again.
					        renewal.ReadWhen = null;
					    }
					    else
					    {
                            renewal.HandledWhen = DateTime.UtcNow;
                            renewal.ResponseDate = DateTime.UtcNow;
                            // The response time and handled time share the current UTC time. The
                            // response text is kept even when blank, although a note is only added
                            // for non-blank text.
                            renewal.RenewalResponse = requestResponse.ResponseNote.Text;

					        if (!String.IsNullOrWhiteSpace(requestResponse.ResponseNote.Text))
					        {
					            var objectNote = new GaldaRelObjectNote();
					            objectNote.ObjectId = requestResponse.RequestId.ToString();
					            objectNote.Text = requestResponse.ResponseNote.Text;
					            objectNote.Type = GaldaRelObjectNoteTypes.EncounterNote;
					            objectNote.CreatedByFirstName = requestResponse.ResponseNote.CreatedByFirstName;
					            objectNote.CreatedByLastName = requestResponse.ResponseNote.CreatedByLastName;
					            renewal.Notes.Insert(0, objectNote);
					        }

					        //Update status of line items
					        renewal.LoadChildren(db);
					        foreach (MedicationRenewalLineItem lineItem in renewal.LineItems)
					        {
					            // Every line item not listed in ApprovedMedRequestIds is rejected.
					            // An empty list rejects all items, and this path never sets
					            // ApprovedWithChanges.
					            if (requestResponse.ApprovedMedRequestIds.Contains(lineItem.Id))
					            {
					                lineItem.Status = MedicationRenewalItemStatus.Approved;
					            }
					            else
					            {
					                lineItem.Status = MedicationRenewalItemStatus.Rejected;
					            }
					        }
					    }

						//Save the changes
						retval = renewal.Save(db, user);

						//Check to see if AddToChart is checked
						if (requestResponse.AddToChart)
						{
							// Charting runs after Save. It passes the whole loaded collection and
							// the given encounter id to ChartMedRenewal.
							renewal.EncounterId = requestResponse.EncounterId.ToString();

							//Let GaldaRel know who you are, so that it can properly add the Medication to Chart
							GaldaRelSessionGlobals.Instance.CurrentUser = user;
							GaldaRelSessionGlobals.Instance.CurrentEnterprise = new GaldaRelEnterprise();
							GaldaRelSessionGlobals.Instance.CurrentEnterprise.EMRId = Session.EnterpriseId;
							GaldaRelSessionGlobals.Instance.CurrentPractice = new GaldaRelPractice();
							GaldaRelSessionGlobals.Instance.CurrentPractice.EnterpriseId = Session.EnterpriseId;
							GaldaRelSessionGlobals.Instance.CurrentPractice.PracticeId = Session.PracticeId;
							GaldaRelSessionGlobals.Instance.CurrentProvider = new GaldaRelProvider();
							GaldaRelSessionGlobals.Instance.CurrentProvider.ProviderID = requestResponse.ProviderId.ToString();
							GaldaRelSessionGlobals.Instance.CurrentLocation = new GaldaRelLocation();
							GaldaRelSessionGlobals.Instance.CurrentLocation.LocationID = requestResponse.LocationId.ToString();
							GaldaRelSessionGlobals.Instance.HostApplicationType = GaldaRelSessionGlobals.ApplicationType.ePatientPortalApp;

							var obj = new GalraNo.GaldaRel.NGWebObject { CreatedBy = user.LoginId };

							//Need practice name for the document manager
						   var practice = new GaldaRelPractice();
						   practice.EnterpriseId = Session.EnterpriseId;
						   practice.PracticeId = Session.PracticeId;

							DocmentManager.Initialize(db, obj, practice, GaldaRelSessionGlobals.Instance);

						    var manager = new PatientChartManager(db);
						    manager.ChartMedRenewal(db, col, AddToChartType.Approved, requestResponse.EncounterId.ToString());
						}


						// Forwarded requests are saved but not exported. For answered requests,
						// Export's result replaces the Save result as the return value.
						if (!requestResponse.IsForwarded)
						{
							//Finally Export
							retval = renewal.Export(db, user);
						}
					}
				}
			}

			return retval;
		}

		#endregion

        #region Private

        /// <summary>
        /// Guid.Parse throws a FormatException if the transaction Id is not a GUID, which makes the
        /// whole list call fail. The category falls back to SubCategoryName when RRCategoryName is
        /// null or empty.
        /// </summary>
        private PrescriptionListing GetPrescriptionData(MedicationRenewalTransaction renewalItem)
        {
            var info = new PrescriptionListing();
            info.Id = Guid.Parse(renewalItem.Id);
            info.PatientId = renewalItem.PatientId;
            info.PatientFirstName = renewalItem.PatientFirstName;
            info.PatientLastName = renewalItem.PatientLastName;
            info.PatientDOB = (renewalItem.PatientDOB.HasValue && (renewalItem.PatientDOB != DateTime.MinValue)) ? renewalItem.PatientDOB.Value.ToShortDateString() : String.Empty;
            info.Category = (String.IsNullOrEmpty(renewalItem.RRCategoryName) ? renewalItem.SubCategoryName : renewalItem.RRCategoryName);
            info.RecipientName = renewalItem.RecipientName;
            // A null or minimum date becomes an empty string. RequestDate keeps its full date and
            // time, while PatientDOB is shortened to the date only.
            info.RequestDate = (renewalItem.RequestDate.HasValue && (renewalItem.RequestDate != DateTime.MinValue)) ? renewalItem.RequestDate.Value.ToString() : String.Empty;
            info.ResponseDate = renewalItem.ResponseDate;
            info.HandledWhen = renewalItem.HandledWhen;
            info.ReadWhen = renewalItem.ReadWhen;

            return info;
        }

		/// <summary>
		/// Fills only fields held on the transaction itself. The public GetPrescriptionDetail later
		/// overwrites RequestReason and PharmacyId and adds patient, medication and pharmacy data.
		/// </summary>
		private PrescriptionDetail GetPrescriptionDetail(MedicationRenewalTransaction renewalItem)
        {
            var info = new PrescriptionDetail();
            info.Id = Guid.Parse(renewalItem.Id);
            info.PatientId = renewalItem.PatientId;
			info.PharmacyId = renewalItem.PharmacyId;
            info.Category = (String.IsNullOrEmpty(renewalItem.RRCategoryName) ? renewalItem.SubCategoryName: renewalItem.RRCategoryName);
            info.RecipientName = renewalItem.RecipientName;
			info.RequestReason = renewalItem.RequestReason;
            info.RequestDate = renewalItem.RequestDate;
            info.ResponseDate = renewalItem.ResponseDate;
            info.HandledWhen = renewalItem.HandledWhen;
            info.ReadWhen = renewalItem.ReadWhen;
		    info.IsDeleted = renewalItem.IsDeleted;

			//Load in the notes
			if (renewalItem.Notes != null && renewalItem.Notes.Any())
			{
				var strBuilder = new StringBuilder();
                foreach (GaldaRelObjectNote note in renewalItem.Notes)
                {
                    strBuilder.Append(note.Text);
					strBuilder.AppendLine();
                    var dt = UtilityFunctions.GetLocalDateTime(note.CreateTimeStamp);
                    var created = new ServerDateTime(dt.Value).ToString();
                    // Each note becomes its text, a newline, then "[Last, First, local created
                    // time]" and a blank line. Trim below removes the final blank line.
                    strBuilder.Append("[" + note.CreatedByLastName + ", " + note.CreatedByFirstName + ", " + created + "]");
					strBuilder.AppendLine();
					strBuilder.AppendLine();
				}
			    info.Comments = strBuilder.ToString().Trim();
			}

            return info;
        }

        #endregion

    }
}
