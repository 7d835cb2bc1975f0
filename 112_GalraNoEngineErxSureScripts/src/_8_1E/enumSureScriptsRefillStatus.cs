namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The Refill Status types in a <c>RefillResponse</c>.
    /// </summary>
    public enum enumSureScriptsRefillStatus
    {
        eAPPROVED,

        eAPPROVED_WITH_CHANGES,

        eDENIED,

        eDENIED_NEWRX_TO_FOLLOW
    }
}
