namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// The Refill Status types in a <c>RefillResponse</c>.
    /// </summary>
    public enum enumSureScriptsRefillStatus
    {
        eAPPROVED,

        eAPPROVED_WITH_CHANGES,

        /// <summary>
        /// The two denied states are separate from eDENY_NEWRX_TO_FOLLOW in the deny reasons, so
        /// both lists must be set consistently.
        /// </summary>
        eDENIED,

        eDENIED_NEWRX_TO_FOLLOW
    }
}
