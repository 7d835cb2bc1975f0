using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace GalraNo.iFX.Core
{
    /// <summary>
    /// Raised when a patient record changed (or vanished) between the time a user read it and the time the
    /// user's change was about to be saved; the change must not be applied.
    /// </summary>
    [Serializable]
    public class PatientSafetyException : Exception
    {
        public PatientSafetyException(string message) : base(message)
        {
        }

        protected PatientSafetyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Compares the copy of a record a user worked on with the copy now in the database.
    /// </summary>
    public static class PatientSafetyCheck
    {
        /// <summary>
        /// Throws PatientSafetyException when the current record is missing or a simple public property
        /// (text, number, date, id, flag) that both copies carry (neither null nor its type's default) differs
        /// from the cached one. A value only one copy holds (one the save fills in, a name the database does not
        /// keep) and the save's own stamps (Create..., Created..., Modify..., Modified...; an add stamps its rows
        /// more than once) are not compared, nor are collections and nested objects. Two nulls pass. A date
        /// kept by day only (a yyyyMMdd column) matches a time of that day.
        /// </summary>
        public static void Check<T>(T cached, T current)
        {
            if (cached == null && current == null)
            {
                return;
            }
            if (cached == null || current == null)
            {
                throw new PatientSafetyException(typeof(T).Name + " record no longer matches: it was removed or was not loaded.");
            }
            var changed = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType) && !p.Name.StartsWith("Modif", StringComparison.Ordinal) && !p.Name.StartsWith("Creat", StringComparison.Ordinal))
                .Where(p => Carries(p, cached) && Carries(p, current) && !Same(p.GetValue(cached, null), p.GetValue(current, null)))
                .Select(p => p.Name)
                .ToArray();
            if (changed.Length > 0)
            {
                throw new PatientSafetyException(typeof(T).Name + " record was changed by another user (" + string.Join(", ", changed) + ").");
            }
        }

        private static bool Carries(PropertyInfo property, object record)
        {
            object value = property.GetValue(record, null);
            Type type = property.PropertyType;
            return value != null && !(type.IsValueType && Nullable.GetUnderlyingType(type) == null && value.Equals(Activator.CreateInstance(type)));
        }

        private static bool Same(object cached, object current)
        {
            if (cached is DateTime && current is DateTime)
            {
                DateTime a = (DateTime)cached, b = (DateTime)current;
                return a == b || (a.Date == b.Date && (a.TimeOfDay == TimeSpan.Zero || b.TimeOfDay == TimeSpan.Zero));
            }
            return Equals(cached, current);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }
    }
}
