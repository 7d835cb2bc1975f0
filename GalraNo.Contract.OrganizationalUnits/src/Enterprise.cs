using System.Runtime.Serialization;

namespace GalraNo.Contract.OrganizationalUnits
{
    /// <summary>
    /// An enterprise the user may sign in to.
    /// </summary>
    [DataContract(Name = "Enterprise", Namespace = "GalraNo.Contract.OrganizationalUnits")]
    public class Enterprise
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
