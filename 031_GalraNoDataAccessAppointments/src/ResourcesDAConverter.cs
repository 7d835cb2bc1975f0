/*
 * Maps between resource-type strings and the ResourceType enum, and copies a cache Resource into
 * the contract Resource. ToResource sends the cached string type through ToResourceType and copies
 * every other field across unchanged.
 */
using GalraNo.Contract.Appointments;

namespace GalraNo.DataAccess.Appointments
{
    public static class ResourcesDAConverter
    {
        /// <summary>
        /// These three strings are the only recognised text forms; string == compares ordinally and
        /// case-sensitively, so "person" would not match.
        /// </summary>
        private const string ResourcePerson = "Person";
        private const string ResourcePlace = "Place";
        private const string ResourceThing = "Thing";

        public static ResourceType ToResourceType(string resource)
        {
            if (resource == ResourcePerson)
                return ResourceType.Person;
            if (resource == ResourcePlace)
                return ResourceType.Place;
            if (resource == ResourceThing)
                return ResourceType.Thing;
            // Any unmatched string, null included, falls back to Person, so "Room" yields Person
            // instead of raising an error.
            return ResourceType.Person;

        }

        public static Resource ToResource(iFX.Cache.Resource resource)
        {
            return new Resource
                       {
                           ResourceId = resource.ResourceId,
                           Description = resource.Description,
                           ResourceType = ToResourceType(resource.ResourceType),
                           Details = resource.Details,
                           ProviderId = resource.ProviderId,
                           UserId = resource.UserId,
                           DailyTemplateInd = resource.DailyTemplateInd,
                           DeleteInd = resource.DeleteInd,
                           AvailHolidayInd = resource.AvailHolidayInd,
                           Interval = resource.Interval                           
                       };
        }

        /// <summary>
        /// Inverse of ToResourceType for the three named values, so Place round-trips through
        /// "Place" back to Place; any other enum value, such as a cast undefined number, yields
        /// "Person".
        /// </summary>
        public static string ToString(ResourceType resource)
        {
            if (resource == ResourceType.Person)
                return ResourcePerson;
            if (resource == ResourceType.Place)
                return ResourcePlace;
            if (resource == ResourceType.Thing)
                return ResourceThing;
            return ResourcePerson;
        }
    }
}
