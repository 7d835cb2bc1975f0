/*
 * Defines the service contract for the four application info reads, each exposed as an operation
 * that the in-process data access class implements.
 */
using System;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ApplicationInfo
{
    [ServiceContract(Namespace = "http://contracts.example")]
    public interface IApplicationInfoDataAccess : IService
    {
        [OperationContract]
        bool GetDatabaseStatus();

        [OperationContract]
        Guid GetSiteId();

        [OperationContract]
        string GetDbVersion();

        [OperationContract]
        string GetKBMVersion();
    }
}
