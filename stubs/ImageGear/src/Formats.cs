// Stand-in for the file-format layer of the ImageGear imaging toolkit (ImageGear.Formats; paid,
// not served by NuGet). Raster files (TIFF, JPEG, PNG, BMP, GIF) are read and written by
// System.Drawing, PDF files are read by the PDF filter (poppler-utils) and written as one JPEG
// image a page. JPEG 2000 is recognised but has no served codec here. Written from its callers
// (GalraNo.Engine.ImageProcessor, GalraNoPdfConverter): only the members they call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using ImageGear.Core;

namespace ImageGear.Formats
{
    public enum ImGearFormats
    {
        Unknown,
        TIFF,
        JPG,
        PNG,
        BMP,
        GIF,
        JP2,
        JPX,
        PDF,
        ImGearFormatPDF = PDF
    }

    /// <summary>
    /// PDFConv is the page rendered to a JPEG image (the converter's callers read it back as one);
    /// PDFXX is a PDF like ImGearSavingPDF, without PDF/X preflight.
    /// </summary>
    public enum ImGearSavingFormats
    {
        ImGearSavingTIFFCMW,
        ImGearSavingJPEG,
        ImGearSavingPDF,
        ImGearSavingJP2,
        ImGearSavingJPXC,
        PDFConv,
        PDFXX
    }

    /// <summary>Every mode writes a new file into the given stream.</summary>
    public enum ImGearSavingModes
    {
        ImGearSavingSingle,
        CreateNew
    }

    /// <summary>Pixels are converted as each target format needs, whichever mode is given.</summary>
    public enum ImGearRasterConversionModes
    {
        ImGearRasterConversionModeNeverConvert,
        Stretch
    }

    public class ImGearSaveOptions
    {
        public ImGearRasterConversionModes ConversionMode { get; set; }
    }

    /// <summary>One registered file format: recognises its files, counts and loads their pages.</summary>
    public abstract class ImGearFormat
    {
        internal ImGearFormat(ImGearFormats id)
        {
            ID = id;
        }

        public ImGearFormats ID { get; }

        internal abstract bool Matches(byte[] data);
        internal abstract int GetPageCount(byte[] data);
        internal abstract ImGearPage LoadPage(byte[] data, int pageIndex);

        internal static bool StartsWith(byte[] data, int offset, params byte[] signature)
        {
            if (data.Length < offset + signature.Length) return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[offset + i] != signature[i]) return false;
            return true;
        }
    }

    /// <summary>The registered formats; detection tries them in list order.</summary>
    public class ImGearFormatFilters : List<ImGearFormat>
    {
        public bool Contains(ImGearFormats id)
        {
            return Exists(f => f.ID == id);
        }

        internal void AddOnce(ImGearFormat format)
        {
            if (!Contains(format.ID)) Add(format);
        }
    }

    /// <summary>A raster format System.Drawing decodes; pages are the image's frames.</summary>
    internal class RasterFormat : ImGearFormat
    {
        private readonly byte[][] signatures;

        internal RasterFormat(ImGearFormats id, params byte[][] signatures) : base(id)
        {
            this.signatures = signatures;
        }

        internal override bool Matches(byte[] data)
        {
            return signatures.Any(s => StartsWith(data, 0, s));
        }

        internal override int GetPageCount(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (Image image = Image.FromStream(ms))
                return image.GetFrameCount(new FrameDimension(image.FrameDimensionsList[0]));
        }

        internal override ImGearPage LoadPage(byte[] data, int pageIndex)
        {
            using (var ms = new MemoryStream(data))
            using (Image image = Image.FromStream(ms))
            {
                var dimension = new FrameDimension(image.FrameDimensionsList[0]);
                if (pageIndex < 0 || pageIndex >= image.GetFrameCount(dimension))
                    throw new ArgumentOutOfRangeException(nameof(pageIndex), pageIndex, "No such page in the image.");
                image.SelectActiveFrame(dimension, pageIndex);
                return new ImGearPage(ImGearPage.WithResolutionOf(new Bitmap(image), image));
            }
        }
    }

    /// <summary>JPEG 2000 (JP2 and JPX): recognised and counted as one image; no served codec decodes it.</summary>
    internal class Jpeg2000Format : ImGearFormat
    {
        internal Jpeg2000Format(ImGearFormats id) : base(id)
        {
        }

        internal override bool Matches(byte[] data)
        {
            // Signature box, then the file-type box whose brand tells JP2 from JPX.
            return StartsWith(data, 0, 0, 0, 0, 0x0C, 0x6A, 0x50, 0x20, 0x20, 0x0D, 0x0A, 0x87, 0x0A)
                && StartsWith(data, 20, Encoding.ASCII.GetBytes(ID == ImGearFormats.JP2 ? "jp2 " : "jpx "));
        }

        internal override int GetPageCount(byte[] data)
        {
            return 1;
        }

        internal override ImGearPage LoadPage(byte[] data, int pageIndex)
        {
            throw new NotSupportedException("JPEG 2000 images cannot be decoded: no JPEG 2000 codec is installed.");
        }
    }

    public static class ImGearFileFormats
    {
        public static ImGearFormatFilters Filters { get; } = new ImGearFormatFilters();

        /// <summary>The format of the data from the stream's position on; the position is kept.</summary>
        public static ImGearFormat Detect(Stream stream)
        {
            return Detect(ReadAll(stream));
        }

        public static int GetPageCount(Stream stream)
        {
            byte[] data = ReadAll(stream);
            return Detect(data).GetPageCount(data);
        }

        public static int GetPageCount(Stream stream, ImGearFormats format)
        {
            byte[] data = ReadAll(stream);
            ImGearFormat filter = Filters.FirstOrDefault(f => f.ID == format);
            if (filter == null)
                throw new NotSupportedException("The format " + format + " is not registered.");
            return filter.GetPageCount(data);
        }

        /// <summary>Loads the 0-based page; PDF pages come back as ImGearPDFPage.</summary>
        public static ImGearPage LoadPage(Stream stream, int pageIndex)
        {
            byte[] data = ReadAll(stream);
            return Detect(data).LoadPage(data, pageIndex);
        }

        public static ImGearDocument LoadDocument(Stream stream)
        {
            return LoadDocument(stream, 0, -1);
        }

        /// <summary>Loads count pages from firstPage on; a count of -1 loads the rest.</summary>
        public static ImGearDocument LoadDocument(Stream stream, int firstPage, int count)
        {
            byte[] data = ReadAll(stream);
            ImGearFormat format = Detect(data);
            int last = count < 0 ? format.GetPageCount(data) : firstPage + count;
            var document = new ImGearDocument();
            for (int i = firstPage; i < last; i++)
                document.Pages.Add(format.LoadPage(data, i));
            return document;
        }

        public static Bitmap ExportPageToBitmap(ImGearPage page)
        {
            return ImGearPage.WithResolutionOf(new Bitmap(page.Bitmap), page.Bitmap);
        }

        /// <summary>Writes the page as a new one-page file; pageNumber must be 0.</summary>
        public static void SavePage(ImGearPage page, Stream stream, int pageNumber, ImGearSavingModes mode, ImGearSavingFormats format, ImGearSaveOptions options)
        {
            Save(new[] { page.Bitmap }, stream, pageNumber, format);
        }

        /// <summary>Writes every page of the document into one new file.</summary>
        public static void SaveDocument(ImGearDocument document, Stream stream, int pageNumber, ImGearSavingModes mode, ImGearSavingFormats format, ImGearSaveOptions options)
        {
            Save(document.Pages.Select(p => p.Bitmap).ToArray(), stream, pageNumber, format);
        }

        private static void Save(Bitmap[] pages, Stream stream, int pageNumber, ImGearSavingFormats format)
        {
            if (pageNumber != 0)
                throw new NotSupportedException("Pages can only be written into a new file.");
            if (pages.Length == 0)
                throw new ArgumentException("There is no page to save.");
            switch (format)
            {
                case ImGearSavingFormats.ImGearSavingTIFFCMW:
                    SaveTiff(pages, stream);
                    break;
                case ImGearSavingFormats.ImGearSavingJPEG:
                case ImGearSavingFormats.PDFConv:
                    if (pages.Length > 1)
                        throw new NotSupportedException("A JPEG file holds one page only.");
                    WriteJpeg(pages[0], stream);
                    break;
                case ImGearSavingFormats.ImGearSavingPDF:
                case ImGearSavingFormats.PDFXX:
                    PdfImageWriter.Write(pages, stream);
                    break;
                default:
                    throw new NotSupportedException("Saving as " + format + " needs a JPEG 2000 codec, and none is installed.");
            }
        }

        private static void SaveTiff(Bitmap[] pages, Stream stream)
        {
            // System.Drawing under Mono writes single-page TIFF files only.
            if (pages.Length > 1)
                throw new NotSupportedException("Multi-page TIFF files cannot be written.");
            pages[0].Save(stream, ImageFormat.Tiff);
        }

        internal static void WriteJpeg(Bitmap page, Stream stream)
        {
            // JPEG holds no alpha, so the page is flattened onto white first.
            using (var flat = ImGearPage.WithResolutionOf(new Bitmap(page.Width, page.Height, PixelFormat.Format24bppRgb), page))
            {
                using (Graphics g = Graphics.FromImage(flat))
                {
                    g.Clear(Color.White);
                    g.DrawImage(page, 0, 0, page.Width, page.Height);
                }
                flat.Save(stream, ImageFormat.Jpeg);
            }
        }

        private static ImGearFormat Detect(byte[] data)
        {
            ImGearFormat format = Filters.FirstOrDefault(f => f.Matches(data));
            if (format == null)
                throw new NotSupportedException("The file format was not recognised by any registered format.");
            return format;
        }

        /// <summary>Reads from the current position to the end and puts a seekable stream back.</summary>
        private static byte[] ReadAll(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            if (stream.CanSeek) stream.Position = start;
            return ms.ToArray();
        }
    }

    /// <summary>Writes pages as a PDF file with one JPEG image filling each page.</summary>
    internal static class PdfImageWriter
    {
        internal static void Write(Bitmap[] pages, Stream stream)
        {
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Action<string> text = s => { byte[] b = Encoding.ASCII.GetBytes(s); pdf.Write(b, 0, b.Length); };
            Action<int> begin = n => { offsets.Add(pdf.Position); text(n + " 0 obj\n"); };

            text("%PDF-1.4\n");
            begin(1);
            text("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            begin(2);
            string kids = string.Join(" ", Enumerable.Range(0, pages.Length).Select(i => (3 + 3 * i) + " 0 R"));
            text("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Length + " >>\nendobj\n");
            for (int i = 0; i < pages.Length; i++)
            {
                Bitmap page = pages[i];
                // Page size in points from the image's resolution (96 dpi when it has none).
                float dpiX = page.HorizontalResolution > 0 ? page.HorizontalResolution : 96;
                float dpiY = page.VerticalResolution > 0 ? page.VerticalResolution : 96;
                string w = (page.Width * 72f / dpiX).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                string h = (page.Height * 72f / dpiY).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                int n = 3 + 3 * i;
                begin(n);
                text("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + w + " " + h + "] /Resources << /XObject << /Im0 " + (n + 1) + " 0 R >> >> /Contents " + (n + 2) + " 0 R >>\nendobj\n");

                var jpeg = new MemoryStream();
                ImGearFileFormats.WriteJpeg(page, jpeg);
                begin(n + 1);
                text("<< /Type /XObject /Subtype /Image /Width " + page.Width + " /Height " + page.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n");
                jpeg.WriteTo(pdf);
                text("\nendstream\nendobj\n");

                string content = "q " + w + " 0 0 " + h + " 0 0 cm /Im0 Do Q";
                begin(n + 2);
                text("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream\nendobj\n");
            }
            long xref = pdf.Position;
            text("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                text(offset.ToString("D10") + " 00000 n \n");
            text("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            pdf.WriteTo(stream);
        }
    }

    /// <summary>Registers the raster formats System.Drawing reads: TIFF, JPEG, PNG, BMP and GIF.</summary>
    public static class ImGearCommonFormats
    {
        public static void Initialize()
        {
            ImGearFormatFilters filters = ImGearFileFormats.Filters;
            filters.AddOnce(new RasterFormat(ImGearFormats.TIFF, new byte[] { 0x49, 0x49, 0x2A, 0 }, new byte[] { 0x4D, 0x4D, 0, 0x2A }));
            filters.AddOnce(new RasterFormat(ImGearFormats.JPG, new byte[] { 0xFF, 0xD8, 0xFF }));
            filters.AddOnce(new RasterFormat(ImGearFormats.PNG, new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
            filters.AddOnce(new RasterFormat(ImGearFormats.BMP, new byte[] { 0x42, 0x4D }));
            filters.AddOnce(new RasterFormat(ImGearFormats.GIF, Encoding.ASCII.GetBytes("GIF8")));
        }
    }

    /// <summary>Camera-raw formats: no served decoder, so none is registered.</summary>
    public static class ImGearCameraRawFormats
    {
        public static void Initialize()
        {
        }
    }

    /// <summary>Advanced formats: no served decoder, so none is registered.</summary>
    public static class ImGearAdvancedFormats
    {
        public static void Initialize()
        {
        }
    }
}
