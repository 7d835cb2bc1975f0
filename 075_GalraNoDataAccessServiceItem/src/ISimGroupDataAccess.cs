/*
 * WCF service contract for service item groups: checking whether a group has location/payer rows,
 * listing its members filtered by payer and location, and listing all its members; serviceItemId
 * carries the group name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ServiceItem
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ISimGroupDataAccess
    {
        [OperationContract]
        bool SimGroupLocationPayerExists(Guid simLibraryId, string serviceItemId);

        [OperationContract]
        IEnumerable<SimGroupMember> GetSimGroupLocationPayer(Guid simLibraryId, string serviceItemId,
                                                                Guid payerId, Guid locationId);

        [OperationContract]
        IEnumerable<SimGroupMember> GetSimGroupMembers(Guid simLibraryId, string serviceItemId);
    }
}
