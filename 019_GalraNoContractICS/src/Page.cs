/*
 * DataFile holds the stored-file fields and is published under the contract name Image; Page
 * extends it with document, position and storage details. A Page serializes Base's members first,
 * then DataFile's, then its own. FileFormat comes from GalraNo.Contract.ECL, so both ends must
 * know that contract too.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Runtime.Serialization;
    using GalraNo.Contract.ECL;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "Image")]
    public class DataFile : Base
    {
        [DataMember]
        public string FileID { get; set; }

        [DataMember]
        public string HashCode { get; set; }

        ///<summary> 
        ///File size measured in bytes. 
        ///</summary> 
        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public FileFormat FileDataFormat { get; set; }

        ///<summary> 
        ///The UNC file path. 
        ///</summary> 
        [DataMember]
        public string UNCPath { get; set; }
    }

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "Page")]
    public class Page : DataFile
    {
        /// <summary>
        /// The page's own identity. DocumentID links the page to Document.ID.
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid DocumentID { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string SubLocation { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public int SequenceNbr { get; set; }

        [DataMember]
        public int ImageCount { get; set; }

        [DataMember]
        public string StorageType { get; set; }

        [DataMember]
        public Guid StorageID { get; set; }

        [DataMember]
        public Guid CredentialID { get; set; }
    }
}
