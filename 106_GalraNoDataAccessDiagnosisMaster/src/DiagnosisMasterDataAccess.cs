/*
 * Reads diagnosis data for the current session's user, practice and enterprise from the main
 * database and returns it as contract entities. Every public operation opens its own
 * DatabaseClient, runs inline SQL or a named stored procedure through SmartDataTable, and maps the
 * rows with EntityHelper. The diagnosis-list operations first look up the practice's diagnosis
 * library in PreferenceCache, and return an empty list when the practice has no cached preference
 * entry. Their rows then pass through MapDiagnosisMaster, which fills in parsed dates and a group
 * id. Two private probes count a procedure's parameters in sys.parameters to decide which optional
 * arguments to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.DiagnosisMaster;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.DiagnosisMaster
{
    using DiagnosisMaster = global::GalraNo.Contract.DiagnosisMaster.DiagnosisMaster;

    /// <summary>
    /// Implements IDiagnosisMasterDataAccess with no fields of its own, so all per-call context
    /// comes from Session, Settings and PreferenceCache.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class DiagnosisMasterDataAccess : InProcServiceBase, IDiagnosisMasterDataAccess
    {
        /// <summary>
        /// Like the other operations here, this one is marked so WCF does not require a transaction
        /// scope for the call.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisCategory> GetDiagnosisCategories(Guid providerId)
        {
            // Returns the categories linked to the provider, ordered by their sequence number. If
            // the provider has none, it falls back to the categories registered as master files
            // for the session's practice that are flagged to show in the EHR.
            using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var sdt = new SmartDataTable("SELECT icm.icd_category_id, icm.description " +
                                             " FROM provider_mstr pm, provider_icd_category_mstr picm, icd_category_mstr icm" +
                                             " WHERE pm.provider_id = picm.provider_id" +
                                             " AND picm.icd_category_id = icm.icd_category_id" +
                                             " AND pm.provider_id = p_provider_id" +
                                             " AND icm.delete_ind <> 'Y'" +
                                             " AND pm.delete_ind <> 'Y'" +
                                             " AND icm.delete_ind <> 'Y'" +
                                             " ORDER BY picm.seq_nbr",
                    session,
                    new SmartParam("p_provider_id", providerId)))
                {
                    var categories = new EntityHelper<DiagnosisCategory>(sdt);

                    // Count() enumerates the helper once to test for rows. A provider with at
                    // least one linked category that is not deleted returns here and never reaches
                    // the practice query.
                    if (categories.Count() != 0)
                    {
                        return categories;
                    }
                }

                // The fallback keys on Session.PracticeId rather than providerId, so every
                // provider without linked categories in the same practice gets the same list.
                // There is no ORDER BY, so rows come back in whatever order the database gives.
                using (var sdt = new SmartDataTable("SELECT icd_category_id, description FROM icd_category_mstr icm INNER JOIN practice_mstr_files pmf ON icm.icd_category_id = pmf.mstr_file_id " +
                                           "WHERE pmf.practice_id = p_PracticeId AND icm.delete_ind <> 'Y' AND icm.show_in_ehr_ind = 'Y'",
                                           session,
                                           new SmartParam("p_PracticeId", Session.PracticeId)))
                {
                    return new EntityHelper<DiagnosisCategory>(sdt);
                }
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisFavorite> GetDiagnosisFavorites()
        {
            using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Favorite lists are filtered to the signed-in user (Session.UserId) and ordered
                // by seq_no; this method takes no user argument.
                using (var sdt = new SmartDataTable("SELECT diag_favorite_id, diag_favorite_name, user_id, seq_no FROM diagnosis_favorite_mstr WHERE user_id = p_userId ORDER BY seq_no",
                    session,
                    new SmartParam("p_userId", Session.UserId)))
                {
                    return new EntityHelper<DiagnosisFavorite>(sdt);
                }
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisMaster> SearchDiagnoses(string searchPhrase)
        {
            // SingleOrDefault returns null when the cache has no entry for the session's practice,
            // which leads to the empty-list return below. It throws if more than one entry
            // matches.
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                // The practice's diagnosis-library preference, read as a Guid, is passed to the
                // procedure as pi_diag_lib_id.
                var diagLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DiagnosisLibrary);

                using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    var smartParams = new List<SmartParam>();
                    smartParams.Add(new SmartParam("pi_search", searchPhrase));
                    smartParams.Add(new SmartParam("pi_diag_lib_id", diagLibId));
                    // pi_enterprise_id is sent only when ng_search_diagnosis declares more than
                    // eight parameters, so the same code can call a procedure with or without that
                    // parameter.
                    if (enterpriseIdExists())
                        smartParams.Add(new SmartParam("pi_enterprise_id", Session.EnterpriseId));

                    using (var sdt = new SmartDataTable("ng_search_diagnosis",
                        session,
                        smartParams.ToArray()))
                    {
                        // Take(20) caps the result: a phrase matching 35 rows returns the first 20
                        // in the procedure's order.
                        return MapDiagnosisMaster(sdt).Take(20);
                    }
                }
            }
            // Reached when no practice preference is cached; callers get an empty sequence, not
            // null.
            return new List<DiagnosisMaster>();
        }
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisMaster> GetFavoriteDiagnoses(Guid favoriteId)
        {
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                var diagLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DiagnosisLibrary);

                using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    var smartParams = new List<SmartParam>();
                    // pi_search is sent as null because this lookup is by favorite list, not by
                    // phrase.
                    smartParams.Add(new SmartParam("pi_search", null));
                    smartParams.Add(new SmartParam("pi_favorite_id", favoriteId));
                    smartParams.Add(new SmartParam("pi_diag_lib_id", diagLibId));
                    smartParams.Add(new SmartParam("pi_practice_id", Session.PracticeId));
                    smartParams.Add(new SmartParam("pi_user", Session.UserId));

                    using (var sdt = new SmartDataTable("ng_search_favorite",
                        session,
                        smartParams.ToArray()))
                    {
                        // Passing favoriteId stamps it into GroupId on every returned row, tying
                        // each diagnosis to the favorite list it came from.
                        return MapDiagnosisMaster(sdt, favoriteId);
                    }
                }
            }
            return new List<DiagnosisMaster>();
        }
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisMaster> GetCategoryDiagnoses(Guid categoryId, Guid providerId)
        {
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                var diagLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DiagnosisLibrary);
                using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    var smartParams = new List<SmartParam>();
                    smartParams.Add(new SmartParam("pi_search", null));

                    smartParams.Add(new SmartParam("pi_category_id", categoryId));
                    smartParams.Add(new SmartParam("pi_provider_id", providerId));
                    smartParams.Add(new SmartParam("pi_user", Session.UserId));
                    smartParams.Add(new SmartParam("pi_diag_lib_id", diagLibId));
                    smartParams.Add(new SmartParam("pi_practice_id", Session.PracticeId));

                    using (var sdt = new SmartDataTable("ng_search_categories",
                        session,
                        smartParams.ToArray()))
                    {
                        // categoryId is likewise written into GroupId on each row.
                        return MapDiagnosisMaster(sdt, categoryId);
                    }
                }
            }
            return new List<DiagnosisMaster>();
        }
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisMaster> GetChronicDiagnoses(string patientId)
        {
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                var diagLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DiagnosisLibrary);

                using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    var smartParams = new List<SmartParam>();
                    smartParams.Add(new SmartParam("pi_search", null));
                    smartParams.Add(new SmartParam("pi_patient_id", patientId));
                    smartParams.Add(new SmartParam("pi_diag_lib_id", diagLibId));
                    // 'Y' is passed here; GetPatientDiagnoses calls the same procedure with 'N'.
                    smartParams.Add(new SmartParam("pi_chronic_ind", 'Y'));
                    // Practice and enterprise ids are added together, and only when
                    // ng_search_patient_diag declares more than five parameters.
                    if (practiceIdExists())
                    {
                        smartParams.Add(new SmartParam("pi_practice_id", Session.PracticeId));
                        smartParams.Add(new SmartParam("pi_enterprise_id", Session.EnterpriseId));
                    }

                    using (var sdt = new SmartDataTable("ng_search_patient_diag",
                        session,
                        smartParams.ToArray()))
                    {
                        return MapDiagnosisMaster(sdt);
                    }
                }
            }
            return new List<DiagnosisMaster>();
        }

        /// <summary>
        /// Counts the rows SQL Server's sys.parameters catalog holds for ng_search_patient_diag,
        /// one per declared parameter. It opens a separate connection, so each patient-diagnosis
        /// request runs this extra query before its search.
        /// </summary>
        private bool practiceIdExists()
        {
            using (var session = new DatabaseClient(InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
            {
                var cmd = "SELECT name FROM sys.parameters WHERE object_id = OBJECT_ID('ng_search_patient_diag')";
                using (var sdt = new SmartDataTable(cmd, session))
                {
                    // A procedure with exactly five parameters yields 5 rows and false; six yields
                    // true.
                    return sdt.Count > 5;
                }
            }
        }

        /// <summary>
        /// Same probe for ng_search_diagnosis with a threshold of eight, used by SearchDiagnoses
        /// before it builds its parameter list.
        /// </summary>
        private bool enterpriseIdExists()
        {
            using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var cmd = "SELECT name FROM sys.parameters WHERE object_id = OBJECT_ID('ng_search_diagnosis')";
                using (var sdt = new SmartDataTable(cmd,session))
                {
                    return sdt.Count > 8;
                }
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DiagnosisMaster> GetPatientDiagnoses(string patientId)
        {
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                var diagLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DiagnosisLibrary);

                using (var session = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    var smartParams = new List<SmartParam>();
                    smartParams.Add(new SmartParam("pi_search", null));
                    smartParams.Add(new SmartParam("pi_patient_id", patientId));
                    smartParams.Add(new SmartParam("pi_diag_lib_id", diagLibId));
                    // Apart from this 'N' in place of 'Y', the parameter list matches
                    // GetChronicDiagnoses.
                    smartParams.Add(new SmartParam("pi_chronic_ind", 'N'));
                    if (practiceIdExists())
                    {
                        smartParams.Add(new SmartParam("pi_practice_id", Session.PracticeId));
                        smartParams.Add(new SmartParam("pi_enterprise_id", Session.EnterpriseId));
                    }

                    using (var sdt = new SmartDataTable("ng_search_patient_diag",
                        session,
                        smartParams.ToArray()))
                    {
                        return MapDiagnosisMaster(sdt);
                    }
                }
            }
            return new List<DiagnosisMaster>();
        }

        /// <summary>
        /// Materializes all rows into a list so the edits below stay on the returned objects.
        /// groupId defaults to new Guid(), which equals Guid.Empty.
        /// </summary>
        private IEnumerable<DiagnosisMaster> MapDiagnosisMaster(SmartDataTable sdt, Guid groupId = new Guid())
        {
            var eds = new EntityHelper<DiagnosisMaster>(sdt).ToList();

            foreach (var ed in eds)
            {
                DateTime dtP;
                // Each date string must be exactly eight digits in year, month, day order, and
                // DateTimeStyles.None allows no surrounding whitespace. A null, empty or malformed
                // string leaves the DateTime property as the mapping set it.
                if (DateTime.TryParseExact(ed.ExpirationDateString, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dtP))
                {
                    ed.ExpirationDate = dtP;
                }

                if (DateTime.TryParseExact(ed.EffectiveDateString, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dtP))
                {
                    ed.EffectiveDate = dtP;
                }
                // Only a non-empty id overwrites GroupId, so SearchDiagnoses and the two patient
                // lookups keep whatever value the mapping gave it.
                if (groupId != Guid.Empty)
                {
                    ed.GroupId = groupId;
                }

                // Every row gets "N", overwriting any value the mapping set for this property.
                ed.RiskAdjustCodeIndicator = "N";
            }
            return eds;
        }
    }
}
