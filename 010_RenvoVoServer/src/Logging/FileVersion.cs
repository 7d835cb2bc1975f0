using System;
using System.Runtime.Serialization;

namespace RenvoVo.Server.Logging
{
    /// <summary> Holds the information about an exe or dll that is being used by a service </summary>
    [DataContract]
    public class FileVersion
    {
        /// <summary> CTOR </summary>
        public FileVersion () {}
        /// <summary> CTOR </summary>
        /// <param name="fileName">Name of the file</param>
        /// <param name="date">File date</param>
        /// <param name="size">File size</param>
        /// <param name="version">Version of the file</param>
        public FileVersion (string fileName, string version, DateTime date, long size)
        {
            // The setters are private but DataMember lets the serializer fill them in when
            // deserializing, and the parameterless constructor is there for that too.
            this.Filename = fileName;
            this.Version = version;
            this.Date = date;
            this.Size = size;
        }

        /// <summary> Gets the name of the file </summary>
        [DataMember]
        public string Filename { get; private set; }
        /// <summary>  Gets the version of the file </summary>
        [DataMember]
        public string Version { get; private set; }
        /// <summary>  Gets the date time of the file </summary>
        [DataMember]
        public DateTime Date { get; private set; }
        /// <summary> Gets the size of the file </summary>
        [DataMember]
        public long Size { get; private set; }
    }
}
