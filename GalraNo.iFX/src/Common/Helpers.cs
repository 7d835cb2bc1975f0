using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace GalraNo.iFX.Common
{
    /// <summary>
    /// Reflection helpers for headers and logging.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The session context types in the given assemblies: data contracts with a constructor taking the
        /// session (the form a session builds its contexts with). They travel as known types in the
        /// in-process session header.
        /// </summary>
        public static List<Type> GetContextKnownTypesInAssemblies(Assembly[] assemblies)
        {
            var types = new List<Type>();
            foreach (var assembly in assemblies)
            {
                Type[] exported;
                try
                {
                    exported = assembly.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                types.AddRange(exported.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                    && t.IsDefined(typeof(DataContractAttribute), false)
                    && t.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .Any(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.Name == "Session")));
            }
            return types;
        }

        /// <summary>An element with one child per readable property of the object (value as text, empty for null).</summary>
        public static XElement GetObjectPropertyXml(string elementName, object value)
        {
            var element = new XElement(elementName);
            if (value != null)
            {
                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    element.Add(new XElement(property.Name, Convert.ToString(property.GetValue(value, null))));
                }
            }
            return element;
        }
    }
}
