/*
 * Carries one practice to the client as a data contract, tied to its enterprise by the string
 * EnterpriseId that the Enterprise contract also carries.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.OrganizationalUnits
{
    /// <summary>
    /// A practice of an enterprise.
    /// </summary>
    [DataContract(Name = "Practice", Namespace = "GalraNo.Contract.OrganizationalUnits")]
    public class Practice
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
