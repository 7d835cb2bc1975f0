using System.Runtime.Serialization;

namespace GalraNo.Contract.ImageProcessor
{
        /// <summary>
        /// Enumeration for formats in which the file can be converted
        /// </summary>
        [DataContract(Namespace = "GalraNo.Contract.ImageProcessor", Name = "FileFormat")]
        public enum FileFormat
        {
            /// <summary>
            /// Members have no explicit numbers, so each takes its position (Doc = 0, DocX = 1, and
            /// so on). Inserting or reordering members shifts the numeric value of every later
            /// member, while the EnumMember strings stay as they are.
            /// </summary>
            [EnumMember(Value = ("Doc"))]
            Doc,
            [EnumMember(Value = ("DocX"))]
            DocX,
            [EnumMember(Value = ("Rtf"))]
            Rtf,
            [EnumMember(Value = ("Jp2"))]
            Jp2,
            [EnumMember(Value = ("Hed"))]
            Hed,
            /// <summary>
            /// The wire value "Pdf" differs in case from the member name PDF, so peers exchange
            /// "Pdf" and not the member name.
            /// </summary>
            [EnumMember(Value = ("Pdf"))]
            PDF,
            [EnumMember(Value = ("Jpeg"))]
            Jpeg,
            [EnumMember(Value = ("Tiff"))]
            Tiff,
            [EnumMember(Value = ("Gif"))]
            Gif, //Added to facilitate conversion of Gif files to anyother formats
            [EnumMember(Value = ("Bmp"))]
            Bmp,
            [EnumMember(Value = ("Png"))]
            Png,
            /// <summary>
            /// The wire value "nge" is unrelated to the member name; renaming the member leaves the
            /// serialized value unchanged.
            /// </summary>
            [EnumMember(Value = ("nge"))]
            NGEncrypted,
            [EnumMember(Value = ("Pcx"))]
            Pcx,
            [EnumMember(Value = ("Asc"))]
            Asc,
            /// <summary>
            /// Last member, so its numeric value is the count of the other formats; adding a format
            /// before it changes that value.
            /// </summary>
            [EnumMember(Value = ("Unknown"))]
            Unknown,
            // Formats the converters and callers name beyond the list above; they follow Unknown so
            // the earlier numeric values stay. Pdf and Jpg are other names of PDF and Jpeg.
            [EnumMember(Value = ("Jpx"))]
            Jpx,
            [EnumMember(Value = ("Text"))]
            Text,
            [EnumMember(Value = ("PdfReport"))]
            PdfReport,
            Pdf = PDF,
            Jpg = Jpeg,
            // Names the electronic content library engine and file mover use.
            HED = Hed,
            RTFText = Rtf,
            WordObj = Doc,
            DCX = DocX,
            Txt = Text,
            TIF = Tiff,
            PCX = Pcx,
            JPEG2000 = Jp2,
            NGProprietary = NGEncrypted
        }
}
