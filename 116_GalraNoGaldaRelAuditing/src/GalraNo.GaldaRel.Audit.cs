/*
 * Declares an auditing contract with one void method per recorded event, covering documents, lab
 * results, images, forms, enrollment, account security, guardians and dependents, appointments,
 * messages, practice settings, medication renewals, health records, recalls, statements, payments
 * and templates. Callers pass record and patient identifiers, mostly as strings, plus optional
 * person names and app names, and each implementation decides how a call is stored. No method
 * returns a value, so a caller gets nothing back, and the interface imposes no call order. The
 * System import is needed only for the Guid parameter of the statement event.
 */
using System;

// ReSharper disable CheckNamespace
namespace GalraNo.GaldaRel.Auditing
{
    /// <summary>
    /// Because the optional parameters are declared here, callers using this interface type get
    /// these defaults rather than any defaults an implementing class declares.
    /// </summary>
    public interface IAdvancedAuditing
    {
        void DocumentSentByProvider(string documentId, string patientId, string documentType, string documentName, string personName = null, string providerName = null);
        void DocumentReadByGuardian(string documentId, string patientId, string documentType, string documentName, string personName = null, string guardianName = null);
        void LabResultSentByProvider(string patientId, string procedureName, string testId = null, string personName = null, string providerName = null);
        void LabResultReadByPatient(string patientId, string procedureName, string testId = null, string personName = null);
        /// <summary>
        /// Unlike the other lab-result events, the first argument here is a manager identifier, not
        /// a patient identifier.
        /// </summary>
        void LabResultReadByGuardian(string managerId, string procedureName,
                                                string testId = null, string personName = null, string guardianName = null);
        /// <summary>
        /// Here the optional page identifier comes before the patient name, while the recall and
        /// read events below put the name first, so a positional call with a third string fills
        /// pageId here but patientName there; named arguments avoid the mix-up.
        /// </summary>
        void ICSImageSentToPatient(string patientId, string documentId, string pageId = null, string patientName = null);
        void ICSImageRecalled(string patientId, string documentId, string patientName = null, string pageId = null);
        void ICSImageReadByPatient(string patientId, string documentId, string patientName = null, string pageId = null);
        /// <summary>
        /// These two take only the patient and document identifiers, with no optional name or page.
        /// </summary>
        void ICSImageSentNotVerifyingAllPages(string patientId, string documentId);
        void ICSImageRecalledReadByPatient(string patientId, string documentId);
        void IMHFormSent(string formId, string patientId, string personName = null);
        void IMHFormCompleted(string formId, string patientId, string personName = null);
        void EnrollmentSent(string patientId, string personName = null);
        void EnrollmentCompleted(string patientId, string personName = null);
        void PasswordResetByPractice(string patientId, string personName = null);
        /// <summary>
        /// DestinationApp is an extra optional target that the practice-initiated reset does not
        /// take.
        /// </summary>
        void PasswordResetByPatient(string patientId, string personName = null, string DestinationApp = null);
        void AcountLockedByPractice(string patientId, string personName = null); // Account locked by practice
        void AccountUnlockedByPractice(string patientId, string personName = null);
        void AccountLockedByFailedLogins(string patientId, string personName = null);
        void AccountUnlockedAfterFailedLoginWaitingPeriod(string patientId, string personName = null,
                                            string waitingPeriod = null);
        /// <summary>
        /// attemptNumber defaults to 0 when omitted, so an implementation cannot tell an omitted
        /// count from an explicit zero.
        /// </summary>
        void SuccessfulLoginAttempt(string patientId, int attemptNumber = 0);
        /// <summary>
        /// With five optional strings, then an int, then two more strings, positional calls are
        /// easy to misalign: passing an attempt number of 3 positionally needs productId,
        /// enterpriseId and practiceId before it, so naming it as attemptNumber: 3 is simpler.
        /// </summary>
        void FailedLoginAttempt(string patientId, string productId = null, string enterpriseId = null,
                                string practiceId = null, int attemptNumber = 0, string invalidLoginId = null,
                                string clientStationId = null);
        /// <summary>
        /// The guardian and dependent events require the practice identifier, unlike most patient
        /// events, which pass only the patient and an optional name.
        /// </summary>
        void GuardianAdded(string patientId, string managerId, string NXPracticeId, string personName = null);
        void GuardianRemoved(string patientId, string managerId, string NXPracticeId, string personName = null);
        void DependentAdded(string patientId, string dependentId, string NXPracticeId, string personName = null);
        void DependentRemoved(string patientId, string dependentId, string NXPracticeId, string personName = null);
        /// <summary>
        /// Account closure takes patient, dependant and manager identifiers together, the same
        /// leading shape as UnEnrollPatientFromPractice below, which adds a destination app.
        /// </summary>
        void AccountClosed(string patientId, string dependantId, string managerId, string personName = null);

        void UnEnrollFromPractice(string patientId, string NXPracticeId, string personName = null, string DestinationApp = null); // UnEnroll from practice
        void UnEnrollPatientFromPractice(string patientId, string dependantId, string managerId, string personName = null, string DestinationApp = null); // UnEnroll a Patient from practice

        void EnrollmentRequestReceived(string patientId, string personName = null);
        void EnrollmentRequestApproved(string patientId, string personName = null);
        void EnrollmentRequestDenied(string patientId, string personName = null);
        /// <summary>
        /// The person name and practice details are required here, and EncounterCreated below also
        /// requires the encounter identifier and number.
        /// </summary>
        void EnrollmentTokenRegenerated(string patientId, string personName, string NXPracticeId, string PracticeName);
        void EncounterCreated(string patientId, string personName, string encounterId, string NXPracticeId, string practiceName, string encounterNumber);
        void AppointmentRequested(string appointmentId, string patientId, string patientName = null, string appointmentDateTime = null);
        void AppointmentRespondedTo(string appointmentId, string patientId, string patientName = null,
                                    string status = null, string apptDateTime = null);
        void AppointmentReminderSent(string appointmentId, string patientId, string patientName = null,
                                                                 string apptDateTime = null);
        void RealTimeAppointmentScheduled(string appointmentId, string patientId, string patientName = null, string apptDateTime = null);
        void AppointmentCancelled(string appointmentId, string patientId, string patientName = null,
                                             string apptDateTime = null, string reason = null);
        void MessageSent(string MessageId, string PatientId, string personName = null, string SourceApp = null,
                                                       string DestinationApp = null);
        /// <summary>
        /// These defaults are non-null literals, unlike every other optional string in this
        /// interface, so omitting them passes those fixed values instead of null.
        /// </summary>
        void MessageRead(string MessageId, string PatientId, string personName = "CZ",
                                            string appName = "GaldaRel");
        void MessageUnreadWithDesignatedPeriod(string MessageId, string PatientId, string personName = null,
                                              string DestinationApp = null);
        void MessageForwarded(string MessageId, string PatientId, string personName = null,
                              string SourceApp = null, string DestinationApp = null);
        void MessageDeletedBySender(string msgId, string patientId, string personName = null, string appName = null);
        void MessageDeletedByRecipient(string msgId, string patientId, string personName = null, string appName = null);
        void MessageMarkedCompleted(string msgId, string patientId, string personName = null);
        void MessageMarkedUncompleted(string msgId, string patientId, string personName = null);
        void MessageDeletedByReceipient(string msgId, string patientId, string personName = null, string appName = null);
        void PracticeSettingsChange(string practiceId);
        /// <summary>
        /// Old and new values travel as strings, so the caller converts non-text settings before
        /// the call.
        /// </summary>
        void PracticeWebSettingsChange(string webSetting, string webSettingDescription, string userName, string oldValue, string newValue);
        void MedicationRenewalRequestSent(string medicationId, string patientId, string personName = null, string medicationName = null);
        void MedicationRenewalRequestResponded(string medicationId, string patientId, string personName = null, string medicationName = null);
        void RequestPHR(string documentId, string patientId, string patientName = null);
        void ExportPHR(string documentId, string patientId, string patientName = null);
        void PHRRead(string documentId, string patientId, string patientName = null);
        void PHRRequestFailed(string documentId, string patientId, string patientName = null);
        void RecallSent(string recallId, string patientId, string patientName = null, string recallItem = null,
                                                            string sourceApp = null, string destApp = null);
        void RecallRead(string recallId, string patientId, string patientName = null, string recallItem = null,
                                            string appName = null);
        /// <summary>
        /// accountId is a Guid defaulting to Guid.Empty, while PaymentReceived below takes
        /// accountId as an optional string defaulting to null, so the same concept reaches
        /// implementations in two forms.
        /// </summary>
        void StatementSentToPatient(string statementId, string patientId,
                                        Guid accountId = default(Guid), string fullName = null,
                                        string accountNumber = null);
        /// <summary>
        /// The amount is passed as a string, so its formatting and currency are settled by the
        /// caller.
        /// </summary>
        void PaymentReceived(string paymentId, string patientId, string accountId = null,
                                string fullName = null, string accountNumber = null,
                                string amount = null);
        void PaymentConfigurationChanged(string practiceId);

        /// <summary>
        /// This event takes the set identifier first, whereas the publish, add and remove events
        /// take the template identifier first; swapping the two strings still compiles.
        /// </summary>
        void TemplateSetAssigned(string setId, string templateId, string setName = null);
        void TemplateSetPublished(string templateId, string setId, string setName = null);
        void TemplateAddedToTemplateSet(string templateId, string setId, string templateName = null, string setName = null);
        void TemplateRemovedFromTemplateSet(string templateId, string setId, string templateName = null, string setName = null);
        /// <summary>
        /// The only template event without a set identifier.
        /// </summary>
        void CompletedTemplateImported(string templateId, string templateName = null, string appName = null);
    }
}
