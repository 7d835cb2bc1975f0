using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalraNo.Contract.ImageProcessor
{
        /// <summary>
        /// Contract class to convert files to file formats like Jpeg, Tiff and Pdf
        /// </summary>
        [MessageContract]
        public class ConversionInfo : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// WCF message contracts do not read this member, so any data it holds is not carried
            /// in the message; it exists only to satisfy IExtensibleDataObject.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Format of the input file
            /// </summary>
            [MessageHeader]
            public FileFormat InputFormat { get; set; }

            /// <summary>
            /// Desired format in which the input file is to be converted
            /// </summary>
            [MessageHeader]
            public FileFormat OutputFormat { get; set; }

            /// <summary>
            /// Stream of the input file on which the operations is to be performed
            /// </summary>
            [MessageBodyMember]
            public System.IO.Stream InputFileStream { get; set; }
        }


        /// <summary>
        /// Contract class to receive results of asynchrous conversions
        /// </summary>
        [MessageContract]
        public class ConversionOutput : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Only the properties marked as headers are sent; this member is not part of the
            /// message and stays null on the receiving side.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Output format of the file
            /// </summary>
            [MessageHeader]
            public FileFormat OutputFormat { get; set; }

            /// <summary>
            /// File path of the output file
            /// </summary>
            [MessageHeader]
            public string OutputFilePath { get; set; }

            /// <summary>
            /// Total number of pages in a multi page tiff file
            /// </summary>
            [MessageHeader]
            public int TotalPages { get; set; }
        }

        /// <summary>
        /// Contract class to data for electronic content store conversion request
        /// </summary>
        public class EclConversionStreamOutput
        {
            /// <summary>
            /// Output format of the file
            /// </summary>
            public FileFormat OutputFormat { get; set; }

            /// <summary>
            /// Total number of pages in a multi page tiff
            /// </summary>
            public int TotalPages { get; set; }

            /// <summary>
            /// Output stream from the operation
            /// </summary>
            public System.IO.Stream OutputStream { get; set; }
        }

        /// <summary>
        /// Contract class to convert files to file formats like Jpeg, Tiff and Pdf
        /// </summary>
        [MessageContract]
        public class EHRDocumentPageConversionInfo : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Not serialized by the message contract, so unknown data from newer senders is not
            /// round-tripped here.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Identifier of the entity the document belongs to
            /// </summary>
            [MessageHeader]
            public Guid EntityID { get; set; }

            /// <summary>
            /// Input File Format
            /// </summary>
            [MessageHeader]
            public FileFormat InputFileFormat { get; set; }

            /// <summary>
            /// Output File Format
            /// </summary>
            [MessageHeader]
            public FileFormat OutputFileFormat { get; set; }

            /// <summary>
            /// Number of the page to be converted
            /// </summary>
            [MessageHeader]
            public int PageNumber { get; set; }

            /// <summary>
            /// Stream of the input file on which the operations is to be performed
            /// </summary>
            [MessageBodyMember]
            public System.IO.Stream InputFileStream { get; set; }
        }

        /// <summary>
        /// Contract class to receive results of a document page conversion
        /// </summary>
        [MessageContract]
        public class EHRDocumentPageOutput : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Not part of the message; only the header properties below reach the caller.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// File path of the output file
            /// </summary>
            [MessageHeader]
            public string OutputFilePath { get; set; }

            /// <summary>
            /// Sent as a header alongside OutputFilePath, so a caller receives both paths and must
            /// not assume they are the same.
            /// </summary>
            [MessageHeader]
            public string OutputTempFilePath { get; set; }

            /// <summary>
            /// Total number of pages in a multi page tiff file
            /// </summary>
            [MessageHeader]
            public int TotalPages { get; set; }
        }

        /// <summary>
        /// Contract class to return the page count of a document
        /// </summary>
        [MessageContract]
        public class EHRDocumentPageCount : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Not serialized; TotalPages is the only value this message carries.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Total number of pages in a multi page tiff file
            /// </summary>
            [MessageHeader]
            public int TotalPages { get; set; }
        }

        /// <summary>
        /// Contract class to convert files to file formats like Jpeg, Tiff and Pdf
        /// </summary>
        [MessageContract]
        public class ngIGConversionData : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Ignored by the message contract; header and body members carry all transmitted data.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Identifier of the entity the document belongs to
            /// </summary>
            [MessageHeader]
            public Guid EntityID { get; set; }

            /// <summary>
            /// Input File Format
            /// </summary>
            [MessageHeader]
            public FileFormat InputFileFormat { get; set; }

            /// <summary>
            /// Output File Format
            /// </summary>
            [MessageHeader]
            public FileFormat OutputFileFormat { get; set; }

            /// <summary>
            /// Number of the page to be converted
            /// </summary>
            [MessageHeader]
            public int PageNumber { get; set; }
            /// <summary>
            /// Number of the page to be converted
            /// </summary>
            [MessageHeader]
            public int iPageNumber { get; set; }
            /// <summary>
            /// Stream of the input file on which the operations is to be performed
            /// </summary>
            [MessageBodyMember]
            public System.IO.Stream InputFileStream { get; set; }
        }

        /// <summary>
        /// Contract class to receive results of a conversion
        /// </summary>
        [MessageContract]
        public class ngIGConversionDataReturn : IExtensibleDataObject
        {
            #region IExtensibleDataObject Members

            /// <summary>
            /// Not serialized; the caller only gets TotalPages and the jpg stream.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            #endregion IExtensibleDataObject Members

            /// <summary>
            /// Total number of pages in a multi page tiff file
            /// </summary>
            [MessageHeader]
            public int TotalPages { get; set; }
            /// <summary>
            /// Stream of the converted output
            /// </summary>
            [MessageBodyMember]
            public System.IO.Stream jpg { get; set; }

        }
}
