using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>What <see cref="DataTrailHelper.ToDataTrail"/> leaves out of an object's trail.</summary>
    [Flags]
    public enum OmitType
    {
        None = 0,
        /// <summary>Values not set (null, empty text, the type's default): an added record shows what it was given.</summary>
        AuditAdd = 1,
        /// <summary>Identifiers (Guid values, properties named ...Id): they tell a reader of the trail nothing.</summary>
        Identifiers = 2,
        /// <summary>Values that reveal who a person is: names, birth date, SSN, address, phone, e-mail.</summary>
        Revealable = 4,
        AllergyTrail = AuditAdd | Identifiers,
        ProcedureMasterAdd = AuditAdd | Identifiers,
        /// <summary>Every kind of omission above together.</summary>
        ALL = AuditAdd | Identifiers | Revealable,
        /// <summary>The whole object: the trail is empty.</summary>
        Everything = 8 | ALL
    }

    /// <summary>Turns objects and their changes into audit data trails.</summary>
    public static class DataTrailHelper
    {
        private static readonly Regex s_Revealable = new Regex("name|birth|dob|ssn|social|address|street|city|zip|postal|phone|fax|mail", RegexOptions.IgnoreCase);

        /// <summary>
        /// One entry (field, value) per public simple-valued property of the object, less what
        /// <paramref name="omit"/> leaves out; a trail given as the object stays as it is.
        /// </summary>
        public static DataTrail[] ToDataTrail(this object source, OmitType omit = OmitType.None)
        {
            var given = source as IEnumerable<DataTrail>;
            if (given != null)
            {
                return given.ToArray();
            }
            if (source == null || (omit & OmitType.Everything) == OmitType.Everything)
            {
                return new DataTrail[0];
            }
            return Properties(source.GetType())
                .Select(p => new { Property = p, Value = p.GetValue(source, null) })
                .Where(x => !Omitted(x.Property, x.Value, omit))
                .Select(x => new DataTrail { Field = x.Property.Name, NewValue = Format(x.Value) })
                .ToArray();
        }

        /// <summary>
        /// One entry (field, old value, new value) per simple-valued property whose value changed;
        /// a property left empty in the changed object counts as not given (callers clear transient
        /// values that way before comparing).
        /// </summary>
        public static DataTrail[] CompareTo<T>(this T original, T changed) where T : class
        {
            Type type = (original ?? changed)?.GetType();
            if (type == null)
            {
                return new DataTrail[0];
            }
            return Properties(type)
                .Select(p => new DataTrail
                {
                    Field = p.Name,
                    OldValue = original == null ? null : Format(p.GetValue(original, null)),
                    NewValue = changed == null ? null : Format(p.GetValue(changed, null))
                })
                .Where(t => t.OldValue != t.NewValue && !string.IsNullOrEmpty(t.NewValue))
                .ToArray();
        }

        /// <summary>The value as trail text: invariant culture, null stays null.</summary>
        internal static string Format(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                .OrderBy(p => p.MetadataToken);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static bool Omitted(PropertyInfo property, object value, OmitType omit)
        {
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if ((omit & OmitType.AuditAdd) != 0 &&
                (value == null || (value is string && ((string)value).Length == 0) || (type.IsValueType && value.Equals(Activator.CreateInstance(type)))))
            {
                return true;
            }
            if ((omit & OmitType.Identifiers) != 0 && (type == typeof(Guid) || property.Name.EndsWith("Id", StringComparison.Ordinal)))
            {
                return true;
            }
            return (omit & OmitType.Revealable) != 0 && s_Revealable.IsMatch(property.Name);
        }
    }
}
