using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalraNo.Data;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// The preference groups, read from the main database: each group is loaded on first use after a
    /// Refresh and then kept until the next Refresh or Close.
    /// </summary>
    public static class PreferenceCache
    {
        private static PreferenceGroups groups = new PreferenceGroups();

        public static PreferenceGroups Groups { get { return groups; } }

        /// <summary>Drops the loaded groups; with immediately, loads every group again now.</summary>
        public static void Refresh(bool immediately)
        {
            var fresh = new PreferenceGroups();
            if (immediately)
            {
                fresh.LoadAll();
            }
            groups = fresh;
        }

        /// <summary>Drops the loaded groups.</summary>
        public static void Close()
        {
            groups = new PreferenceGroups();
        }
    }

    /// <summary>
    /// The preference groups of one load. Tables (each item_name holds a key's member name): practice_pref and
    /// practice_defaults (practice_id, item_name, item_value), enterprise_pref (enterprise_id, item_name,
    /// item_value), system_information (item_name, item_value), and the universal preferences: the
    /// preference_list rows of user -1 joined to their preferences.preference_name.
    /// </summary>
    public class PreferenceGroups
    {
        private readonly Lazy<List<PracticePreference>> practice = Group(
            "SELECT practice_id AS owner_id, item_name, item_value FROM practice_pref",
            id => new PracticePreference { PracticeId = id });

        private readonly Lazy<List<PracticeDefaultsPreference>> practiceDefaults = Group(
            "SELECT practice_id AS owner_id, item_name, item_value FROM practice_defaults",
            id => new PracticeDefaultsPreference { PracticeId = id });

        private readonly Lazy<List<EnterprisePreference>> enterprise = Group(
            "SELECT enterprise_id AS owner_id, item_name, item_value FROM enterprise_pref",
            id => new EnterprisePreference { EnterpriseId = id });

        private readonly Lazy<List<SystemPreference>> system = Group(
            "SELECT 'system' AS owner_id, item_name, item_value FROM system_information",
            id => new SystemPreference());

        private readonly Lazy<List<UniversalPreference>> universal = new Lazy<List<UniversalPreference>>(LoadUniversal, LazyThreadSafetyMode.PublicationOnly);

        /// <summary>One entry per practice with preferences.</summary>
        public IEnumerable<PracticePreference> Practice { get { return practice.Value; } }

        /// <summary>One entry per practice with defaults.</summary>
        public IEnumerable<PracticeDefaultsPreference> PracticeDefaults { get { return practiceDefaults.Value; } }

        /// <summary>One entry per enterprise with preferences.</summary>
        public IEnumerable<EnterprisePreference> Enterprise { get { return enterprise.Value; } }

        /// <summary>One entry holding the system information settings; empty when none are stored.</summary>
        public IEnumerable<SystemPreference> System { get { return system.Value; } }

        /// <summary>One entry per stored universal preference whose name is a key.</summary>
        public IEnumerable<UniversalPreference> Universal { get { return universal.Value; } }

        internal void LoadAll()
        {
            Practice.Count();
            PracticeDefaults.Count();
            Enterprise.Count();
            System.Count();
            Universal.Count();
        }

        private static Lazy<List<T>> Group<T>(string sql, Func<string, T> create) where T : IPreferenceSet
        {
            return new Lazy<List<T>>(() => CacheData.Load<PreferenceRow>(sql)
                .GroupBy(r => r.OwnerId)
                .Select(g =>
                {
                    var set = create(g.Key);
                    foreach (var row in g)
                    {
                        set.Set(row.Name, row.Value);
                    }
                    return set;
                })
                .ToList(), LazyThreadSafetyMode.PublicationOnly);
        }

        private static List<UniversalPreference> LoadUniversal()
        {
            var preferences = new List<UniversalPreference>();
            foreach (var row in CacheData.Load<PreferenceRow>(
                "SELECT pr.preference_name AS owner_id, pr.preference_name AS item_name, pl.preference_value AS item_value "
                + "FROM preferences pr, preference_list pl WHERE pr.preference_id = pl.preference_id AND pl.user_id = -1"))
            {
                UniversalPreferenceKey key;
                if (Enum.TryParse(row.Name, true, out key))
                {
                    preferences.Add(new UniversalPreference { UniversalPreferenceKey = key, UserPreferenceValue = new SmartValue(row.Value) });
                }
            }
            return preferences;
        }
    }
}
