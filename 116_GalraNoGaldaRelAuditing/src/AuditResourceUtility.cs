using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace GalraNo.GaldaRel.Auditing
{
    /// <summary>
    /// This class is used to store a resource message
    /// </summary>
    public class AuditResourceUtility
    {
        /// <summary>
        /// This is used to store a culture
        /// </summary>
        private static CultureInfo cn;

        /// <summary>
        /// This is used to store a resource manager
        /// </summary>
        private static ResourceManager rm;

        /// <summary>
        /// This is a static constructor of the class
        /// </summary>
        static AuditResourceUtility()
        {
            rm = new ResourceManager(AuditResource.ResourceManager.BaseName, Assembly.GetExecutingAssembly());
            cn = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// This method is used to pass a key and associated values and obtain an audit message
        /// </summary>
        /// <param name="key">A string key</param>
        /// <param name="values">The associated values</param>
        /// <returns>An audit message</returns>
        public static string GetAuditResourceByKey(string key, object values)
        {
            // Null is returned for a missing key or template, so callers must handle null.
            if (string.IsNullOrEmpty((key)))
                return null;

            // Looked up in the culture captured once in the static constructor, not the caller's
            // current culture.
            var value = rm.GetString(key, cn);

            if (string.IsNullOrEmpty(value))
                return null;

            // Get all the public properties of the object
            PropertyInfo[] properties = values.GetType().GetProperties();

            // Set the placeholder with the value of the property
            foreach (var property in properties)
            {
                string placeholder = property.Name;
                string actualValue = Convert.ToString(property.GetValue(values, null));
                // Placeholders are raw property names with no delimiters, so every occurrence of
                // the name anywhere in the template is replaced, and a name that is a prefix of
                // another (Id, IdType) can overwrite part of the longer one first. A null property
                // value becomes an empty string.
                value = value.Replace(placeholder, actualValue);

            }
            // The timestamp is wrapped in braces and prefixed.
            return "{" + GetServerDateTime() + "} " + value;
        }

        /// <summary>
        /// This method is used to get a server date time
        /// </summary>
        /// <returns>A server date time</returns>
        public static string GetServerDateTime()
        {
            var serverTime = new GalraNo.Data.ServerDateTime();
            // Formatted as month/day/year with a 24-hour clock followed by the zone abbreviation.
            return string.Format("{0} {1}", serverTime.ToString("MM/dd/yyyy HH:mm:ss"), serverTime.Abbreviation);
        }
    }
}
