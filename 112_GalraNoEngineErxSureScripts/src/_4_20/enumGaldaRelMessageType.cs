namespace GalraNo.Engine.Erx.SureScripts._4_20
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
