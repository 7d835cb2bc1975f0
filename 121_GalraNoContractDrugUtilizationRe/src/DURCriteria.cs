/*
 * Describes one drug to check, together with patient details, as a WCF data contract whose drug
 * identifiers and names are marked IsRequired. The parameterless constructor sets one flag and
 * three strings to defaults. The copy constructor calls that constructor first and then overwrites
 * every member from the source by reflection. DataContractSerializer creates instances without
 * running any constructor, so deserialized objects never get those defaults. Instead, a required
 * member missing from the message makes deserialization throw.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DURCriteria

    [DataContract(Name = "DURCriteria", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DURCriteria : IExtensibleDataObject 
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public DURCriteria()
        {
            DisableMeaningfulUse = false;
            NdcId = string.Empty;
            GenericName = string.Empty;
            BrandName = string.Empty;
        }

        /// <summary>
        /// Clone Constructor
        /// </summary>
        /// <param name="durCriteria"></param>
        public DURCriteria(DURCriteria durCriteria)
            : this()
        {
            // This loop runs after this() has set the defaults, so source values replace them in
            // every case. For example, a source whose BrandName is null produces a clone whose
            // BrandName is null, not empty. Fields, including auto-property backing fields, are
            // copied first, then properties again through their setters, and the copy is shallow.
            foreach (MemberInfo member in durCriteria.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, delegate(MemberInfo info, Object criteria) { return true; }, null))
            {
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        ((FieldInfo)member).SetValue(this, ((FieldInfo)member).GetValue(durCriteria));
                        break;
                    case MemberTypes.Property:
                        PropertyInfo pi = ((PropertyInfo)member);
                        pi.SetValue(this, pi.GetValue(durCriteria, null), null);
                        break;
                }
            }
        }

        /// <summary>
        /// IsRequired makes the serializer reject an incoming message that lacks this member.
        /// </summary>
        [DataMember(IsRequired=true)]
        public int GcnSeqNo { get; set; }

        [DataMember(IsRequired=true)]
        public int HiclSeqNo { get; set; }

        [DataMember(IsRequired = true)]
        public string BrandName { get; set; }

        [DataMember(IsRequired = true)]
        public string GenericName { get; set; }

        [DataMember(IsRequired = true)]
        public bool GenericIndicator { get; set; }

        [DataMember(IsRequired = true)]
        public string NdcId { get; set; }

        [DataMember(IsRequired = true)]
        public bool IsGenericOK { get; set; }



        [DataMember(IsRequired = true)]
        public Guid UniqueId { get; set; }

        [DataMember(IsRequired = true)]
        public Guid RenewParentId { get; set; }

        /// <summary>
        /// From PersonId on, members are optional and default to Guid.Empty, 0 or false when
        /// absent.
        /// </summary>
        [DataMember()]
        public Guid PersonId { get; set; }

        [DataMember()]
        public int PatientAgeInDays { get; set; }

        [DataMember()]
        public int PatientAgeInYears { get; set; }

        [DataMember()]
        public int MedId { get; set; }

        [DataMember()]
        public bool DisableMeaningfulUse { get; set; }

        [DataMember()]
        public bool reprndc_ind { get; set; }
        

    }
    #endregion
}
