using System;
using System.Runtime.Serialization;

namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Message header every client call carries: the session it belongs to, the service instance within the
    /// session and the encrypted access token (the client's GMT time, checked by the host).
    /// </summary>
    [DataContract(Namespace = Constant.DefaultNamespace)]
    public class SessionHeader
    {
        [DataMember] public string SessionId { get; set; }

        [DataMember] public Guid InstanceId { get; set; }

        [DataMember] public string AccessToken { get; set; }
    }
}
