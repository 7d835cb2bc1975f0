/*
 * Declares the service contract that returns the service categories linked to a given provider,
 * each with its id and description.
 */
using GalraNo.Contract.ProcedureMaster;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ServiceCategoryMaster
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IServiceCategoryMasterDataAccess : IService
    {
        [OperationContract]
        IEnumerable<Contract.ProcedureMaster.ServiceCategoryMaster> Get(Guid providerId);
    }
}
