namespace GalraNo.Contract.Mobile
{
    /// <summary>
    /// The action performed on a particular item
    /// </summary>
    public enum ConfirmationAction
    {
        /// <summary>
        /// Values are sent to the client by name or number, so new members belong at the end to
        /// keep existing numbers.
        /// </summary>
        None,
        Add,
        Update,
        Delete,
        Renew,
        Erx,
        Review,
        ReviewAll,
        Fax,
        Image,
        IcsImage,
        ReviewedAll,
        ReviewedAllAllergies,
        Added,
        Send,
        FaxSuccess,
        ImageFaxSuccess
    }

    /// <summary>
    /// The type of item for client socket summary updates
    /// </summary>
    public enum ConfirmationItemType
    {
        /// <summary>
        /// None is the default when no confirmation messages apply.
        /// </summary>
        None,
        Allergy,
        Diagnosis,
        Medication,
        Procedure,
        Patient,
        Image,
        IcsImage,
        Document,
        MedicalQuestion,
        MedicationManagement,
        OutgoingCall,
        OtherCall,
        Problem,
        PatientDiagnosis,
        PatientMedication,
        Questionnaire,
        SimpleConfirmationType,
        Fax,
        IcsImageFax
    }
}
