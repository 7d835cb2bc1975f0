using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using RenvoVo.Server.Logging;

namespace GalraNo.Contract.Mobile.ApplicationInfo
{
    /// <summary>
    /// What the mobile app asks the server about itself: versions, licence, database, logs.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IApplicationInfoManager : IService
    {
        [OperationContract]
        ApplicationInformation GetApplicationInfo();

        [OperationContract]
        bool GetDatabaseStatus();

        /// <summary>The log files under the server's Logs folder.</summary>
        [OperationContract]
        IEnumerable<FileVersion> Logs();

        /// <summary>One log file, deflated.</summary>
        [OperationContract]
        LogResponse Log(LogRequest request);

        [OperationContract]
        bool GetEmptyResponse();

        /// <summary>Always faults, so the client can see how a server fault reaches it.</summary>
        [OperationContract]
        bool ThrowException();
    }
}
