using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ApplicationInfo
{
    [DataContract(Namespace = "GalraNo.Contract.Mobile.ApplicationInfo")]
    public class LogRequest
    {
        /// <summary>A file name or search pattern inside the Logs folder; empty for any log.</summary>
        [DataMember]
        public string LogName { get; set; }
    }

    [DataContract(Namespace = "GalraNo.Contract.Mobile.ApplicationInfo")]
    public class LogResponse
    {
        public LogResponse()
        {
        }

        public LogResponse(byte[] content)
        {
            Content = content;
        }

        /// <summary>The log's bytes deflated (RFC 1951); null when no log was read.</summary>
        [DataMember]
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Deflates files for the trip to the client.
    /// </summary>
    public static class Compression
    {
        /// <summary>The file's bytes, deflated. The file may be open for writing (a live log).</summary>
        public static byte[] Deflate(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var deflated = new MemoryStream())
            {
                using (var deflate = new DeflateStream(deflated, CompressionMode.Compress))
                {
                    file.CopyTo(deflate);
                }
                return deflated.ToArray();
            }
        }
    }
}
