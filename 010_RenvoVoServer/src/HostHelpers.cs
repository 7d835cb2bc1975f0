using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows.Forms;

using GalraNo.Core;
using GalraNo.Core.ExceptionHandling;
using GalraNo.Core.Logging;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;

using ServiceModelEx;

namespace RenvoVo.Server
{
	public static class HostHelpers
	{

		#region Delegates

		public static event EventHandler Initializing;

		public static event EventHandler Initialized;

		public static event EventHandler Launching;

		public static event EventHandler Launched;

		public static event EventHandler Closing;

		public static event EventHandler Closed;

		#endregion

		#region Fields

		private static readonly List<ServiceHost> hosts = new List<ServiceHost>();

		/// <summary>
		/// Determines if the current instance owns the Logging.
		/// </summary>
		private static bool _ownerOfLogging;

		private static readonly List<string> services = new List<string>();

		public static IEnumerable<string> Services { get { return services.ToArray(); } }

		private static readonly List<Form> m_HostForms = new List<Form>();

		private static readonly List<Thread> m_HostFormThreads = new List<Thread>();

		#endregion

		#region Constants

		/// <summary>
		/// Loads the GalraNo assemblies found in the BaseDirectory directory.
		/// </summary>
		static HostHelpers()
		{
			// Runs once before any member is used, so GalraNoAssemblies already holds every
			// loadable GalraNo assembly from the base directory.
			var baseInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

			// Select the files that are DLLs that start with GalraNo except for HighEdit
			var fileInfos = baseInfo.GetFiles("*.dll").Where(f => f.Name.StartsWith("GalraNo")
				&& (!f.Name.Contains("HighEdit"))).ToArray();

			foreach (var t in fileInfos)
			{
				try
				{
					// A DLL that fails to load is reported and skipped; startup goes on, and a
					// service type it held later fails in FindServiceType.
					Assembly.LoadFile(t.FullName);
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex);
				}
			}

			// Takes every assembly in the domain, not just the ones loaded here; callers filter by
			// name prefix themselves.
			GalraNoAssemblies = AppDomain.CurrentDomain.GetAssemblies();
		}

		public static Assembly[] GalraNoAssemblies { get; private set; }
		#endregion

		#region Methods

		/// <summary>
		/// Logs a fatal message and throws an Exception.
		/// </summary>
		/// <param name="message"></param>
		private static void LogAndThrow(string message)
		{
			Logger.Fatal(message);
			throw new InvalidOperationException(message);
		}

		/// <summary>
		/// Searches the loaded GalraNo assemblies for a type with a specific name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static System.Type FindServiceType(string name)
		{
			System.Type serviceType = null;

			// The first exported type whose full name matches wins, in assembly load order.
			foreach (var assembly in GalraNoAssemblies.Where(a => a.FullName.StartsWith("GalraNo")))
			{
				var types = assembly.GetExportedTypes();
				serviceType = types.FirstOrDefault(t => t.FullName == name);

				if (serviceType != null)
				{
					break;
				}

			}

			// A missing type stops startup here through the thrown exception; null is never
			// returned.
			if (serviceType == null)
			{
				LogAndThrow(
					String.Format(CultureInfo.CurrentUICulture,
					"iFX - " + Resources.ExceptionMissingServiceType, name, AppDomain.CurrentDomain.BaseDirectory));
			}

			return serviceType;
		}

		/// <summary>
		/// Picks a host based on behaviors.
		/// </summary>
		/// <param name="name">Service name</param>
		/// <returns>The service host</returns>
		public static ServiceHost SelectHost(string name)
		{
			IntranetServiceHost host = null;
			Type serviceType = FindServiceType(name);

			var behaviors = serviceType.GetCustomAttributes(typeof(IServiceBehavior), false);

			// Only the first service behavior attribute is checked; a type without
			// IntranetServiceBehaviorAttribute yields null and no host is added.
			var serviceBehavior = (IServiceBehavior)behaviors.FirstOrDefault();
			var childContainer = RootServiceContainer.Instance.GetNestedContainer();

			if (serviceBehavior is IntranetServiceBehaviorAttribute)
			{
				var parameters = new Dictionary<string, object>
				{
					{ "serviceType", serviceType },
					// Mono's NetTcp transport cannot share a port between hosts: each service listens on the
					// base address's port plus its place in the services list (the first on the port itself).
					{ "baseAddresses", new[] { new UriBuilder(Settings.SmartClientBaseAddress) { Port = Settings.SmartClientBaseAddress.Port + Settings.Services.Select(se => se.Name).ToList().IndexOf(name) }.Uri } }
				};
				// The nested container builds the host with the service type and the smart client
				// base address as constructor arguments.
				host = (IntranetServiceHost)childContainer.GetInstance<IIntranetServiceHost>(
					new StructureMap.Pipeline.ExplicitArguments(parameters));
			}

			if (host != null)
			{
				host.SetDataContractSerializer();
				// Throws if a Streamed or Mtom contract breaks the streaming pattern, which stops
				// startup.
				ValidateHostForStreamedOperationPattern(host);
			}

			return host;
		}

		#region Event Helpers
		private static void RaiseInitializing()
		{
			if (Initializing != null)
			{
				Initializing(null, null);
			}
		}

		private static void RaiseInitialized()
		{
			if (Initialized != null)
			{
				Initialized(null, null);
			}
		}

		private static void RaiseLaunching()
		{
			if (Launching != null)
			{
				Launching(null, null);
			}
		}

		private static void RaiseLaunched()
		{
			if (Launched != null)
			{
				Launched(null, null);
			}
		}

		private static void RaiseClosing()
		{
			if (Closing != null)
			{
				Closing(null, null);
			}
		}

		private static void RaiseClosed()
		{
			if (Closed != null)
			{
				Closed(null, null);
			}
		}
		#endregion

		/// <summary>
		/// Initializes ServiceFramework with values taken from the config file.
		/// ServiceFramework delegates.
		/// Settings singleton.
		/// </summary>
		private static void Initialize()
		{
			try
			{
				if (Settings.EncryptConfiguration)
				{
					// Protects the configuration file before any other setting is used.
					Configuration.ProtectFile();
				}

				string logName = AppDomain.CurrentDomain.BaseDirectory;
				var processName = Process.GetCurrentProcess().ProcessName;
				string logFile = logName + "\\Logs\\" + processName + ".log";

				// Only set up the logger if logging is not already happening
				if (!Logger.Logging)
				{
					_ownerOfLogging = true;
					Logger.StartLogging(new XLogWriter(processName, logFile));

					InstanceMgr.InitializeProcessInstance(new InstanceMgr(processName, Logger.DefaultLogTarget));
				}

				// Check for the log level 
				#region LogLevel

				if (Settings.LogLevel.ToUpper().Contains("DEBUG"))
				{
					Logger.LevelSettings.EnableAllLevels();
				}
				else if (Settings.LogLevel.ToUpper().Contains("SQL"))
				{
					Logger.LevelSettings.EnableDefaultLevels();
					Logger.LevelSettings.LogSQL = true;
				}
				else
				{
					Logger.LevelSettings.EnableDefaultLevels();
				}
				#endregion

				StartHostDiagnostics();

				#region Cache Initialization
				ListCache.Refresh();
				PreferenceCache.Refresh(false);
				#endregion
			}
			catch (Exception ex)
			{
				// Some issue occurred during startup. Make sure the error is logged to the event log.
				EventLogEx.WriteEntrySafe(
					"GalraNo.Core",
					String.Format(CultureInfo.CurrentUICulture,
					"iFX - " + Resources.ExceptionHostInitializationError, ex.Message),
					EventLogEntryType.Error
				);
				throw ex;
			}

		}

		private static void StartHostDiagnostics()
		{
				HostDiagnosticsManager.Start(Process.GetCurrentProcess().ProcessName);
		}

		/// <summary>
		/// Selects and adds a host for each registered Service entry in the config file. 
		/// </summary>
		private static void Add()
		{
			// Add a host of domain policy into the current host process.
			if (Settings.DomainPolicyEnabled)
			{
				hosts.Add(new DomainPolicyServiceHost(typeof(DomainPolicyRetriever), new[] { Settings.DomainPolicyBaseAddress }));
				Logger.Trace("DomainPolicyServiceHost added");
			}

			// Every configured contract must resolve before any host is built, so a bad name fails
			// before hosts are created.
			ValidateEndpointContractType();

			// build host for each endpoint
			Settings.Services.Select(se => se.Name).ToList().ForEach(s =>
			{
				var host = SelectHost(s);

				// Add Hosts
				if (host != null)
				{
					hosts.Add(host);
					Logger.Trace("Host " + s + " added");
				}
			});

		}

		/// <summary>
		/// Opens all the hosts that were created and added in Add().
		/// 
		/// </summary>
		private static void Open()
		{
			// Hosts open in the order added, so the domain policy host opens first when enabled. A
			// failure part way leaves earlier hosts open until Start calls Close.
			foreach (var host in hosts)
			{
				host.Open();
				Logger.Trace("Host " + host.Description.Name + " added");
				services.Add(host.Description.ConfigurationName);
				HostDiagnosticsManager.Metrics.ServiceHostCount.Increment();
			}

			// Host form threads start only after every service host has opened.
			foreach (var hostFormThread in m_HostFormThreads)
			{
				hostFormThread.Start();
				Logger.Trace("Host " + hostFormThread.Name + " added");
				services.Add(hostFormThread.Name);
				HostDiagnosticsManager.Metrics.ServiceHostCount.Increment();
			}
		}

		/// <summary>
		/// Closes all the host forms in hosts and m_HostForms.
		/// Closes cache.
		/// Closes log.
		/// </summary>
		public static void Close()
		{
			Logger.Trace("Close called ");
			RaiseClosing();

			// close up
			foreach (var host in hosts)
			{
				// Only open hosts are closed gracefully; faulted or never-opened hosts are
				// aborted.
				if (host.State == CommunicationState.Opened) 
				{
					host.Close();
					Logger.Trace("Host " + host.Description.Name + " closed");
				}
				else
				{
					host.Abort();
				}
			}
			hosts.Clear();

			foreach (var form in m_HostForms)
			{
				try
				{
					// Forms are closed on their own UI thread; a failure for one form is reported
					// and the rest still close.
					form.Invoke(new MethodInvoker(() => form.Close()), null);
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex);
				}
			}

			foreach (var hostFormThread in m_HostFormThreads)
			{

				if (hostFormThread.IsAlive)
				{
					// Waits up to 2 seconds per thread, then moves on whether or not it has ended.
					hostFormThread.Join(2000);
				}
				Logger.Trace("Host " + hostFormThread.Name + " closed");
			}
			m_HostForms.Clear();
			m_HostFormThreads.Clear();

			services.Clear();

			ListCache.Close();
			PreferenceCache.Close();

			// Can only close the logger if the owner of the logger is the same as the current instance.
			if (Logger.Logging && _ownerOfLogging)
			{
				Logger.StopLogging(10000);
				Logger.DefaultLogTarget.Dispose();
			}

			// Raise a closed event
			RaiseClosed();
		}

		/// <summary>
		/// This method initializes, adds, and opens the hosts.
		/// </summary>
		/// <param name="launch">A callback to start a interactive UI thread (after hosts being started in sequence)</param>
		public static void Start(LaunchHost launch)
		{
			// if we have no interactive delegate then throw since main thread would block
			if (launch == null)
			{
				throw new InvalidOperationException(Resources.ExceptionMissingLaunchHostDelegate);
			}

			try
			{
				RaiseInitializing();

				Initialize();

				RaiseInitialized();

				// host all services in config file
				Add();

				Open();

				RaiseLaunching();

				// Runs after all hosts are open; any exception from here back to Initializing
				// triggers Close before it is rethrown.
				launch();

				RaiseLaunched();

				Logger.Trace("All hosts started");
			}
			catch (Exception ex)
			{
				Close();
				throw ex;
			}
		}

		/// <summary>
		/// Validates that the contract types for each of the endpoints and for client specified endpoints exist.
		/// </summary>
		private static void ValidateEndpointContractType()
		{
			foreach (var endPoint in Settings.Services.Select(s => s.Endpoints).SelectMany(endPoints => endPoints.Cast<ServiceEndpointElement>()))
			{
				FindServiceType(endPoint.Contract);
			}

			// Client endpoints without a contract name are skipped.
			foreach (var contractType in Settings.ClientEndpoints.Cast<ChannelEndpointElement>().Select(s => s.Contract).Where(contract => !string.IsNullOrEmpty(contract)))
			{
				FindServiceType(contractType);
			}

		}

		private static void ValidateHostForStreamedOperationPattern(ServiceHost host)
		{
			var contrats = host.Description.Endpoints.Select(s => s.Contract.ContractType).Where(
				c => c.Name.EndsWith("Streamed") || c.Name.EndsWith("Mtom"));

			foreach (var contract in contrats)
			{
				foreach (var method in contract.GetMethods())
				{
					// A streamed operation may take at most one parameter; that parameter and any
					// non-void return must each be a Stream, Message, valid message contract or
					// IXmlSerializable type.
					if ((method.GetParameters().Count() > 1) ||
						(method.ReturnType != typeof(void) && ValidateParameter(method.ReturnType, true) == false) ||
						(method.GetParameters().Length > 0 && ValidateParameter(method.GetParameters()[0].ParameterType, false) == false))
					{
						throw new InvalidOperationException("Invalid streaming contract '" + contract.Name
							+ "'. Each operation must conform to the streaming operation pattern. Please see the MSDN help for the TransferMode enumeration for details.");
					}
				}
			}
		}

		private static bool ValidateMessageContract(Type paramType, bool isReturnType)
		{
			var hasSingleMessageBodyMember = false;

			// Check if it has a MessageContractAttribute
			if (paramType.GetCustomAttributes(typeof(MessageContractAttribute), false).Length > 0)
			{
				// Check if only one MessageBodyMemberAttribute or less
				var memberAttributesCount = (from propertyInformation in paramType.GetProperties() from attribute in propertyInformation.GetCustomAttributes(false) where attribute is MessageBodyMemberAttribute select attribute).Count();
				// A return message contract needs exactly one body member; a parameter may have
				// none or one.
				hasSingleMessageBodyMember = isReturnType ? memberAttributesCount == 1 : memberAttributesCount <= 1;

				// Check if the MessageBodyMemberAttribute is a stream
				if (hasSingleMessageBodyMember && memberAttributesCount == 1)
				{
					// With exactly one body member, that member must be typed as Stream.
					hasSingleMessageBodyMember = paramType
						.GetProperties()
						.Single(pi => pi.GetCustomAttributes(false).Any(a => a is MessageBodyMemberAttribute))
						.PropertyType == typeof(System.IO.Stream);
				}
			}

			return hasSingleMessageBodyMember;
		}

		/// <summary>
		/// Validates that an Object implements the IXmlSerializable interface.
		/// </summary>
		/// <param name="paramType"></param>
		/// <returns></returns>
		private static bool ValidateIXmlSerializable(Type paramType)
		{
			return (paramType.GetInterface("IXmlSerializable", true)
				!= null);
		}

		private static bool ValidateParameter(Type paramType, bool isReturnType)
		{
			// This is also valid if it is a Stream or Message
			return (paramType == typeof(System.IO.Stream)
				|| paramType == typeof(System.ServiceModel.Channels.Message)
				|| ValidateMessageContract(paramType, isReturnType)
				|| ValidateIXmlSerializable(paramType));
		}
		#endregion
	}
}
