using System.Runtime.Serialization;

namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Message header for end-to-end logging: it follows a call through every hop and numbers the log
    /// entries written for it.
    /// </summary>
    [DataContract(Namespace = Constant.DefaultNamespace)]
    public class LoggingHeader
    {
        /// <summary>Number of the last entry logged for the call; raised once per entry.</summary>
        [DataMember] public int SequenceNumber { get; set; }
    }
}
