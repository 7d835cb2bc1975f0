/*
 * Defines the WCF operations a mobile client calls to read its user settings and to fetch the
 * lookup lists for picking new ones. The lists cascade: an enterprise id narrows practices, a
 * practice id narrows locations, and all three narrow both provider queries, while a country code
 * narrows time zones.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.TimeZones;
using GalraNo.Contract.OrganizationalUnits;
using GalraNo.Contract.Providers;
using Enterprise = GalraNo.Contract.OrganizationalUnits.Enterprise;
using Location = GalraNo.Contract.OrganizationalUnits.Location;
using Practice = GalraNo.Contract.OrganizationalUnits.Practice;

namespace GalraNo.Contract.Mobile.UserSettings
{
    /// <summary>
    /// The namespace is part of the contract's wire identity, so changing it breaks clients built
    /// against the current one.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IUserSettingsManager : IService
    {
        [OperationContract]
        UserSettings Get();

        [OperationContract]
        IEnumerable<Country> GetCountries();

        [OperationContract]
        IEnumerable<TimeZones.TimeZone> GetTimeZones(string countryCode);

        [OperationContract]
        IEnumerable<Enterprise> GetEnterprises();

        [OperationContract]
        IEnumerable<Practice> GetPractices(string enterpriseId);

        [OperationContract]
        IEnumerable<Location> GetLocations(string practiceId);

        [OperationContract]
        IEnumerable<Provider> GetProviders(string enterpriseId, string practiceId, System.Guid locationId);

		[OperationContract]
        IEnumerable<Provider> GetReferingProviders(string enterpriseId, string practiceId, System.Guid locationId);
    }
}
