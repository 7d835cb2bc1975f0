/*
 * Holds one shared CachedLists through which callers reach the reference tables; each table is
 * read into a list when its property is first used and kept in that CachedLists. Refresh and Close
 * both replace the shared object with an empty one, so later reads go back to the database while
 * anyone still holding the old object keeps its rows. Loading is keyed by row type and guarded by
 * a Lazy in publication-only mode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// Lists of reference rows read from the main database. Each list is read on first use after a Refresh
    /// (or after Close) and then kept; a list whose read fails is read again on the next use.
    /// </summary>
    public static class ListCache
    {
        /// <summary>
        /// Swapped whole rather than cleared, so a reader that fetched Lists before a Refresh still
        /// sees one consistent set of old lists.
        /// </summary>
        private static CachedLists lists = new CachedLists();

        /// <summary>
        /// Read Lists on each use rather than keeping the returned object, or rows loaded after a
        /// Refresh will not be seen.
        /// </summary>
        public static CachedLists Lists { get { return lists; } }

        /// <summary>Drops every loaded list, so each is read again on its next use.</summary>
        public static void Refresh()
        {
            // Replacing the instance is all it does; no table is read until a property of the new
            // one is used.
            lists = new CachedLists();
        }

        /// <summary>Drops every loaded list.</summary>
        public static void Close()
        {
            // Does the same as Refresh: only the reference to the cached rows is let go.
            lists = new CachedLists();
        }
    }

    /// <summary>
    /// The cached lists of one load; every row of the table, deleted ones included (callers filter).
    /// </summary>
    public class CachedLists
    {
        /// <summary>
        /// Keyed by row class, not table name, so each row class can back only one table; a second
        /// property reading another table into the same class would get whichever table loaded
        /// first.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Lazy<object>> loaded = new ConcurrentDictionary<Type, Lazy<object>>();

        /// <summary>
        /// Each property names its table and row class; the first read loads every row of that
        /// table.
        /// </summary>
        public IEnumerable<Provider> Providers { get { return Get<Provider>("provider_mstr"); } }

        public IEnumerable<User> Users { get { return Get<User>("user_mstr"); } }

        public IEnumerable<ErxProvider> ErxProviders { get { return Get<ErxProvider>("erx_provider_mstr"); } }

        public IEnumerable<ProviderPractice> ProviderPractices { get { return Get<ProviderPractice>("provider_practice_mstr"); } }

        public IEnumerable<Location> Locations { get { return Get<Location>("location_mstr"); } }

        public IEnumerable<Pharmacy> Pharmacies { get { return Get<Pharmacy>("pharmacy_mstr"); } }

        public IEnumerable<Enterprise> Enterprises { get { return Get<Enterprise>("enterprise"); } }

        public IEnumerable<DiagnosisCode> DiagnosisCodes { get { return Get<DiagnosisCode>("diagnosis_code_mstr"); } }

        public IEnumerable<MasterLists> MasterLists { get { return Get<MasterLists>("mstr_lists"); } }

        public IEnumerable<AllergyType> AllergyTypes { get { return Get<AllergyType>("allergy_type_mstr"); } }

        public IEnumerable<UserProviderRelationship> UserProviderRelationships { get { return Get<UserProviderRelationship>("user_provider_relationship"); } }

        public IEnumerable<UserGroupXref> UserGroupXrefs { get { return Get<UserGroupXref>("user_group_xref"); } }

        public IEnumerable<SecurityGroup> SecurityGroups { get { return Get<SecurityGroup>("security_groups"); } }

        public IEnumerable<Practice> Practices { get { return Get<Practice>("practice"); } }

        public IEnumerable<ICD9Code> ICD9Codes { get { return Get<ICD9Code>("icd9cm_code_mstr"); } }

        public IEnumerable<UserProviderXref> UserProviderXrefs { get { return Get<UserProviderXref>("user_provider_xref"); } }

        public IEnumerable<TimezoneXref> TimezoneXrefs { get { return Get<TimezoneXref>("timezone_xref"); } }

        public IEnumerable<ZipCode> ZipCodes { get { return Get<ZipCode>("zip_code_mstr"); } }

        public IEnumerable<TimeZoneLocation> TimeZoneLocations { get { return Get<TimeZoneLocation>("timezone_location"); } }

        public IEnumerable<Resource> Resources { get { return Get<Resource>("resources"); } }

        public IEnumerable<ProviderLocationXref> ProviderLocationXrefs { get { return Get<ProviderLocationXref>("provider_location_xref"); } }

        public IEnumerable<LocalSiteInfo> LocalSites { get { return Get<LocalSiteInfo>("local_site"); } }

        public IEnumerable<IngredientToListEntry> IngredientToListEntries { get { return Get<IngredientToListEntry>("ingredient_list_xref"); } }

        public IEnumerable<IngredientCode> IngredientCodes { get { return Get<IngredientCode>("ingredient_code_mstr"); } }

        public IEnumerable<DrugAllergy> DrugAllergies { get { return Get<DrugAllergy>("drug_allergy_mstr"); } }

        public IEnumerable<ConfigurationOption> ConfigOptions { get { return Get<ConfigurationOption>("config_options"); } }

        public IEnumerable<CodeTables> CodeTables { get { return Get<CodeTables>("code_tables"); } }

        public IEnumerable<AllergyReaction> AllergyReactions { get { return Get<AllergyReaction>("allergy_reaction_mstr"); } }

        public IEnumerable<Allergy> Allergies { get { return Get<Allergy>("allergy_mstr"); } }

        public IEnumerable<PracticeLocationXref> PracticeLocationXrefs { get { return Get<PracticeLocationXref>("practice_location_xref"); } }

        public IEnumerable<Payer> Payers { get { return Get<Payer>("payer_mstr"); } }

        public IEnumerable<Modifier> Modifiers { get { return Get<Modifier>("modifier_mstr"); } }

        public IEnumerable<MedicationToIngredient> MedicationToIngredients { get { return Get<MedicationToIngredient>("medication_ingredient_xref"); } }

        public IEnumerable<GroupPerm> GroupPerms { get { return Get<GroupPerm>("group_perms"); } }

        public IEnumerable<DiagnosisStatus> DiagnosisStatuses { get { return Get<DiagnosisStatus>("diagnosis_status_mstr"); } }

        public IEnumerable<DiagnosisSeverity> DiagnosisSeverities { get { return Get<DiagnosisSeverity>("diagnosis_severity_mstr"); } }

        /// <summary>
        /// A new table needs a row class in Items.cs with a parameterless constructor and a
        /// property here naming its table.
        /// </summary>
        public IEnumerable<CountryCode> CountryCodes { get { return Get<CountryCode>("country_code_mstr"); } }

        private IEnumerable<T> Get<T>(string table) where T : new()
        {
            // GetOrAdd may build more than one Lazy when threads race, but only one is stored.
            // PublicationOnly lets racing threads each run LoadTable and keeps the first result to
            // finish; an exception is not cached, so a failed read is tried again on the next use.
            // AsReadOnly wraps the List so callers cannot change the shared rows through it, and
            // the stored object is cast back to IEnumerable<T>.
            return (IEnumerable<T>)loaded.GetOrAdd(typeof(T), t => new Lazy<object>(
                () => CacheData.LoadTable<T>(table).AsReadOnly(), LazyThreadSafetyMode.PublicationOnly)).Value;
        }
    }
}
