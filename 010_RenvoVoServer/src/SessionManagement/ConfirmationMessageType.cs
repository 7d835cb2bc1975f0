namespace RenvoVo.Server.SessionManagement
{
    /// <summary>
    /// Denotes the type of message to confirm.
    /// </summary>
    public enum ConfirmationMessageType
    {
        /// <summary>
        /// No message requiring confirmation.
        /// </summary>
        None,
        /// <summary>
        /// Allergy message.
        /// </summary>
        Allergy,
        /// <summary>
        /// Diagnosis message.
        /// </summary>
        Diagnosis,
        /// <summary>
        /// Medication message.
        /// </summary>
        Medication,
        /// <summary>
        /// Procedure message.
        /// </summary>
        Procedure,
        /// <summary>
        /// Refill request message.
        /// </summary>
        RefillRequest,
        /// <summary>
        /// Task message.
        /// </summary>
        Task
    }
}
