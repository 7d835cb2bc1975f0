/*
 * Searches medication names for the mobile standard medication search and lists medication class
 * types, reading both from the main database. Search uses a bool-keyed dictionary to pick one of
 * two SQL strategies and gets the base SELECT from it through Builder. It then adds an optional
 * class filter, unions a second SELECT over UDM rows of fdb_medication, orders the combined rows
 * and binds four parameters. The two strategies differ only in the tall man join and the alternate
 * names it supplies. Each call opens its own DatabaseClient and maps rows to contract types with
 * EntityHelper.
 */
using GalraNo.Contract.Mobile.StandardMedicationSearch;
using RenvoVo.Server;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Core;
using GalraNo.Data;
using GalraNo.iFX.Data;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Core;

namespace GalraNo.DataAccess.Mobile.StandardMedicationSearch
{
    [InProcServiceBehaviorAttribute]
    [IxlaTra]
    public class StandardMedicationSearchDataAccess : InProcServiceBase, IStandardMedicationSearchDataAccess
    {
         
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<MedicationMasterSearchResult> Search(FilterCriteria criteria)
        {
             // The dictionary maps the result of IsTallManEnabled for the session's user, practice
             // and enterprise to a strategy: true gives TallManQuery, false gives Query.
             StringBuilder strSqlTop = new StringBuilder();
             MedicationMaster model = new MedicationMaster();
                 Dictionary<bool, Istrategy> dict = new Dictionary<bool, Istrategy>();
                dict.Add(true, new TallManQuery());
                dict.Add(false, new Query());
                Builder objBuilder = new Builder(dict[model.IsTallManEnabled( Session.UserId.ToString(), Session.PracticeId, Session.EnterpriseId)]);
                strSqlTop.Append(objBuilder.getSQL());

                // The filter is appended right after the strategy's WHERE clause, which ends with
                // a space, so the text joins correctly.
                if (!string.IsNullOrEmpty(criteria.ClassType))
                {
                    strSqlTop.Append("AND h.hic3 = @pi_class_type");
                }
            // Second branch of the UNION: it must return the same 18 columns in the same order as
            // the strategy SELECT. For example, position 1 is the literal -1 in place of
            // med_name_id, and positions 9 to 11 are literal zeros for the generic, route and
            // dosage form ids.
            StringBuilder unionUDM = new StringBuilder();
            unionUDM.Append("SELECT -1, u.brand_name AS med_name, coalesce(u.medid, 0, u.medid), u.dose as med_strength, '', ");
            // A generic_indicator of 2 builds the description from the brand name and marks the
            // row not generic ('N'). Any other value builds it from the generic name and marks it
            // 'Y'.
            unionUDM.Append("CASE u.generic_indicator WHEN 2 THEN u.brand_name  + ' ' + ISNULL(u.dose, '') + ' ' + ISNULL(u.route_desc, '') + ' ' + ISNULL(u.dose_form_desc, '') " );
            unionUDM.Append("ELSE u.generic_name + ' ' + ISNULL(u.dose, '') + ' ' + ISNULL(u.route_desc, '') + ' ' + ISNULL(u.dose_form_desc, '') END as medid_desc, ");
            unionUDM.Append("u.gcn_seqno as gcn_Seqno, u.dea_id as med_ref_dea_class_code, 0, 0, 0, ");
            unionUDM.Append("u.dose_form_desc as med_dosage_form_desc, u.route_desc as med_route_desc, ");
            unionUDM.Append("CASE u.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind, ");
            unionUDM.Append("u.generic_name, u.hic3, u.hicl_seqno, u.ndc_id as udm_ndc_id ");
            unionUDM.Append(" FROM fdb_medication u ");
            unionUDM.Append(" LEFT OUTER JOIN medication_hidden m ON u.medid = m.medid ");
            // Only rows whose ndc_id starts with UDM are taken, and rows flagged hidden in
            // medication_hidden are excluded, as in the first branch.
            unionUDM.Append("WHERE u.brand_name LIKE @pi_udm_med_name AND u.ndc_id LIKE 'UDM%' AND ISNULL(m.hidden_flag,'') != 'Y' ");

                if (!string.IsNullOrEmpty(criteria.ClassType))
                {
                    unionUDM.Append("AND u.hic3 = @pi_udm_class_type");
                }
			// UNION, not UNION ALL, so identical rows from the two branches appear once; column
			// names come from the first branch.
			StringBuilder strSql = new StringBuilder();
			strSql.Append(strSqlTop.ToString());
            strSql.Append(" UNION ");
            strSql.Append(unionUDM.ToString());
			// Positions refer to the shared column order: 2 med_name, 12 dosage form description,
			// 13 route description, 4 strength.
			strSql.Append(" ORDER BY 2, 12, 13, 4");

			// All four parameters are always bound, even when ClassType is empty and the filters
			// that use them were not appended. Appending "%" makes a prefix match: "amox" becomes
			// "amox%". A null MedicationName yields "%", which matches every name.
			List<SmartParam> parameters = new List<SmartParam>();
			parameters.Add(new SmartParam("@pi_med_name", criteria.MedicationName + "%", System.Data.ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_udm_med_name", criteria.MedicationName + "%", System.Data.ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_class_type", criteria.ClassType, System.Data.ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_udm_class_type", criteria.ClassType, System.Data.ParameterDirection.Input));

            IEnumerable<MedicationMasterSearchResult> objMedicationMasterSearchResult = null;
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable dt = new SmartDataTable(strSql.ToString(), client, parameters.ToArray()))
                {
                    objMedicationMasterSearchResult = new EntityHelper<MedicationMasterSearchResult>(dt);
                }
            }
            return objMedicationMasterSearchResult;
		}
		/// <summary>
		/// Returns every row of fdb_hic3d2 as class types, sorted by description; no parameters are
		/// used.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<MedicationClassType> GetMedicationClassTypes()
		{ 
			IEnumerable<MedicationClassType> objFDB_Medication = null;
			var sql = "SELECT hic3, hic3_desc FROM fdb_hic3d2 ORDER BY hic3_desc";
			List<SmartParam> parameters = new List<SmartParam>();
			using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				using (SmartDataTable dt = new SmartDataTable(sql, client, parameters.ToArray()))
				{
					objFDB_Medication = new EntityHelper<MedicationClassType>(dt);

				}
			}
			return objFDB_Medication;
		}
	}

    /// <summary>
    /// Base SELECT with tall man names: ISNULL takes the alternate name and description from
    /// fdb_tall_man_name_mstr when a row joins, otherwise the standard name. Its column order must
    /// match the UDM branch in Search.
    /// </summary>
    public class TallManQuery : Istrategy
    {
       
        public string BuidSQL()
        {
          StringBuilder strSqlTop = new StringBuilder();
          strSqlTop.Append("SELECT n.med_name_id, ISNULL(tm_alt_med_name_desc, n.med_name) as med_name, n.medid, n.med_strength, n.med_strength_uom,");
          strSqlTop.Append("ISNULL(TM_alt_medid_desc,n.medid_desc) as medid_desc, n.gcn_seqno, n.med_ref_dea_class_code, n.generic_medid,");
          strSqlTop.Append("n.med_route_id, n.med_dosage_form_id, n.med_dosage_form_desc,mr.med_route_desc,");
          strSqlTop.Append("CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind,");
          strSqlTop.Append("g.med_name as generic_name,h.hic3, h.hicl_seqno, NULL AS udm_ndc_id ");
          strSqlTop.Append("FROM fdb_med_name_search_mstr n LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid ");
          strSqlTop.Append("INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id ");
          strSqlTop.Append("INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
          strSqlTop.Append("LEFT OUTER JOIN fdb_tall_man_name_mstr tm ON tm.Medid = n.medid ");
          strSqlTop.Append("LEFT OUTER JOIN medication_hidden m ON m.medid = n.medid  ");
          strSqlTop.Append("WHERE n.med_name LIKE @pi_med_name AND ISNULL(m.hidden_flag,'') != 'Y' ");
          return strSqlTop.ToString();
        }
    }

    /// <summary>
    /// Base SELECT without the tall man join; it has the same columns in the same order as
    /// TallManQuery, so Search can union either one with its UDM branch.
    /// </summary>
    public class Query : Istrategy
    {
        
        public string BuidSQL()
        {
          StringBuilder strSqlTop = new StringBuilder();
          strSqlTop.Append("SELECT n.med_name_id, n.med_name, n.medid, n.med_strength, n.med_strength_uom,");
          strSqlTop.Append("n.medid_desc, n.gcn_seqno, n.med_ref_dea_class_code, n.generic_medid,");
          strSqlTop.Append("n.med_route_id, n.med_dosage_form_id, n.med_dosage_form_desc,mr.med_route_desc,");
          strSqlTop.Append("CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind,");
          strSqlTop.Append("g.med_name as generic_name,h.hic3, h.hicl_seqno, NULL AS udm_ndc_id ");
          strSqlTop.Append("FROM fdb_med_name_search_mstr n LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid ");
          strSqlTop.Append("INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id ");
          strSqlTop.Append("INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
          strSqlTop.Append("LEFT OUTER JOIN medication_hidden m ON m.medid = n.medid  ");
          strSqlTop.Append("WHERE n.med_name LIKE @pi_med_name AND ISNULL(m.hidden_flag,'') != 'Y' ");
          return strSqlTop.ToString();
        }
    }

    /// <summary>
    /// Holds the strategy given at construction, and getSQL returns whatever text that strategy
    /// builds.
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

    /// <summary>
    /// Contract for the base SELECT strategies; the returned text must end in a WHERE clause,
    /// because Search appends AND filters and a UNION after it.
    /// </summary>
    public interface Istrategy
    {
        string BuidSQL();
    }
}
