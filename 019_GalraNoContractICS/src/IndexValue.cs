/*
 * One index field of a document master together with its Value, plus Base's audit fields. Field
 * settings (required, searchable, visible, sequence, format) and index settings (type, group,
 * system column name, data type) are flattened into this single contract. Serialization order is
 * alphabetical within this class, after Base's members.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "IndexValue")]
    public class IndexValue : Base
    {
        [DataMember]
        public Guid IndexID { get; set; }

        [DataMember]
        public Guid FieldID { get; set; }

        [DataMember]
        public bool FieldRequired { get; set; }

        [DataMember]
        public bool IsAutoSearchable { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public int FieldSequenceNbr { get; set; }

        [DataMember]
        public string FieldDescription { get; set; }

        [DataMember]
        public Guid IndexTypeID { get; set; }

        [DataMember]
        public IndexDataFormat FieldFormat { get; set; }

        [DataMember]
        public string IndexDescription { get; set; }

        [DataMember]
        public IndexType Type { get; set; }

        [DataMember]
        public int IndexGroupID { get; set; }

        [DataMember]
        public string IndexSysColName { get; set; }

        [DataMember]
        public IndexDataType IndexDataType { get; set; }

        [DataMember]
        public bool IsGalranoIndexType { get; set; }

        /// <summary>
        /// Value is a string for every IndexDataType. A DateTime or PickList value therefore
        /// travels as text, and each side does its own conversion.
        /// </summary>
        [DataMember]
        public string Value { get; set; }
    }
}
