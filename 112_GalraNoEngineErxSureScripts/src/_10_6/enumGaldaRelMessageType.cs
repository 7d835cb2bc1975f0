namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// a <c>GaldaRel</c> message type.
    /// </summary>
    public enum enumGaldaRelMessageType
    {
        /// <summary>
        /// The upper-case names are kept exactly as written and are not renamed.
        /// </summary>
        RXPRVERL,

        RXMEDHIST,
    }
}
