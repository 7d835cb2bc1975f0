using System.ServiceProcess;

namespace GalraNo.Service.MobileHost
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] servicesToRun;
 
            servicesToRun = new ServiceBase[]
			{ 
				new MobileHost() 
			};

            // Blocks until the service stops; this process hosts only MobileHost.
            ServiceBase.Run(servicesToRun);
        }
    }
}
