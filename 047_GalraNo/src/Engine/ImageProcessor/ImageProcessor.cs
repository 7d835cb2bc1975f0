/*
 * Converts documents and images between formats and renders single pages, optionally with saved
 * annotations burned in. It uses ImageGear for raster and PDF work, TX Text Control for
 * word-processing pages and Aspose.Words for PDF output. Work the in-process libraries do not
 * cover is handed over WCF on localhost to helper executables: a HED-to-RTF converter and an
 * out-of-process PDF converter. The nested CreateProcessor starts these helpers on demand, and
 * callers retry against them until a deadline passes, killing a failed PDF converter through WMI.
 * Intermediate files are GUID-named files in a TempFiles folder under the application base
 * directory; input copies are deleted once read, while output files are left for the caller.
 * Annotations and the provider signature preference come from the main database, and ConvertPdf
 * serializes its ImageGear PDF Initialize and Terminate calls through a shared lock.
 */
using Aspose.Words;
using Aspose.Words.Fields;
using ImageGear.ART;
using ImageGear.ART.Forms;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Formats.PDF;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.DataAccess.ECLPatient;
using GalraNo.ImagingControl.ElteVex;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using TXTextControl;

namespace GalraNo.Engine.ImageProcessor
{
    /// <summary>
    /// Implements IImageProcessor. Each instance holds only the three helper endpoint URLs and the
    /// ImageGear folder path, while the PDF converter process id and every lock object are static
    /// and shared by all instances and threads.
    /// </summary>
    public class ImageProcessor : IImageProcessor
    {
        /// <summary>
        /// Folder of the executing assembly, set by the constructor and passed to
        /// ImGearPDF.Initialize in both ConvertPdf overloads.
        /// </summary>
        private string IGFilePath;
        /// <summary>
        /// Process id of the last PDF converter started through StartPDFConvertor. After a failed
        /// call, RunPDFProcess and ConvertPdfWithExternalProcess look it up to find the process
        /// name to terminate. Because it is static, one value is shared by every thread, so a
        /// thread may read an id recorded by another.
        /// </summary>
        private static uint PDFConverterPID;
        /// <summary>
        /// Each port and URL pair starts with a built-in default. The constructor replaces a URL
        /// only when its port setting parses as an integer.
        /// </summary>
        private string HEPort = "9009";
        private string HEURL = "http://localhost:9009/HighEditConversion";
        private string PdfPort = "9010";
        private string PdfURL = "http://localhost:9010/PdfConversion";
        private string SAPort = "9011";
        private string SAURL = "http://localhost:9011/SignatureAnnotation";
        /// <summary>
        /// Serializes ServerTextControl.Create across threads. Only the Create call is held under
        /// it; loading, pagination and rendering run outside the lock.
        /// </summary>
        private static readonly object TxTextLock = new object();

        /// <summary>
        /// A GUID string built at run time is an instance that no other code holds, so locking on
        /// it cannot collide with an interned literal locked elsewhere. Its text is also logged on
        /// entry to ConvertPdf, so log lines show which lock instance the process is using.
        /// </summary>
        private static readonly string PdfInitializeLock = Guid.NewGuid().ToString();

        /// <summary>
        /// Public static lock objects for CreateProcessor: locker guards the HED helper launch,
        /// locker3 the PDF converter launch and locker4 the signature helper launch. Holding them
        /// across the process scan and the launch keeps two threads from both finding a helper
        /// missing and starting two copies.
        /// </summary>
        public static object locker = new object();
        public static object locker2 = new object();
        public static object locker3 = new object();
        public static object locker4 = new object();

        public ImageProcessor()
        {
            IGFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // AppSettings.Get returns null for a missing key, so HEPort itself becomes null.
            // TryParse then fails and the URL keeps its initializer value.
            HEPort = System.Configuration.ConfigurationManager.AppSettings.Get("HEPort");
            int outputPort;
            // outputPort is only a parse target; the URL is built from the original string, so a
            // setting of 09100 keeps its leading zero in the URL.
            if (Int32.TryParse(HEPort, out outputPort))
            {
                StringBuilder sbURL = new StringBuilder("http://localhost:");
                sbURL.Append(HEPort);
                sbURL.Append("/HighEditConversion");
                HEURL = sbURL.ToString();
            }

            PdfPort = System.Configuration.ConfigurationManager.AppSettings.Get("PdfPort");
            if (Int32.TryParse(PdfPort, out outputPort))
            {
                StringBuilder sbURL = new StringBuilder("http://localhost:");
                sbURL.Append(PdfPort);
                sbURL.Append("/PdfConversion");
                PdfURL = sbURL.ToString();
            }

            SAPort = System.Configuration.ConfigurationManager.AppSettings.Get("SAPort");
            if (Int32.TryParse(SAPort, out outputPort))
            {
                StringBuilder sbURL = new StringBuilder("http://localhost:");
                sbURL.Append(SAPort);
                sbURL.Append("/SignatureAnnotation");
                SAURL = sbURL.ToString();
            }
        }

        /// <summary>
        /// Converts a whole document. HED, Doc, DocX and RTF inputs go to the out-of-process PDF
        /// converter through RunPDFProcess, and every other input is converted in process by
        /// ConvertUsingIG. A failure on either path is logged and rethrown as a FaultException
        /// holding the full exception text, so WCF callers receive it as a fault.
        /// </summary>
        public ConversionOutput ConvertFormat(ConversionInfo cInfo)
        {
            ConversionOutput convertOutput = null;
            try
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();

                switch (cInfo.InputFormat)
                {
                    case FileFormat.Hed:
                    case FileFormat.Doc:
                    case FileFormat.DocX:
                    case FileFormat.Rtf:
                        // A non-null ConversionInfo makes RunPDFProcess call the converter's
                        // ConvertUsingIG, so K has to be ConversionOutput here.
                        convertOutput = RunPDFProcess<ConversionOutput>(cInfo, null);
                        break;
                    default:
                        convertOutput = ConvertUsingIG(cInfo);
                        break;
                }

                // The elapsed time covers the whole conversion, including any helper start-up and
                // retries inside RunPDFProcess.
                Logger.Trace(string.Format("IImageProcessor.ConvertFormat - InputFileFormat={0}, OutputFileFormat={1}, TotalPages={2} - took {3} milliseconds to complete on the server.",
                    Enum.GetName(typeof(FileFormat), cInfo.InputFormat), Enum.GetName(typeof(FileFormat), cInfo.OutputFormat),
                    convertOutput.TotalPages, timer.ElapsedMilliseconds));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                // ex.ToString() puts the type, message and stack trace into the fault text sent to
                // the client.
                throw new FaultException(ex.ToString());
            }

            return convertOutput;
        }

        /// <summary>
        /// Copies the page request into the data contract sent to the PDF converter. PageNumber
        /// keeps the caller's value, while iPageNumber carries the index the caller computed. For
        /// example, ApplyEHRAnnotation passes 2 for a one-based page 3, and ApplyICSAnnotation
        /// always passes 0.
        /// </summary>
        private ngIGConversionData TranslateParmsIntoDataContract(EHRDocumentPageConversionInfo annInfo, int iPageNumber)
        {
            ngIGConversionData ngIGConversion = new ngIGConversionData();
            ngIGConversion.EntityID = annInfo.EntityID;
            ngIGConversion.InputFileFormat = annInfo.InputFileFormat;
            ngIGConversion.PageNumber = annInfo.PageNumber;
            ngIGConversion.InputFileStream = annInfo.InputFileStream;
            ngIGConversion.iPageNumber = iPageNumber;
            return ngIGConversion;
        }

        /// <summary>
        /// Renders one page of an imaging record with its newest stored annotation and the
        /// provider's signature stamp burned in, then writes it to a new temp file in the requested
        /// format. PDF input is rendered by the external converter and other input is loaded in
        /// process. The result carries the file path, format and page count, and errors are logged
        /// and rethrown unchanged.
        /// </summary>
        public ConversionOutput ApplyEHRAnnotation(EHRDocumentPageConversionInfo annInfo)
        {
            ConversionOutput convertOutput = new ConversionOutput();
            try
            {
                // Converts the one-based page number to the zero-based index used both for
                // rendering and for the annotation lookup. Example: 3 becomes 2 and 1 becomes 0,
                // while 0 stays 0, so requests for page 0 and page 1 both select the first page.
                int pageNum = annInfo.PageNumber > 0 ? annInfo.PageNumber - 1 : annInfo.PageNumber;

                ImageGear.Core.ImGearPage imagePage;

                //if it is a PDF
                if (annInfo.InputFileFormat == FileFormat.Pdf)
                {
                    // With ConversionInfo null, RunPDFProcess asks the converter for a single
                    // page, so K must be ngIGConversionDataReturn. The page is loaded from the
                    // returned jpg stream before that stream is disposed on the next line.
                    ngIGConversionDataReturn returnConversionInfo = RunPDFProcess<ngIGConversionDataReturn>(null, TranslateParmsIntoDataContract(annInfo, pageNum));
                    convertOutput.TotalPages = returnConversionInfo.TotalPages;
                    imagePage = ImGearFileFormats.LoadPage(returnConversionInfo.jpg, 0);
                    returnConversionInfo.jpg.Dispose();
                }
                else
                {
                    // For non-PDF input this overload sets TotalPages itself and always loads the
                    // first page of the input.
                    imagePage = ConvertPdf(annInfo, pageNum, convertOutput);
                }

                string eSig;
                // get Provider's electronic signature preference
                using (ECLPatientDataAccess dataAccess = new ECLPatientDataAccess())
                {
                    // GetEHRProviderSignature parses this preference string below. It returns null
                    // when the string is empty or does not have six fields, and in that case no
                    // stamp is added.
                    eSig = dataAccess.GetEHRProviderSignaturePreference(annInfo.EntityID);
                }
                // should not be 0-byte array
                ImGearARTTextStamp providerSignature = GetEHRProviderSignature(eSig);

                // get annotations
                ImGearARTPage artPage = GetEHRImageArt(annInfo.EntityID, pageNum) ?? new ImGearARTPage();

                // The ?? fallback above replaces a null from GetEHRImageArt with an empty page, so
                // this test always passes. Every page therefore goes through BurnIn, even when no
                // marks are stored.
                if (artPage != null)
                {
                    // add provider's electronic signature
                    if (providerSignature != null)
                    {
                        // The stamp is added under the name Signature, in flipped image-relative
                        // coordinates, the same coordinate type AdjustAnnotationData uses for
                        // converted marks.
                        artPage.AddMark(providerSignature, ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative, "Signature");
                    }

                    // burn-in
                    ImGearPage burnedIn = ImGearART.BurnIn(imagePage, artPage, ImGearARTBurnInOptions.ImGearARTBurnInOptionsFitToWindow, null);
                    // BurnIn returns a new page with the marks drawn into its pixels, fitted to
                    // the window, and that page replaces the source page for saving.
                    imagePage = burnedIn;
                }

                //save file
                ImGearSaveOptions saveOpt = new ImGearSaveOptions();
                // NeverConvert tells the saver not to convert the raster data to another pixel
                // format before writing.
                saveOpt.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeNeverConvert;

                string outputFile;
                try
                {
                    // A failure to create the directory or the name surfaces as an IOException
                    // carrying only the original message.
                    string tempFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                    if (!Directory.Exists(tempFileDir))
                        Directory.CreateDirectory(tempFileDir);

                    // The GUID name has no extension, so callers learn the format from
                    // OutputFormat, not from the path.
                    outputFile = Path.Combine(tempFileDir, Guid.NewGuid().ToString());
                }
                catch (Exception ex)
                {
                    throw new IOException(ex.Message);
                }

                // CreateNew refuses to open a name that already exists instead of overwriting it;
                // a fresh GUID name makes a clash unlikely.
                FileStream fs = new FileStream(outputFile, FileMode.CreateNew, FileAccess.Write);
                // Formats without a case here write nothing to the stream. Hed and Unknown are
                // rejected by throwing ApplicationException.
                switch (annInfo.OutputFileFormat)
                {
                    case FileFormat.Tiff:
                        // Every case saves the single burned-in page as index 0 in single-page
                        // mode; only the saving format differs.
                        ImGearFileFormats.SavePage(imagePage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingTIFFCMW, saveOpt);
                        break;
                    // The mobile manager asks for its pages as JPEG (FileFormat.Jpg).
                    case FileFormat.Jpeg:
                        ImGearFileFormats.SavePage(imagePage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPEG, saveOpt);
                        break;
                    case FileFormat.Hed:
                        throw new ApplicationException("This format is not supported by ImageGear. Format requested: " + annInfo.OutputFileFormat);

                    case FileFormat.Pdf:
                        ImGearFileFormats.SavePage(imagePage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingPDF, saveOpt);
                        break;

                    case FileFormat.Jp2:
                        ImGearFileFormats.SavePage(imagePage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJP2, saveOpt);
                        break;
                    case FileFormat.Jpx:
                        ImGearFileFormats.SavePage(imagePage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPXC, saveOpt);
                        break;

                    case FileFormat.Unknown:
                        throw new ApplicationException("Unknown image format specified");
                }
                fs.Close();
                fs.Dispose();

                // OutputFilePath is the GUID-named temp file. Nothing in this class deletes it, so
                // the caller owns it.
                convertOutput.OutputFormat = annInfo.OutputFileFormat;
                convertOutput.OutputFilePath = outputFile;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                throw;
            }
            return convertOutput;
        }

        /// <summary>
        /// Renders an ICS document page with its newest stored annotation burned in and writes it
        /// to a temp file. Unlike ApplyEHRAnnotation, it loads the annotation blob directly, with
        /// no header stripping or legacy mark conversion, and stamps no signature. The page count
        /// comes from the database rather than from the image, and failures are logged by message
        /// and rethrown.
        /// </summary>
        public ConversionOutput ApplyICSAnnotation(EHRDocumentPageConversionInfo annInfo)
        {
            try
            {
                // Registers the ImageGear format filters and custom marks and initializes PDF
                // support before any page is loaded. Once the PDF filter is present, repeated
                // calls skip the filter and mark registration.
                InitFormats();

                ConversionOutput convertOutput = new ConversionOutput();

                // Get the ICS Document page and convert it to Image
                ImageGear.Core.ImGearPage iGearPage;

                //if it is a PDF
                if (annInfo.InputFileFormat == FileFormat.Pdf)
                {
                    // The zero-based index is fixed at 0 here, while PageNumber is copied from the
                    // request as given.
                    ngIGConversionDataReturn returnConversionInfo = RunPDFProcess<ngIGConversionDataReturn>(null, TranslateParmsIntoDataContract(annInfo, 0));
                    iGearPage = ImGearFileFormats.LoadPage(returnConversionInfo.jpg, 0);
                    returnConversionInfo.jpg.Dispose();
                }
                else
                {
                    // Non-PDF input always loads its first page. The page count set by this call
                    // is replaced from the database further down.
                    iGearPage = ConvertPdf(annInfo, 0, convertOutput);
                }

                // query the artpage
                using (Stream st = GetImageArt(annInfo.EntityID, annInfo.PageNumber))
                {
                    // A null stream means the page has no ICS annotation, and the page is saved
                    // without burn-in. The using statement accepts the null and simply skips
                    // disposal.
                    if (st != null)
                    {
                        // The blob is read as an ART page directly. The EHR path instead strips a
                        // header and converts legacy marks first.
                        ImGearARTPage iGearARTPage = ImGearART.LoadPage(st, 0);
                        ImGearPage img = ImGearART.BurnIn(iGearPage, iGearARTPage, ImGearARTBurnInOptions.ImGearARTBurnInOptionsFitToWindow, null);
                        iGearPage = img;
                    }
                }

                ImGearSaveOptions saveOpt = new ImGearSaveOptions();
                saveOpt.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeNeverConvert;
                string outputFile;
                try
                {
                    string tempFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                    if (!Directory.Exists(tempFileDir))
                        Directory.CreateDirectory(tempFileDir);

                    outputFile = Path.Combine(tempFileDir, Guid.NewGuid().ToString());
                }
                catch (Exception ex)
                {
                    throw new IOException(ex.Message);
                }

                FileStream fs = new FileStream(outputFile, FileMode.CreateNew, FileAccess.Write);
                // The finally block disposes the stream even when an unsupported format throws. In
                // that case an empty file remains at outputFile.
                try
                {
                    switch (annInfo.OutputFileFormat)
                    {
                        case FileFormat.Tiff:
                            ImGearFileFormats.SavePage(iGearPage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingTIFFCMW, saveOpt);
                            break;

                        case FileFormat.Jpeg:
                            ImGearFileFormats.SavePage(iGearPage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPEG, saveOpt);
                            break;

                        case FileFormat.Pdf:
                            ImGearFileFormats.SavePage(iGearPage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingPDF, saveOpt);
                            break;

                        case FileFormat.Jp2:
                            ImGearFileFormats.SavePage(iGearPage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJP2, saveOpt);
                            break;

                        case FileFormat.Jpx:
                            ImGearFileFormats.SavePage(iGearPage, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPXC, saveOpt);
                            break;

                        default:
                            throw new ApplicationException("Unsupported image format specified" + annInfo.OutputFileFormat);
                    }
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }

                convertOutput.OutputFormat = annInfo.OutputFileFormat;
                convertOutput.OutputFilePath = outputFile;

                // Get the Page Count
                using (ECLPatientDataAccess dataAccess = new ECLPatientDataAccess())
                {
                    // TotalPages becomes the page count the database records for the entity,
                    // replacing the value ConvertPdf set.
                    convertOutput.TotalPages = dataAccess.GetPageCount(annInfo.EntityID);
                }

                return convertOutput;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads page pageNum of a PDF input as a raster page, and page 0 of any other input, and
        /// sets TotalPages on the stream-output contract. This overload and the ConversionOutput
        /// overload below differ only in the type that receives TotalPages, so a change to one
        /// usually has to be repeated in the other.
        /// </summary>
        private ImGearPage ConvertPdf(EHRDocumentPageConversionInfo convertInfo, int pageNum, EclConversionStreamOutput eclConversionOutput)
        {
            ImGearPage returnedPage = null;

            // The lock string is the same for every call within one application domain, so this
            // log line identifies the lock instance that serializes Initialize and Terminate.
            Logger.Info(string.Format("ConvertPDF({0})", PdfInitializeLock));

            if (convertInfo.InputFileFormat == FileFormat.Pdf)
            {
                Logger.Info("We are PDF");

                try
                {
                    // serialize the initialize and terminate for PDF as it is not multithreaded
                    lock (PdfInitializeLock)
                    {
                        // Initialize is given the assembly folder, as InitFormats does when it
                        // creates the PDF filter.
                        ImGearPDF.Initialize(IGFilePath);
                    }

                    Logger.Info("Getting Count");
                    // get page count
                    eclConversionOutput.TotalPages = ImGearFileFormats.GetPageCount(convertInfo.InputFileStream);

                    // The page loaded next is cast to ImGearPDFPage. A page of another type makes
                    // the cast throw InvalidCastException, which the catch below logs and
                    // rethrows.
                    Logger.Info("Loading Page");
                    // load the page
                    ImGearPDFPage imagePage = (ImGearPDFPage)ImGearFileFormats.LoadPage(convertInfo.InputFileStream, pageNum);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream();
                    using (stream)
                    {
                        // convert to Jpeg
                        ImGearSaveOptions imagingOptions = new ImGearSaveOptions();
                        imagingOptions.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeNeverConvert;

                        // Saving as JPEG and loading the result back yields a raster page that is
                        // separate from the PDF page disposed below. The Position reset comes
                        // first because after the save the stream is at its end, and LoadPage
                        // would otherwise read nothing.
                        ImGearFileFormats.SavePage(imagePage, stream, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPEG, imagingOptions);
                        stream.Position = 0;
                        returnedPage = ImGearFileFormats.LoadPage(stream, 0);
                    }

                    Logger.Info("Disposing Page");
                    imagePage.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    throw;
                }
                finally
                {
                    try
                    {
                        lock (PdfInitializeLock)
                        {
                            // Terminate runs even when Initialize or the load failed. Its own
                            // failure is only logged, so it cannot replace the exception that is
                            // already propagating.
                            ImGearPDF.Terminate();
                        }
                    }
                    catch (Exception ex1)
                    {
                        Logger.Error("PDF Terminate Failed! " + ex1.Message);
                    }
                }
            }
            else
            {
                // Non-PDF input always yields its first page and needs no PDF initialization or
                // termination.
                Logger.Info("We are NOT PDF");

                Logger.Info("Getting Count");
                // get page count
                eclConversionOutput.TotalPages = ImGearFileFormats.GetPageCount(convertInfo.InputFileStream);

                Logger.Info("Loading Page");
                // load the page
                returnedPage = ImGearFileFormats.LoadPage(convertInfo.InputFileStream, 0);
            }

            Logger.Info("ConvertPDF we're out!");

            return returnedPage;
        }

        /// <summary>
        /// Same steps as the overload above, but TotalPages is written to a ConversionOutput.
        /// ApplyEHRAnnotation and ApplyICSAnnotation both call this overload.
        /// </summary>
        private ImGearPage ConvertPdf(EHRDocumentPageConversionInfo convertInfo, int pageNum, ConversionOutput eclConversionOutput)
        {
            ImGearPage returnedPage = null;

            Logger.Info(string.Format("ConvertPDF({0})", PdfInitializeLock));

            if (convertInfo.InputFileFormat == FileFormat.Pdf)
            {
                Logger.Info("We are PDF");

                try
                {
                    // serialize the initialize and terminate for PDF as it is not multithreaded
                    lock (PdfInitializeLock)
                    {
                        ImGearPDF.Initialize(IGFilePath);
                    }

                    Logger.Info("Getting Count");
                    // get page count
                    eclConversionOutput.TotalPages = ImGearFileFormats.GetPageCount(convertInfo.InputFileStream);

                    Logger.Info("Loading Page");
                    // load the page
                    ImGearPDFPage imagePage = (ImGearPDFPage)ImGearFileFormats.LoadPage(convertInfo.InputFileStream, pageNum);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream();
                    using (stream)
                    {
                        // convert to Jpeg
                        ImGearSaveOptions imagingOptions = new ImGearSaveOptions();
                        imagingOptions.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeNeverConvert;

                        ImGearFileFormats.SavePage(imagePage, stream, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJPEG, imagingOptions);
                        stream.Position = 0;
                        // The stream is rewound on the line above so LoadPage reads the JPEG from
                        // its first byte.
                        returnedPage = ImGearFileFormats.LoadPage(stream, 0);
                    }

                    Logger.Info("Disposing Page");
                    imagePage.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    throw;
                }
                finally
                {
                    try
                    {
                        lock (PdfInitializeLock)
                        {
                            ImGearPDF.Terminate();
                        }
                    }
                    catch (Exception ex1)
                    {
                        Logger.Error("PDF Terminate Failed! " + ex1.Message);
                    }
                }
            }
            else
            {
                Logger.Info("We are NOT PDF");

                Logger.Info("Getting Count");
                // get page count
                eclConversionOutput.TotalPages = ImGearFileFormats.GetPageCount(convertInfo.InputFileStream);

                Logger.Info("Loading Page");
                // load the page
                returnedPage = ImGearFileFormats.LoadPage(convertInfo.InputFileStream, 0);
            }

            Logger.Info("ConvertPDF we're out!");

            return returnedPage;
        }

        /// <summary>
        /// Renders one page of a word-processing document to an in-memory JPEG with TX Text
        /// Control. The input is first copied to a temp file, and HED input is then converted to
        /// RTF by the HED helper. The resulting file is loaded according to its declared type and
        /// paginated, and the requested page is drawn into OutputStream. Errors while loading or
        /// rendering are logged and not rethrown, so the caller may receive TotalPages 0 and a null
        /// or empty OutputStream; the file that was read is always deleted.
        /// </summary>
        public EclConversionStreamOutput ConvertDocumentPageToImage(EHRDocumentPageConversionInfo convertInfo, int iPageNumber = 0)
        {
            Logger.Trace(String.Format("Convert Doc Page To Image - Begin (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

            String tempfile;
            try
            {
                Logger.Trace(String.Format("Convert Doc Page To Image - Creating Temp File (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                // CreateTempFile copies from the stream's current position, so a stream that has
                // already been read to its end produces an empty file.
                tempfile = CreateTempFile(convertInfo.InputFileStream);

                if (!File.Exists(tempfile))
                {
                    throw new Exception(String.Format("Convert Doc Page To Image - Failed to create temp file, it's missing! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Convert Doc Page To Image - Failed to create temp file! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
                Logger.Error(ex.ToString());
                throw;
            }

            // HED input is converted by the helper process. After a successful call the code
            // deletes the input copy and switches to the same path with .RTF appended, so
            // ConvertImage has to leave its RTF output at that path.
            if (convertInfo.InputFileFormat == FileFormat.Hed)
            {
                Logger.Trace(String.Format("Convert Doc Page To Image - Converting HED to RTF (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                bool needsRecreate = true;
                // CreateProcessor holds no state. Each loop pass calls StartHighEditConvertor,
                // which returns at once when the helper is already running.
                CreateProcessor newProcess = new CreateProcessor();

                BasicHttpBinding binding = new BasicHttpBinding();
                EndpointAddress endPoint = new EndpointAddress(HEURL);

                ChannelFactory<IHighEditConversion> channelFactory =
                    new ChannelFactory<IHighEditConversion>(binding, endPoint);
                IHighEditConversion client = null;

                // CreateChannel builds a proxy without connecting, so an unreachable helper shows
                // up only as a CommunicationException from ConvertImage inside the loop.
                try
                {
                    client = channelFactory.CreateChannel();
                }
                catch
                {
                    // If CreateChannel throws, client is still null here, so nothing is aborted
                    // and the null check below reports the failure.
                    if (client != null)
                        ((ICommunicationObject)client).Abort();
                }

                if (client == null)
                    throw new CommunicationException("Could not create communications channel to HED conversion tool.");

                // The retry deadline is 10 seconds from now. There is no pause between passes, so
                // a helper that keeps refusing connections is retried as fast as calls fail.
                DateTime ClientTimeout = DateTime.Now;
                ClientTimeout = ClientTimeout.AddMilliseconds(10000);
                bool convertSuccessed = false;
                // Each pass makes sure the helper is running, then asks it to convert. The loop
                // ends after a successful call that leaves a non-empty file, or when the deadline
                // passes. A CommunicationException only schedules another pass, while any other
                // exception leaves the method. Example: if the helper takes three seconds to start
                // listening, the early passes fail with CommunicationException and a later pass
                // succeeds well inside the 10 seconds.
                while (needsRecreate == true && DateTime.Now < ClientTimeout)
                {

                    newProcess.StartHighEditConvertor();

                    try
                    {
                        convertSuccessed = client.ConvertImage(tempfile);
                        FileInfo convertedFileInfo = new FileInfo(tempfile);
                        // Verify that the file is not zero size
                        // Send back true need recreate as the file size is zero
                        if (convertedFileInfo.Length == 0)
                        {
                            // The length checked is that of the file at tempfile, the copied
                            // input. An empty file is retried until the deadline, and because
                            // convertSuccessed was already set by then, the code below treats that
                            // outcome as a success.
                            Logger.Trace(tempfile + " zero length");
                            needsRecreate = true;
                            continue;
                        }
                        if (convertSuccessed == true)
                            needsRecreate = false;

                    }
                    catch (CommunicationException e)
                    {
                        // The helper may have exited or may not be listening yet; the next pass
                        // starts it again if its process is gone.
                        needsRecreate = true;
                    }
                }
                if (client != null)
                    ((ICommunicationObject)client).Close();
                if (convertSuccessed == false)
                {
                    Logger.Error(String.Format("Convert Doc Page To Image - Converting HED to RTF failed! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                    throw new ApplicationException(String.Format("Convert Doc Page To Image - Converting HED to RTF failed! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
                }
                else
                {
                    Logger.Trace(String.Format("Convert Doc Page To Image - Converting HED to RTF Successful (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                    try
                    {
                        // The input copy is deleted here because tempfile is switched to the RTF
                        // path next, and only that path is removed by the finally block further
                        // down.
                        if (File.Exists(tempfile)) File.Delete(tempfile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unable to delete temp file. " + ex.Message);
                        Logger.Error(ex.ToString());
                    }

                    // Example: TempFiles/<guid> becomes TempFiles/<guid>.RTF.
                    tempfile += ".RTF";
                }
            }

            EclConversionStreamOutput convertOutput = new EclConversionStreamOutput();

            try
            {

                Logger.Trace(String.Format("Convert Doc Page To Image - TxText Saving Page as JPG (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                using (FileStream fs = new FileStream(tempfile, FileMode.Open, FileAccess.Read))
                {
                    using (ServerTextControl tx = new ServerTextControl())
                    {
                        // Create is serialized across threads by TxTextLock. The control itself
                        // belongs to this call and is disposed by the using block.
                        lock (TxTextLock)
                            tx.Create();

                        // The load type follows the declared InputFileFormat, not the file
                        // content, and HED is loaded as RTF because it was converted above. Tiff,
                        // and any format without a case, loads nothing into the control.
                        switch (convertInfo.InputFileFormat)
                        {
                            case FileFormat.Rtf:
                                tx.Load(fs, StreamType.RichTextFormat);

                                break;
                            case FileFormat.Hed:
                                tx.Load(fs, StreamType.RichTextFormat);

                                //Setting some boundary sizes accepted by TXText
                                tx.PageMargins.Top = 25;
                                tx.PageMargins.Bottom = 25;
                                tx.PageMargins.Left = 25;
                                tx.PageMargins.Right = 25;
                                // The width of 850, height of 1100 and margins of 25 apply only to
                                // HED documents, after loading, so they decide the pagination
                                // counted below.
                                tx.PageSize.Height = 1100;
                                tx.PageSize.Width = 850;
                                break;
                            case FileFormat.Doc:
                                tx.Load(fs, StreamType.MSWord);

                                break;
                            case FileFormat.DocX:
                                tx.Load(fs, StreamType.WordprocessingML);

                                break;
                            case FileFormat.Text:
                                tx.Load(fs, StreamType.InternalFormat);
                                break;
                            case FileFormat.Tiff:
                                break;
                        }

                        // The page count reflects the control's own layout after loading, not any
                        // count stored in the document.
                        convertOutput.TotalPages = tx.GetPages().Count;

                        convertOutput.OutputStream = new MemoryStream();

                        //if the page to be converted exists
                        if (tx.GetPages().Count >= convertInfo.PageNumber)
                        {
                            // The guard lets PageNumber go up to the page count. When it is
                            // larger, for example 5 on a three-page document, no image is drawn
                            // and OutputStream stays empty while TotalPages is still 3.
                            using (Bitmap bmp = tx.GetPages()[convertInfo.PageNumber].GetImage(100, Page.PageContent.All))
                            {
                                bmp.Save(convertOutput.OutputStream, ImageFormat.Jpeg);
                                // The stream is rewound so the caller reads the JPEG from its
                                // start.
                                convertOutput.OutputStream.Position = 0;
                            }
                        }
                    }

                    fs.Close();
                }

                Logger.Trace(String.Format("Convert Doc Page To Image - TxText Converted page to JPG successfuly (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
            }
            catch (Exception ex)
            {
                // The catch does not rethrow, so a load or render failure reaches the caller only
                // as missing output; the details are in the log.
                Logger.Error(String.Format("Convert Doc Page To Image - TxText Exception while converting page to JPG (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
                Logger.Error(ex.ToString());
            }
            finally
            {
                try
                {
                    // tempfile is the RTF output for HED input and the input copy otherwise, so
                    // this removes whichever file was read.
                    if (File.Exists(tempfile))
                        File.Delete(tempfile);
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Convert Doc Page To Image - Exception in Finalizer (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                    Logger.Error(ex.ToString());
                }

            }

            Logger.Trace(String.Format("Convert Doc Page To Image - Conversion Successful (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

            return convertOutput;
        }


        /// <summary>
        /// Renders one page to a JPEG file rather than a stream. GetTempFilePath copies the input
        /// to a temp file, HED is converted to RTF as in the stream overload, and the page image is
        /// written to the read file's path with .jpg appended. When the declared type fails to
        /// load, LoadControl tries the other types. Margins and page size are reset to the
        /// control's defaults before pagination, and, unlike the stream overload, errors are logged
        /// and rethrown.
        /// </summary>
        public EHRDocumentPageOutput ConvertDocumentPageToImage(EHRDocumentPageConversionInfo convertInfo)
        {
            // GetTempFilePath already throws when the copy is missing, so the check below repeats
            // it only to log the repository details.
            string tempfile = GetTempFilePath(convertInfo);
            try
            {
                if (!File.Exists(tempfile))
                {
                    throw new Exception(String.Format("Convert Doc Page To Image - Failed to create temp file, it's missing! - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Convert Doc Page To Image - Failed to create temp file! - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber));
                Logger.Error(ex.ToString());
                throw;
            }

            if (convertInfo.InputFileFormat == FileFormat.Hed)
            {
                Logger.Trace(String.Format("Convert Doc Page To Image - Converting HED to RTF (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                bool needsRecreate = true;
                CreateProcessor newProcess = new CreateProcessor();

                BasicHttpBinding binding = new BasicHttpBinding();
                EndpointAddress endPoint = new EndpointAddress(HEURL);

                ChannelFactory<IHighEditConversion> channelFactory =
                    new ChannelFactory<IHighEditConversion>(binding, endPoint);
                IHighEditConversion client = null;

                try
                {
                    client = channelFactory.CreateChannel();
                }
                catch
                {
                    if (client != null)
                        ((ICommunicationObject)client).Abort();
                }

                if (client == null)
                    throw new CommunicationException("Could not create communications channel to HED conversion tool.");

                DateTime ClientTimeout = DateTime.Now;
                ClientTimeout = ClientTimeout.AddMilliseconds(10000);
                bool convertSuccessed = false;
                while (needsRecreate == true && DateTime.Now < ClientTimeout)
                {

                    newProcess.StartHighEditConvertor();

                    try
                    {
                        convertSuccessed = client.ConvertImage(tempfile);
                        FileInfo convertedFileInfo = new FileInfo(tempfile);
                        // Verify that the file is not zero size
                        // Send back true need recreate as the file size is zero
                        if (convertedFileInfo.Length == 0)
                        {
                            Logger.Trace(tempfile + " zero length");
                            needsRecreate = true;
                            continue;
                        }
                        if (convertSuccessed == true)
                            needsRecreate = false;

                    }
                    catch (CommunicationException e)
                    {
                        needsRecreate = true;
                    }
                }
                if (client != null)
                    ((ICommunicationObject)client).Close();
                if (convertSuccessed == false)
                {
                    Logger.Error(String.Format("Convert Doc Page To Image - Converting HED to RTF failed! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                    throw new ApplicationException(String.Format("Convert Doc Page To Image - Converting HED to RTF failed! (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));
                }
                else
                {
                    Logger.Trace(String.Format("Convert Doc Page To Image - Converting HED to RTF Successful (Thread Id: {3}) - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber, Thread.CurrentThread.ManagedThreadId));

                    try
                    {
                        if (File.Exists(tempfile)) File.Delete(tempfile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unable to delete temp file. " + ex.Message);
                        Logger.Error(ex.ToString());
                    }

                    tempfile += ".RTF";
                }
            }

            // Example: for HED input the image goes to TempFiles/<guid>.RTF.jpg, and for other
            // input to TempFiles/<guid>.jpg.
            string outputfile = tempfile + ".jpg";

            EHRDocumentPageOutput convertOutput = new EHRDocumentPageOutput();
            // OutputTempFilePath names the file that is read and then deleted in the finally block
            // below. OutputFilePath is the JPEG, which is left for the caller.
            convertOutput.OutputTempFilePath = tempfile;
            convertOutput.OutputFilePath = outputfile;

            try
            {

                using (FileStream fs = new FileStream(tempfile, FileMode.Open, FileAccess.Read))
                {
                    using (ServerTextControl tx = new ServerTextControl())
                    {
                        lock (TxTextLock)
                            tx.Create();

                        // Default setting inorder to proceed more aggressively
                        bool isLoadSuccess = true;
                        // Any exception from the typed load hands the stream to LoadControl, which
                        // rewinds it and tries each stream type in turn.
                        try
                        {
                            switch (convertInfo.InputFileFormat)
                            {
                                case FileFormat.Rtf:
                                    tx.Load(fs, StreamType.RichTextFormat);

                                    break;
                                case FileFormat.Hed:
                                    tx.Load(fs, StreamType.RichTextFormat);

                                    break;
                                case FileFormat.Doc:
                                    tx.Load(fs, StreamType.MSWord);

                                    break;
                                case FileFormat.DocX:
                                    tx.Load(fs, StreamType.WordprocessingML);

                                    break;
                                case FileFormat.Text:
                                    tx.Load(fs, StreamType.InternalFormat);
                                    break;
                                case FileFormat.Tiff:
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            isLoadSuccess = LoadControl(tx, fs);
                        }
                        // A failed fallback throws, and the catch below logs it and passes it on
                        // to the caller.
                        if (!isLoadSuccess)
                        {
                            throw new Exception("Unable to convert image with txtextcontrol");
                        }
                        //Trying now to change the dimensions and try again.
                        Logger.Trace("Fixing page/margin sizes in TXText Control - BEGIN");
                        // Fresh PageMargins and PageSize objects replace whatever the loaded
                        // document specified, for every input type, before the page count is
                        // taken.
                        tx.PageMargins = new PageMargins();
                        tx.PageSize = new PageSize();
                        Logger.Trace("Fixing page/margin sizes in TXText Control - END");


                        // The count is taken after the layout reset, so TotalPages reflects the
                        // default page size rather than the document's own.
                        int pages = tx.GetPages().Count;

                        convertOutput.TotalPages = pages;


                        //if the page to be converted exists
                        if (pages >= convertInfo.PageNumber)
                        {
                            // As in the stream overload, PageNumber may equal the page count. A
                            // larger value writes no JPEG, while TotalPages is still returned and
                            // OutputFilePath names a file that was never created.
                            using (Bitmap bmp = tx.GetPages()[convertInfo.PageNumber].GetImage(100, Page.PageContent.All))
                            {
                                // Saving by path creates the .jpg file, or overwrites it if it
                                // exists.
                                bmp.Save(outputfile, ImageFormat.Jpeg);
                            }
                        }
                    }

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Convert Doc Page To Image - TxText Exception while converting page to JPG - Repository: {0}, Id: {1}, PageNum: {2}",
                    "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber));
                Logger.Error(ex.ToString());
                throw;
            }
            finally
            {
                try
                {
                    if (File.Exists(tempfile))
                        File.Delete(tempfile);
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Convert Doc Page To Image - Exception in Finalizer - Repository: {0}, Id: {1}, PageNum: {2}",
                        "EHRDocument", convertInfo.EntityID, convertInfo.PageNumber));
                    Logger.Error(ex.ToString());
                }

            }


            return convertOutput;
        }

        /// <summary>
        /// Tries each known stream type in order on the same file stream and reports whether any
        /// load succeeded. The list loads RTF twice, for the Rtf and Hed entries, then MSWord,
        /// WordprocessingML and the control's internal format. Example: a binary .doc file fails
        /// both RTF attempts, the MSWord attempt succeeds, and the method returns true after three
        /// tries; if all five fail it returns false.
        /// </summary>
        private bool LoadControl(ServerTextControl control, FileStream fs)
        {
            bool isLoadSuccess = false;
            string[] extensions = { "Rtf", "Hed", "Doc", "DocX", "Asc" };

            //Spin through known extensions to find a match
            //if we hit rtf, and rtf fails, we move onto Hed and so on and so forth
            //until we exhaust all combinations
            fs.Position = 0;
            foreach (var extension in extensions)
            {
                try
                {
                    switch (extension)
                    {
                        case "Rtf":
                            control.Load(fs, StreamType.RichTextFormat);
                            break;
                        case "Hed":
                            control.Load(fs, StreamType.RichTextFormat);
                            break;
                        case "Doc":
                            control.Load(fs, StreamType.MSWord);
                            break;
                        case "DocX":
                            control.Load(fs, StreamType.WordprocessingML);
                            break;
                        case "Asc":
                            control.Load(fs, StreamType.InternalFormat);
                            break;
                        default:
                            break;
                    }
                    //At this point, we have found a match so this is it.
                    isLoadSuccess = true;
                }
                catch (Exception ex)
                {
                    //At this point, we need to reset file reader position to where it was
                    isLoadSuccess = false;
                    // Rewinding makes the next attempt start at the first byte, since a failed
                    // load may have read part of the stream.
                    fs.Position = 0;
                    continue;
                }

                //As long as we haven't hit an exception, we match this extension, and it is loaded properly, we are good to go
                break;

            }
            
            return isLoadSuccess;
        }

        /// <summary>
        /// Returns a document's bytes in OutputStream, converting HED to RTF through the HED helper
        /// first. TX Text Control loads the file only to set TotalPages; the bytes copied out are
        /// those of the file that was read. So Doc, DocX, RTF and text inputs come back unchanged,
        /// and only HED input comes back as RTF. Failures while loading or copying are logged and
        /// not rethrown, and the file that was read is always deleted.
        /// </summary>
        public EclConversionStreamOutput ConvertDocumentPageToRTF(EHRDocumentPageConversionInfo convertInfo)
        {
            String tempfile;
            try
            {
                tempfile = CreateTempFile(convertInfo.InputFileStream);

                if (!File.Exists(tempfile))
                {
                    Logger.Error("The temp file " + tempfile + " is missing");
                    throw new ApplicationException("The temp file " + tempfile + " is missing");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                throw;
            }

            // Uses the same helper loop as ConvertDocumentPageToImage, but without the zero-length
            // check, so a true result from ConvertImage ends the loop at once.
            if (convertInfo.InputFileFormat == FileFormat.Hed)
            {
                bool needsRecreate = true;
                CreateProcessor newProcess = new CreateProcessor();

                BasicHttpBinding binding = new BasicHttpBinding();
                EndpointAddress endPoint = new EndpointAddress(HEURL);

                ChannelFactory<IHighEditConversion> channelFactory =
                    new ChannelFactory<IHighEditConversion>(binding, endPoint);
                IHighEditConversion client = null;

                try
                {
                    client = channelFactory.CreateChannel();
                }
                catch
                {
                    if (client != null)
                        ((ICommunicationObject)client).Abort();
                }

                if (client == null)
                    throw new CommunicationException("Could not create communications channel to HED conversion tool.");

                DateTime ClientTimeout = DateTime.Now;
                ClientTimeout = ClientTimeout.AddMilliseconds(10000);
                bool convertSuccessed = false;
                while (needsRecreate == true && DateTime.Now < ClientTimeout)
                {
                    newProcess.StartHighEditConvertor();

                    try
                    {
                        convertSuccessed = client.ConvertImage(tempfile);
                        if (convertSuccessed == true)
                            needsRecreate = false;
                    }
                    catch (CommunicationException e)
                    {
                        needsRecreate = true;
                    }
                }
                if (client != null)
                    ((ICommunicationObject)client).Close();
                if (convertSuccessed == false)
                {
                    Logger.Trace("Failed to convert HED file " + tempfile + " to RTF");
                    throw new ApplicationException("Failed to convert HED to RTF");
                }
                else
                {
                    try
                    {
                        if (File.Exists(tempfile)) File.Delete(tempfile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unable to delete temp file. " + ex.Message);
                        Logger.Error(ex.ToString());
                    }

                    tempfile += ".RTF";
                }
            }

            EclConversionStreamOutput convertOutput = new EclConversionStreamOutput();

            try
            {
                // tempfile is the RTF output for HED input and the input copy otherwise.
                using (FileStream fs = new FileStream(tempfile, FileMode.Open, FileAccess.Read))
                {
                    using (ServerTextControl tx = new ServerTextControl())
                    {
                        lock (TxTextLock)
                            tx.Create();

                        switch (convertInfo.InputFileFormat)
                        {
                            case FileFormat.Rtf:
                                tx.Load(fs, StreamType.RichTextFormat);

                                break;
                            case FileFormat.Hed:
                                tx.Load(fs, StreamType.RichTextFormat);

                                break;
                            case FileFormat.Doc:
                                tx.Load(fs, StreamType.MSWord);

                                break;
                            case FileFormat.DocX:
                                tx.Load(fs, StreamType.WordprocessingML);

                                break;
                            case FileFormat.Text:
                                tx.Load(fs, StreamType.InternalFormat);

                                break;
                            case FileFormat.Tiff:
                                break;
                        }

                        convertOutput.TotalPages = tx.GetPages().Count;

                        convertOutput.OutputStream = new MemoryStream();

                        // Loading moved the stream's position, so it is rewound before the whole
                        // file is copied.
                        fs.Position = 0;
                        fs.CopyTo(convertOutput.OutputStream);

                        // The output stream is rewound so the caller reads from the first byte.
                        convertOutput.OutputStream.Position = 0;
                    }

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
            finally
            {
                try
                {
                    if (File.Exists(tempfile))
                        File.Delete(tempfile);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }

            }

            return convertOutput;

        }

        /// <summary>
        /// Only copies the input to a temp file and returns its path in OutputTempFilePath. No
        /// conversion happens, TotalPages and OutputFilePath are left unset, and nothing here
        /// deletes the file.
        /// </summary>
        public EHRDocumentPageOutput ConvertDocumentForFaxing(EHRDocumentPageConversionInfo convertInfo)
        {
            string tempfile = GetTempFilePath(convertInfo);
            EHRDocumentPageOutput convertOutput = new EHRDocumentPageOutput();
            convertOutput.OutputTempFilePath = tempfile;
            return convertOutput;
        }

        /// <summary>
        /// Copies the input stream into a new GUID-named file under TempFiles and returns its path.
        /// It throws ApplicationException when the file does not exist afterwards; copy failures
        /// arrive as FaultException from CreateTempFile.
        /// </summary>
        public string GetTempFilePath(EHRDocumentPageConversionInfo convertInfo)
        {
            Logger.Trace("ConvertDocumentPageToImage using Aspose: Format = " + convertInfo.InputFileFormat);
            string tempfile = CreateTempFile(convertInfo.InputFileStream);

            if (!File.Exists(tempfile))
            {
                Logger.Error("The temp file " + tempfile + " is missing");
                throw new ApplicationException("The temp file " + tempfile + " is missing");
            }

            return tempfile;
        }

        /// <summary>
        /// GetThumbnailImage requires an abort delegate, and returning false means this one never
        /// asks it to abort.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Scales the image bytes to a thumbnail of exactly width by height, 128 by 128 by default,
        /// so the aspect ratio is not kept. The thumbnail is returned as a JPEG data URI string.
        /// Failures, such as bytes that GDI+ cannot read as an image, are logged and rethrown as
        /// FaultException.
        /// </summary>
        public string GetDocumentThumbnail(byte[] image, int width = 128, int height = 128)
        {
            System.Drawing.Image.GetThumbnailImageAbort myCallback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
            try
            {
                using (MemoryStream ms = new MemoryStream(image))
                {
                    using (Bitmap b = new Bitmap(ms))
                    {
                        System.Drawing.Image myThumbnail = b.GetThumbnailImage(width, height, myCallback, IntPtr.Zero);

                        using (MemoryStream outStream = new MemoryStream())
                        {
                            myThumbnail.Save(outStream, ImageFormat.Jpeg);
                            // Example result: data:image/jpg;base64, followed by the Base64 text
                            // of the JPEG bytes.
                            return String.Format("data:image/jpg;base64,{0}", Convert.ToBase64String(outStream.ToArray()));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Failed to create image thumbnail {0}", e.Message));
                throw new FaultException(e.ToString());
            }
        }

        /// <summary>
        /// Applies the ImageGear solution name, four-part solution key and OEM key from the
        /// assembly resources. The trial branch never runs because trial is a constant false. Each
        /// key part is parsed as an unsigned 32-bit value and widened to long, so a resource that
        /// is not a number in that range throws, and the exception is rethrown as FaultException.
        /// </summary>
        public static void SetIGLicense()
        {
            try
            {
                bool trial = false;
                if (trial)
                {
                    //Instead of the using the solution name, solution key pair, just set the trial license
                    if (IntPtr.Size == 8)
                        ImageGear.Core.ImGearLicense.SetSolutionName("AccuSoft 5-41-20");
                    else
                        ImageGear.Core.ImGearLicense.SetSolutionName("AccuSoft 5-40-20");
                }
                else
                {
                    //Set the license, else IG will not run. We will still see the interface
                    ImageGear.Core.ImGearLicense.SetSolutionName(Resources.SolutionName);
                    ImageGear.Core.ImGearLicense.SetSolutionKey((long)Convert.ToUInt32(Resources.Key1), (long)Convert.ToUInt32(Resources.Key2), (long)Convert.ToUInt32(Resources.Key3), (long)Convert.ToUInt32(Resources.Key4));
                    ImageGear.Core.ImGearLicense.SetOEMLicenseKey(Resources.OEMLicenseKey);
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Failed to create image thumbnail {0}", e.Message));
                throw new FaultException(e.ToString());
            }
        }

        /// <summary>
        /// Prepares ImageGear for conversions. It registers the camera raw, common and advanced
        /// format filters, adds the PDF, JPEG 2000 and JPX filters and the custom annotation marks
        /// when the PDF filter is absent, and initializes PDF support. An ImGearException reporting
        /// a license already set is ignored; any other ImGearException is logged and rethrown as
        /// FaultException, and other exception types pass through unchanged.
        /// </summary>
        public static void InitFormats()
        {
            // This local shadows the instance field of the same name, which the static method
            // cannot reach; both hold the executing assembly's folder.
            string IGFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                // Create the file path if it doesn't exist already
                if (!Directory.Exists(IGFilePath))
                    Directory.CreateDirectory(IGFilePath);

                //Initialize the ImageGear imaging framework (IPF)
                //Part of any IG Application that also uses in IPF
                ImGearCameraRawFormats.Initialize();

                ImGearCommonFormats.Initialize();

                ImGearAdvancedFormats.Initialize();

                // The PDF filter's presence marks an earlier completed registration, so the
                // inserts and mark registrations below run only while it is absent.
                if (!ImGearFileFormats.Filters.Contains(ImGearFormats.ImGearFormatPDF))
                {
                    // Each Insert(0) pushes the earlier entries down. After these three lines the
                    // list begins with JPX, then JP2, then PDF, ahead of the filters registered
                    // above.
                    ImGearFileFormats.Filters.Insert(0, ImGearPDF.CreatePDFFormat(IGFilePath));
                    ImGearFileFormats.Filters.Insert(0, ImageGear.Formats.JPEG2K.ImGearJPEG2K.CreateJP2Format(IGFilePath));
                    ImGearFileFormats.Filters.Insert(0, ImageGear.Formats.JPEG2K.ImGearJPEG2K.CreateJPXFormat(IGFilePath));

                    // Only the AirbrushMark edit controller is checked. When it is missing, both
                    // the Airbrush and Nic marks are registered with their edit controller,
                    // drawing controller and mark type; these are the mark types that
                    // AdjustAnnotationData adds to ART pages.
                    ImGearARTFormsMarkController customController = ImGearARTFormsMarkController.GetCustomController("AirbrushMark");
                    if (customController == null)
                    {
                        //Register our custom mark controllers.
                        ImGearARTFormsMarkController.RegisterCustomController("AirbrushMark", new AirbrushMarkEditController());

                        ImGearARTCustomDrawingController.RegisterCustomController("AirbrushMark", new AirbrushMarkController());

                        ImGearARTCustomController.RegisterCustomMark("AirbrushMark", typeof(AirbrushMark));

                        ImGearARTFormsMarkController.RegisterCustomController("NicMark", new NicMarkEditController());
                        ImGearARTCustomDrawingController.RegisterCustomController("NicMark", new NicMarkController());
                        ImGearARTCustomController.RegisterCustomMark("NicMark", typeof(NicMark));
                    }
                }

                // This runs on every call, outside the one-time block, and without the folder path
                // that ConvertPdf passes.
                ImGearPDF.Initialize();
            }
            catch (ImGearException igE)
            {
                if (igE.ErrorCode != ImGearErrorCodes.IMG_ERR_LICENSE_ALREADY_SET)  // This is getting thrown even if you are using this only once
                {
                    Logger.Error(igE.ToString());
                    throw new FaultException(igE.ToString());
                }
            }
        }

        /// <summary>
        /// Converts a document to PDF with Aspose.Words. The input is copied to a temp file, and
        /// HED input is first turned into RTF by the HED helper. The document is then loaded with
        /// format detection, DocProperty fields are frozen to text, invalid page setups are
        /// replaced, and the PDF is written beside the source with .PDF appended. The source file
        /// is deleted and the PDF path returned, while the PDF itself is left for the caller.
        /// </summary>
        private ConversionOutput ConvertUsingAspose(ConversionInfo cInfo)
        {
            Logger.Trace("Convert using Aspose: Format = " + cInfo.InputFormat);
            // Construct needed temp file paths
            string tempFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
            string pdfFontDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFFonts");
            // Example: TempFiles/<guid>, which becomes TempFiles/<guid>.RTF for HED input; the
            // output is that path with .PDF appended.
            string tempfile = Path.Combine(tempFileDir, Guid.NewGuid().ToString());

            try
            {
                // Always need to create these directories
                if (!Directory.Exists(tempFileDir))
                    Directory.CreateDirectory(tempFileDir);

                if (!Directory.Exists(pdfFontDir))
                    Directory.CreateDirectory(pdfFontDir);

                // Create temp file from incoming stream
                using (FileStream fs = new FileStream(tempfile, FileMode.CreateNew, FileAccess.Write))
                {
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    int count;
                    // Copies in 4096-byte chunks, starting at the stream's current position, until
                    // Read returns 0.
                    while ((count = cInfo.InputFileStream.Read(buffer, 0, bufferSize)) != 0)
                    {
                        fs.Write(buffer, 0, count);
                    }

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                throw new FaultException(ex.ToString());
            }

            //---- If File is HED then convert to RTF
            if (cInfo.InputFormat == FileFormat.Hed)
            {
                // Uses the same 10-second HED helper retry loop as the page conversions, without a
                // zero-length check.
                bool needsRecreate = true;
                CreateProcessor newProcess = new CreateProcessor();

                BasicHttpBinding binding = new BasicHttpBinding();
                EndpointAddress endPoint = new EndpointAddress(HEURL);

                ChannelFactory<IHighEditConversion> channelFactory =
                    new ChannelFactory<IHighEditConversion>(binding, endPoint);
                IHighEditConversion client = null;

                try
                {
                    client = channelFactory.CreateChannel();
                }
                catch
                {
                    if (client != null)
                        ((ICommunicationObject)client).Abort();
                }

                if (client == null)
                    throw new CommunicationException("Could not create communications channel to HED conversion tool.");

                DateTime ClientTimeout = DateTime.Now;
                ClientTimeout = ClientTimeout.AddMilliseconds(10000);
                bool convertSuccessed = false;
                while (needsRecreate == true && DateTime.Now < ClientTimeout)
                {
                    newProcess.StartHighEditConvertor();

                    try
                    {
                        convertSuccessed = client.ConvertImage(tempfile);
                        if (convertSuccessed == true)
                            needsRecreate = false;
                    }
                    catch (CommunicationException e)
                    {
                        needsRecreate = true;
                    }
                }
                if (client != null)
                    ((ICommunicationObject)client).Close();
                if (convertSuccessed == false)
                {
                    Logger.Trace("Failed to convert HED file " + tempfile + " to RTF");
                    throw new ApplicationException("Failed to convert HED to RTF");
                }
                // The input copy is removed before the method switches to the RTF path. Any
                // exception from File.Delete here leaves the method.
                File.Delete(tempfile);
                tempfile += ".RTF";
            }
            //---- End HED conversion

            // Set up aspose license
            Aspose.Words.License license = new Aspose.Words.License();
            // The license file is read from the application base directory on every call.
            license.SetLicense(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Words.lic"));

            // Load the document using Aspose            
            LoadOptions loadOptions = new LoadOptions();
            // Auto lets Aspose.Words detect the format from the content, so the RTF made from HED
            // and every other input load through the same call.
            loadOptions.LoadFormat = LoadFormat.Auto;
            Aspose.Words.Document wordDoc = new Aspose.Words.Document(tempfile, loadOptions);

            // Convert fields to static text (needed for HED)
            FieldsHelper.ConvertFieldsToStaticText(wordDoc, FieldType.FieldDocProperty);

            // Need to fix Aspose bug with zero page sizes
            FixPageSizes(wordDoc);

            // Save the document as PDF
            FileStream fsPdf = new FileStream(tempfile + ".PDF", FileMode.Create);
            wordDoc.Save(fsPdf, SaveFormat.Pdf);

            int pageCount = wordDoc.PageCount;
            // The source, or the RTF for HED input, is deleted once the PDF is written; the PDF
            // stream is disposed after that.
            File.Delete(tempfile);
            tempfile += ".PDF";
            fsPdf.Dispose();

            // Create output
            ConversionOutput convertOutput = new ConversionOutput();
            convertOutput.OutputFormat = FileFormat.Pdf;
            convertOutput.OutputFilePath = tempfile;

            return convertOutput;
        }

        /// <summary>
        /// Any section with a negative margin, width or height gets a full reset: margins of 18
        /// points on a 612 by 792 point page. At 72 points per inch that is a quarter-inch margin
        /// on an 8.5 by 11 inch page. A value of exactly zero does not trigger the reset, and
        /// sections with valid values are left as they are.
        /// </summary>
        private void FixPageSizes(Aspose.Words.Document wordDoc)
        {
            // Have to set page sizes to overcome Aspose bug
            foreach (Aspose.Words.Section section in wordDoc.Sections)
            {
                if (section.PageSetup.TopMargin < 0 ||
                    section.PageSetup.BottomMargin < 0 ||
                    section.PageSetup.LeftMargin < 0 ||
                    section.PageSetup.RightMargin < 0 ||
                    section.PageSetup.PageWidth < 0 ||
                    section.PageSetup.PageHeight < 0)
                {
                    section.PageSetup.TopMargin = 18;
                    section.PageSetup.BottomMargin = 18;
                    section.PageSetup.LeftMargin = 18;
                    section.PageSetup.RightMargin = 18;
                    section.PageSetup.PageHeight = 792;     // 11 inches
                    section.PageSetup.PageWidth = 612;  // 8.5 inches
                }
            }
        }

        /// <summary>
        /// Writes the stream, from its current position to its end, to a new GUID-named file under
        /// the base directory's TempFiles folder and returns the path, creating the folder if
        /// needed. The caller owns the file. Failures are logged and rethrown as FaultException
        /// holding the full exception text.
        /// </summary>
        private string CreateTempFile(Stream fileStream)
        {
            string tempFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
            string tempfile = Path.Combine(tempFileDir, Guid.NewGuid().ToString());

            try
            {
                if (!Directory.Exists(tempFileDir))
                    Directory.CreateDirectory(tempFileDir);

                // CreateNew refuses to open an existing name instead of overwriting it; the fresh
                // GUID name makes a clash unlikely.
                using (FileStream fs = new FileStream(tempfile, FileMode.CreateNew, FileAccess.Write))
                {
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    int count;
                    while ((count = fileStream.Read(buffer, 0, bufferSize)) != 0)
                    {
                        fs.Write(buffer, 0, count);
                    }

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CreateTempFile - failed to write temporary file '" + tempfile + "' for conversion, error:", ex.Message);
                throw new FaultException(ex.ToString());
            }

            return tempfile;
        }

        /// <summary>
        /// Converts a whole image or PDF document in process to PDF or JP2 with ImageGear and
        /// writes it to a GUID-named temp file. The ImGearPDF.Initialize call at the start is
        /// matched by a Terminate call in each catch block and before the normal return. Any other
        /// output format throws ApplicationException, which is rethrown as FaultException.
        /// </summary>
        private ConversionOutput ConvertUsingIG(ConversionInfo cInfo)
        {
            ImGearPDF.Initialize();

            string tempfile;
            ImGearDocument imageDoc;
            ImGearSaveOptions saveOpt;
            try
            {
                // Loads the input as a multi-page ImGearDocument so that SaveDocument below can
                // write the loaded pages.
                imageDoc = ImGearFileFormats.LoadDocument(cInfo.InputFileStream, 0, -1);
                saveOpt = new ImGearSaveOptions();
                saveOpt.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeNeverConvert;

                string tempFileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                if (!Directory.Exists(tempFileDir))
                    Directory.CreateDirectory(tempFileDir);

                tempfile = Path.Combine(tempFileDir, Guid.NewGuid().ToString());
            }
            catch (Exception ex)
            {
                ImGearPDF.Terminate();
                Logger.Error(ex.ToString());
                throw new FaultException(ex.ToString());
            }
            try
            {
                FileStream fs = new FileStream(tempfile, FileMode.CreateNew, FileAccess.Write);
                switch (cInfo.OutputFormat)
                {
                    case FileFormat.Pdf:
                        ImGearFileFormats.SaveDocument(imageDoc, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingPDF, saveOpt);
                        break;
                    case FileFormat.Jp2:
                        ImGearFileFormats.SaveDocument(imageDoc, fs, 0, ImGearSavingModes.ImGearSavingSingle, ImGearSavingFormats.ImGearSavingJP2, saveOpt);
                        break;
                    default:
                        throw new ApplicationException("Output file format not supported");
                }
                fs.Dispose();
            }
            catch (Exception ex)
            {
                ImGearPDF.Terminate();
                Logger.Error(ex.ToString());
                throw new FaultException(ex.ToString());
            }

            ConversionOutput convertOutput;
            convertOutput = new ConversionOutput();
            convertOutput.OutputFormat = cInfo.OutputFormat;
            // The temp file at OutputFilePath is left for the caller.
            convertOutput.OutputFilePath = tempfile;

            ImGearPDF.Terminate();

            return convertOutput;
        }

        /// <summary>
        /// Returns the newest ICS annotation blob for a document page as a MemoryStream, or null
        /// when the blob is null. The query joins document, page and ics_annotation on their ids,
        /// selects the page by sequence number and takes the top row by create_timestamp
        /// descending. Database failures are wrapped in ApplicationException with the original
        /// exception as inner exception.
        /// </summary>
        private MemoryStream GetImageArt(Guid documentID, int seqNum)
        {
            try
            {
                StringBuilder statement = new StringBuilder();

                statement.Append(" select top(1) ia.annotation_blob from document d, page p, ics_annotation ia");
                statement.Append(" where d.document_id = '{0}'");
                statement.Append(" and d.document_id = p.document_id");
                statement.Append(" and p.sequence_nbr = {1}");
                statement.Append(" and ia.page_id = p.page_id");
                statement.Append(" and ia.document_id = d.document_id");
                statement.Append(" order by ia.create_timestamp DESC");

                // {0} receives the Guid in its hyphenated default form and {1} the integer
                // sequence number, both formatted into the SQL text. Example: seqNum 2 gives
                // p.sequence_nbr = 2.
                string query = string.Format(statement.ToString(), documentID, seqNum);

                MemoryStream memoryStream = null;

                using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    using (DBCommand dbcommand = dbClient.CreateDBCommand(query))
                    {
                        // A null blob produces a null stream, which ApplyICSAnnotation treats as a
                        // page without annotations.
                        byte[] blob = (byte[])dbcommand.ExecuteScalar();

                        if (blob == null)
                            memoryStream = null;
                        else
                            memoryStream = new MemoryStream(blob);
                    }
                }

                return memoryStream;
            }
            catch (Exception e)
            {
                throw new ApplicationException("Error getting ICS Annotation blob from DB", e);
            }
        }

        /// <summary>
        /// Header pattern for stored annotation blobs: a position holding '0' accepts any hex
        /// digit, and every other position must match byte for byte. The pattern is 43 characters
        /// long, so a matching header occupies 43 bytes.
        /// </summary>
        private const String EHRAnnotationHeaderMask = "GALRANO00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Loads the newest EHR annotation for an image page as an ART page, or returns null when
        /// the database returns no blob. The query uses the zero-based page index computed by
        /// ApplyEHRAnnotation. A leading header matching EHRAnnotationHeaderMask is cut off, and
        /// the rest goes through AdjustAnnotationData, which converts legacy marks into XML before
        /// ImageGearHelper loads it.
        /// </summary>
        private ImGearARTPage GetEHRImageArt(Guid imageID, int pageNum)
        {
            ImGearARTPage returnVar = null;
            StringBuilder statement = new StringBuilder();

            // This query returns annotation blob for the first available annotation when querying by Repository ID.
            statement.Append(" select top(1) ia.annotation_blob from imaging_annotation ia");
            // Rows are ordered newest first, so top(1) is the latest annotation for the page.
            statement.Append(" where ia.image_id = '{0}' and page_number = {1} order by create_timestamp DESC");

            string query = string.Format(statement.ToString(), imageID, pageNum);

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (DBCommand dbcommand = dbClient.CreateDBCommand(query))
                {
                    byte[] blob = (byte[])dbcommand.ExecuteScalar();

                    if (blob == null)
                        return null;

                    // headerLength starts at the full pattern length and drops to 0 on the first
                    // mismatch. Example: a blob whose first 43 bytes follow the pattern keeps
                    // headerLength at 43, so the copy starts at byte 43, while a blob beginning
                    // with anything else keeps every byte.
                    int headerLength = EHRAnnotationHeaderMask.Length;
                    for (int i = 0; i < EHRAnnotationHeaderMask.Length; i++)
                    {
                        if (EHRAnnotationHeaderMask[i] == '0')
                        {
                            // Byte values are compared with character codes, so hex digits pass in
                            // either case: '7', 'c' and 'C' all match a '0' position.
                            if ((blob[i] >= '0' && blob[i] <= '9') ||
                                    (blob[i] >= 'a' && blob[i] <= 'f') ||
                                    (blob[i] >= 'A' && blob[i] <= 'F'))
                                continue;
                            else
                            {
                                headerLength = 0;
                                break;
                            }
                        }
                        else if (blob[i] != EHRAnnotationHeaderMask[i])
                        {
                            headerLength = 0;
                            break;
                        }
                    }

                    // Example: a 1000-byte blob with a matching header leaves 957 bytes of
                    // annotation data.
                    int annBinDataLength = blob.Length - headerLength;
                    byte[] annBinData = new byte[annBinDataLength];
                    Array.Copy(blob, headerLength, annBinData, 0, annBinDataLength);
                    // An empty format string is not XML, so AdjustAnnotationData always takes its
                    // legacy conversion path for this caller.
                    byte[] adjustedAnnBinData = AdjustAnnotationData(annBinData, "");
                    returnVar = ImageGearHelper.LoadAnnotationData(adjustedAnnBinData);

                }
            }
            return returnVar;
        }

        /// <summary>
        /// Strips a matching header again. For any format other than XML, it then reads the data
        /// both as legacy marks and as an ART page, adds the Airbrush, Nic and point marks found by
        /// LegacyMarkConversion to that page, and returns the page saved as XML. XML data is
        /// returned with only the header removed. Because GetEHRImageArt strips the header first,
        /// the check here keeps every byte unless the remaining data itself starts with another
        /// matching header.
        /// </summary>
        private byte[] AdjustAnnotationData(byte[] originalData, string format)
        {
            byte[] data = null;
            int headerLength = EHRAnnotationHeaderMask.Length;
            for (int i = 0; i < EHRAnnotationHeaderMask.Length; i++)
            {
                if (EHRAnnotationHeaderMask[i] == '0')
                {
                    if ((originalData[i] >= '0' && originalData[i] <= '9') ||
                            (originalData[i] >= 'a' && originalData[i] <= 'f') ||
                            (originalData[i] >= 'A' && originalData[i] <= 'F'))
                        continue;
                    else
                    {
                        headerLength = 0;
                        break;
                    }
                }
                else if (originalData[i] != EHRAnnotationHeaderMask[i])
                {
                    headerLength = 0;
                    break;
                }
            }
            int dataLength = originalData.Length - headerLength;
            data = new byte[dataLength];
            Array.Copy(originalData, headerLength, data, 0, dataLength);

            // Check if we have a legacy IG annotation. If we do then we convert to ART so that
            // the rest of the processor so that other code does not have to know about legacy data
            if (format != "XML")
            {
                LegacyMarkConversion marks = new LegacyMarkConversion();
                // ConvertMarks parses the same bytes and fills the AirbrushMarks, NicMarks and
                // PointMarks lists used below.
                marks.ConvertMarks(data); // Load all the data into a legacy mark list

                // Load the data into an ART page just like other formats
                ImGearARTPage artPage = null;
                using (MemoryStream memStrmOverlay = new MemoryStream(data))
                {
                    // The same data is also loaded as an ordinary ART page, and the marks below
                    // are added on top of whatever that load produced.
                    artPage = ImGearART.LoadPage(memStrmOverlay, 0);
                }

                // Add the airbrush marks             
                foreach (AirbrushMark airMark in marks.AirbrushMarks)
                {
                    artPage.AddMark(airMark, ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative);
                }

                // Add the nic marks
                foreach (NicMark nic in marks.NicMarks)
                {
                    // Nic marks are added under the name NIC_ICON; the other marks are added
                    // without a name.
                    artPage.AddMark(nic, ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative, "NIC_ICON");
                }

                // Add the normal marks
                foreach (ImGearARTPoint pmark in marks.PointMarks)
                {
                    artPage.AddMark(pmark, ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative);
                }

                // The returned bytes are the combined page in XML, the form GetEHRImageArt then
                // passes to ImageGearHelper.LoadAnnotationData.
                data = ImageGearHelper.SaveAnnotationData(artPage, ImageGearHelper.enumAnnotationSaveFormat.XML);
            }

            return data;
        }

        /// <summary>
        /// Builds the provider's signature stamp from a preference string of six
        /// semicolon-separated fields: left, top, width, height, a fifth field and the text. It
        /// returns null for a null or empty string or for any other field count, so text containing
        /// a semicolon also yields null. A non-integer in the first five fields makes Convert
        /// throw. Example: 10;20;200;40;0;Signed gives a stamp at (10, 20) with width 200, height
        /// raised to 65 and the text Signed.
        /// </summary>
        private static ImGearARTTextStamp GetEHRProviderSignature(string providerSignaturePreference)
        {
            if (String.IsNullOrEmpty(providerSignaturePreference))
                return null;

            string data = providerSignaturePreference;
            int left, top, width, height;
            string name;

            string[] dataParts = data.Split(';');
            if (dataParts.Length == 6)
            {
                left = Convert.ToInt32(dataParts[0]);
                top = Convert.ToInt32(dataParts[1]);
                width = Convert.ToInt32(dataParts[2]);
                height = Convert.ToInt32(dataParts[3]);
                // The fifth field is parsed only so that a non-integer value there throws; its
                // value is discarded.
                Convert.ToInt32(dataParts[4]);
                name = dataParts[5];
            }
            else
                return null;

            // Heights below 65 are raised to 65, and larger heights are kept.
            height = height < 65 ? 65 : height;

            ImGearRectangle rect = new ImGearRectangle(left, top, width, height);
            ImGearRGBQuad textColor = new ImGearRGBQuad(255, 0, 0);
            ImGearARTTextStamp stamp = new ImGearARTTextStamp(rect, name, textColor);
            return stamp;

        }

        /// <summary>
        /// Renders a single PDF page through the external converter. It uses the same launch,
        /// retry, kill and 30-second deadline logic as the page path of RunPDFProcess.
        /// </summary>
        private ngIGConversionDataReturn ConvertPdfWithExternalProcess(ngIGConversionData _ngIGConversionData)
        {
            ngIGConversionDataReturn returnConversionInfo = null;
            bool needsRecreate = true;
            CreateProcessor newProcess = new CreateProcessor();

            IPDFConversion client = EstablishClient();

            DateTime ClientTimeout = DateTime.Now;
            ClientTimeout = ClientTimeout.AddMilliseconds(30000);
            bool convertSuccessed = false;

            Logger.Trace(Thread.CurrentThread.ManagedThreadId + " timeout for " + _ngIGConversionData.EntityID + " " + ClientTimeout);

            while (needsRecreate == true && DateTime.Now < ClientTimeout)
            {
                int index = Thread.CurrentThread.ManagedThreadId;

                Logger.Trace(index + " DateTime.Now " + DateTime.Now);

                uint id = newProcess.StartPDFConvertor();

                // StartPDFConvertor returns 999 when a converter is already running or its launch
                // threw, so the previously recorded id is kept in that case.
                if (id != 999)
                    PDFConverterPID = id;

                try
                {
                    returnConversionInfo = client.ConvertPdf(_ngIGConversionData);


                    // A null reply is retried straight away, without killing the converter.
                    if (returnConversionInfo == null)
                    {
                        Logger.Trace("ImGearPage null retry");
                        needsRecreate = true;
                        continue;
                    }

                    convertSuccessed = true;
                    needsRecreate = false;
                }
                catch (Exception e)
                {
                    String processName;
                    try
                    {
                        processName = Process.GetProcessById((Int32)PDFConverterPID).ProcessName + ".exe";
                    }
                    catch (Exception)
                    {
                        // The recorded process is gone, so fall back to the name StartPDFConvertor launches
                        processName = "GalraNoPdfConverter.exe";
                    }
                    // WMI terminates every process on this machine with the converter's name,
                    // including copies not started by this call, so the next pass can start a
                    // fresh one.
                    ManagementScope oManagementScope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
                    oManagementScope.Connect();
                    ObjectQuery oObjectQuery = new ObjectQuery("SELECT * FROM Win32_Process WHERE Name='" + processName + "'");
                    ManagementObjectSearcher oManagementObjectSearcher = new ManagementObjectSearcher(oManagementScope, oObjectQuery);
                    ManagementObjectCollection oCollection = oManagementObjectSearcher.Get();

                    foreach (ManagementObject oManagementObject in oCollection)
                    {
                        oManagementObject.InvokeMethod("Terminate", null);
                    }
                    Logger.Trace("client timeout " + e.Message);
                }
            }
            if (client != null)
                ((ICommunicationObject)client).Close();
            if (convertSuccessed == false)
            {
                Logger.Trace(Thread.CurrentThread.ManagedThreadId + " Failed to convert PDF file with external conversion tool");
                throw new ApplicationException("Failed to convert PDF file with external conversion tool");
            }

            return returnConversionInfo;
        }

        /// <summary>
        /// Creates a WCF proxy for the PDF converter at PdfURL over plain HTTP. Message, buffer,
        /// string and array limits are raised to int.MaxValue so a whole document or a rendered
        /// page fits in one message, and open, send and receive each time out after one minute.
        /// CreateChannel does not connect, so an unreachable converter surfaces on the first call
        /// rather than here.
        /// </summary>
        private IPDFConversion EstablishClient()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReceiveTimeout = new TimeSpan(0, 1, 0);
            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.SendTimeout = new TimeSpan(0, 1, 0);

            EndpointAddress endPoint = new EndpointAddress(PdfURL);

            ChannelFactory<IPDFConversion> channelFactory =
                new ChannelFactory<IPDFConversion>(binding, endPoint);

            IPDFConversion client = null;
            try
            {
                client = channelFactory.CreateChannel();
            }
            catch
            {
                // client is still null when CreateChannel throws, so nothing is aborted and the
                // null check below raises CommunicationException.
                if (client != null)
                    ((ICommunicationObject)client).Abort();
            }

            if (client == null)
            {
                throw new CommunicationException("Could not create communications channel to HED conversion tool for PDF conversion.");
            }
            return client;
        }


        /// <summary>
        /// Counts the pages of an image or PDF document. The input is buffered in memory from its
        /// current position so it can be read twice: once by Detect to find the format, then by
        /// GetPageCount using that format.
        /// </summary>
        public EHRDocumentPageCount GetDocumentPageCount(EHRDocumentPageConversionInfo fileInfo)
        {
            EHRDocumentPageCount retResults = new EHRDocumentPageCount();

            MemoryStream msData = new MemoryStream();
            fileInfo.InputFileStream.CopyTo(msData);
            msData.Position = 0;
            ImGearFormats igFileFormat = ImGearFileFormats.Detect(msData).ID;
            // Detect moved the position, so it is reset before counting.
            msData.Position = 0;
            retResults.TotalPages = ImGearFileFormats.GetPageCount(msData, igFileFormat);
            msData.Close();
            msData = null;
            return retResults;
        }

        /// <summary>
        /// Runs one call on the out-of-process PDF converter, retrying until it returns a non-null
        /// result or 30 seconds pass. A non-null conversionInfo sends the whole document to the
        /// converter's ConvertUsingIG, and K must be ConversionOutput. Otherwise the single page in
        /// _ngIGConversionData goes to ConvertPdf, and K must be ngIGConversionDataReturn. A failed
        /// call kills the converter through WMI so the next pass restarts it, and
        /// ApplicationException is thrown if no pass succeeds.
        /// </summary>
        private K RunPDFProcess<K>(ConversionInfo conversionInfo, ngIGConversionData _ngIGConversionData)
        {
            K result = default(K);
            bool keepTrying = true;
            CreateProcessor converterProcess = new CreateProcessor();

            IPDFConversion pdfClient = EstablishClient();

            // The deadline is checked only between passes. Example: a converter that hangs until
            // the one-minute send timeout uses up the whole 30-second window on its first call, so
            // that call's failure ends the loop.
            DateTime deadline = DateTime.Now.AddMilliseconds(30000);
            bool succeeded = false;

            while (keepTrying && DateTime.Now < deadline)
            {
                Logger.Trace(Thread.CurrentThread.ManagedThreadId + " DateTime.Now " + DateTime.Now);

                // StartPDFConvertor returns 999 when a converter is already running or could not
                // be started. Only a real new id replaces PDFConverterPID, which is static and
                // shared across threads.
                uint startedId = converterProcess.StartPDFConvertor();
                if (startedId != 999)
                    PDFConverterPID = startedId;

                try
                {
                    // A whole document goes through the IG conversion, otherwise a single PDF page is rendered
                    if (conversionInfo != null)
                    {
                        ConversionOutput documentOutput = pdfClient.ConvertUsingIG(conversionInfo);
                        // ChangeType returns the object unchanged when it is already of type K,
                        // and a null reply stays null. A mismatched K throws InvalidCastException,
                        // which the catch below treats like a failed call.
                        result = (K)Convert.ChangeType(documentOutput, typeof(K));
                    }
                    else
                    {
                        ngIGConversionDataReturn pageOutput = pdfClient.ConvertPdf(_ngIGConversionData);
                        result = (K)Convert.ChangeType(pageOutput, typeof(K));
                    }

                    // A null reply means the converter answered without a result; the loop tries
                    // again at once without killing it.
                    if (result == null)
                    {
                        Logger.Trace("ImGearPage null retry");
                        keepTrying = true;
                        continue;
                    }

                    succeeded = true;
                    keepTrying = false;
                }
                catch (Exception ex)
                {
                    // Kill the hung converter so it can be restarted on the next attempt
                    string converterName;
                    try
                    {
                        // The id recorded at the last launch supplies the actual process name for
                        // the WMI query below.
                        converterName = Process.GetProcessById((Int32)PDFConverterPID).ProcessName + ".exe";
                    }
                    catch (Exception)
                    {
                        // The recorded process is gone, so fall back to the name StartPDFConvertor launches
                        converterName = "GalraNoPdfConverter.exe";
                    }
                    ManagementScope scope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
                    scope.Connect();
                    ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Process WHERE Name='" + converterName + "'");
                    // Every process with that name is terminated, whichever thread or caller
                    // started it.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                    {
                        foreach (ManagementObject converter in searcher.Get())
                        {
                            converter.InvokeMethod("Terminate", null);
                        }
                    }
                    Logger.Trace("client timeout " + ex.Message);
                }
            }

            if (pdfClient != null)
                ((ICommunicationObject)pdfClient).Close();

            if (!succeeded)
            {
                Logger.Trace(Thread.CurrentThread.ManagedThreadId + " Failed to convert PDF file with external conversion tool");
                throw new ApplicationException("Failed to convert PDF file with external conversion tool");
            }

            return result;
        }

        /// <summary>
        /// Starts the local helper executables when they are not already running. Each start method
        /// holds its own static lock from ImageProcessor and returns early when a process with the
        /// helper's name exists. Otherwise it launches the helper hidden, under the current Windows
        /// identity, through CreateProcessAsUser, or through the mono command on Mono where a
        /// method supports it. Launch failures are logged rather than thrown, and the callers'
        /// retry loops simply try again.
        /// </summary>
        internal class CreateProcessor
        {
            /// <summary>
            /// Launches the HED helper with its keep-alive time in milliseconds and its port on the
            /// command line, unless it is already running. Example: KeepAliveTime 90 and HEPort
            /// 9100 give the arguments 90000 9100, and with neither setting present they are 120000
            /// 9009.
            /// </summary>
            public void StartHighEditConvertor()
            {
                lock (ImageProcessor.locker)
                {
                    // The process scan runs under the lock, so the second of two racing threads
                    // scans only after the first has launched, and then finds the helper running.
                    foreach (Process processName in System.Diagnostics.Process.GetProcesses())
                    {
                        if (processName.ProcessName == "GarlaTix" || RunsUnderMono(processName, "GarlaTix.exe"))
                        {
                            return;
                        }
                    }

                    try
                    {
                        IntPtr AdminToken = new System.IntPtr(0);
                        IntPtr DuplicateToken = new System.IntPtr(0);
                        SECURITY_ATTRIBUTES tokenAttributes = new SECURITY_ATTRIBUTES();
                        tokenAttributes.bInheritHandle = false;
                        tokenAttributes.Length = Marshal.SizeOf(tokenAttributes);
                        tokenAttributes.lpSecurityDescriptor = (IntPtr)0;

                        // The current process token is duplicated as a primary token because
                        // CreateProcessAsUser takes a primary token. On Mono the short-circuit
                        // skips the duplication and retVal is true.
                        AdminToken = WindowsIdentity.GetCurrent().Token;
                        bool retVal = OnMono || DuplicateTokenEx(AdminToken,
                             0x10000000,            // GENERIC_ALL
                             ref tokenAttributes,
                             2,                     // SecurityImpersonation
                             1,                     // TokenPrimary
                             ref DuplicateToken);

                        // A failed duplication is only logged; the launch below still runs with
                        // whatever DuplicateToken holds.
                        if (false == retVal)
                        {
                            Logger.Error("DuplicateTokenEx failed with " + Marshal.GetLastWin32Error());
                        }

                        STARTUPINFO startInfo = new STARTUPINFO();
                        startInfo.cb = Marshal.SizeOf(startInfo);
                        startInfo.lpDesktop = "";
                        startInfo.wShowWindow = 0;


                        StringBuilder commandLine = new StringBuilder();

                        // The setting is in seconds and is passed to the helper in milliseconds.
                        String keepAlive = System.Configuration.ConfigurationManager.AppSettings.Get("KeepAliveTime");
                        int outputValue;
                        int KeepAliveTime;

                        if (Int32.TryParse(keepAlive, out outputValue))
                        {
                            KeepAliveTime = outputValue * 1000;
                        }
                        else
                        {
                            KeepAliveTime = 2 * 60 * 1000;                               // HED Time out default 2 minutes
                        }

                        String HEPort = System.Configuration.ConfigurationManager.AppSettings.Get("HEPort");

                        if (!Int32.TryParse(HEPort, out outputValue))
                        {
                            HEPort = "9009";
                        }

                        commandLine.Append("GarlaTix.exe ");
                        commandLine.Append(KeepAliveTime.ToString());
                        commandLine.Append(" ");
                        commandLine.Append(HEPort);

                        String cmdline = commandLine.ToString();
                        // On Mono the helper is started by StartUnderMono, which waits until the
                        // helper listens, and the Windows launch below is skipped.
                        if (OnMono) { StartUnderMono(cmdline, HEPort); return; }
                        PROCESS_INFORMATION m_pInfo = new PROCESS_INFORMATION();

                        // The helper's working directory is this process's current directory.
                        String curDir = ".";

                        //Handling the difference in Windows 2003, XP (requires CreateProcessAsUser to run interactively), and Windows 7
                        retVal = CreateProcessAsUser(DuplicateToken,
                            null,
                            cmdline,
                            ref tokenAttributes,
                            ref tokenAttributes,
                            false,            //No Inherit
                            0x08000000,       // CREATE_NO_WINDOW
                            (IntPtr)0,
                            curDir,
                            ref startInfo,
                            out m_pInfo);

                        if (false == retVal)
                        {
                            Logger.Error("CreateProcessAsUser failed with " + Marshal.GetLastWin32Error());
                        }
                        else
                        {
                            Logger.Trace("CreateProcessAsUser success - " + cmdline);
                        }

                        // Waits up to one second on the new process handle, giving the helper a
                        // moment before the caller's first request. If the launch failed and the
                        // handle is zero, the wait returns at once.
                        WaitForSingleObject(m_pInfo.hProcess, 1 * 1000);
                        // Both handles from PROCESS_INFORMATION are closed, and the helper keeps
                        // running on its own.
                        CloseHandle(m_pInfo.hProcess);
                        CloseHandle(m_pInfo.hThread);

                        retVal = CloseHandle(DuplicateToken);
                        if (false == retVal)
                        {
                            Logger.Error("CloseHandle FAILED with " + Marshal.GetLastWin32Error());
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Run HED converter failure " + e.ToString());
                    }
                }
            }
            /// <summary>
            /// Launches the PDF converter the same way as StartHighEditConvertor, under locker3. It
            /// uses the PDFKeepAliveTime setting (default 30 seconds) and the PDFPort setting
            /// (default 9010), and passes this process's id as a third argument. It returns the new
            /// process id, or 999 when a converter is already running or the launch throws.
            /// Example: PDFKeepAliveTime 45 in process 4120 gives the arguments 45000 9010 4120.
            /// </summary>
            public uint StartPDFConvertor()
            {
                lock (ImageProcessor.locker3)
                {
                    foreach (Process processName in System.Diagnostics.Process.GetProcesses())
                    {

                        if (processName.ProcessName == "GalraNoPdfConverter" || RunsUnderMono(processName, "GalraNoPdfConverter.exe"))
                        {
                            return 999;
                        }
                    }

                    try
                    {
                        IntPtr AdminToken = new System.IntPtr(0);
                        IntPtr DuplicateToken = new System.IntPtr(0);
                        SECURITY_ATTRIBUTES tokenAttributes = new SECURITY_ATTRIBUTES();
                        tokenAttributes.bInheritHandle = false;
                        tokenAttributes.Length = Marshal.SizeOf(tokenAttributes);
                        tokenAttributes.lpSecurityDescriptor = (IntPtr)0;

                        AdminToken = WindowsIdentity.GetCurrent().Token;
                        bool retVal = OnMono || DuplicateTokenEx(AdminToken,
                             0x10000000,            // GENERIC_ALL
                             ref tokenAttributes,
                             2,                     // SecurityImpersonation
                             1,                     // TokenPrimary
                             ref DuplicateToken);

                        if (false == retVal)
                        {
                            Logger.Error("DuplicateTokenEx failed with " + Marshal.GetLastWin32Error());
                        }

                        STARTUPINFO startInfo = new STARTUPINFO();
                        startInfo.cb = Marshal.SizeOf(startInfo);
                        startInfo.lpDesktop = "";
                        startInfo.wShowWindow = 0;


                        StringBuilder commandLine = new StringBuilder();

                        String keepAlive = System.Configuration.ConfigurationManager.AppSettings.Get("PDFKeepAliveTime");
                        int outputValue;
                        int KeepAliveTime;

                        if (Int32.TryParse(keepAlive, out outputValue))
                        {
                            KeepAliveTime = outputValue * 1000;
                        }
                        else
                        {
                            KeepAliveTime = 30 * 1000;                               // PDF Time out default 30 seconds
                        }

                        String PdfPort = System.Configuration.ConfigurationManager.AppSettings.Get("PDFPort");

                        if (!Int32.TryParse(PdfPort, out outputValue))
                        {
                            PdfPort = "9010";
                        }

                        commandLine.Append("GalraNoPdfConverter.exe ");
                        commandLine.Append(KeepAliveTime.ToString());
                        commandLine.Append(" ");
                        commandLine.Append(PdfPort);
                        commandLine.Append(" ");
                        commandLine.Append(Process.GetCurrentProcess().Id);

                        String cmdline = commandLine.ToString();
                        // On Mono the returned id comes from StartUnderMono, and the Windows
                        // launch below is skipped.
                        if (OnMono) return StartUnderMono(cmdline, PdfPort);
                        PROCESS_INFORMATION m_pInfo = new PROCESS_INFORMATION();

                        String curDir = ".";

                        //Handling the difference in Windows 2003, XP (requires CreateProcessAsUser to run interactively), and Windows 7
                        retVal = CreateProcessAsUser(DuplicateToken,
                            null,
                            cmdline,
                            ref tokenAttributes,
                            ref tokenAttributes,
                            false,            //No Inherit
                            0x08000000,       // CREATE_NO_WINDOW
                            (IntPtr)0,
                            curDir,
                            ref startInfo,
                            out m_pInfo);

                        if (false == retVal)
                        {
                            Logger.Error("CreateProcessAsUser failed with " + Marshal.GetLastWin32Error());
                        }
                        else
                        {
                            Logger.Trace("CreateProcessAsUser success - " + cmdline);
                        }

                        WaitForSingleObject(m_pInfo.hProcess, 1 * 1000);
                        CloseHandle(m_pInfo.hProcess);
                        CloseHandle(m_pInfo.hThread);

                        retVal = CloseHandle(DuplicateToken);
                        if (false == retVal)
                        {
                            Logger.Error("CloseHandle FAILED with " + Marshal.GetLastWin32Error());
                        }

                        return m_pInfo.dwProcessId;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Run PDF converter failure " + e.ToString());
                        return 999;
                    }
                }
            }

            /// <summary>
            /// Under Mono a helper runs as "mono exe arguments" from this assembly's folder, and Mono
            /// names every such process mono-sgen, so a running helper is found by its command line.
            /// </summary>
            internal static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

            /// <summary>
            /// Under Mono, reads /proc/&lt;pid&gt;/cmdline for the process and looks for the
            /// helper's exe name in it. Any read error, such as for a process that has already
            /// exited, counts as no match. Off Mono it returns false without reading.
            /// </summary>
            internal static bool RunsUnderMono(Process process, string exe)
            {
                try { return OnMono && File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(exe); }
                catch (Exception) { return false; }
            }

            /// <summary>Starts the helper and waits (at most 10 s) until it listens on its port.</summary>
            internal static uint StartUnderMono(string cmdline, string port)
            {
                // The helper's exe is resolved relative to this assembly's folder, which is set as
                // the working directory.
                string dir = Path.GetDirectoryName(typeof(ImageProcessor).Assembly.Location);
                Process process = Process.Start(new ProcessStartInfo("mono", cmdline) { WorkingDirectory = dir, UseShellExecute = false });
                Logger.Trace("Started under Mono - mono " + cmdline);
                // Polls every 100 ms for up to 10 seconds and stops early once a TCP connection to
                // the port succeeds or the process has exited; a refused connection is ignored and
                // tried again. The process id is returned even if the helper never accepted a
                // connection.
                for (DateTime until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !process.HasExited; Thread.Sleep(100))
                    try { using (new System.Net.Sockets.TcpClient("localhost", int.Parse(port))) break; }
                    catch (System.Net.Sockets.SocketException) { }
                return (uint)process.Id;
            }

            #region New Signature
            /// <summary>
            /// Launches the signature helper the same way as StartPDFConvertor, under locker4, with
            /// SAKeepAliveTime (default 30 seconds) and SAPort (default 9011). It has no Mono
            /// branch and detects a running helper by process name only. It returns the new process
            /// id, or 888 when the helper is already running or the launch throws.
            /// </summary>
            public uint StartSignatureAnnotation()
            {
                lock (ImageProcessor.locker4)
                {
                    foreach (Process processName in System.Diagnostics.Process.GetProcesses())
                    {

                        if (processName.ProcessName == "TalleRio")
                        {
                            return 888;
                        }
                    }

                    try
                    {
                        IntPtr AdminToken = new System.IntPtr(0);
                        IntPtr DuplicateToken = new System.IntPtr(0);
                        SECURITY_ATTRIBUTES tokenAttributes = new SECURITY_ATTRIBUTES();
                        tokenAttributes.bInheritHandle = false;
                        tokenAttributes.Length = Marshal.SizeOf(tokenAttributes);
                        tokenAttributes.lpSecurityDescriptor = (IntPtr)0;

                        AdminToken = WindowsIdentity.GetCurrent().Token;
                        bool retVal = DuplicateTokenEx(AdminToken,
                             0x10000000,            // GENERIC_ALL
                             ref tokenAttributes,
                             2,                     // SecurityImpersonation
                             1,                     // TokenPrimary
                             ref DuplicateToken);

                        if (false == retVal)
                        {
                            Logger.Error("DuplicateTokenEx failed with " + Marshal.GetLastWin32Error());
                        }

                        STARTUPINFO startInfo = new STARTUPINFO();
                        startInfo.cb = Marshal.SizeOf(startInfo);
                        startInfo.lpDesktop = "";
                        startInfo.wShowWindow = 0;


                        StringBuilder commandLine = new StringBuilder();

                        String keepAlive = System.Configuration.ConfigurationManager.AppSettings.Get("SAKeepAliveTime");
                        int outputValue;
                        int KeepAliveTime;

                        if (Int32.TryParse(keepAlive, out outputValue))
                        {
                            KeepAliveTime = outputValue * 1000;
                        }
                        else
                        {
                            KeepAliveTime = 30 * 1000;                               // Time out default 30 seconds
                        }

                        String SAPort = System.Configuration.ConfigurationManager.AppSettings.Get("SAPort");

                        if (!Int32.TryParse(SAPort, out outputValue))
                        {
                            SAPort = "9011";
                        }

                        commandLine.Append("TalleRio.exe ");
                        commandLine.Append(KeepAliveTime.ToString());
                        commandLine.Append(" ");
                        commandLine.Append(SAPort);
                        commandLine.Append(" ");
                        commandLine.Append(Process.GetCurrentProcess().Id);

                        String cmdline = commandLine.ToString();
                        PROCESS_INFORMATION m_pInfo = new PROCESS_INFORMATION();

                        String curDir = ".";

                        //Handling the difference in Windows 2003, XP (requires CreateProcessAsUser to run interactively), and Windows 7
                        retVal = CreateProcessAsUser(DuplicateToken,
                            null,
                            cmdline,
                            ref tokenAttributes,
                            ref tokenAttributes,
                            false,            //No Inherit
                            0x08000000,       // CREATE_NO_WINDOW
                            (IntPtr)0,
                            curDir,
                            ref startInfo,
                            out m_pInfo);

                        if (false == retVal)
                        {
                            Logger.Error("CreateProcessAsUser failed with " + Marshal.GetLastWin32Error());
                        }
                        else
                        {
                            Logger.Trace("CreateProcessAsUser success - " + cmdline);
                        }

                        WaitForSingleObject(m_pInfo.hProcess, 1 * 1000);
                        CloseHandle(m_pInfo.hProcess);
                        CloseHandle(m_pInfo.hThread);

                        retVal = CloseHandle(DuplicateToken);
                        if (false == retVal)
                        {
                            Logger.Error("CloseHandle FAILED with " + Marshal.GetLastWin32Error());
                        }

                        return m_pInfo.dwProcessId;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Run TalleRio converter failure " + e.ToString());
                        return 888;
                    }
                }
            }
            #endregion
            /// <summary>
            /// Closes the process, thread and token handles produced by the launch methods.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool CloseHandle(IntPtr handle);

            /// <summary>
            /// With CharSet.Ansi the runtime binds to the ANSI entry point CreateProcessAsUserA and
            /// marshals the strings, including those inside STARTUPINFO, as ANSI.
            /// </summary>
            [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            public static extern bool CreateProcessAsUser(IntPtr hToken,
                String lpApplicationName,
                String lpCommandLine,
                ref SECURITY_ATTRIBUTES lpProcessAttributes,
                ref SECURITY_ATTRIBUTES lpThreadAttributes,
                bool bInheritHandle,
                Int32 dwCreationFlags,
                IntPtr lpEnvironment,
                String lpCurrentDirectory,
                ref STARTUPINFO lpStartupInfo,
                out PROCESS_INFORMATION lpProcessInformation);

            /// <summary>
            /// Duplicates a token handle. The launch methods use it to turn the current process
            /// token into the primary token that CreateProcessAsUser takes.
            /// </summary>
            [DllImport("advapi32.dll")]
            public static extern bool DuplicateTokenEx(
                IntPtr ExistingTokenHandle,
                uint dwDesiredAccess,
                ref SECURITY_ATTRIBUTES lpThreadAttributes,
                Int32 TokenType,
                Int32 ImpersonationLevel,
                ref IntPtr DuplicateTokenHandle);

            /// <summary>
            /// Returns when the handle is signaled or the timeout in milliseconds passes; the
            /// launch methods ignore its return value.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            public static extern int WaitForSingleObject(IntPtr handle, int dwMilliseconds);

            /// <summary>
            /// Filled by CreateProcessAsUser. The launch methods close both handles and return
            /// dwProcessId as the helper's id.
            /// </summary>
            public struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public UInt32 dwProcessId;
                public UInt32 dwThreadId;
            }

            /// <summary>
            /// Length has to hold the struct's marshaled size, which the launch methods set with
            /// Marshal.SizeOf; bInheritHandle marshals as a four-byte Win32 BOOL.
            /// </summary>
            public struct SECURITY_ATTRIBUTES
            {
                public Int32 Length;
                public IntPtr lpSecurityDescriptor;
                public bool bInheritHandle;
            }

            /// <summary>
            /// The field order follows the native STARTUPINFO, because the default sequential
            /// layout decides how the struct is marshaled. cb has to be set to Marshal.SizeOf of
            /// this struct, as the launch methods do.
            /// </summary>
            public struct STARTUPINFO
            {
                public Int32 cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public uint dwX;
                public uint dwY;
                public uint dwXSize;
                public uint dwYSize;
                public uint dwXCountChars;
                public uint dwYCountChars;
                public uint dwFillAttribute;
                public uint dwFlags;
                public short wShowWindow;
                public short cbReserved2;
                public IntPtr lpReserved2;
                public IntPtr hStdInput;
                public IntPtr hStdOutput;
                public IntPtr hStdError;
            }

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);
        }

        /// <summary>
        /// Holds nothing to release; callers of IImageProcessor dispose it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
