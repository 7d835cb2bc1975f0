using System.Runtime.Serialization;

namespace GalraNo.Contract.AllergyMaster
{
    /// <summary>
    /// An entry of the allergy master: a drug allergy, an ingredient or a non-drug allergy, with
    /// the allergy type it belongs to in both the current and the legacy type numbering.
    /// </summary>
    [DataContract(Name = "AllergyMaster", Namespace = "GalraNo.Contract.AllergyMaster")]
    public class AllergyMaster : IExtensibleDataObject
    {
        public AllergyMaster()
        {
        }

        public AllergyMaster(string allergyId, string allergyType, AllergyTypeId allergyTypeId, string description,
            string legacyAllergyType, int legacyAllergyTypeId)
        {
            AllergyId = allergyId;
            AllergyType = allergyType;
            AllergyTypeId = allergyTypeId;
            Description = description;
            LegacyAllergyType = legacyAllergyType;
            LegacyAllergyTypeId = legacyAllergyTypeId;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>The id of the entry within its type, as text (drug allergy, ingredient or allergy id).</summary>
        [DataMember]
        public string AllergyId { get; set; }

        /// <summary>The description of the allergy type.</summary>
        [DataMember]
        public string AllergyType { get; set; }

        /// <summary>
        /// The allergy type. Its values are the type ids of the allergy type list, which names
        /// them, so it goes over the wire as its number (<see cref="AllergyTypeIdValue"/>).
        /// </summary>
        public AllergyTypeId AllergyTypeId { get; set; }

        [DataMember(Name = "AllergyTypeId")]
        private int AllergyTypeIdValue
        {
            get { return (int)AllergyTypeId; }
            set { AllergyTypeId = (AllergyTypeId)value; }
        }

        [DataMember]
        public string Description { get; set; }

        /// <summary>The description of the allergy type in the legacy numbering.</summary>
        [DataMember]
        public string LegacyAllergyType { get; set; }

        /// <summary>The allergy type id in the legacy numbering, the one patient allergies store.</summary>
        [DataMember]
        public int LegacyAllergyTypeId { get; set; }
    }
}
