namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The service levels between two trading partners.
    /// </summary>
    public enum enumServiceLevel
    {
        /// <summary>
        /// Each value is a single bit, so a partner's service levels combine with bitwise OR.
        /// </summary>
        NewRx = 0x01,

        RefillRequest = 0x02,

        RxChange = 0x04,

        RxFill = 0x08,

        CancelRx = 0x10,

        MedicationHistory = 0x20,

        Eligibility = 0x40,

        /// <summary>
        /// EPCS sits at 0x800, leaving a gap after 0x40. New levels must stay on unused single
        /// bits.
        /// </summary>
        EPCS = 0x0800
    }
}
