/*
 * Hosts the HighEdit conversion service class behind ConverterHost and calls it through the client
 * channel. One test converts a temporary file and checks that RTF text is written beside it. A
 * theory checks the fault message returned for an empty path and for a missing file. The
 * "Converters" collection keeps these tests from running in parallel.
 */
using System.IO;
using System.ServiceModel;
using GalraNo.Contract.ImageProcessor;
using GarlaTix;
using Xunit;

namespace GalraNo.Tests.Converters
{
    /// <summary>GarlaTix's HighEditConversion over WCF, on the native HighEdit stand-in.</summary>
    [Collection("Converters")]
    public class HedConverterTests
    {
        [Fact]
        public void HedFileIsConvertedToAnRtfFileBesideIt()
        {
            string hed = Path.GetTempFileName();
            // The input holds only a short marker text, which is enough for the conversion to
            // succeed.
            File.WriteAllText(hed, "HED");
            using (var host = new ConverterHost<IHighEditConversion>(typeof(Program.HighEditConversion), "HighEditConversion"))
            {
                try
                {
                    Assert.True(host.Client.ConvertImage(hed));
                    // The output path is the input path with ".RTF" appended.
                    Assert.StartsWith(@"{\rtf1", File.ReadAllText(hed + ".RTF"));
                }
                finally
                {
                    // Both files are deleted even when an assertion above fails.
                    File.Delete(hed);
                    File.Delete(hed + ".RTF");
                }
            }
        }

        [Theory]
        [InlineData("", "Invalid argument, cannot be empty.")]
        [InlineData("/nonexistent/document.hed", "File not found.")]
        public void BadPathGivesItsFault(string path, string fault)
        {
            using (var host = new ConverterHost<IHighEditConversion>(typeof(Program.HighEditConversion), "HighEditConversion"))
            {
                // The fault's message crosses the wire unchanged, and ThrowsAny also accepts
                // FaultException subclasses.
                Assert.Equal(fault, Assert.ThrowsAny<FaultException>(() => host.Client.ConvertImage(path)).Message);
            }
        }
    }
}
