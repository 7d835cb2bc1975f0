// Stand-in for the PDF and JPEG 2000 parts of the ImageGear imaging toolkit
// (ImageGear.Formats.PDF, ImageGear.Formats.JPEG2K; paid, not served by NuGet). PDF files are read
// by Debian's poppler-utils run as programs: pdfinfo counts the pages, pdftoppm renders one page to
// PNG at 150 dpi. Written from its callers (GalraNo.Engine.ImageProcessor, GalraNoPdfConverter):
// only the members they call.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using ImageGear.Core;

namespace ImageGear.Formats.PDF
{
    /// <summary>A PDF page rendered to a raster page.</summary>
    public class ImGearPDFPage : ImGearPage
    {
        internal ImGearPDFPage(Bitmap bitmap) : base(bitmap)
        {
        }
    }

    public enum ImGearPDFPreflightProfile
    {
        PDFX1a_2003
    }

    /// <summary>Kept with the save options; the stand-in writes plain PDF and runs no preflight.</summary>
    public class ImGearPDFPreflightConvertOptions
    {
        public ImGearPDFPreflightConvertOptions(ImGearPDFPreflightProfile profile, int firstPage, int pageCount)
        {
        }

        public ImGearColorProfile OutputIntentColorProfile { get; set; }
    }

    public class ImGearPDFSaveOptions : ImGearSaveOptions
    {
        public ImGearPDFPreflightConvertOptions PreflightOptions { get; set; }
    }

    /// <summary>
    /// The PDF subsystem: Initialize and Terminate are counted, and PDF files can be read only
    /// while more Initialize than Terminate calls have been made.
    /// </summary>
    public static class ImGearPDF
    {
        private static readonly object sync = new object();
        private static int initializations;

        internal static bool IsInitialized
        {
            get { lock (sync) return initializations > 0; }
        }

        public static void Initialize()
        {
            lock (sync) initializations++;
        }

        /// <summary>The folder named the toolkit's resources; poppler needs none.</summary>
        public static void Initialize(string resourcePath)
        {
            Initialize();
        }

        public static void Terminate()
        {
            lock (sync)
            {
                if (initializations > 0) initializations--;
            }
        }

        public static ImGearFormat CreatePDFFormat()
        {
            return new PdfFormat();
        }

        public static ImGearFormat CreatePDFFormat(string resourcePath)
        {
            return new PdfFormat();
        }
    }

    internal class PdfFormat : ImGearFormat
    {
        private const int Dpi = 150;

        internal PdfFormat() : base(ImGearFormats.PDF)
        {
        }

        internal override bool Matches(byte[] data)
        {
            return StartsWith(data, 0, 0x25, 0x50, 0x44, 0x46, 0x2D); // "%PDF-"
        }

        internal override int GetPageCount(byte[] data)
        {
            string info = WithTempFile(data, path => Run("pdfinfo", Quote(path)));
            Match pages = Regex.Match(info, @"^Pages:\s*(\d+)", RegexOptions.Multiline);
            if (!pages.Success)
                throw new InvalidDataException("pdfinfo reported no page count.");
            return int.Parse(pages.Groups[1].Value);
        }

        internal override ImGearPage LoadPage(byte[] data, int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= GetPageCount(data))
                throw new ArgumentOutOfRangeException(nameof(pageIndex), pageIndex, "No such page in the PDF file.");
            return WithTempFile(data, path =>
            {
                string prefix = path + "-page";
                string page = (pageIndex + 1).ToString();
                Run("pdftoppm", "-f " + page + " -l " + page + " -r " + Dpi + " -png -singlefile " + Quote(path) + " " + Quote(prefix));
                try
                {
                    using (var png = new Bitmap(prefix + ".png"))
                    {
                        var bitmap = new Bitmap(png);
                        bitmap.SetResolution(Dpi, Dpi);
                        return new ImGearPDFPage(bitmap);
                    }
                }
                finally
                {
                    File.Delete(prefix + ".png");
                }
            });
        }

        private static T WithTempFile<T>(byte[] data, Func<string, T> use)
        {
            if (!ImGearPDF.IsInitialized)
                throw new InvalidOperationException("ImGearPDF.Initialize must be called before PDF files are read.");
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                return use(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new InvalidOperationException(program + " could not be started; PDF files need poppler-utils installed.", e);
            }
            using (process)
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidDataException(program + " failed: " + error.Result.Trim());
                return output;
            }
        }
    }
}

namespace ImageGear.Formats.JPEG2K
{
    public static class ImGearJPEG2K
    {
        public static ImGearFormat CreateJP2Format(string resourcePath)
        {
            return new Jpeg2000Format(ImGearFormats.JP2);
        }

        public static ImGearFormat CreateJPXFormat(string resourcePath)
        {
            return new Jpeg2000Format(ImGearFormats.JPX);
        }
    }
}
