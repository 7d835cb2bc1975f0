namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// a <c>GaldaRel</c> message type.
    /// </summary>
    public enum enumGaldaRelMessageType
    {
        RXPRVERL,

        RXMEDHIST,
    }
}
