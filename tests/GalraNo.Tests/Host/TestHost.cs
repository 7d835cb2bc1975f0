using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Transactions;
using System.Xml;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Contract.Security;
using GalraNo.Tests.Data;
using RenvoVo.Server;

namespace GalraNo.Tests.Host
{
    /// <summary>
    /// Managers served in-process by the real host framework (010's IntranetServiceHost, as
    /// HostHelpers makes it: NetTcp at &lt;base&gt;/&lt;manager's full name&gt;), each on a free localhost
    /// port, and WCF clients of them that send a SessionHeader (session id, this client's instance
    /// id, a fresh access token) on every call, as the mobile app does. Use in the "Database"
    /// collection, with the managers listed in the test config's system.serviceModel/services:
    ///   using (var db = new TestDatabase())
    ///   using (var host = new TestHost(typeof(UserSecurityManager), typeof(MyManager)))
    ///   {
    ///       TestHost.AddUser(db, 7, "ann", "pw", "0001");
    ///       string session = host.SignIn("ann", "pw", "00001", "0001");
    ///       var mine = host.Client&lt;IMyManager&gt;(session);
    ///   }
    /// A fault reaches the client as a FaultException with the host's text as its Message.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        private readonly Dictionary<Type, Uri> addresses = new Dictionary<Type, Uri>();
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private readonly List<ChannelFactory> factories = new List<ChannelFactory>();

        public TestHost(params Type[] managerTypes)
        {
            foreach (Type type in managerTypes)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                var host = new IntranetServiceHost(type, new Uri("net.tcp://localhost:" + port + "/"));
                host.SetDataContractSerializer();
                hosts.Add(host);
                KeepAmbientTransaction(host.Open);
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    addresses[endpoint.Contract.ContractType] = endpoint.Address.Uri;
                }
            }
        }

        /// <summary>A client of the contract in the given session (a new one when null).</summary>
        public T Client<T>(string sessionId = null)
        {
            var header = new SessionHeader { SessionId = sessionId ?? Guid.NewGuid().ToString(), InstanceId = Guid.NewGuid() };
            // Large answers (document pages) as the host allows them.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            var factory = new ChannelFactory<T>(binding, new EndpointAddress(addresses[typeof(T)]));
            factory.Endpoint.Behaviors.Add(new SessionHeaderBehavior(header));
            // Mono's client reads a fault detail it has no fault contract for as ExceptionDetail and
            // fails on the host's FaultException<T>; any detail is read as XML instead.
            foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
            {
                operation.Faults.Add(new FaultDescription(operation.Name + "Fault") { DetailType = typeof(XmlElement) });
            }
            factories.Add(factory);
            T channel = default(T);
            KeepAmbientTransaction(() => channel = factory.CreateChannel());
            return channel;
        }

        /// <summary>Signs a new session in through UserSecurityManager (030), which this host must serve.</summary>
        public string SignIn(string loginId, string password, string enterpriseId, string practiceId)
        {
            string sessionId = Guid.NewGuid().ToString();
            if (!Client<IUserSecurityManager>(sessionId).Login(loginId, password, enterpriseId, practiceId, Guid.Empty, Guid.Empty, "America/New_York"))
            {
                throw new InvalidOperationException("The sign-in of " + loginId + " was refused.");
            }
            return sessionId;
        }

        /// <summary>
        /// A user who may sign in (password not expiring, not deactivated) with one security group
        /// (id = user id) in the practice; the list cache is refreshed to show the new rows.
        /// </summary>
        public static void AddUser(TestDatabase db, int userId, string loginId, string password, string practiceId, string pin = null)
        {
            db.Execute("INSERT INTO user_mstr (user_id, login_id, password, pin_id, password_expires_ind, deact_invalid_login_user_ind, first_name, last_name) VALUES (@id, @login, @password, @pin, 'N', 'N', @login, 'Test')",
                "@id", userId, "@login", loginId, "@password", password, "@pin", pin);
            db.Execute("INSERT INTO security_groups (group_id, practice_id) VALUES (@id, @practice)", "@id", userId, "@practice", practiceId);
            db.Execute("INSERT INTO user_group_xref (user_id, group_id) VALUES (@id, @id)", "@id", userId);
            ListCache.Refresh();
        }

        /// <summary>
        /// Mono's ServiceHost.Open and ChannelFactory.CreateChannel leave a transaction of their own
        /// as the thread's ambient one, which later database work would join and never commit.
        /// </summary>
        private static void KeepAmbientTransaction(Action action)
        {
            Transaction ambient = Transaction.Current;
            action();
            Transaction.Current = ambient;
        }

        public void Dispose()
        {
            factories.ForEach(f => f.Abort());
            hosts.ForEach(h => h.Abort());
        }

        /// <summary>Puts the client's SessionHeader, with a fresh access token, on each request.</summary>
        private sealed class SessionHeaderBehavior : IEndpointBehavior, IClientMessageInspector
        {
            private readonly SessionHeader header;

            public SessionHeaderBehavior(SessionHeader header)
            {
                this.header = header;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                header.AccessToken = AccessToken.Create();
                Header<SessionHeader>.Add(header, request.Headers);
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState) { }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

            public void Validate(ServiceEndpoint endpoint) { }
        }
    }
}
