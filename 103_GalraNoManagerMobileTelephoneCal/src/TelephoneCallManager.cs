/*
 * Serves telephone-call records for a mobile clinical chart. It reads summaries, settings and
 * per-kind call details, saves four kinds of call forms, and creates an encounter for a new call.
 * Every operation gets its collaborator through CreateService and uses it inside a using block,
 * which disposes it only when the object implements IDisposable. Each Update method saves through
 * the data access and throws when SuccessFlag is false. It then optionally adds a clinical task
 * and stores a one-item confirmation list in the session's MobileContext. GetSummary hands that
 * list out once and clears it, so a saved confirmation appears in the next summary only.
 */
using System;
using System.Collections.Generic;

using System.Globalization;

using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data;

using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Engine.ClinicalTasking;

namespace GalraNo.Manager.Mobile.TelephoneCall
{
    /// <summary>
    /// Service class whose operations share one per-session MobileContext, read through
    /// Session.GetContext. GetSummary and the Update methods use it to pass confirmation messages
    /// between calls. The Update methods and Add also read PersonId from it, and Add reads
    /// ProviderId.
    /// </summary>
    [IntranetServiceBehavior]
    public class TelephoneCallManager : ServiceBase, ITelephoneCallManager, IService
    {
        /// <summary>
        /// Passed to Session.User.OperationAllowed in Add before an encounter is created. A user
        /// without this operation gets an ApplicationException, and no encounter or call is saved.
        /// </summary>
        private const long AddEncounterActionType = 891L;

        /// <summary>
        /// Runs without requiring a transaction scope. The Disposed check means base.Dispose is
        /// reached only while Disposed is still false, so a second call does nothing.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Combines the call listings from the data access with any confirmation messages left in
        /// the session by an earlier Update call.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallSummary GetSummary()
        {
            var retVal = new Contract.Mobile.ClinicalChart.TelephoneCallSummary();

            // The data-access object lives only for this one query and is disposed before the
            // session context is touched.
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                retVal.TelephoneCallListings = telephoneCallDataAccess.GetSummary();
            }

            // When no confirmations are pending, ConfirmationMessages on the result keeps whatever
            // default the new summary object has.
            if (Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages != null)
            {
                retVal.ConfirmationMessages = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages;
                // Clearing after the copy makes each confirmation list a one-shot message. A
                // second GetSummary call right after the first returns the listings without
                // confirmations.
                Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = null;
            }


            return retVal;
        }

        /// <summary>
        /// The settings object comes straight from the data access; the return inside using still
        /// disposes the data-access object afterwards.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallSettings GetTelephoneCallSettings()
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                return telephoneCallDataAccess.GetTelephoneCallSettings();
            }
        }

        /// <summary>
        /// Returns whatever the data access finds for the encounter; no check is made here on the
        /// result.
        /// </summary>
        public MedicalQuestion GetMedicalQuestionDetail(Guid encounterId)
        {
            MedicalQuestion retVal = null;

            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                retVal = telephoneCallDataAccess.GetMedicalQuestionDetail(encounterId);
            }

            return retVal;
        }

        /// <summary>
        /// Saves a medical-question form, then optionally creates a task for the assigned users or
        /// groups, then queues a confirmation for the next GetSummary call. The three steps run in
        /// that order, and a failed save stops before the task or the confirmation.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallResult UpdateMedicalQuestion(MedicalQuestion medicalQuestion)
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            // The preset false flag is replaced by the object the data access returns from
            // UpdateMedicalQuestion.
            TelephoneCallResult result = new Contract.Mobile.ClinicalChart.TelephoneCallResult();
            result.SuccessFlag = false;
            using (telephoneCallDataAccess as IDisposable)
            {
                result = telephoneCallDataAccess.UpdateMedicalQuestion(medicalQuestion);
            }

            // A false SuccessFlag ends the call with a plain Exception. The session confirmation
            // is not changed, and any earlier pending messages stay in place.
            if (!result.SuccessFlag)
                throw new Exception("Error saving telephone call.");

            // Null and empty lists both count as "no one assigned". A task is created if either
            // list has at least one entry. For example, an empty user list with one group still
            // creates a task.
            if ((medicalQuestion.AssignedUsers != null && medicalQuestion.AssignedUsers.Count > 0)
                    || (medicalQuestion.AssignedGroups != null && medicalQuestion.AssignedGroups.Count > 0))
            {
                // DueDate is today's local date with the time part set to midnight. AttachedItemId
                // takes TemplateId from the save result, so the task points at the form just
                // saved. Priority goes through StringToTaskPriority, which can throw for a name it
                // cannot parse, and that happens after the form is already saved.
                var task = new ClinicalTask()
                {
                    AssignedGroups = medicalQuestion.AssignedGroups,
                    AssignedUsers = medicalQuestion.AssignedUsers,
                    DueDate = DateTime.Now.Date,
                    Subject = "Medical Question",
                    Description = "Communication: " + medicalQuestion.Urgency,
                    AttachedItemDescription = "Medical Question - Telephone",
                    AttachedItemType = PatientItemType.DyanamicForms,
                    AttachedItemId = result.TemplateId,
                    AttachedEncounterId = medicalQuestion.EncounterId,
                    AttachedPersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                    Priority = StringToTaskPriority(medicalQuestion.TaskPriority)
                };

                // The tasking engine is created only when a task is needed and is disposed as soon
                // as the task is added.
                IClinicalTaskingEngine clinicalTaskingEngine = CreateService<IClinicalTaskingEngine>();
                using (clinicalTaskingEngine as IDisposable)
                {
                    task = clinicalTaskingEngine.Add(task);
                }
            }

            // The item type is set to Questionnaire for every one of the four call kinds, not only
            // medical questions.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = GalraNo.Contract.Mobile.ConfirmationItemType.Questionnaire;
            GalraNo.Contract.Mobile.ConfirmationMessage cm = new Contract.Mobile.ConfirmationMessage()
            {
                ConfirmationAction = Contract.Mobile.ConfirmationAction.Added,
                ItemDescription = "Medical Question",
                ItemId = medicalQuestion.EncounterId,
                ItemSelectable = true
            };

            var confirmationList = new List<GalraNo.Contract.Mobile.ConfirmationMessage>();
            confirmationList.Add(cm);

            // The new list replaces any pending messages rather than appending to them. If two
            // saves happen before a GetSummary call, only the later one's confirmation is shown.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = confirmationList;

            return result;
        }


        /// <summary>
        /// The settings come straight from the data access; the return inside using still disposes
        /// it.
        /// </summary>
        public Contract.Mobile.ClinicalChart.MedicationManagementSettings GetMedicationManagementSettings()
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                return telephoneCallDataAccess.GetMedicationManagementSettings();
            }
        }

        /// <summary>
        /// Same lookup pattern as GetMedicalQuestionDetail, for a medication-management form on the
        /// given encounter.
        /// </summary>
        public MedicationManagement GetMedicationManagementDetail(Guid encounterId)
        {
            MedicationManagement retVal = null;

            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                retVal = telephoneCallDataAccess.GetMedicationManagementDetail(encounterId);
            }

            return retVal;
        }

        /// <summary>
        /// Follows the same save, task, confirm sequence as UpdateMedicalQuestion, using
        /// UpdateMedicationManagement on the data access and "Medication Management" texts.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallResult UpdateMedicationManagement(MedicationManagement medicationManagement)
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            TelephoneCallResult result = new Contract.Mobile.ClinicalChart.TelephoneCallResult();
            result.SuccessFlag = false;
            using (telephoneCallDataAccess as IDisposable)
            {
                result = telephoneCallDataAccess.UpdateMedicationManagement(medicationManagement);
            }

            // A failed save throws here before any task is created or confirmation queued.
            if (!result.SuccessFlag)
                throw new Exception("Error saving telephone call.");

            // A task is created only when at least one user or group is assigned; null and empty
            // lists are both skipped.
            if ((medicationManagement.AssignedUsers != null && medicationManagement.AssignedUsers.Count > 0)
                    || (medicationManagement.AssignedGroups != null && medicationManagement.AssignedGroups.Count > 0))
            {
                // The task links to the saved form through result.TemplateId and to the encounter
                // through medicationManagement.EncounterId. The attached-item text is written
                // without a space, unlike the Subject.
                var task = new ClinicalTask()
                {
                    AssignedGroups = medicationManagement.AssignedGroups,
                    AssignedUsers = medicationManagement.AssignedUsers,
                    DueDate = DateTime.Now.Date,
                    Subject = "Medication Management",
                    Description = "Communication: " + medicationManagement.Urgency,
                    AttachedItemDescription = "MedicationManagement - Telephone",
                    AttachedItemType = PatientItemType.DyanamicForms,
                    AttachedItemId = result.TemplateId,
                    AttachedEncounterId = medicationManagement.EncounterId,
                    AttachedPersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                    Priority = StringToTaskPriority(medicationManagement.TaskPriority)
                };

                IClinicalTaskingEngine clinicalTaskingEngine = CreateService<IClinicalTaskingEngine>();
                using (clinicalTaskingEngine as IDisposable)
                {
                    task = clinicalTaskingEngine.Add(task);
                }
            }

            // The confirmation item type is Questionnaire here as well.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = GalraNo.Contract.Mobile.ConfirmationItemType.Questionnaire;
            GalraNo.Contract.Mobile.ConfirmationMessage cm = new Contract.Mobile.ConfirmationMessage()
            {
                ConfirmationAction = Contract.Mobile.ConfirmationAction.Added,
                ItemDescription = "Medication Management",
                ItemId = medicationManagement.EncounterId,
                ItemSelectable = true
            };

            var confirmationList = new List<GalraNo.Contract.Mobile.ConfirmationMessage>();
            confirmationList.Add(cm);

            // Any pending confirmations are overwritten by this single message.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = confirmationList;

            return result;
        }


        /// <summary>
        /// Same lookup pattern as the other detail getters, for an outgoing-call form.
        /// </summary>
        public OutgoingCall GetOutgoingCallDetail(Guid encounterId)
        {
            OutgoingCall retVal = null;

            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                retVal = telephoneCallDataAccess.GetOutgoingCallDetail(encounterId);
            }

            return retVal;
        }

        /// <summary>
        /// Same save, task, confirm sequence as UpdateMedicalQuestion, using UpdateOutgoingCall and
        /// "Outgoing Call" texts.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallResult UpdateOutgoingCall(OutgoingCall outgoingCall)
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            TelephoneCallResult result = new Contract.Mobile.ClinicalChart.TelephoneCallResult();
            result.SuccessFlag = false;
            using (telephoneCallDataAccess as IDisposable)
            {
                result = telephoneCallDataAccess.UpdateOutgoingCall(outgoingCall);
            }

            // A failed save throws before the task and confirmation steps.
            if (!result.SuccessFlag)
                throw new Exception("Error saving telephone call.");

            // A task is created only when at least one user or group is assigned.
            if ((outgoingCall.AssignedUsers != null && outgoingCall.AssignedUsers.Count > 0)
                    || (outgoingCall.AssignedGroups != null && outgoingCall.AssignedGroups.Count > 0))
            {
                // The task links to the saved form through result.TemplateId and to the encounter
                // through outgoingCall.EncounterId. Its priority comes from the form's
                // TaskPriority string.
                var task = new ClinicalTask()
                {
                    AssignedGroups = outgoingCall.AssignedGroups,
                    AssignedUsers = outgoingCall.AssignedUsers,
                    DueDate = DateTime.Now.Date,
                    Subject = "Outgoing Call",
                    Description = "Communication: " + outgoingCall.Urgency,
                    AttachedItemDescription = "Outgoing Call - Telephone",
                    AttachedItemType = PatientItemType.DyanamicForms,
                    AttachedItemId = result.TemplateId,
                    AttachedEncounterId = outgoingCall.EncounterId,
                    AttachedPersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                    Priority = StringToTaskPriority(outgoingCall.TaskPriority)
                };

                IClinicalTaskingEngine clinicalTaskingEngine = CreateService<IClinicalTaskingEngine>();
                using (clinicalTaskingEngine as IDisposable)
                {
                    task = clinicalTaskingEngine.Add(task);
                }
            }

            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = GalraNo.Contract.Mobile.ConfirmationItemType.Questionnaire;
            GalraNo.Contract.Mobile.ConfirmationMessage cm = new Contract.Mobile.ConfirmationMessage()
            {
                ConfirmationAction = Contract.Mobile.ConfirmationAction.Added,
                ItemDescription = "Outgoing Call",
                ItemId = outgoingCall.EncounterId,
                ItemSelectable = true
            };

            var confirmationList = new List<GalraNo.Contract.Mobile.ConfirmationMessage>();
            confirmationList.Add(cm);

            // Pending confirmations are replaced, not added to.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = confirmationList;

            return result;
        }

        /// <summary>
        /// Same lookup pattern as the other detail getters, for the "other" call form.
        /// </summary>
        public OtherCall GetOtherCallDetail(Guid encounterId)
        {
            OtherCall retVal = null;

            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                retVal = telephoneCallDataAccess.GetOtherCallDetail(encounterId);
            }

            return retVal;
        }

        /// <summary>
        /// Same save, task, confirm sequence as UpdateMedicalQuestion, using UpdateOtherCall. The
        /// task subject is "Other", while the confirmation text is "Other Call".
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallResult UpdateOtherCall(OtherCall otherCall)
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            TelephoneCallResult result = new Contract.Mobile.ClinicalChart.TelephoneCallResult();
            result.SuccessFlag = false;
            using (telephoneCallDataAccess as IDisposable)
            {
                result = telephoneCallDataAccess.UpdateOtherCall(otherCall);
            }

            // A failed save throws before the task and confirmation steps.
            if (!result.SuccessFlag)
                throw new Exception("Error saving telephone call.");

            // A task is created only when at least one user or group is assigned.
            if ((otherCall.AssignedUsers != null && otherCall.AssignedUsers.Count > 0)
                    || (otherCall.AssignedGroups != null && otherCall.AssignedGroups.Count > 0))
            {
                // The task links to the saved form through result.TemplateId and to the encounter
                // through otherCall.EncounterId.
                var task = new ClinicalTask()
                {
                    AssignedGroups = otherCall.AssignedGroups,
                    AssignedUsers = otherCall.AssignedUsers,
                    DueDate = DateTime.Now.Date,
                    Subject = "Other",
                    Description = "Communication: " + otherCall.Urgency,
                    AttachedItemDescription = "Other - Telephone",
                    AttachedItemType = PatientItemType.DyanamicForms,
                    AttachedItemId = result.TemplateId,
                    AttachedEncounterId = otherCall.EncounterId,
                    AttachedPersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                    Priority = StringToTaskPriority(otherCall.TaskPriority)
                };

                IClinicalTaskingEngine clinicalTaskingEngine = CreateService<IClinicalTaskingEngine>();
                using (clinicalTaskingEngine as IDisposable)
                {
                    task = clinicalTaskingEngine.Add(task);
                }
            }

            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = GalraNo.Contract.Mobile.ConfirmationItemType.Questionnaire;
            GalraNo.Contract.Mobile.ConfirmationMessage cm = new Contract.Mobile.ConfirmationMessage()
            {
                ConfirmationAction = Contract.Mobile.ConfirmationAction.Added,
                ItemDescription = "Other Call",
                ItemId = otherCall.EncounterId,
                ItemSelectable = true
            };

            var confirmationList = new List<GalraNo.Contract.Mobile.ConfirmationMessage>();
            confirmationList.Add(cm);

            // Pending confirmations are replaced by this one message.
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = confirmationList;

            return result;
        }

        /// <summary>
        /// Saves a new call record. When the call carries no encounter, an encounter is created for
        /// the session's patient first. Unlike the Update methods, it queues no confirmation
        /// message and creates no task.
        /// </summary>
        public Contract.Mobile.ClinicalChart.TelephoneCallResult Add(Contract.Mobile.ClinicalChart.TelephoneCall telephoneCall)
        {
            // The preset false result is replaced by the data-access result at the end. If an
            // exception occurs earlier, the method never returns.
            Contract.Mobile.ClinicalChart.TelephoneCallResult result = new Contract.Mobile.ClinicalChart.TelephoneCallResult();
            result.SuccessFlag = false;

            // Any TakenBy value sent by the caller is overwritten with the logged-in user's name.
            telephoneCall.TakenBy = Session.User.UserName;

            // The transaction covers only encounter creation. The call itself is saved after
            // Commit, through a separate data-access call outside this transaction.
            using (var myTransaction = SmartTransactionManager.Begin())
            {
                //is this a new encounter, then create it first
                if (telephoneCall.EncounterId == Guid.Empty)
                {
                    //check that the logged in user has permissions to create an encounter.
                    if (Session.User.OperationAllowed(AddEncounterActionType) == false)
                        throw new ApplicationException(String.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));

                    // The encounter takes patient and rendering provider from the session context,
                    // and location and timestamp from the call being added. ClinicalIndicator is
                    // always set to true.
                    GalraNo.Contract.ClinicalChart.PatientEncounter enc = new Contract.ClinicalChart.PatientEncounter()
                    {
                        PersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                        RenderingProviderId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId,
                        LocationId = telephoneCall.LocationId,
                        ClinicalIndicator = true,
                        EncounterTimestamp = telephoneCall.EncounterTimestamp,
                    };
                    GalraNo.Engine.PatientHistory.IPatientHistoryEngine patientHistoryEngine = CreateService<GalraNo.Engine.PatientHistory.IPatientHistoryEngine>();
                    using (patientHistoryEngine as IDisposable)
                    {
                        // Passing myTransaction.Id lets the encounter insert take part in the
                        // surrounding transaction, so it is committed together with it.
                        enc = patientHistoryEngine.Add(Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId, enc, false, myTransaction.Id);
                    }
                    // A null encounter throws inside the using block. The exception skips Commit,
                    // and the call is not saved.
                    if (enc == null)
                        throw new ApplicationException(String.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));

                    // The new id is written back onto the call so the save at the end links the
                    // call to the encounter just created.
                    telephoneCall.EncounterId = enc.EncounterId;
                }

                // Commit runs even when the call already had an encounter, in which case the
                // transaction did no work.
                myTransaction.Commit();
            }

            // This save happens only after the encounter step has committed. A failure here leaves
            // a newly created encounter in place without its call.
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                result = telephoneCallDataAccess.Add(telephoneCall);
            }

            return result;
        }

        /// <summary>
        /// Passes the encounter id and reason string through unchanged; the return inside using
        /// disposes the data-access object afterwards.
        /// </summary>
        public IEnumerable<GalraNo.Contract.Mobile.ClinicalChart.ContactDetail> GetContactDetails(Guid encounterId, string reason)
        {
            ITelephoneCallDataAccess telephoneCallDataAccess = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDataAccess as IDisposable)
            {
                return telephoneCallDataAccess.GetContactDetails(encounterId, reason);
            }
        }

        /// <summary>
        /// Turns the form's priority text into a TaskPriority for new tasks. Null or empty text
        /// gives Normal. Any other text goes to Enum.Parse, which is case-sensitive and also
        /// accepts numeric strings. A name that matches no member throws ArgumentException, which
        /// aborts the Update call after its form was saved.
        /// </summary>
        private TaskPriority StringToTaskPriority(string priority)
        {
            if (String.IsNullOrEmpty(priority))
            {
                return TaskPriority.Normal;
            }
            else
            {
                return (TaskPriority)Enum.Parse(typeof(TaskPriority), priority);
            }
        }
    }
}
