/*
 * A serializable data contract carrying a modifier's id, description and one-character delete
 * indicator, each also tagged with a column name.
 */
using GalraNo.iFX.Data.Entity;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ModifierMaster
{
    [DataContract(Name = "ModifierMaster", Namespace = "GalraNo.Contract.ModifierMaster")]
    public class ModifierMaster: IExtensibleDataObject
    {
        /// <summary>
        /// Holds members received in serialized data that this contract does not declare, so they
        /// are kept when the object is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        [Column("ModifierId")]
        public string ModifierId { get; set; }

        [DataMember]
        [Column("Description")]
        public string Description { get; set; }

        [Column("DeleteIndicator")]
        [DataMember]
        public char DeleteIndicator { get; set; }
    }
}
