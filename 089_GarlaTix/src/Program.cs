namespace GarlaTix
{
    using GalraNo.Contract.ImageProcessor;
    using GalraNo.Core.Configurations;
    using GalraNo.Core.Logging;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Text;
    using System.Threading;

    class Program
    {
        /// <summary>
        /// Written by KeepAlive and read by service calls running on other threads.
        /// </summary>
        public static bool shuttingDown { get; set; }
        public static bool working { get; set; }
        public static ManualResetEvent syncEvent;
        public static int timeoutMilliseconds;
        public static string HEPort { get; set; }

        static void Main(string[] args)
        {
            string appName = "HED";
            Logger.StartLogging(new XLogWriter(appName, AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + appName + ".log"));
            Logger.LevelSettings.EnableAllLevels();
            Logger.Trace(args.GetLength(0).ToString());

            for (int i = 0; i < args.GetLength(0); i++)
            {
                Logger.Trace(args[i]);
            }


            // Exactly two arguments are read as the timeout in milliseconds followed by the port.
            // Any other count falls back to 120000 ms and port 9009.
            if (args.GetLength(0) != 2)
            {
                timeoutMilliseconds = 120000;
                HEPort = "9009";
            }
            else
            {
                string timeout = args[0];
                // A non-numeric timeout still keeps the given port but uses the 120000 ms default.
                if (!int.TryParse(timeout, out timeoutMilliseconds ))
                {
                    timeoutMilliseconds = 120000;
                }
                HEPort = args[1];
            }
            working = false;
            shuttingDown = false;
            // URI
            StringBuilder sb = new StringBuilder();
            sb.Append("http://localhost:");
            sb.Append(HEPort);
            sb.Append("/HighEditConversion");
            
            Uri ngURI = new Uri(sb.ToString());

            // Only the service type is passed, so WCF creates HighEditConversion instances itself
            // through the parameterless constructor.
            using (ServiceHost host = new ServiceHost(typeof(HighEditConversion), ngURI))
            {
                // Add MEX endpoint
                ServiceMetadataBehavior metadataBehavior = new ServiceMetadataBehavior();
            metadataBehavior.HttpGetEnabled = true;
                // Mono's MetadataExporter has no PolicyVersion; it is set where the runtime has it.
                typeof(MetadataExporter).GetProperty("PolicyVersion")?.SetValue(metadataBehavior.MetadataExporter, PolicyVersion.Policy15, null);
            host.Description.Behaviors.Add(metadataBehavior);
                // Mono sends a plain FaultException's own reason only with exception details on.
                ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debug == null) host.Description.Behaviors.Add(debug = new ServiceDebugBehavior());
                debug.IncludeExceptionDetailInFaults = true;

                // Start the Service 
            Logger.Trace("Opening service at " + sb.ToString());
            host.Open();
                var state = host.State;
            Logger.Trace("Communication State: " + state.ToString());
                syncEvent = new ManualResetEvent(false);
                ThreadStart threadDel = new ThreadStart(Program.KeepAlive);
                Thread oThread = new Thread(threadDel);
                oThread.Start();

                // Main blocks here until KeepAlive signals, and the host stays open only for as
                // long as this wait lasts.
                syncEvent.WaitOne();
            }
            Logger.StopLogging();
        }

        /// <summary>
        /// Runs on its own thread. The lifetime counts from the moment this thread starts, not from
        /// the last request. For example, 120000 ms gives two minutes of service plus up to 10
        /// seconds of grace.
        /// </summary>
        public static void KeepAlive()
        {
            DateTime now = DateTime.Now;
            DateTime stopTime = now.AddMilliseconds(timeoutMilliseconds);
            while (now < stopTime)
            {
                Thread.Sleep(1000);
                now = DateTime.Now;
            }
            // This is set before the grace wait so that ConvertImage refuses new requests while
            // one already running finishes.
            shuttingDown = true;
            DateTime stopWaitingTime = DateTime.Now;
            stopWaitingTime = stopWaitingTime.AddMilliseconds(10000);
            // Waits at most 10 seconds after shutdown starts for a conversion in progress to clear
            // working. After that the host is closed whether or not the conversion has finished.
            while (working && DateTime.Now < stopWaitingTime) { }
            // Releases Main from WaitOne. Leaving the using block then disposes the host, which
            // closes the endpoint.
            syncEvent.Set();
        }

        private static readonly Object locker = new Object();

        /// <summary>
        /// Class represents the HighEdit conversion service
        /// </summary>
        public class HighEditConversion : IHighEditConversion
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="HighEditConversion"/> class
            /// </summary>
            public HighEditConversion()
            {
                // Runs every time WCF creates a service instance, not once per process.
                HighEdit.NgHeInit(1);
            }
            #endregion

            /// <summary>
            /// Executes the actual image conversion process and creates a rich text format equlivalent image of the original
            /// </summary>
            /// <param name="fileToConvert">Specifies the fullpath of the file which should be converted</param>
            /// <returns>Returns true if conversion is successful otherwise returns false.</returns>
            public bool ConvertImage(string fileToConvert)
            {
                Logger.Trace("ConvertImage() " + fileToConvert);
                // The shutdown check comes before the argument checks, so every call is refused
                // once shutdown starts. It sits outside the lock, so a caller already waiting on
                // the lock still converts.
                if(shuttingDown)
                {
                    throw new Exception("Software was shutting down, retry!");
                }
                else if (string.IsNullOrWhiteSpace(fileToConvert))
                    throw new FaultException("Invalid argument, cannot be empty.");
                else if (!File.Exists(fileToConvert))
                    throw new FaultException("File not found.");

                // One static lock serializes all conversions, so the native library sees one call
                // at a time and working describes a single conversion.
                lock(locker)
                {
                    bool conversionResult = false;
                    working = true;
                    // The output is written next to the source as its path plus ".RTF", for
                    // example C:\a\doc.hed gives C:\a\doc.hed.RTF. Success also requires that file
                    // to exist afterwards.
                    conversionResult = (HighEdit.NgHeConvertHedToRtf(fileToConvert, fileToConvert + ".RTF")
                             && File.Exists(fileToConvert + ".RTF"));
                    Logger.Trace("conversionResult " + conversionResult.ToString());
                    working = false;
                    
                    Logger.Trace("Convert Image called and completed - " + conversionResult.ToString() + " - " + fileToConvert);
                    return conversionResult;
                }

            }
        }
    }

    /// <summary>
    /// This class declares the "GalraNo.HighEdit.dll" unmanaged methods which will be used by HighEdit Conversion engine.
    /// </summary>
    class HighEdit
    {
        private HighEdit()
        {
        }

        /// <summary>
        /// Initializes the memory, number of the particular sessions and various parameters and returns TRUE as soon as it successfully executes the "NgHeInit" function.
        /// </summary>
        /// <param name="index">Specifies the session index</param>
        /// <returns>Upon successful execution, returns TRUE, Otherwise FALSE.</returns>
        [DllImport("GalraNo.HighEdit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NgHeInit(int index);

        /// <summary>
        /// Shows or Hides the HED Image while conversion.
        /// </summary>
        /// <param name="show">Specifies whether to show or hide while calling.</param>
        [DllImport("GalraNo.HighEdit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void NgHeShow(bool show);

        /// <summary>
        /// Converts the HED file to an RTF file.
        /// </summary>
        /// <param name="fileSrc">Specifies the source file</param>
        /// <param name="fileDest">Specifies the destination image path</param>
        /// <returns>Returns TRUE if the conversion is done successfully, else returns false.</returns>
        [DllImport("GalraNo.HighEdit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NgHeConvertHedToRtf(string fileSrc, string fileDest);

        /// <summary>
        /// Loads HED document from filesrc using printerName and prints it
        /// </summary>
        [DllImport("GalraNo.HighEdit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NgHeLoadDoc(string printerName, string fileSrc);
        
        /// <summary>
        /// Converts the HED file to a PDF file.
        /// </summary>
        /// <param name="printerName">Specifies the printer name</param>
        /// <param name="fileSrc">Specifies the source file</param>
        /// <returns>Returns TRUE if the conversion is done successfully, else returns false.</returns>
        [DllImport("GalraNo.HighEdit.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NgHeConvertHedToPDF(string printerName, string fileSrc);

    }
}
