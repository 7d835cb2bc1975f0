/*
 * Carries the allergy lookup input (an allergy type number, an allergy id string and a person
 * Guid) as a WCF data contract that keeps unknown incoming members in ExtensionData. The copy
 * constructor clones another instance by reflection, fields first and then properties. Values are
 * therefore shallow-copied, and each auto-property is written twice.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DURAllergyCriteria

    [DataContract(Name = "DURAllergyCriteria", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DURAllergyCriteria : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public DURAllergyCriteria()
        {
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="durAllergyCriteria"></param>
        public DURAllergyCriteria(DURAllergyCriteria durAllergyCriteria) : this()
        {
            // A null source throws at GetType(). AllergyId and ExtensionData end up shared between
            // the clone and the source, not duplicated.
            foreach (MemberInfo member in durAllergyCriteria.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, delegate(MemberInfo info, Object criteria) { return true; }, null))
            {
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        ((FieldInfo)member).SetValue(this, ((FieldInfo)member).GetValue(durAllergyCriteria));
                        break;
                    case MemberTypes.Property:
                        PropertyInfo pi = ((PropertyInfo)member);
                        pi.SetValue(this, pi.GetValue(durAllergyCriteria, null), null);
                        break;
                }
            }
        }
        [DataMember()]
        public int AllergyTypeId { get; set; }

        [DataMember()]
        public String AllergyId { get; set; }

        /// <summary>
        /// PersonId is an optional member, so it is Guid.Empty when never set or not sent.
        /// </summary>
        [DataMember()]
        public Guid PersonId { get; set; }     

    }
    #endregion
}
