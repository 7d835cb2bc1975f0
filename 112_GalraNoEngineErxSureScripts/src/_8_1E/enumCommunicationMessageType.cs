namespace GalraNo.Engine.Erx.SureScripts._8_1E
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
