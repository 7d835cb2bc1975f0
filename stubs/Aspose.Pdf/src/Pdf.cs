// Stand-in for the Aspose.Pdf document toolkit (paid, not served). Joining PDF files is handed to
// pdfunite (poppler-utils); '\\' in paths is read as the folder separator, as Mono's IOMAP reads it
// for the managed toolkit. Written from its caller (GalraNo.Manager.Mobile.ElectronicContentLib):
// only the members it calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Aspose.Pdf
{
    /// <summary>The toolkit's own licence; the stand-in has no evaluation mode to lift.</summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
        }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileEditor
    {
        /// <summary>Writes the pages of the input files, in order, to the output file.</summary>
        public bool Concatenate(string[] inputFiles, string outputFile)
        {
            var start = new ProcessStartInfo("pdfunite",
                string.Join(" ", inputFiles.Concat(new[] { outputFile }).Select(f => "\"" + f.Replace('\\', Path.DirectorySeparatorChar) + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("Concatenate failed: " + error);
                }
            }
            return true;
        }
    }
}
