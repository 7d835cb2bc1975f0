namespace GalraNo.GaldaRel.Auditing
{
    /// <summary>
    /// This class is used to declare constants for audit action types
    /// </summary>
    public class AuditActionsConstants
    {
        #region EHR

        /// <summary>
        /// This is used to store a message for a document action
        /// </summary>
        public const string Document = "Document";

        /// <summary>
        /// This is used to store a message for a EHR image action
        /// </summary>
        public const string EHRImage = "Image";

        /// <summary>
        /// This is used to store a message for a ICS (filr) image action
        /// </summary>
        public const string ICSImage = "ICS Image";

        /// <summary>
        /// This is used to store a message for an email action
        /// </summary>
        public const string Email = "E-Mail";

        /// <summary>
        /// This is used to store a message for a local file
        /// </summary>
        public const string LocalFile = "Local File";

        /// <summary>
        /// This is used to store a message for a Patient educaton
        /// </summary>
        public const string PatientEducation = "Patient Education";

        /// <summary>
        /// This is used to store a message for a Crystal report
        /// </summary>
        public const string CrystalReport = "Crystal Report";

        #endregion

        #region Pateint Portal

        #region Portal Access Profile

        /// <summary>
        /// This is used to store the constant for the Profile added audit
        /// </summary>
        public const string PatientPortalPortalAccessProfileAddAccessProfile = "PatientPortalPortalAccessProfileAddAccessProfile";

        /// <summary>
        /// This is used to store the constant for the Profile modification audit
        /// </summary>
        public const string PatientPortalPortalAccessProfileModifyAccessProfile = "PatientPortalPortalAccessProfileModifyAccessProfile";

        /// <summary>
        /// This is used to store the constant for the Profile assignment audit
        /// </summary>
        public const string PatientPortalPortalAccessProfileAssignAccessProfile = "PatientPortalPortalAccessProfileAssignAccessProfile";

        /// <summary>
        /// This is used to store the constant for the Profile delete audit
        /// </summary>
        public const string PatientPortalPortalAccessProfileDeleteAccessProfile = "PatientPortalPortalAccessProfileDeleteAccessProfile";

        #endregion

        #region Patient Portal Account Enrollment

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Enrollment Token Sent
        /// </summary>
        public const string PatientPortalAccountEnrollmentEnrollmentTokenSent = "PatientPortalAccountEnrollmentEnrollmentTokenSent";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Password Reset By Practice
        /// </summary>
        public const string PatientPortalAccountEnrollmentPasswordResetByPractice = "PatientPortalAccountEnrollmentPasswordResetByPractice";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Account Locked By Practice
        /// </summary>
        public const string PatientPortalAccountEnrollmentAccountLockedByPractice = "PatientPortalAccountEnrollmentAccountLockedByPractice";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Account Unlocked By Practice
        /// </summary>
        public const string PatientPortalAccountEnrollmentAccountUnlockedByPractice = "PatientPortalAccountEnrollmentAccountUnlockedByPractice";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Guardian Credential Manager Added To Account
        /// </summary>
        public const string PatientPortalAccountEnrollmentGuardianCMAdded = "PatientPortalAccountEnrollmentGuardianCMAdded";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Credential Manager Removed From Account
        /// </summary>
        public const string PatientPortalAccountEnrollmentGuardianCMRemovedFromAccount = "PatientPortalAccountEnrollmentGuardianCMRemovedFromAccount";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Dependent Added To Account
        /// </summary>
        public const string PatientPortalAccountEnrollmentDependentAddedToAccount = "PatientPortalAccountEnrollmentDependentAddedToAccount";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Dependent Removed From Account
        /// </summary>
        public const string PatientPortalAccountEnrollmentDependentRemovedFromAccount = "PatientPortalAccountEnrollmentDependentRemovedFromAccount";

        /// <summary>
        /// This constant is used for Patient Portal Account Enrollment : Patient Unenroll By Practice
        /// </summary>
        public const string PatientPortalAccountEnrollmentPatientUnenrollByPractice = "PatientPortalAccountEnrollmentPatientUnenrollByPractice";

        #endregion

        #region PatientPortalApptRequest

        /// <summary>
        /// This constant is used when a request is opened
        /// </summary>
        public const string PatientPortalApptRequestOpened = "PatientPortalApptRequestOpened";

        /// <summary>
        /// This constant is used when a request is forwarded
        /// </summary>
        public const string PatientPortalApptRequestForwarded = "PatientPortalApptRequestForwarded";

        /// <summary>
        /// This constant is used when a request is deleted
        /// </summary>
        public const string PatientPortalApptRequestDeleted = "PatientPortalApptRequestDeleted";

        /// <summary>
        /// This constant is used when anyone responds to a request
        /// </summary>
        public const string PatientPortalApptRespondedTo = "PatientPortalApptRespondedTo";

        /// <summary>
        /// This constant is used when a Scheduler schedules a Request.
        /// </summary>
        public const string PatientPortalApptScheduled = "PatientPortalApptScheduled"; 

        /// <summary>
        /// This constant is used when an Appointment is added to an Encounter.
        /// </summary>
        public const string PatientPortalApptAddApptToEncounter = "PatientPortalApptAddApptToEncounter"; 

        #endregion

        #region PatientPortalEHRDocuments

        /// <summary>
        /// This constant is used when a Documnet is sent to Portal
        /// </summary>
        public const string PatientPortalDocSentToPortal = "PatientPortalDocSentToPortal";

        #endregion

        #region PatientPortalICSImage

        /// <summary>
        /// This constant is used when an ICS image is recalled from the Portal
        /// </summary>
        public const string PatientPortalICSImageRecalledFrmPortal = "PatientPortalICSImageRecalledFrmPortal";

        #endregion

        #region PatientPortalIMH

        /// <summary>
        /// This constant is used when an IMH entry is sent to Portal
        /// </summary>
        public const string PatientPortalIMHSentToPortal = "PatientPortalIMHSentToPortal";

        #endregion

        #region PatientPortalLabs

        /// <summary>
        /// This constant is used when a review lab is sent to Portal
        /// </summary>
        public const string PatientPortalLabSentToPortal = "PatientPortalLabSentToPortal";

        #endregion

        #region Patient Portal Medication Request Actions

        /// <summary>
        /// This is used to store the constant for "Medication Request Opened" audit
        /// </summary>
        public const string PatientPortalMedicationReqOpened = "PatientPortalMedicationReqOpened";

        /// <summary>
        /// This is used to store the constant for "Medication Request Deleted" audit
        /// </summary>
        public const string PatientPortalMedicationReqDeleted = "PatientPortalMedicationReqDeleted";

        /// <summary>
        /// This is used to store the constant for "Medication Request Forwarded" audit
        /// </summary>
        public const string PatientPortalMedicationReqForwarded = "PatientPortalMedicationReqForwarded";

        /// <summary>
        /// This is used to store the constant for "Medication Request Responded To" audit
        /// </summary>
        public const string PatientPortalMedicationReqRespondedTo = "PatientPortalMedicationReqRespondedTo";

        /// <summary>
        /// This is used to store the constant for "Medication Request Added To Encounter" audit
        /// </summary>
        public const string PatientPortalMedicationAddedToEncounter = "PatientPortalMedicationAddedToEncounter";

        #endregion

        #region PatientPortalOnlineForms

        /// <summary>
        /// This is used to store the constant for "Template Set is Assigned to Patient" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateSetAssigned = "PatientPortalOnlineFormsTemplateSetAssigned";

        /// <summary>
        /// This is used to store the constant for "Template Set is Revoked from Patient" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateSetRevoked = "PatientPortalOnlineFormsTemplateSetRevoked";

        /// <summary>
        /// This is used to store the constant for "Template Set is published" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateSetPublished = "PatientPortalOnlineFormsTemplateSetPublished";

        /// <summary>
        /// This is used to store the constant for "Template was added to Template Set"
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateAddedToSet = "PatientPortalOnlineFormsTemplateAddedToSet";

        /// <summary>
        /// This is used to store the constant for "Template was removed from Template Set"
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateRemovedFromSet = "PatientPortalOnlineFormsTemplateRemovedFromSet";

        /// <summary>
        /// This is used to store the constant for "Template was Opened/Viewed by Practice User" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateOpenedByPracticeUser = "PatientPortalOnlineFormsTemplateOpenedByPracticeUser";

        /// <summary>
        /// This is used to store the constant for "Template was Imported" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateImportedByUser = "PatientPortalOnlineFormsTemplateImportedByUser";

        /// <summary>
        /// This is used to store the constant for "Template with Excluded Documents was Imported" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateImportedWithExclByUser = "PatientPortalOnlineFormsTemplateImportedWithExclByUser";

        /// <summary>
        /// This is used to store the constant for "Template was forwarded to a different Patient/Unknown Patient account" audit
        /// </summary>
        public const string PatientPortalOnlineFormsTemplateForwardedToUser = "PatientPortalOnlineFormsTemplateForwardedToUser";

        #endregion

        #region PatientPortalPIE (Patient Initiated Encounter)
        
        /// <summary>
        /// This constant is used when Practice approves PIE
        /// </summary>
        public const string PatientPortalPIEApprovedByPractice = "PatientPortalPIEApprovedByPractice";

        /// <summary>
        /// This constant is used when Practice denies PIE
        /// </summary>
        public const string PatientPortalPIEDeniedByPractice = "PatientPortalPIEDeniedByPractice";

        /// <summary>
        /// This constant is used when a User forwards a PIE
        /// </summary>
        public const string PatientPortalPIEForwardedByUser = "PatientPortalPIEForwardedByUser";

        /// <summary>
        /// This constant is used when a User deletes a PIE
        /// </summary>
        public const string PatientPortalPIEDeletedByUser = "PatientPortalPIEDeletedByUser";

        #endregion

        #region PatientPortalPHR

        /// <summary>
        /// This constant is used when a full PHR is sent to Portal
        /// </summary>
        public const string PatientPortalPHRBackfillSentToPortal = "PatientPortalPHRBackfillSentToPortal";

        /// <summary>
        /// This constant is used when a PHR is sent to Portal, by practice per patient request from the portal.
        /// </summary>
        public const string PatientPortalPHRSentPerPatientRequest = "PatientPortalPHRSentPerPatientRequest";

        /// <summary>
        /// This constant is used when a partial PHR is sent to Portal
        /// </summary>
        public const string PatientPortalPHRPartialSentToPortal = "PatientPortalPHRPartialSentToPortal";

        #endregion

        #region PatientPortalSecureComm

        /// <summary>
        /// This constant is used when a message is sent in Future.
        /// </summary>
        public const string PatientPortalSecureCommMsgSchedFutureSend = "PatientPortalSecureCommMsgSchedFutureSend";

        /// <summary>
        /// This constant is used When a Practice user indicates that a read receipt be sent for a specific message.
        /// </summary>
        public const string PatientPortalSecureCommReadRecptConfiguredForMsg = "PatientPortalSecureCommReadRecptConfiguredForMsg";

        /// <summary>
        /// This constant is used when a message is opened/viewed in Practice.
        /// </summary>
        public const string PatientPortalSecureCommMessageOpened = "PatientPortalSecureCommMessageOpened";

        /// <summary>
        /// This constant is used When a secure message is sent, Practice to Patient Portal, in response to a previous Patient Portal secure message.(Reply)
        /// </summary>
        public const string PatientPortalSecureCommMessageSentReply = "PatientPortalSecureCommMessageSentReply";

        /// <summary>
        /// This constant is used When a secure message is sent in the Patient Portal to the Practice, not in response to a previous Patient Portal secure message.(Compose)
        /// </summary>
        public const string PatientPortalSecureCommMessageSentCompose = "PatientPortalSecureCommMessageSentCompose";

        /// <summary>
        /// This constant is used when a message is forwarded with attachment(s).
        /// </summary>
        public const string PatientPortalSecureCommMessageForwardedAttachments = "PatientPortalSecureCommMessageForwardedAttachments";

        /// <summary>
        /// This constant is used when a message is deleted.
        /// </summary>
        public const string PatientPortalSecureCommMessageDeletedByPractice = "PatientPortalSecureCommMessageDeletedByPractice";

        /// <summary>
        /// This constant is used When a secure message is marked as Completed in the Practice.
        /// </summary>
        public const string PatientPortalSecureCommMessageMarkedCompleted = "PatientPortalSecureCommMessageMarkedCompleted";

        /// <summary>
        /// This constant is used When a practice user marks a secure message as Incomplete.
        /// </summary>
        public const string PatientPortalSecureCommMessageMarkedIncomplete = "PatientPortalSecureCommMessageMarkedIncomplete";

        /// <summary>
        /// This constant is used, When a secure message is added to an Encounter.
        /// </summary>
        public const string PatientPortalSecureCommMessageAddedEncounter = "PatientPortalSecureCommMessageAddedEncounter";

        #endregion

        #endregion
    }
}
