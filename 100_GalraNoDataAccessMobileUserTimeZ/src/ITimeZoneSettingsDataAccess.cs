/*
 * Declares the service contract for time zone lookups: getting settings for a named zone, and
 * converting a server time to local time by reference id.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.Mobile.UserTimeZone
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ITimeZoneSettingsDataAccess : IService
    {
        [OperationContract]
        TimeZoneSettings GetTimeZoneSettings(string timeZone);

        [OperationContract]
        TimeZoneAdjustedDateTime GetTimeZoneAdjustedDateTime(DateTime serverTime, int referenceId);
    }
}
