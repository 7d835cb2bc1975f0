/*
 * Tests the PDF conversion service over WCF. The static constructor registers the imaging formats
 * once, and then each test hosts the service and sends it a two-page PDF built in memory. The
 * tests check a single page rendered as a JPEG along with the total page count, a whole-document
 * PDF report counted by pages, and the fault returned for an unsupported output format.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ImageProcessor;
using GalraNoPdfConverter;
using ImageGear.Formats;
using ImageGear.Formats.PDF;
using Xunit;

namespace GalraNo.Tests.Converters
{
    /// <summary>GalraNoPdfConverter's PDFConversion over WCF, on a PDF the test writes.</summary>
    [Collection("Converters")]
    public class PdfConverterTests
    {
        /// <summary>
        /// This runs once, before the first test in the class. The Contains check avoids adding the
        /// PDF filter twice, and Insert at index 0 puts it first in the filter list.
        /// </summary>
        static PdfConverterTests()
        {
            // What the converter's Main registers before it serves.
            ImGearCommonFormats.Initialize();
            if (!ImGearFileFormats.Filters.Contains(ImGearFormats.PDF))
                ImGearFileFormats.Filters.Insert(0, ImGearPDF.CreatePDFFormat());
        }

        [Fact]
        public void AskedPageComesBackAsItsImageWithThePageCount()
        {
            using (var host = new ConverterHost<IPDFConversion>(typeof(Program.PDFConversion), "PdfConversion"))
            {
                // Page number 1 is the second page: the image is blue on its right half, which
                // only the second page has.
                ngIGConversionDataReturn page = host.Client.ConvertPdf(new ngIGConversionData { InputFileStream = TwoPagePdf(), iPageNumber = 1 });

                Assert.Equal(2, page.TotalPages);
                var jpeg = new MemoryStream();
                page.jpg.CopyTo(jpeg);
                using (var image = new Bitmap(jpeg))
                {
                    // 2 x 1 inch at 150 dpi; the second page is blue on its right half only.
                    Assert.Equal(new Size(300, 150), image.Size);
                    // (225, 75) is the centre of the right half: 150 + 150/2 across and 150/2
                    // down.
                    Assert.True(IsBlue(image.GetPixel(225, 75)));
                    // (75, 75) is the centre of the left half. ORing in 0x030303 sets the low two
                    // bits of each channel, so JPEG noise of up to 3 per channel still equals
                    // white. For example, 0xFFFCFDFE | 0x030303 = 0xFFFFFFFF.
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(75, 75).ToArgb() | 0x030303);
                }
            }
        }

        [Fact]
        public void WholeDocumentIsWrittenAsAPdfReport()
        {
            using (var host = new ConverterHost<IPDFConversion>(typeof(Program.PDFConversion), "PdfConversion"))
            {
                ConversionOutput output = host.Client.ConvertUsingIG(new ConversionInfo { InputFileStream = TwoPagePdf(), OutputFormat = FileFormat.PdfReport });
                try
                {
                    Assert.Equal(FileFormat.PdfReport, output.OutputFormat);
                    // Initialize is called before the page count and paired with Terminate in the
                    // finally block.
                    ImGearPDF.Initialize();
                    using (var pdf = File.OpenRead(output.OutputFilePath))
                        Assert.Equal(2, ImGearFileFormats.GetPageCount(pdf));
                }
                finally
                {
                    ImGearPDF.Terminate();
                    // The report file is removed even when an assertion fails.
                    File.Delete(output.OutputFilePath);
                }
            }
        }

        [Fact]
        public void OtherOutputFormatIsRefused()
        {
            using (var host = new ConverterHost<IPDFConversion>(typeof(Program.PDFConversion), "PdfConversion"))
            {
                // Tiff is refused with a fault whose message contains the unsupported-format text.
                var fault = Assert.ThrowsAny<FaultException>(() => host.Client.ConvertUsingIG(new ConversionInfo { InputFileStream = TwoPagePdf(), OutputFormat = FileFormat.Tiff }));
                Assert.Contains("Output file format not supported", fault.Message);
            }
        }

        private static bool IsBlue(Color c)
        {
            // The loose thresholds tolerate colour shifts from JPEG compression.
            return c.B > 200 && c.R < 50 && c.G < 50;
        }

        /// <summary>Two 144 x 72 pt pages: a red square on the left of the first, a blue one on the right of the second.</summary>
        private static Stream TwoPagePdf()
        {
            // Objects are numbered by their position starting at 1: object 1 is the catalog, and
            // object 2 is the page tree listing pages 3 and 5.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>" };
            // "rg" sets the fill colour and "re … f" fills a 72 × 72 rectangle. Red goes at x 0 on
            // the first page and blue at x 72 on the second.
            foreach (string content in new[] { "1 0 0 rg 0 0 72 72 re f", "0 0 1 rg 72 0 72 72 re f" })
            {
                // The page about to be added is object Count + 1, and its content stream is Count
                // + 2. For the first page, Count is 2, so page 3 points at contents 4.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 72] /Contents " + (objects.Count + 2) + " 0 R >>");
                // The text is ASCII, so the character count is the byte length that the stream
                // needs.
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Each offset is recorded before its object is appended, so the xref entry points
                // at the start of "n 0 obj".
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The xref has one free entry 0 plus one entry per object, and each line is exactly 20
            // bytes with a ten-digit offset.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            // startxref points at the position where the xref table begins.
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return new MemoryStream(Encoding.ASCII.GetBytes(pdf.ToString()));
        }
    }
}
