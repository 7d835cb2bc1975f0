/*
 * Runs read-only searches over a provider's favorite medication orders and groups: each method
 * builds T-SQL text, opens a DatabaseClient from the main database settings and maps the result
 * table to entities through EntityHelper. SearchAllFavorites asks MedicationMaster whether
 * tall-man naming is enabled for the session, and that bool picks the Istrategy (TallManQuery or
 * Query) that Builder turns into a batch resolving an NDC for each favorite. It then appends a
 * name filter and a UNION with user-defined medications whose ndc_id starts with UDM.
 * SearchByFavoritesGroup runs a similar two-part query for one group, and GetFavoriteGroups lists
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;

using GalraNo.Data;
using GalraNo.Contract.MedicationMaster;
using RenvoVo.Server;
using GalraNo.Contract.Mobile.FavoriteMedicationSearch;

namespace GalraNo.DataAccess.Mobile.FavoriteMedicationSearch
{
    /// <summary>
    /// The class declares no fields, so instances keep no database state between calls: each
    /// operation opens and disposes its own DatabaseClient. Of the operations here, only
    /// SearchAllFavorites reads Session, for the tall-man check.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class FavoriteMedicationSearchDataAccess : InProcServiceBase, IFavoriteMedicationSearchDataAccess
    {

        #region IFavoriteMedicationSearchDataAccess Members
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<MedicationMasterSearchResult> SearchAllFavorites(string medName, Guid currentProviderId)
        {
            IEnumerable<MedicationMasterSearchResult> results = null;
            List<SmartParam> parameters = new List<SmartParam>();

            // Added only when a name is given, under the same condition as the WHERE appended
            // after the strategy SQL.
            if (!String.IsNullOrEmpty(medName))
            {
                parameters.Add(new SmartParam("@med_name", medName + "%"));
            }

            parameters.Add(new SmartParam("@provider_id", currentProviderId));

            parameters.Add(new SmartParam("@udm_med_name", medName + "%"));
            parameters.Add(new SmartParam("@udm_provider_id", currentProviderId));

            StringBuilder sql = new StringBuilder();
            GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = new GalraNo.Contract.MedicationMaster.MedicationMaster();
            // Maps the tall-man flag to a strategy. Both strategies are created on every call, and
            // the indexer cannot miss because both bool keys are present.
            Dictionary<bool, Istrategy> dictionary = new Dictionary<bool, Istrategy>();
            dictionary.Add(true, new TallManQuery());
            dictionary.Add(false, new Query());
            // IsTallManEnabled takes the session user id as a string plus the practice and
            // enterprise ids. A true result selects TallManQuery, whose names and descriptions
            // come from the tall-man table when a matching row exists.
            Builder builder = new Builder(dictionary[medicationMaster.IsTallManEnabled(this.Session.UserId.ToString(), this.Session.PracticeId, this.Session.EnterpriseId)]);
            // The batch ends with SELECT ... FROM @tblMed, so the WHERE added next filters that
            // table variable, not the base tables. The per-row NDC loop therefore runs over all of
            // the provider's favorites before the name filter applies, and with tall-man on, the
            // filter matches the substituted name.
            sql.Append(builder.getSQL());
            if (!String.IsNullOrEmpty(medName))
            {
                sql.Append("WHERE ");
                sql.Append("med_name LIKE @med_name ");
            }
            // UNION, not UNION ALL, drops duplicate rows across both parts. Both SELECT lists have
            // 23 columns in the same order. The UDM part puts -1 in med_name_id and 0 in
            // generic_medid, med_route_id and med_dosage_form_id, so keep the two lists aligned
            // when adding columns.
            sql.Append("UNION ");
            //select UDMs
            sql.Append("SELECT -1, u.brand_name AS med_name, x.group_name, coalesce(um.rx_units, '',um.rx_units) AS units, coalesce(u.medid, 0, u.medid), u.dose as med_strength, '', ");
            // Builds medid_desc from the brand name when generic_indicator is 2 and from the
            // generic name otherwise. For example, brand 'X', dose '10 mg', route 'ORAL' and a
            // null form give 'X 10 mg ORAL ', because ISNULL turns the missing part into an empty
            // string.
            sql.Append("CASE u.generic_indicator WHEN 2 THEN u.brand_name  + ' ' + u.dose + ' ' + ISNULL( u.route_desc,'') + ' ' + ISNULL(u.dose_form_desc,'') ");
            sql.Append("ELSE u.generic_name + ' ' + u.dose + ' ' + ISNULL(u.route_desc,'') + ' ' + ISNULL(u.dose_form_desc,'') END as medid_desc, ");
            sql.Append("u.gcn_seqno as gcn_Seqno, u.dea_id as med_ref_dea_class_code, 0, 0, 0, ");
            sql.Append("u.dose_form_desc as med_dosage_form_desc, u.route_desc as med_route_desc, ");
            sql.Append("CASE u.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind, um.sig_desc, ");
            sql.Append("u.generic_name, u.hic3, u.hicl_seqno, u.ndc_id as udm_ndc_id, um.order_group_id, um.order_id AS provider_order_id  ");
            sql.Append("FROM fdb_medication u ");
            // A UDM row appears only when a provider order references the same ndc_id and that
            // order's group belongs to the provider, checked through x.provider_id below.
            sql.Append("INNER JOIN provider_order_mstr um on u.ndc_id = um.ndc_id ");
            sql.Append("INNER JOIN provider_order_group_xref x ON x.order_group_id = um.order_group_id ");
            sql.Append("WHERE ");
            if (!String.IsNullOrEmpty(medName))
            {
                // Ends in AND so the fixed conditions below complete the clause whether or not a
                // name is given.
                sql.Append("u.brand_name LIKE @udm_med_name AND ");
            }
            sql.Append("u.ndc_id LIKE 'UDM%' ");
            // Only available, non-deleted UDMs qualify.
            sql.Append("AND u.available_ind = 'Y' AND u.delete_ind = 'N' ");
            sql.Append("AND x.provider_id = @udm_provider_id ");
            // Ordinals refer to the combined 23-column list: 2 is med_name, 12 is med_route_id, 13
            // is med_dosage_form_id and 4 is units.
            sql.Append("ORDER BY 2, 12, 13, 4");

            // Each call opens its own client from the process-wide main database driver and
            // connection string settings, and disposes it together with the data table.
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                using (SmartDataTable dataTable = new SmartDataTable(sql.ToString(), dbClient, parameters.ToArray()))
                {

                    results = new GalraNo.iFX.Data.Entity.EntityHelper<MedicationMasterSearchResult>(dataTable);
                }
            }
            // Copies the rows into a list and logs any row whose NdcId is empty; such rows are
            // still kept and returned to the caller.
            List<MedicationMasterSearchResult> medSearchRes = new List<MedicationMasterSearchResult>();
            foreach (var med in results)
            {
                if (string.IsNullOrEmpty(med.NdcId))
                    GalraNo.Core.Logging.Logger.Info(string.Concat("NdcId is empty for MedID : ", med.MedId, " and MedName : {0}"), (object)med.MedName);
                medSearchRes.Add(med);
            }
            return medSearchRes;
        }

        /// <summary>
        /// Searches one favorites group. medName is always used as a prefix, so a null or empty
        /// name becomes "%" and matches every non-null name. Unlike SearchAllFavorites, there is no
        /// tall-man check, no NDC resolution loop and no group_name or units column, and results
        /// are returned without the empty-NdcId logging.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<MedicationMasterSearchResult> SearchByFavoritesGroup(string medName, Guid favoritesGroupId)
        {
            IEnumerable<MedicationMasterSearchResult> results = null;
            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(new SmartParam("@med_name", medName + "%"));
            parameters.Add(new SmartParam("@group_id", favoritesGroupId));

            parameters.Add(new SmartParam("@udm_med_name", medName + "%"));
            parameters.Add(new SmartParam("@udm_group_id", favoritesGroupId));

           
            StringBuilder sql = new StringBuilder();
            // generic_name comes from the search row whose medid equals n.generic_medid and is
            // null when no such row exists; the LEFT join keeps those rows.
            sql.Append("SELECT n.med_name_id, n.med_name, n.medid, n.med_strength, n.med_strength_uom, ");
            sql.Append("n.medid_desc, n.gcn_Seqno, n.med_ref_dea_class_code, n.generic_medid, ");
            sql.Append("n.med_route_id, n.med_dosage_form_id, n.med_dosage_form_desc,mr.med_route_desc, ");
            sql.Append("CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind, um.sig_desc, ");
            // udm_ndc_id is NULL for every row from this part, so only UDM rows carry an NDC.
            sql.Append("g.med_name as generic_name,h.hic3, h.hicl_seqno, NULL AS udm_ndc_id, um.order_group_id, um.order_id AS provider_order_id ");
            sql.Append("FROM fdb_med_name_search_mstr n ");
            sql.Append("LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid ");
            sql.Append("INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id ");
            sql.Append("INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
            // The inner joins drop favorites whose route or gcn_seqno has no matching row.
            sql.Append("INNER JOIN provider_order_mstr um ON um.medid = n.medid ");

            sql.Append("WHERE n.med_name LIKE @med_name ");
            sql.Append("AND um.order_group_id = @group_id ");
            
            // Both parts list 21 columns. The UDM part puts -1 in med_name_id, '' in
            // med_strength_uom, and 0 in the generic, route and dosage form id columns.
            sql.Append("UNION ");
            
            //select UDMs
            sql.Append("SELECT -1, u.brand_name AS med_name, coalesce(u.medid, 0, u.medid), u.dose as med_strength, '', ");
            // Route and dosage form are concatenated here without ISNULL, so under SQL Server's
            // default null concatenation a null in either makes medid_desc null.
            sql.Append("CASE u.generic_indicator WHEN 2 THEN u.brand_name  + ' ' + u.dose + ' ' + u.route_desc + ' ' + u.dose_form_desc ");
            sql.Append("ELSE u.generic_name + ' ' + u.dose + ' ' + u.route_desc + ' ' + u.dose_form_desc END as medid_desc, ");
            sql.Append("u.gcn_seqno as gcn_Seqno, u.dea_id as med_ref_dea_class_code, 0, 0, 0, ");
            sql.Append("u.dose_form_desc as med_dosage_form_desc, u.route_desc as med_route_desc, ");
            sql.Append("CASE u.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind, um.sig_desc, ");
            sql.Append("u.generic_name, u.hic3, u.hicl_seqno, u.ndc_id as udm_ndc_id, um.order_group_id, um.order_id AS provider_order_id  ");
            sql.Append("FROM fdb_medication u ");
            sql.Append("INNER JOIN provider_order_mstr um on u.ndc_id = um.ndc_id ");
            // The name predicate is unconditional here, and the group is matched through the
            // order's own order_group_id, without joining the group table.
            sql.Append("WHERE u.brand_name LIKE @udm_med_name AND u.ndc_id LIKE 'UDM%' ");
            sql.Append("AND u.available_ind = 'Y' AND u.delete_ind = 'N' ");
            sql.Append("AND um.order_group_id = @udm_group_id ");
             // With this 21-column list, ordinals 2, 12, 13 and 4 resolve to med_name,
             // med_dosage_form_desc, med_route_desc and med_strength. These are not the columns
             // the same ORDER BY picks in SearchAllFavorites.
             sql.Append("ORDER BY 2, 12, 13, 4");


            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                using (SmartDataTable dataTable = new SmartDataTable(sql.ToString(), dbClient, parameters.ToArray()))
                {

                    results = new GalraNo.iFX.Data.Entity.EntityHelper<MedicationMasterSearchResult>(dataTable);
                }
            }
            return results;
        }


        /// <summary>
        /// Lists a provider's favorite groups ordered by seq_num and then group_name; a provider id
        /// with no groups yields no rows.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<FavoriteGroup> GetFavoriteGroups(Guid providerId)
        {
            IEnumerable<FavoriteGroup> results = null;
            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(new SmartParam("@provider_id", providerId));

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT order_group_id, provider_id, group_name, private_group_ind, seq_num, default_ind ");
            sql.Append("FROM provider_order_group_xref ");
            sql.Append("WHERE provider_id= @provider_id ");
            sql.Append("ORDER BY seq_num, group_name ");


            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                using (SmartDataTable dataTable = new SmartDataTable(sql.ToString(), dbClient, parameters.ToArray()))
                {

                    results = new GalraNo.iFX.Data.Entity.EntityHelper<FavoriteGroup>(dataTable);
                }
            }
            return results;

        }

        #endregion
    }

    /// <summary>
    /// Strategy used when tall-man naming is enabled. It matches Query except for the LEFT JOIN to
    /// fdb_tall_man_name_mstr, which replaces med_name and medid_desc with the tall-man alternates
    /// when present and keeps the original values otherwise.
    /// </summary>
    public class TallManQuery : Istrategy
    {
        public string BuidSQL()
        {
            StringBuilder sb = new StringBuilder();
            // RowID starts at 1 and increases by 1, so the loop below can visit rows 1 through
            // @count by index.
            sb.Append(" DECLARE @tblMed TABLE ( ");
         	sb.Append(" RowID INT IDENTITY(1,1), ");
                sb.Append(" med_name_id numeric, ");
                sb.Append(" med_name varchar(100), ");
                sb.Append(" group_name varchar(100),");
                sb.Append(" units varchar(100),");
                sb.Append(" medid numeric, ");
                sb.Append(" med_strength varchar(15), ");
                sb.Append(" med_strength_uom varchar(15), ");
                sb.Append(" medid_desc varchar(500), ");
                sb.Append(" gcn_Seqno numeric, ");
                sb.Append(" med_ref_dea_class_code varchar(1), ");
                sb.Append(" generic_medid numeric, ");
                sb.Append(" med_route_id numeric, ");
                sb.Append(" med_dosage_form_id numeric, ");
                sb.Append(" med_dosage_form_desc varchar(100), ");
                sb.Append(" med_route_desc varchar(100), ");
                sb.Append(" is_generic_ind CHAR(1), ");
                sb.Append(" sig_desc varchar(512), ");
                sb.Append(" generic_name varchar(100), ");
                sb.Append(" hic3 varchar(3), ");
                sb.Append(" hicl_seqno numeric, ");
                sb.Append(" udm_ndc_id char(11), ");
                sb.Append(" order_group_id uniqueidentifier, ");
                sb.Append(" provider_order_id uniqueidentifier ); ");
            sb.Append(" DECLARE @count INT, @index INT; ");
            sb.Append(" INSERT INTO @tblMed ");
            sb.Append(" SELECT n.med_name_id, ISNULL(tm.tm_alt_med_name_desc, n.med_name) AS med_name, x.group_name, coalesce(um.rx_units, '', um.rx_units) AS units, n.medid, n.med_strength, n.med_strength_uom, ");
            sb.Append(" ISNULL(tm.tm_alt_medid_desc, n.medid_desc) AS medid_desc, ");
            sb.Append(" n.gcn_Seqno, n.med_ref_dea_class_code, n.generic_medid, n.med_route_id, n.med_dosage_form_id, n.med_dosage_form_desc, ");
            sb.Append(" mr.med_route_desc, CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind, um.sig_desc, ");
            sb.Append(" g.med_name AS generic_name, h.hic3, h.hicl_seqno, um.ndc_id AS udm_ndc_id, um.order_group_id, um.order_id AS provider_order_id ");
            sb.Append(" FROM provider_order_mstr um ");
            sb.Append(" INNER JOIN fdb_med_name_search_mstr n ON um.medid = n.medid ");
            sb.Append(" INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
            sb.Append(" LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid ");
            sb.Append(" INNER JOIN provider_order_group_xref x ON um.order_group_id = x.order_group_id ");
            sb.Append(" INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id ");
            sb.Append(" LEFT JOIN fdb_tall_man_name_mstr tm ON tm.Medid = n.medid ");
            sb.Append(" WHERE x.provider_id = @provider_id ");
            // @@ROWCOUNT is read directly after the INSERT to get the row count; any statement
            // placed between them would reset it.
            sb.Append(" SET @count = @@ROWCOUNT; SET @index = 1; ");
            sb.Append(" DECLARE @medId numeric, @genericMedid numeric, @medName VARCHAR(30), @gcnSeqno NUMERIC, @isGenric VARCHAR(1), @ndcId CHAR(11) ");
            // Resolves an NDC for each favorite row in turn and writes it to udm_ndc_id, replacing
            // the um.ndc_id value inserted above.
            sb.Append(" WHILE(@index <= @count) ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @medId = medid, @medName = med_name, @gcnSeqno = gcn_Seqno, @isGenric = is_generic_ind ");
            sb.Append(" FROM @tblMed WHERE RowID = @index ");
            // Rows with medid 0 and no positive gcn_seqno are looked up by name in fdb_med_single,
            // by generic_name when is_generic_ind is 'Y' and by brand_name otherwise. All other
            // rows are looked up by medid.
            sb.Append(" IF(@medId = 0 AND @gcnSeqno <= 0) ");
            sb.Append(" BEGIN");
            sb.Append(" IF(@isGenric = 'Y')");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE generic_name = @medName ");
            sb.Append(" ELSE ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE brand_name = @medName ");
            sb.Append(" END ");
            sb.Append(" ELSE ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE medid = @medId ");
            // When the medid lookup finds nothing, it takes the row's generic_medid. If that is 0,
            // the row is itself generic, so it takes a medid whose generic_medid points back to
            // it. It then reads an available NDC from fdb_medication for that medid.
            sb.Append(" IF(@ndcId IS NULL OR LEN(@ndcId) <= 0) ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @genericMedid = generic_medid FROM fdb_med_name_search_mstr WHERE medid = @medId ");
            sb.Append(" IF(@genericMedid = 0) ");
            sb.Append(" SELECT @genericMedid = medid FROM fdb_med_name_search_mstr WHERE generic_medid = @medId ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_medication WHERE medid = @genericMedid AND available_ind = 'Y' ");
            sb.Append(" END ");
            sb.Append(" END ");
            sb.Append(" UPDATE @tblMed SET udm_ndc_id = @ndcId WHERE RowID = @index ");
            // A SELECT assignment leaves a variable unchanged when no row matches, so the
            // variables are reset on each pass. This keeps one row's NDC or generic medid from
            // carrying into the next; with @ndcId reset to '', LEN returns 0 and the fallback
            // still triggers.
            sb.Append(" SELECT @medId = 0, @medName = 0, @gcnSeqno = 0,  @isGenric = '', @ndcId = '', @genericMedid = 0; ");
            sb.Append(" SET @index = @index + 1 ");
            sb.Append(" END ");
			
            // RowID is left out, so the output has the 23 columns that the UDM part of the UNION
            // expects.
            sb.Append(" SELECT med_name_id, med_name, group_name, units, medid, med_strength, med_strength_uom, medid_desc, gcn_Seqno, med_ref_dea_class_code, ");
            sb.Append(" generic_medid, med_route_id, med_dosage_form_id, med_dosage_form_desc, med_route_desc, is_generic_ind, sig_desc, generic_name, ");
            sb.Append(" hic3, hicl_seqno, udm_ndc_id, order_group_id, provider_order_id ");
            sb.Append(" FROM @tblMed ");
            return sb.ToString();
        }
    }
    /// <summary>
    /// Strategy used when tall-man naming is off. It runs the same batch as TallManQuery but reads
    /// med_name and medid_desc straight from fdb_med_name_search_mstr.
    /// </summary>
    public class Query : Istrategy
    {
        public string BuidSQL()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" DECLARE @tblMed TABLE ( ");

            sb.Append(" RowID INT IDENTITY(1,1), ");
            sb.Append(" med_name_id numeric, ");
            sb.Append(" med_name varchar(100), ");
            sb.Append(" group_name varchar(100), ");
            sb.Append(" units varchar(100), ");
            sb.Append(" medid numeric, ");
            sb.Append(" med_strength varchar(15), ");
            sb.Append(" med_strength_uom varchar(15), ");
            sb.Append(" medid_desc varchar(500), ");
            sb.Append(" gcn_Seqno numeric, ");
            sb.Append(" med_ref_dea_class_code varchar(1), ");
            sb.Append(" generic_medid numeric, ");
            sb.Append(" med_route_id numeric, ");
            sb.Append(" med_dosage_form_id numeric, ");
            sb.Append(" med_dosage_form_desc varchar(100), ");
            sb.Append(" med_route_desc varchar(100), ");
            sb.Append(" is_generic_ind CHAR(1), ");
            sb.Append(" sig_desc varchar(512), ");
            sb.Append(" generic_name varchar(100), ");
            sb.Append(" hic3 varchar(3), ");
            sb.Append(" hicl_seqno numeric, ");
            sb.Append(" udm_ndc_id char(11), ");
            sb.Append(" order_group_id uniqueidentifier, ");
            sb.Append(" provider_order_id uniqueidentifier ); ");
            sb.Append(" DECLARE @count INT, @index INT; ");
            sb.Append(" INSERT INTO @tblMed ");
            sb.Append(" SELECT n.med_name_id, n.med_name AS med_name, x.group_name, coalesce(um.rx_units, '', um.rx_units) AS units, n.medid, n.med_strength, n.med_strength_uom, n.medid_desc, ");
            sb.Append(" n.gcn_Seqno, n.med_ref_dea_class_code, n.generic_medid, n.med_route_id, n.med_dosage_form_id, n.med_dosage_form_desc, ");
            sb.Append(" mr.med_route_desc, CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind, um.sig_desc, ");
            sb.Append(" g.med_name AS generic_name, h.hic3, h.hicl_seqno, um.ndc_id AS udm_ndc_id, um.order_group_id, um.order_id AS provider_order_id ");
            sb.Append(" FROM provider_order_mstr um ");
            sb.Append(" INNER JOIN fdb_med_name_search_mstr n ON um.medid = n.medid ");
            sb.Append(" INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
            sb.Append(" LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid ");
            sb.Append(" INNER JOIN provider_order_group_xref x ON um.order_group_id = x.order_group_id ");
            sb.Append(" INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id ");
            sb.Append(" WHERE x.provider_id = @provider_id ");
            sb.Append(" SET @count = @@ROWCOUNT; SET @index = 1; ");
            sb.Append(" DECLARE @medId numeric, @genericMedid numeric, @medName VARCHAR(30), @gcnSeqno NUMERIC, @isGenric VARCHAR(1), @ndcId CHAR(11) ");
            sb.Append(" WHILE(@index <= @count) ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @medId = medid, @medName = med_name, @gcnSeqno = gcn_Seqno, @isGenric = is_generic_ind ");
            sb.Append(" FROM @tblMed WHERE RowID = @index ");
            sb.Append(" IF(@medId = 0 AND @gcnSeqno <= 0) ");
            sb.Append(" BEGIN");
            sb.Append(" IF(@isGenric = 'Y')");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE generic_name = @medName ");
            sb.Append(" ELSE ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE brand_name = @medName ");
            sb.Append(" END ");
            sb.Append(" ELSE ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_med_single WHERE medid = @medId ");
            sb.Append(" IF(@ndcId IS NULL OR LEN(@ndcId) <= 0) ");
            sb.Append(" BEGIN ");
            sb.Append(" SELECT @genericMedid = generic_medid FROM fdb_med_name_search_mstr WHERE medid = @medId ");
            sb.Append(" IF(@genericMedid = 0) ");
            sb.Append(" SELECT @genericMedid = medid FROM fdb_med_name_search_mstr WHERE generic_medid = @medId ");
            sb.Append(" SELECT @ndcId = ndc_id FROM fdb_medication WHERE medid = @genericMedid AND available_ind = 'Y' ");
            sb.Append(" END ");
            sb.Append(" END ");
            // Overwrites every row's udm_ndc_id, writing NULL or a blank value when no lookup
            // matches.
            sb.Append(" UPDATE @tblMed SET udm_ndc_id = @ndcId WHERE RowID = @index ");
            sb.Append(" SELECT @medId = 0, @medName = 0, @gcnSeqno = 0,  @isGenric = '', @ndcId = '', @genericMedid = 0; ");
            sb.Append(" SET @index = @index + 1 ");
            sb.Append(" END ");
            sb.Append(" SELECT med_name_id, med_name, group_name, units, medid, med_strength, med_strength_uom, medid_desc, gcn_Seqno, med_ref_dea_class_code, ");
            sb.Append(" generic_medid, med_route_id, med_dosage_form_id, med_dosage_form_desc, med_route_desc, is_generic_ind, sig_desc, generic_name, ");
            sb.Append(" hic3, hicl_seqno, udm_ndc_id, order_group_id, provider_order_id ");
            sb.Append(" FROM @tblMed ");
            return sb.ToString();
        }
    }
    /// <summary>
    /// Holds the Istrategy given at construction and returns its SQL on request, without changing
    /// the text.
    /// </summary>
    public class Builder
    {
        private Istrategy strategy;
        public Builder(Istrategy strategy)
        {
            this.strategy = strategy;
        }
        public string getSQL()
        {
            return strategy.BuidSQL();
        }
    }
}
