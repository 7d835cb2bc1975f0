/*
 * Fetches time zone settings for a given time zone from a data access service created for each
 * call.
 */
using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.DataAccess.Mobile.UserTimeZone;
using RenvoVo.Server;

namespace GalraNo.Engine.Mobile.UserTimeZone
{
    public class TimeZoneSettingsEngine : InProcServiceBase, ITimeZoneSettingsEngine
    {
        public TimeZoneSettings GetTimeZoneSettings(string timeZone)
        {
            // The service is disposed after each lookup, so the engine holds no data access state
            // between calls.
            using (var _dataAccess = CreateService<ITimeZoneSettingsDataAccess>())
            {
                return _dataAccess.GetTimeZoneSettings(timeZone);

            }
        }

        public void Dispose()
        {
           
        }
    }
}
