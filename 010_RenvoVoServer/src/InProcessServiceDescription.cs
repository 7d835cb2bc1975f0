using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace RenvoVo.Server
{
    /// <summary>
    /// Describes one in-process service: the contract, where and how it is reached, its
    /// implementation and its throttling limits.
    /// </summary>
    public sealed class InProcessServiceDescription
    {
        /// <summary>
        /// With this constructor every throttle starts at int.MaxValue, which in effect leaves the
        /// service unthrottled.
        /// </summary>
        public InProcessServiceDescription(Type contractType)
            : this(contractType, int.MaxValue, int.MaxValue, int.MaxValue)
        {

        }

        private InProcessServiceDescription(Type contractType, int maxCalls, int maxInstances, int maxSessions)
        {
            if (contractType == null)
            {
                throw new ArgumentNullException(nameof(contractType));
            }

            // Each limit must be positive or exactly -1; zero and values below -1 are rejected.
            if (maxCalls == 0 || maxCalls < -1)
            {
                throw new ArgumentNullException(nameof(maxCalls));
            }

            if (maxInstances == 0 || maxInstances < -1)
            {
                throw new ArgumentNullException(nameof(maxInstances));
            }

            if (maxSessions == 0 || maxSessions < -1)
            {
                throw new ArgumentNullException(nameof(maxSessions));
            }


            ContractType = contractType;
            ThrottledMaxCalls = maxCalls;
            ThrottledMaxInstances = maxInstances;
            ThrottledMaxSessions = maxSessions;
        }

        /// <summary>
        /// Set by AssignAddressAndBinding and not by either constructor.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The async contract type (typically a contract without the I prefix)
        /// </summary>
        public Type AsyncContractType { get; set; }

        public Binding Binding { get; set; }

        /// <summary>
        /// A behavior to plug into the client chanel pipeline
        /// </summary>
        public IEndpointBehavior ClientBehavior { get; set; }

        /// <summary>
        /// The service contract type
        /// </summary>
        public Type ContractType { get; set; }

        /// <summary>
        /// An <see cref="IErrorHandler" /> implementation
        /// </summary>
        public Type CustomErrorHandler { get; set; }

        /// <summary>
        /// A reference to the service implementations
        /// </summary>
        public Type Implementation { get; set; }

        public InstanceContextMode InstanceContextMode { get; set; }

        /// <summary>
        /// These setters skip the range checks the constructor applies.
        /// </summary>
        public int ThrottledMaxCalls { get; set; }
        public int ThrottledMaxInstances { get; set; }
        public int ThrottledMaxSessions { get; set; }
    }
}
