namespace GalraNo.Engine.OrganizationalUnits
{
    using GalraNo.Contract.OrganizationalUnits;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Defines the <see cref="IOrganizationalUnitsEngine" />.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.example")]
    public interface IOrganizationalUnitsEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Gets a list of locations for the current user.
        /// </summary>
        /// <returns>An IEnumerable of <see cref="Location"/> containing the ILocation data.</returns>
        [OperationContract]
        IEnumerable<Location> GetUserLocations(string practiceId);

        /// <summary>
        /// Gets the specified location if it exists.
        /// </summary>
        [OperationContract]
        Location GetLocation(System.Guid locationId);
    }
}
