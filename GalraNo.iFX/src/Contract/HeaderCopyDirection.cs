namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Direction in which the custom headers are copied between a message and the current call.
    /// </summary>
    public enum HeaderCopyDirection
    {
        /// <summary>From the current call's headers onto an outgoing message.</summary>
        CurrentToHeader,

        /// <summary>From a received message onto the current call.</summary>
        HeaderToCurrent
    }
}
