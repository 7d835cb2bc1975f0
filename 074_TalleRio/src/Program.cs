using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Engine.ImageProcessor;

namespace TalleRio
{
    /// <summary>
    /// The signature annotation process SignatureAnnotationHelper starts as
    /// "TalleRio.exe keepAliveMs port hostPid": serves the signature annotation service at
    /// http://localhost:port/SignatureAnnotation until the keep-alive time has passed or the host
    /// process has ended (without arguments: port 9011, 30 s, no host to watch).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int keepAlive = 30000, hostProcessId = 0;
            string port = "9011";
            if (args.Length == 3)
            {
                if (!int.TryParse(args[0], out keepAlive))
                {
                    keepAlive = 30000;
                }
                port = args[1];
                hostProcessId = int.Parse(args[2]);
            }

            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            using (var host = new ServiceHost(typeof(SignatureAnnotation)))
            {
                host.AddServiceEndpoint(typeof(ISignatureAnnotation), binding, "http://localhost:" + port + "/SignatureAnnotation");
                host.Open();
                for (DateTime until = DateTime.Now.AddMilliseconds(keepAlive); DateTime.Now < until && (hostProcessId == 0 || HostRuns(hostProcessId)); )
                {
                    Thread.Sleep(500);
                }
            }
        }

        private static bool HostRuns(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
