namespace GalraNo.Engine.Erx.SureScripts._4_20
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
