using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// Where a stored file is: a file share (Location, SubLocation, FileName) or a database (Dsn).
    /// </summary>
    [DataContract(Name = "FileProperty", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public class FileProperty
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public StorageType StorageType { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string SubLocation { get; set; }

        [DataMember]
        public string FileName { get; set; }

        /// <summary>Format code, e.g. "DOC", "HED", "JP2".</summary>
        [DataMember]
        public string FileFormat { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        /// <summary>Database holding the file; empty for the main database.</summary>
        [DataMember]
        public string Dsn { get; set; }
    }
}
