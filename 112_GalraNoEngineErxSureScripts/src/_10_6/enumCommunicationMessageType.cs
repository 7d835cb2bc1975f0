namespace GalraNo.Engine.Erx.SureScripts._10_6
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
