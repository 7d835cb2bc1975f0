namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// a <c>Communication</c> message type
    /// </summary>
    public enum enumCommunicationMessageType
    {
        Error,

        Status,

        Verify,
    }
}
