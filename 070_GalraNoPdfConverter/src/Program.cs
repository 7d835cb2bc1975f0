using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Formats.PDF;
using ImageGear.Formats.JPEG2K;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Core.Logging;
using System;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Media;
using System.Runtime.ExceptionServices;
using System.Security.Policy;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Xml;

namespace GalraNoPdfConverter
{
    class Program
    {
        public static ManualResetEvent syncEvent;
        public static int timeoutMilliseconds;

        public static bool shuttingDown { get; set; }
        public static bool working { get; set; }
        public static string PdfPort { get; set; }
        public static int HostProcessId { get; set; }
        public static bool dontCheckForId { get; set; }
        static void Main(string[] args)
        {
            SetIGLicense();
            InitFormats();
            string serversidetype = "Pdf";
            Logger.StartLogging(new XLogWriter(serversidetype, AppDomain.CurrentDomain.BaseDirectory + @"Logs\" + serversidetype + @".log"));
            Logger.LevelSettings.EnableAllLevels();
            Logger.Trace(args.GetLength(0).ToString());
            for (int i = 0; i < args.GetLength(0); i++)
            {
                Logger.Trace(args[i]);
           }
            if (args.GetLength(0) != 3)
            {
                timeoutMilliseconds = 120000;
                PdfPort = "9010";
                dontCheckForId = true;
            }
            else
            {
                string timeOut = args[0];
                bool test = Int32.TryParse(timeOut, out timeoutMilliseconds);
                if (!test)
                {
                    timeoutMilliseconds = 60000;
                }
                PdfPort = args[1];
                HostProcessId = Int32.Parse(args[2]);
                dontCheckForId = false;
            }
            working = false;
            shuttingDown = false;

            StringBuilder url = new StringBuilder();
            url.Append("http://localhost:");
            url.Append(PdfPort);
            url.Append("/PdfConversion");
            Uri baseAddress = new Uri(url.ToString());

            BasicHttpBinding httpBinding = new BasicHttpBinding();
            XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
            readerQuotas.MaxStringContentLength = int.MaxValue;
            readerQuotas.MaxArrayLength = int.MaxValue;
            readerQuotas.MaxBytesPerRead = int.MaxValue;
            readerQuotas.MaxDepth = int.MaxValue;
            readerQuotas.MaxNameTableCharCount = int.MaxValue;
            httpBinding.GetType().GetProperty("ReaderQuotas").SetValue(httpBinding, readerQuotas, null);
            httpBinding.MaxBufferSize = int.MaxValue;
            httpBinding.MaxReceivedMessageSize = 2147483647;
            httpBinding.ReceiveTimeout = new System.TimeSpan(0, 1, 0);
            httpBinding.OpenTimeout = new System.TimeSpan(0, 1, 0);
            httpBinding.SendTimeout = new System.TimeSpan(0, 1, 0);

            using (ServiceHost host = new ServiceHost(typeof(PDFConversion)))
            {
                host.AddServiceEndpoint(typeof(IPDFConversion), httpBinding, baseAddress);

                ServiceMetadataBehavior smd = new ServiceMetadataBehavior();
                // Mono's MetadataExporter has no PolicyVersion; it is set where the runtime has it.
                typeof(MetadataExporter).GetProperty("PolicyVersion")?.SetValue(smd.MetadataExporter, PolicyVersion.Policy15, null);
                host.Description.Behaviors.Add(smd);
                // Mono sends a plain FaultException's own reason only with exception details on.
                ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debug == null) host.Description.Behaviors.Add(debug = new ServiceDebugBehavior());
                debug.IncludeExceptionDetailInFaults = true;
                Logger.Trace("Opening service at " + url);
                host.Open();
                CommunicationState stat = host.State;
                Logger.Trace("Communication State: " + stat);
                syncEvent = new ManualResetEvent(false);
                ThreadStart ts = new ThreadStart(KeepAlive);
                Thread thread = new Thread(ts);
                thread.IsBackground = true;
                thread.Start();
                syncEvent.WaitOne(System.Threading.Timeout.Infinite);
            }
            ImGearPDF.Terminate();
            Logger.StopLogging();
        }

        private static object locker = new object();
        public class PDFConversion : IPDFConversion
        {

            public PDFConversion()
            {

            }

            public ngIGConversionDataReturn ConvertPdf(GalraNo.Contract.ImageProcessor.ngIGConversionData _ngIGConversionData)
            {
                ngIGConversionDataReturn converted = new ngIGConversionDataReturn();
                MemoryStream st = new MemoryStream();
                byte[] pdfFile = ReadToEnd(_ngIGConversionData.InputFileStream);
                MemoryStream ms = new MemoryStream(pdfFile);
                Logger.Info("We are PDF");

                try
                {
                    working = true;
                    lock (PdfInitializeLock)
                    {
                        ImGearPDF.Initialize(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                    }
                    Logger.Info("Getting Count");
                    converted.TotalPages = ImageGear.Formats.ImGearFileFormats.GetPageCount(ms);
                    Logger.Info("Loading Page");
                    ImGearPDFPage ConvertedPageDoc = (ImGearPDFPage)ImageGear.Formats.ImGearFileFormats.LoadPage(ms, _ngIGConversionData.iPageNumber);
                    var options = new ImageGear.Formats.ImGearSaveOptions();
                    options.ConversionMode = ImageGear.Formats.ImGearRasterConversionModes.Stretch;
                    ImageGear.Formats.ImGearFileFormats.SavePage(ConvertedPageDoc, st, 0, ImageGear.Formats.ImGearSavingModes.CreateNew, ImageGear.Formats.ImGearSavingFormats.PDFConv, options);
                    st.Position = 0;
                    converted.jpg = st;
                    ConvertedPageDoc.Dispose();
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
                    catch (Exception ex)
                    { Logger.Error("PDF Terminate Failed! " + ex.Message); }
                    working = false;
                }
                return converted;
            }

            public ConversionOutput ConvertUsingIG(ConversionInfo cInfo)
            {
                ImGearPDF.Initialize();
                ImGearDocument srcdoc = null;
                string tmpfilename;

                try
                {
                    srcdoc = ImageGear.Formats.ImGearFileFormats.LoadDocument(cInfo.InputFileStream);
                    // create random name         
                    string tmpDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                    if (!Directory.Exists(tmpDirPath))
                    {
                        Directory.CreateDirectory(tmpDirPath);
                    }
                    tmpfilename = Path.Combine(tmpDirPath, Guid.NewGuid().ToString());
                }
                catch (Exception ex)
                {
                    ImGearPDF.Terminate();
                    Logger.Error(ex.ToString());
                    throw new System.ServiceModel.FaultException(ex.ToString());
                }

                try
                {
                    // open temporary file for writing
                    FileStream tmpfile = new FileStream(tmpfilename, FileMode.CreateNew, FileAccess.Write);

                    switch (cInfo.OutputFormat)
                    {
                        case FileFormat.PdfReport:
                            ImGearPDFSaveOptions PDFOptions = new ImGearPDFSaveOptions();
                            PDFOptions.PreflightOptions = new ImGearPDFPreflightConvertOptions(ImGearPDFPreflightProfile.PDFX1a_2003, 0, -1);
                            PDFOptions.PreflightOptions.OutputIntentColorProfile = ImGearColorProfileManager.RgbProfile;
                            ImageGear.Formats.ImGearFileFormats.SaveDocument(srcdoc, tmpfile, 0, ImageGear.Formats.ImGearSavingModes.CreateNew, ImageGear.Formats.ImGearSavingFormats.PDFXX, PDFOptions);
                            break;
                        case FileFormat.Jpeg:
                            ImGearSaveOptions options = new ImGearSaveOptions();
                            options.ConversionMode = ImageGear.Formats.ImGearRasterConversionModes.Stretch;
                            ImageGear.Formats.ImGearFileFormats.SaveDocument(srcdoc, tmpfile, 0, ImageGear.Formats.ImGearSavingModes.CreateNew, ImageGear.Formats.ImGearSavingFormats.PDFConv, options);
                            break;
                        default:
                            throw new ApplicationException("Output file format not supported");
                    }
                    tmpfile.Dispose();
                }
                catch (Exception ex)
                {
                    ImGearPDF.Terminate();
                    Logger.Error(ex.ToString());
                    throw new System.ServiceModel.FaultException(ex.ToString());
                }
                ImGearPDF.Terminate();
                ConversionOutput output = new ConversionOutput() { OutputFormat = cInfo.OutputFormat, OutputFilePath = tmpfilename };
                return output;
            }

            public byte[] ReadToEnd(System.IO.Stream stream)
            {
                long originalPosition = 0;

                if (stream.CanSeek)
                {
                    originalPosition = stream.Position;
                    stream.Position = 0;
                }

                try
                {
                    byte[] readBuffer = new byte[4096];

                    int totalBytesRead = 0;
                    int bytesRead;

                    while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                    {
                        totalBytesRead += bytesRead;

                        if (totalBytesRead == readBuffer.Length)
                        {
                            int nextByte = stream.ReadByte();
                            if (nextByte != -1)
                            {
                                byte[] temp = new byte[readBuffer.Length * 2];
                                Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                                Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                                readBuffer = temp;
                                totalBytesRead++;
                            }
                        }
                    }

                    byte[] buffer = readBuffer;
                    if (readBuffer.Length != totalBytesRead)
                    {
                        buffer = new byte[totalBytesRead];
                        Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                    }
                    return buffer;
                }
                finally
                {
                    if (stream.CanSeek)
                    {
                        stream.Position = originalPosition;
                    }
                }
            }
            public void SigTerminate()
            {
                Program.syncEvent.Set();
            }

            private static readonly object PdfInitializeLock = new object();
        }


        public static void KeepAlive()
        {
            DateTime start = DateTime.Now;
            DateTime nextCheck = start;
            nextCheck = nextCheck.AddMilliseconds(timeoutMilliseconds);

            while (true)
            {
                Thread.Sleep(500);
                // The timeout ends the converter too, as it does the HED converter.
                if (DateTime.Now >= nextCheck)
                    break;
                bool found = true;
                if (!dontCheckForId)
                {
                    var processlist = Process.GetProcesses();
                    foreach (Process process in processlist)
                    {
                        if (process.Id == HostProcessId)
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            found = false;
                        }
                    }

                    if (!found)
                    {// not found
                        break;
                    }
                }
            }

            shuttingDown = true;
            
            DateTime timeOut = DateTime.Now;
            timeOut = timeOut.AddMilliseconds(10000);        // 10 seconds
            while (working)
            {
                if (DateTime.Now >= timeOut)
                {
                    break;
                }
                continue;
            }
            syncEvent.Set();
        }

        private static void InitFormats()
        {
            string assemblyLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            try
            {
                if (!Directory.Exists(assemblyLocation))
                {
                    Directory.CreateDirectory(assemblyLocation);
                }
                ImageGear.Formats.ImGearCameraRawFormats.Initialize();
                ImageGear.Formats.ImGearCommonFormats.Initialize();
                ImageGear.Formats.ImGearAdvancedFormats.Initialize();
                if (!ImageGear.Formats.ImGearFileFormats.Filters.Contains(ImageGear.Formats.ImGearFormats.PDF))
                {
                    ImageGear.Formats.ImGearFileFormats.Filters.Insert(0, ImGearPDF.CreatePDFFormat());
                    ImageGear.Formats.ImGearFileFormats.Filters.Insert(0, ImGearJPEG2K.CreateJP2Format(assemblyLocation));
                    ImageGear.Formats.ImGearFileFormats.Filters.Insert(0, ImGearJPEG2K.CreateJPXFormat(assemblyLocation));
                }

                ImGearPDF.Initialize(assemblyLocation);
            }
            catch (Exception)
            {
            }
        }

        private static void SetIGLicense()
        {
            try
            {
                Boolean defaultIGLicenseBIT = false; // true: beta, false:production

                if (defaultIGLicenseBIT)
                {
                    // Set beta license
                    if (IntPtr.Size == 8)
                    {
                        // 64-bit process
                        ImGearLicense.SetSolutionName("AccuSoft 5-41-20");
                    }
                    else
                    {
                        // 32-bit process
                        ImGearLicense.SetSolutionName("AccuSoft 5-40-20");
                    }
                }
                else
                {
                    // Set Production license
                    ImGearLicense.SetSolutionName(Resources.SolutionName);
                    ImGearLicense.SetSolutionKey(Convert.ToUInt32(Resources.Key1), Convert.ToUInt32(Resources.Key2), Convert.ToUInt32(Resources.Key3), Convert.ToUInt32(Resources.Key4));
                    ImGearLicense.SetOEMLicenseKey(Resources.OEMLicenseKey);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalraNoPdfConverter.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        internal static string Key1
        {
            get
            {
                return ResourceManager.GetString("Key1", resourceCulture);
            }
        }
        internal static string Key2
        {
            get
            {
                return ResourceManager.GetString("Key2", resourceCulture);
            }
        }
        internal static string Key3
        {
            get
            {
                return ResourceManager.GetString("Key3", resourceCulture);
            }
        }
        internal static string Key4
        {
            get
            {
                return ResourceManager.GetString("Key4", resourceCulture);
            }
        }
        internal static string OEMLicenseKey
        {
            get
            {
                return ResourceManager.GetString("OEMLicenseKey", resourceCulture);
            }
        }
        internal static string SolutionName
        {
            get
            {
                return ResourceManager.GetString("SolutionName", resourceCulture);
            }
        }
    }
}
