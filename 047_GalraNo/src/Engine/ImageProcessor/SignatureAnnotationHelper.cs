/*
 * Keeps one TalleRio.exe helper process running and forwards signature-annotation requests to it
 * over a local HTTP WCF endpoint. Each public method first asks the nested CreateProcessor to
 * start the helper, which returns early when a process of that name already exists. It then calls
 * the helper through a channel from EstablishClient, retrying until it gets a non-null result or
 * 30 seconds pass. If a call throws, every TalleRio.exe on the machine is terminated so the next
 * pass starts a new one. The static locker4 serialises process starts across all instances and
 * threads, and the static SignatureAnnotationPID stores the last process id that was not 888.
 */
namespace GalraNo.Engine.ImageProcessor
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.ImageProcessor;
    using GalraNo.iFX.Contract;
    using RenvoVo.Server;
    using GalraNo.Core.Logging;

    [IxlaTra]
    [InProcServiceBehavior]
    public class SignatureAnnotationHelper : InProcServiceBase, ISignatureAnnotationHelper, IService, IDisposable
    {
        /// <summary>
        /// Static, so one value is shared by all instances; each public method writes it after
        /// StartSignatureAnnotation, unless the result is 888.
        /// </summary>
        private static uint SignatureAnnotationPID;
        /// <summary>
        /// Default port, and also the exact text EstablishClient looks for inside SAURL when it
        /// substitutes the configured port.
        /// </summary>
        private string SAPort = "9011";
        /// <summary>
        /// EstablishClient connects to this URL with its port replaced by the SAPort app setting,
        /// the same port passed on the child's command line.
        /// </summary>
        private string SAURL = @"http://localhost:9011/SignatureAnnotation";
        /// <summary>
        /// Win32 interop that starts TalleRio.exe under the current Windows
        /// identity. Calls are serialised on the static locker4.
        /// </summary>
        private class CreateProcessor
        {
            /// <summary>
            /// Filled by CreateProcessAsUser through its out parameter; the fields follow the
            /// native layout in order, so they must not be reordered.
            /// </summary>
            public struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public UInt32 dwProcessId;
                public UInt32 dwThreadId;
            }

            /// <summary>
            /// Native startup block passed by ref; the native side reads cb as the structure size,
            /// so cb must be set before the call.
            /// </summary>
            public struct STARTUPINFO
            {
                public Int32 cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public UInt32 dwX;
                public UInt32 dwY;
                public UInt32 dwXSize;
                public UInt32 dwYSize;
                public UInt32 dwXCountChars;
                public UInt32 dwYCountChars;
                public UInt32 dwFillAttribute;
                public UInt32 dwFlags;
                public Int16 wShowWindow;
                public Int16 cbReserved2;
                public IntPtr lpReserved2;
                public IntPtr hStdInput;
                public IntPtr hStdOutput;
                public IntPtr hStdError;
            }
            /// <summary>
            /// Shared by the token duplication and by both attribute arguments of
            /// CreateProcessAsUser; Length is set from Marshal.SizeOf before use.
            /// </summary>
            public struct SECURITY_ATTRIBUTES
            {
                public int Length;
                public IntPtr lpSecurityDescriptor;
                public bool bInheritHandle;
            }

            [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
            public static extern bool CloseHandle(IntPtr handle);

            /// <summary>
            /// Uses the ANSI entry point, so the command line and directory strings are marshalled
            /// as ANSI text.
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            public extern static bool CreateProcessAsUser(IntPtr hToken, String lpApplicationName, String lpCommandLine,
                ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes,
                bool bInheritHandle, Int32 dwCreationFlags, IntPtr lpEnvironment,
                String lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
                out PROCESS_INFORMATION lpProcessInformation);

            [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx")]
            public static extern bool DuplicateTokenEx(IntPtr ExistingTokenHandle, uint dwDesiredAccess,
                ref SECURITY_ATTRIBUTES lpThreadAttributes, int TokenType,
                int ImpersonationLevel, ref IntPtr DuplicateTokenHandle);

            /// <summary>
            /// Blocks until the handle is signalled or the timeout in milliseconds runs out,
            /// whichever comes first.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 WaitForSingleObject(IntPtr handle, Int32 dwMilliseconds);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

            /// <summary>
            /// Runs the signature annotation process as a user process
            /// </summary>
            /// <returns>user's process</returns>
            public UInt32 StartSignatureAnnotation()
            {
                // The process scan and the launch happen under one static lock, so two concurrent
                // callers can't both see no helper and start two copies.
                lock (locker4)
                {
                    // If any running process is named TalleRio, or the Mono check matches
                    // TalleRio.exe, no launch happens and 888 is returned at once.
                    foreach (Process p in Process.GetProcesses())
                    {
                        if (p.ProcessName == "TalleRio" || ImageProcessor.CreateProcessor.RunsUnderMono(p, "TalleRio.exe"))
                        {
                            return 888; // existing PID is used, not a failure
                        }
                    }

                    UInt32 dwProcId;
                    try
                    {
                        IntPtr hUserToken = new IntPtr(0);
                        IntPtr hNewUserToken = new IntPtr(0);
                        bool result;

                        // Built with a null security descriptor and no handle inheritance; its
                        // Length must be set after construction because it depends on the
                        // structure size.
                        SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                        sa.bInheritHandle = false;
                        sa.Length = Marshal.SizeOf(sa);
                        sa.lpSecurityDescriptor = (IntPtr)0;
                        // Token of the Windows identity this code runs under, which is duplicated
                        // and handed to the child.
                        hUserToken = System.Security.Principal.WindowsIdentity.GetCurrent().Token;
                        // Convert the impersonation token into a Primary token
                        const UInt32 GENERIC_ALL = 0x10000000;

                        // On Mono the duplication is skipped and result is true, because the Mono
                        // path later returns before any Win32 launch.
                        result = ImageProcessor.CreateProcessor.OnMono || DuplicateTokenEx(hUserToken,
                                          GENERIC_ALL,
                                          ref sa,
                                          2,
                                          1,
                                          ref hNewUserToken);

                        // A failure is only logged; the launch is still attempted with whatever
                        // hNewUserToken holds.
                        if (!result)
                        {
                            Logger.Error("DuplicateTokenEx failed with " + Marshal.GetLastWin32Error());
                        }

                        // cb is set to the marshalled size, an empty desktop string is passed, and
                        // wShowWindow is zero.
                        STARTUPINFO si = new STARTUPINFO();
                        si.cb = Marshal.SizeOf(si);
                        si.lpDesktop = "";
                        si.wShowWindow = 0;

                        StringBuilder sbCmd = new StringBuilder();
                        int keepAlive;
                        // SAKeepAliveTime is read in seconds and sent in milliseconds: "45"
                        // becomes 45000, while a missing or non-numeric value gives 30000.
                        string timeout = System.Configuration.ConfigurationManager.AppSettings.Get("SAKeepAliveTime");
                        if (Int32.TryParse(timeout, out keepAlive))
                        {
                            keepAlive = keepAlive * 1000;
                        }
                        else
                        {
                            keepAlive = 30000;
                        }

                        // The setting is only checked for being an integer; if it parses, the
                        // original text is passed on unchanged, otherwise "9011" is used.
                        string sasPort = System.Configuration.ConfigurationManager.AppSettings.Get("SAPort");
                        int portChk;
                        if (!Int32.TryParse(sasPort, out portChk))
                        {
                            sasPort = "9011";
                        }

                        // This builds, for example, "TalleRio.exe 30000 9011
                        // 4321": keep-alive in milliseconds, port, then this process's id.
                        // lpApplicationName is null, so Windows finds the executable from the
                        // first token of this line.
                        sbCmd.Append("TalleRio.exe ");
                        sbCmd.Append(keepAlive);
                        sbCmd.Append(" ");
                        sbCmd.Append(sasPort);
                        sbCmd.Append(" ");
                        sbCmd.Append(System.Diagnostics.Process.GetCurrentProcess().Id);
                        string strCmd = sbCmd.ToString();  //"TalleRio.exe " + keepAlive, port and the current process ID
                        // Under Mono the command line and port go to StartUnderMono, and its
                        // return value becomes this method's result without any Win32 calls.
                        if (ImageProcessor.CreateProcessor.OnMono) return ImageProcessor.CreateProcessor.StartUnderMono(strCmd, sasPort);
                        PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
                        string domainName = ".";  // local machine
                        // "." is passed as the current directory, 0x08000000 as the creation
                        // flags, and a zero environment pointer, so no environment block is
                        // supplied.
                        result = CreateProcessAsUser(hNewUserToken,
                              null,
                              strCmd,               // uses app path
                              ref sa,
                              ref sa,
                              false,
                              0x08000000,
                              (System.IntPtr)0,
                              domainName,
                              ref si,
                              out pi);
                        // On failure pi keeps its default zero fields, so the code below works on
                        // zero handles and returns process id 0.
                        if (!result)
                        {
                            Logger.Error("CreateProcessAsUser failed with " + Marshal.GetLastWin32Error());
                        }
                        else
                        {
                            Logger.Trace("CreateProcessAsUser success - " + strCmd);
                        }

                        // Waits at most one second for the new process handle, which pauses the
                        // caller before its first request unless the child exits sooner.
                        WaitForSingleObject(pi.hProcess, 1000);
                        CloseHandle(pi.hProcess);
                        CloseHandle(pi.hThread);

                        result = CloseHandle(hNewUserToken);
                        if (!result)
                        {
                            Logger.Error("CloseHandle FAILED with " + Marshal.GetLastWin32Error());
                        }

                        // 0 after a failed launch; unlike 888, callers store it in
                        // SignatureAnnotationPID.
                        dwProcId = pi.dwProcessId; // always set even if failed
                    }
                    catch (Exception exc)
                    {
                        // Any exception in the launch block, including from config or interop, is
                        // logged and reported as 888.
                        Logger.Error("Run TalleRio converter failure " + exc.ToString());
                        dwProcId = 888; // error on CreateProcessAsUser return default PID
                    }

                    return dwProcId;
                }  // End lock
            }
        }  //end CreateProcessor
        /// <summary>
        /// Gets the Signature Annotation from EMR file
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>The signature annotation</returns>
        public string GetEmrSignaturePreferenceString(string filePath, AnnotationPreferences annotationPreferences, string text)
        {
            // One CreateProcessor and one client are created per request; the client is reused for
            // every retry, and only its creation can throw before the loop.
            var proc = new CreateProcessor();

            bool retry = true;
            string sigblock = string.Empty;
            var client = EstablishClient();
            DateTime dtnow = DateTime.Now;
            // Deadline is 30000 ms from now; the loop condition is checked before each pass, so a
            // call started just before the deadline still runs to completion.
            dtnow = dtnow.AddMilliseconds(10000 * 3);

            bool result = false;
            while (retry == true && DateTime.Now < dtnow)
            {
                int tNow;
                tNow = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Logger.Trace(tNow + " DateTime.Now " + DateTime.Now.ToString());
                // Runs on every pass, so after the catch below has killed the helper, the next
                // pass launches a new one.
                uint pid = proc.StartSignatureAnnotation();
                if (pid != 888) // don't overwrite real pid
                {
                    SignatureAnnotationPID = pid;
                }
                try
                {
                    sigblock = client.GetEmrSignaturePreferenceString(filePath, annotationPreferences, text);
                    // A null reply counts as not ready; continue goes straight back to the
                    // deadline check, with no delay between attempts.
                    if (sigblock == null)
                    {
                        Logger.Trace("ImGearPage null retry");
                        retry = true;
                        continue;
                    }

                    result = true;
                    retry = false;
                }
                catch (Exception e)
                {
                    // On any exception, this takes the helper's process name, TalleRio.exe. It
                    // then terminates every Win32_Process of that name on this machine, so the
                    // next pass starts a fresh one.
                    string processName = "TalleRio.exe";
                    ManagementScope scope = new ManagementScope(@"\\"
                                                                + System.Environment.MachineName +
                                                                @"\root\cimv2");
                    scope.Connect();
                    // The name has backslashes and single quotes escaped for the WQL string
                    // literal; with "TalleRio.exe" the query matches that exact process name.
                    ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Process WHERE Name='" +
                                                        processName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                    ManagementObjectCollection procCollection = searcher.Get();

                    foreach (ManagementObject soManagementObjectInner in procCollection)
                    {
                        soManagementObjectInner.InvokeMethod("Terminate", null);
                    }
                    Logger.Trace("client timeout " + e.Message);
                }
            }
            // Closed once after the loop, whether it ended in success or at the deadline.
            if (client != null)
            {
                ((ICommunicationObject)client).Close();
            }
            // Reached when no pass returned a non-null value within 30 seconds; the caller gets an
            // ApplicationException and no partial result.
            if (result == false)
            {
                Logger.Trace(System.Threading.Thread.CurrentThread.ManagedThreadId + " Failed to add signature annotation");
                throw new ApplicationException("Failed to add signature annotation");
            }
            return sigblock;
        }

        /// <summary>
        /// Follows the same launch, retry, kill and deadline rules as
        /// GetEmrSignaturePreferenceString, but asks the helper for the annotation image as a byte
        /// array.
        /// </summary>
        public Byte[] GetIcsImageSignatureAnnotationsBlob(string filePath, AnnotationPreferences annotationPreferences, string text)
        {
            var proc = new CreateProcessor();

            byte[] icsImage = null;
            bool retry = true;
            var client = EstablishClient();
            DateTime dtnow = DateTime.Now;
            dtnow = dtnow.AddMilliseconds(10000 * 3);

            bool result = false;
            while (retry == true && DateTime.Now < dtnow)
            {
                int tNow;
                tNow = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Logger.Trace(tNow + " DateTime.Now " + DateTime.Now.ToString());
                uint pid = proc.StartSignatureAnnotation();
                if (pid != 888) // don't overwrite real pid
                {
                    SignatureAnnotationPID = pid;
                }
                try
                {
                    icsImage = client.GetIcsImageSignatureAnnotationsBlob(filePath, annotationPreferences, text);
                    // A null array is treated like a null string above: the pass is retried until
                    // the deadline.
                    if (icsImage == null)
                    {
                        Logger.Trace("ImGearPage null retry");
                        retry = true;
                        continue;
                    }

                    result = true;
                    retry = false;
                }
                catch (Exception e)
                {
                    // Same termination step as in GetEmrSignaturePreferenceString: every
                    // Win32_Process named TalleRio.exe is terminated before the next pass.
                    string processName = "TalleRio.exe";
                    ManagementScope scope = new ManagementScope(@"\\"
                                                                + System.Environment.MachineName +
                                                                @"\root\cimv2");
                    scope.Connect();
                    ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Process WHERE Name='" +
                                                        processName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                    ManagementObjectCollection procCollection = searcher.Get();

                    foreach (ManagementObject soManagementObjectInner in procCollection)
                    {
                        soManagementObjectInner.InvokeMethod("Terminate", null);
                    }
                    Logger.Trace("client timeout " + e.Message);
                }
            }
            if (client != null)
            {
                ((ICommunicationObject)client).Close();
            }
            if (result == false)
            {
                Logger.Trace(System.Threading.Thread.CurrentThread.ManagedThreadId + " Failed to add signature annotation");
                throw new ApplicationException("Failed to add signature annotation");
            }
            return icsImage;
        }


        /// <summary>
        /// Starts the Signature Annotation process
        /// </summary>
        private void StartSAProcess()
        {
            string path = string.Empty;
            var proc = new CreateProcessor();
            ISignatureAnnotation client = EstablishClient();
            DateTime dtnow = DateTime.Now;
            dtnow = dtnow.AddMilliseconds(30 * 1000);
        }
        /// <summary>
        /// Establishes a client used for sending signature annotation requests
        /// </summary> 
        /// <returns>The client to use</returns>
        private ISignatureAnnotation EstablishClient()
        {
            // Message size and reader quotas are raised to Int32.MaxValue (2147483647) so large
            // image blobs can be received in one message.
            BasicHttpBinding bind = new BasicHttpBinding();
            bind.MaxReceivedMessageSize = 2147483647;
            bind.MaxBufferSize = Int32.MaxValue;
            bind.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            bind.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            // A call that takes longer than 15 seconds throws, which sends the caller to its catch
            // block and kills the helper; with the 30-second deadline this allows about two slow
            // attempts.
            bind.ReceiveTimeout = new TimeSpan(0, 0, 15);
            bind.OpenTimeout = new TimeSpan(0, 0, 15);
            bind.SendTimeout = new TimeSpan(0, 0, 15);

            string sasPort = ConfigurationManager.AppSettings.Get("SAPort");
            int portChk;
            if (!Int32.TryParse(sasPort, out portChk))
            {
                sasPort = SAPort;
            }
            // The replacement only matches while SAURL contains ":" + SAPort + "/"; any other URL
            // is used unchanged.
            EndpointAddress address = new EndpointAddress(SAURL.Replace(":" + SAPort + "/", ":" + sasPort + "/"));
            ChannelFactory<ISignatureAnnotation> factory =
                new ChannelFactory<ISignatureAnnotation>(bind, address);

            ISignatureAnnotation client = null;

            // If CreateChannel throws, client is still null, so the Abort branch is skipped and
            // the null check below turns the failure into a CommunicationException.
            try
            {
                client = factory.CreateChannel();
            }
            catch
            {
                if (client != null)
                {
                    ((ICommunicationObject)client).Abort();
                }
            }

            if (client == null)
            {
                throw new CommunicationException("Could not create communications channel to HED conversion tool for PDF conversion.");
            }

            return client;
        }

        /// <summary>
        /// Empty: channels are closed inside each request method, and the instance holds nothing
        /// else to release.
        /// </summary>
        public void Dispose()
        {

        }
        /// <summary>
        /// Static lock taken by CreateProcessor.StartSignatureAnnotation, shared by every instance
        /// in the process.
        /// </summary>
        public static Object locker4 = new Object();
    }
}
