namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// The service levels between two trading partners.
    /// </summary>
    public enum enumServiceLevel
    {
        /// <summary>
        /// Each value is a single bit, so a trading partner's service levels can be OR-ed together
        /// and tested with a mask.
        /// </summary>
        NewRx = 0x01,

        RefillRequest = 0x02,

        RxChange = 0x04,

        RxFill = 0x08,

        CancelRx = 0x10,

        MedicationHistory = 0x20,

        Eligibility = 0x40,

        /// <summary>
        /// EPCS skips the bits between 0x40 and 0x800. Keep any new level on an unused single bit.
        /// </summary>
        EPCS = 0x0800
    }
}
