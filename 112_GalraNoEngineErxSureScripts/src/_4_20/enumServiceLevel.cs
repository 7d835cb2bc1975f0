namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// The service levels between two trading partners.
    /// </summary>
    public enum enumServiceLevel
    {
        /// <summary>
        /// Each value is a single bit, so a partner's service levels combine with bitwise OR. This
        /// version has no EPCS flag.
        /// </summary>
        NewRx = 0x01,

        RefillRequest = 0x02,

        RxChange = 0x04,

        RxFill = 0x08,

        CancelRx = 0x10,

        MedicationHistory = 0x20,

        Eligibility = 0x40,
    }
}
