using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.Mobile.UserTimeZone
{
    /// <summary>
    /// Time zone settings of a named zone, as the data access reads them.
    /// </summary>
    public interface ITimeZoneSettingsEngine : IService
    {
        TimeZoneSettings GetTimeZoneSettings(string timeZone);
    }
}
