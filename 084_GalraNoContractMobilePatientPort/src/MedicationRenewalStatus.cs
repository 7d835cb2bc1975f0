namespace GalraNo.Contract.Mobile.PatientPortal
{
    /// <summary>
    /// The numeric values go over the wire, so existing numbers must not be reordered or reused.
    /// </summary>
    public enum MedicationRenewalStatus
    {
        Pending = 0,
        Approved = 1,
        Denied = 2,
        /// <summary>Renewed as it was (or not answered yet).</summary>
        Active = 3,
        /// <summary>Renewed with changes.</summary>
        Changed = 4
    }
}
