/*
 * Declares the service contract for procedure lookups: a search driven by a SearchCriteria object,
 * and the procedures most often performed at a location by a user within a number of past days.
 */
using GalraNo.Contract.ProcedureMaster;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ProcedureMaster
{
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IProcedureMasterDataAccess : IService
	{
		[OperationContract]
		IEnumerable<Contract.ProcedureMaster.ProcedureMaster> Search(SearchCriteria searchCriteria);

		[OperationContract]
		IEnumerable<Contract.ProcedureMaster.ProcedureMaster> GetTopNPerformed(Guid locationId, Int32 userId, Int32 topN,
			Int32 daysBack);
	}
}
