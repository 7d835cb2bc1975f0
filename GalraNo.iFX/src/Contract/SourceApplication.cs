using System.Runtime.Serialization;

namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// The product a session was opened from; stored on the session and written to records as their source product.
    /// </summary>
    [DataContract(Namespace = Constant.DefaultNamespace)]
    public enum SourceApplication
    {
        /// <summary>No product signed in yet.</summary>
        [EnumMember] None = 0,
        [EnumMember] Billing,
        [EnumMember] Dispense,
        [EnumMember] EyeCare,
        [EnumMember] Mobile
    }
}
