using System;
using System.Collections.Generic;
using GalraNo.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// A set of stored preference values (text) under keys of type TKey.
    /// </summary>
    public abstract class PreferenceSet<TKey> : IPreferenceSet where TKey : struct
    {
        private readonly Dictionary<TKey, string> values = new Dictionary<TKey, string>();

        /// <summary>
        /// The value stored under the key, converted to T (see the cache's text rules); default(T) when the key
        /// has no value or its text does not convert.
        /// </summary>
        public T Preference<T>(TKey key)
        {
            string text;
            if (!values.TryGetValue(key, out text) || text == null)
            {
                return default(T);
            }
            try
            {
                return (T)CacheData.ConvertText(text, typeof(T));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return default(T);
            }
        }

        /// <summary>Stores a value read for the named key; names that are not keys are ignored.</summary>
        void IPreferenceSet.Set(string name, string value)
        {
            TKey key;
            if (Enum.TryParse(name, true, out key))
            {
                values[key] = value;
            }
        }
    }

    /// <summary>One practice's preferences.</summary>
    public class PracticePreference : PreferenceSet<PracticePreferenceKey>
    {
        public string PracticeId { get; internal set; }
    }

    /// <summary>One practice's defaults for new encounters.</summary>
    public class PracticeDefaultsPreference : PreferenceSet<PracticeDefaultsKey>
    {
        public string PracticeId { get; internal set; }
    }

    /// <summary>One enterprise's preferences.</summary>
    public class EnterprisePreference : PreferenceSet<EnterprisePreferenceKey>
    {
        public string EnterpriseId { get; internal set; }
    }

    /// <summary>The system information settings.</summary>
    public class SystemPreference : PreferenceSet<SystemInformationKey>
    {
    }

    /// <summary>One universal (system wide) preference.</summary>
    public class UniversalPreference
    {
        public UniversalPreferenceKey UniversalPreferenceKey { get; internal set; }

        /// <summary>The stored value.</summary>
        public SmartValue UserPreferenceValue { get; internal set; }
    }

    internal interface IPreferenceSet
    {
        void Set(string name, string value);
    }

    /// <summary>A stored preference row: owner id (practice or enterprise), name and value.</summary>
    internal class PreferenceRow
    {
        [Column("owner_id")] public string OwnerId { get; set; }

        [Column("item_name")] public string Name { get; set; }

        [Column("item_value")] public string Value { get; set; }
    }
}
