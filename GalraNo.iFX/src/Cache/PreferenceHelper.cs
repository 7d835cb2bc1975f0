using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Data;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// Typed reads of universal preferences (cached) and user preferences (user_pref, read on each call). A
    /// missing value, or text that does not convert to T, gives the default passed in.
    /// </summary>
    public static class PreferenceHelper
    {
        public static T GetUniversalPreference<T>(T defaultValue, UniversalPreferenceKey key)
        {
            var preference = PreferenceCache.Groups.Universal.FirstOrDefault(p => p.UniversalPreferenceKey == key);
            return preference == null || preference.UserPreferenceValue.IsNull ? defaultValue : Convert(preference.UserPreferenceValue.GetString(), defaultValue);
        }

        /// <summary>The user's preference of that name, whatever enterprise and practice it was saved under.</summary>
        public static T GetUserPreference<T>(T defaultValue, string itemName, int userId)
        {
            var values = Read("SELECT item_value FROM user_pref WHERE user_id = @user_id AND item_name = @item_name",
                new SmartParam("@user_id", userId), new SmartParam("@item_name", itemName));
            return values.Count == 0 ? defaultValue : Convert(values[0], defaultValue);
        }

        /// <summary>The user's preference of that name saved for the enterprise and practice.</summary>
        public static T GetUserPreference<T>(T defaultValue, string itemName, string enterpriseId, string practiceId, int userId)
        {
            var values = Read("SELECT item_value FROM user_pref WHERE user_id = @user_id AND item_name = @item_name "
                + "AND enterprise_id = @enterprise_id AND practice_id = @practice_id",
                new SmartParam("@user_id", userId), new SmartParam("@item_name", itemName),
                new SmartParam("@enterprise_id", enterpriseId), new SmartParam("@practice_id", practiceId));
            return values.Count == 0 ? defaultValue : Convert(values[0], defaultValue);
        }

        /// <summary>
        /// Every value of the user's preferences whose name starts with itemName (long values are saved over
        /// several numbered items), for the enterprise and practice, in item name order; values that do not
        /// convert are skipped.
        /// </summary>
        public static IEnumerable<T> GetUserPreferences<T>(string itemName, string enterpriseId, string practiceId, int userId)
        {
            var values = Read("SELECT item_value FROM user_pref WHERE user_id = @user_id AND item_name LIKE @item_name "
                + "AND enterprise_id = @enterprise_id AND practice_id = @practice_id ORDER BY item_name",
                new SmartParam("@user_id", userId), new SmartParam("@item_name", itemName + "%"),
                new SmartParam("@enterprise_id", enterpriseId), new SmartParam("@practice_id", practiceId));
            var result = new List<T>();
            foreach (var value in values)
            {
                object converted;
                if (TryConvert(value, typeof(T), out converted))
                {
                    result.Add((T)converted);
                }
            }
            return result;
        }

        private static List<string> Read(string sql, params SmartParam[] parameters)
        {
            return CacheData.Load<PreferenceValue>(sql, parameters).Where(v => v.Value != null).Select(v => v.Value).ToList();
        }

        private static T Convert<T>(string text, T defaultValue)
        {
            object converted;
            return TryConvert(text, typeof(T), out converted) ? (T)converted : defaultValue;
        }

        private static bool TryConvert(string text, Type type, out object converted)
        {
            try
            {
                converted = CacheData.ConvertText(text, type);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                converted = null;
                return false;
            }
        }

        private class PreferenceValue
        {
            [GalraNo.iFX.Data.Entity.Column("item_value")] public string Value { get; set; }
        }
    }
}
