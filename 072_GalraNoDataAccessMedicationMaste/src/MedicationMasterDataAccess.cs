/*
 * Reads medication master data, dosing ranges, sig units and dosage orders from the main database,
 * and records which dosage orders each provider uses. Nearly every public method builds a
 * parameterised SQL string and opens its own DatabaseClient from Settings. It loads rows into a
 * SmartDataTable or SmartDataReader and maps them to contract entities through EntityHelper or by
 * reading columns one by one. The write paths, SaveCustomDosageOrder and SaveProviderSigDetails,
 * run either on a fresh connection or, given a non-empty transaction id, on the client
 * SmartTransactionManager returns for that id. Both writes funnel into UpdateProviderSigDetails,
 * whose per-provider usage counts GetMostUsedOrders and GetCustomOrdersForProvider later sort by.
 * Private helpers resolve NDC ids and generic med ids through chains of fallback lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.DbSchema;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.MedicationMaster
{
  using MedicationMaster = global::GalraNo.Contract.MedicationMaster.MedicationMaster;

  /// <summary>
  /// In-process implementation of IMedicationMasterDataAccess with no instance fields; each call
  /// depends only on its arguments, the inherited Session (practice, enterprise and user ids) and
  /// database contents, so calls can be made in any order.
  /// </summary>
  [InProcServiceBehavior]
  [IxlaTra]
  public class MedicationMasterDataAccess : InProcServiceBase, IMedicationMasterDataAccess
  {
    /// <summary>
    /// Returns whether the session's practice uses standard sig entry, read from
    /// practice_misc.use_simple_sig_ind. Only an exact "N" in the first row yields false; a missing
    /// row or any other value yields true, so a practice with no practice_misc row counts as
    /// enabled.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool EnableStandardSig()
    {

      var sqlparam = new List<SmartParam>()
      {
        new SmartParam("@practice_id", (object) this.Session.PracticeId, ParameterDirection.Input)
      };
      var sb = new StringBuilder();
      sb.Append("SELECT use_simple_sig_ind FROM practice_misc WHERE practice_id = @practice_id");
      using (var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (var smartDataTable = new SmartDataTable(sb.ToString(), databaseClient, sqlparam.ToArray()))
        {
          // Only the first row is read; any further rows for the same practice are ignored.
          if (smartDataTable.Count > 0)
            return Convert.ToString(smartDataTable[0][0]) != "N";
        }
      }
      return true;
    }

    /// <summary>
    /// Loads one fdb_medication row by NDC id and maps it to a MedicationMaster through
    /// EntityHelper, which sees the renamed column hicl_seq_no produced by the CONVERT alias.
    /// Returns null when no row matches; if several match, the first row read is returned.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public MedicationMaster GetMedicationByNdcId(string ndcId)

		{
      MedicationMaster medOrder = null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@ndcId", (object) ndcId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();

      sb.Append("SELECT ndc_id, gcn, brand_name, generic_name, dose, dose_form_id, dose_form_desc, ");
      sb.Append("dose_form_inter, route_id, route_desc, route_abbrev, route_inter, med_class_id, ");
      sb.Append("med_cat_class_id, med_cat_class_desc, dea_id, generic_indicator, ahfs_class, drug_form_id, ");
      sb.Append("awp, med_source, gcn_seqno, CONVERT(numeric, hicl_seqno) as hicl_seq_no, ");
      sb.Append("available_ind, lblrid, hic3, medid ");
      sb.Append("FROM fdb_medication ");
      sb.Append("WHERE ndc_id = @ndcId");
      IEnumerable<MedicationMaster> medication = null;

      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          // The first entity is taken inside the using block, while dt is still undisposed.
          medication = new EntityHelper<MedicationMaster>(dt);
          if (medication.Count() > 0)
            medOrder = medication.ToArray()[0];
        }
      }

      return medOrder;
    }

    /// <summary>
    /// Reports whether faxing is permitted for a med id, from
    /// med_state_dea_reg_mstr.disable_fax_ind. The value is unwrapped from NGValue before
    /// comparison; the result is true when no row exists or when the first row holds exactly "N",
    /// and false for any other value such as "Y".
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool IsFaxAllowed(int medId)

		{
      List<SmartParam> sqlParam = new List<SmartParam>() {new SmartParam("@medid", (object) medId, ParameterDirection.Input)};
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT disable_fax_ind FROM med_state_dea_reg_mstr WHERE med_id = @medid");
      using (DatabaseClient databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), databaseClient, sqlParam.ToArray()))
        {
          if (dt.Count > 0)
            return Convert.ToString(((NGValue) dt[0][0]).Value) == "N";
        }
      }
      return true;
    }

    /// <summary>
    /// Same rule as IsFaxAllowed applied to disable_erx_ind: no row, or an "N" in the first row,
    /// gives true; anything else gives false.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool IsErxAllowed(int medId)

    {
      List<SmartParam> sqlParam = new List<SmartParam>() { new SmartParam("@medid", (object)medId, ParameterDirection.Input) };
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT disable_erx_ind FROM med_state_dea_reg_mstr WHERE med_id = @medid");
      using (DatabaseClient databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), databaseClient, sqlParam.ToArray()))
        {
          if (dt.Count > 0)
            return Convert.ToString(((NGValue)dt[0][0]).Value) == "N";
        }
      }
      return true;
    }

    /// <summary>
    /// Builds a MedicationMaster from a search result: brand and generic names come from the
    /// database, strength, route, form and ids from msd, then an NDC id is resolved and stored
    /// defaults are loaded. msd and msd.MedStrength must be non-null, since MedStrength is trimmed
    /// without a check. The result is never null: when the name query finds nothing, a fresh
    /// MedicationMaster is filled only from msd.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public MedicationMaster GetMedicationFromSearchResult(MedicationMasterSearchResult msd)

		{
      var medication = new MedicationMaster();
      List<SmartParam> sqlParam = new List<SmartParam>() {new SmartParam("@medid", (object) msd.MedId, ParameterDirection.Input)};
      StringBuilder sb = new StringBuilder();
      // The inner join on fdb_med_single keeps only rows whose NDC also appears there; only
      // brand_name and generic_name are selected for mapping.
      sb.Append("select fbdmed.brand_name,fbdmed.generic_name from fdb_medication fbdmed inner join fdb_med_single fdbSing on fbdmed.ndc_id = fdbSing.ndc_id  WHERE fbdmed.medid = @medid");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (var dataTable = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          // When several joined rows share the medid, FirstOrDefault takes whichever the database
          // returns first, since the query has no ORDER BY.
          if (dataTable.Count > 0)
          {
            EntityHelper<MedicationMaster> MedicationMstr = new EntityHelper<MedicationMaster>(dataTable);
            if (MedicationMstr.Any())
              medication = MedicationMstr.FirstOrDefault();
          }
        }
      }
      // These assignments overwrite anything EntityHelper set, so msd decides the ids, strength,
      // route and form of the result.
      medication.GcnSeqno = msd.GcnSeqNo;
            medication.MedId = msd.MedId;
            medication.DeaId = msd.MedRefDeaClassCode;
            // The upper-cased unit is appended straight after the strength with no space:
            // MedStrength "10" with MedStrengthUom "mg" gives "10MG", while a null unit appends
            // one space, giving "10 ".
            medication.Dose = msd.MedStrength + (msd.MedStrengthUom != null ? msd.MedStrengthUom.ToUpper() : " ");
      medication.Units = msd.MedStrengthUom;
            medication.Route = msd.MedRouteDesc;
            medication.Form = msd.MedDosageFormDesc;
            medication.NdcId = msd.NdcId;
            medication.SelectedGenericInd = msd.IsGenericInd;
      try
      {
        // Only FormatException is caught: a strength such as "10-20" cannot be converted and sets
        // Dosage to 0.0, while a blank strength leaves Dosage untouched.
        if (!string.IsNullOrEmpty(msd.MedStrength.Trim()))
          medication.Dosage = Convert.ToDouble(msd.MedStrength);
      }
      catch (FormatException)
      {
        medication.Dosage = 0.0;
      }
      // GetNdcId tries msd.NdcId again, then a name match, a medid lookup and a generic medid
      // lookup, in that order.
      if (string.IsNullOrEmpty(medication.NdcId))
        medication.NdcId = this.GetNdcId(msd);
      // The test is against null only, so an empty-string NDC from a lookup still reaches
      // PopulateUDMDetails and is queried with that empty value.
      if (medication.NdcId != null)
        this.PopulateUDMDetails(ref medication);
      else
        medication.GenericOkInd = true;
      // These are set after PopulateUDMDetails, so its results cannot change them; the refill
      // limit and PRN flags always start off false.
      medication.HICLSeqno = msd.HiclSeqNo;
      medication.LimitRefillsInd = false;
      medication.PrnInd = false;
      return medication;
    }

    /// <summary>
    /// Returns adult dosing ranges from RMMADMA1 for a GCN sequence number. A negative gcnSeqNo
    /// never reaches the database and yields an empty list rather than null; zero and positive
    /// values are queried.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<DosingInformation> GetDosingInformation(int gcnSeqNo)
    {
      IEnumerable<DosingInformation> dosingInformation = new List<DosingInformation>();
      StringBuilder sb = new StringBuilder();
      if (gcnSeqNo >= 0)
      {
        sb.Append("SELECT mma_mnd, mma_mndu, mma_mnu, mma_mnuf, mma_mxd, mma_mxu ");
        sb.Append("FROM RMMADMA1 WHERE gcn_seqno = @paramGcnSeqNo ");
        List<SmartParam> sqlParam = new List<SmartParam>();
        sqlParam.Add(new SmartParam("@paramGcnSeqNo", (object) gcnSeqNo, ParameterDirection.Input));
        using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
            dosingInformation = new EntityHelper<DosingInformation>(dt);
        }
      }
      return dosingInformation;
    }

    /// <summary>
    /// Pediatric counterpart of GetDosingInformation reading ped_dosing. The age bounds pdm_mnage
    /// and pdm_mxage come back alongside the dose limits and unit descriptions, and the same
    /// negative-id guard returns an empty list.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<PediatricDosingInformation> GetPediatricDosingInformation(int gcnSeqNo)

    {
      IEnumerable<PediatricDosingInformation> dosingInformation = new List<PediatricDosingInformation>();
      StringBuilder sb = new StringBuilder();
      if (gcnSeqNo >= 0)
      {
        sb.Append("SELECT pdm_mnage, pdm_mxage, pdm_mnd, doseu_desc, pdm_mnu,");
        sb.Append("unitf_desc, pdm_mxd, pdm_mxu, pdm_nted, pdm_ntedu, ntedu_desc, ");
        sb.Append("pdm_nteu, pdm_nteuf, nteuf_desc ");
        sb.Append("FROM ped_dosing WHERE gcn_seqno = @paramGcnSeqNo ");
        List<SmartParam> sqlParam = new List<SmartParam>();
        sqlParam.Add(new SmartParam("@paramGcnSeqNo", (object) gcnSeqNo, ParameterDirection.Input));
        using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
            dosingInformation = new EntityHelper<PediatricDosingInformation>(dt);
        }
      }
      return dosingInformation;
    }

    /// <summary>
    /// Geriatric counterpart reading RMMGDMA0, with the same column layout as the adult query under
    /// mmg_ prefixes and the same negative-id guard.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<GeriatricDosingInformation> GetGeriatricDosingInformation(int gcnSeqNo)

    {
      IEnumerable<GeriatricDosingInformation> dosingInformation = new List<GeriatricDosingInformation>();
      StringBuilder sb = new StringBuilder();
      if (gcnSeqNo >= 0)
      {
        sb.Append("SELECT mmg_mnd, mmg_mndu, mmg_mnu, mmg_mnuf, mmg_mxd, mmg_mxu ");
        sb.Append("FROM RMMGDMA0 WHERE gcn_seqno = @paramGcnSeqNo ");
        List<SmartParam> sqlParam = new List<SmartParam>();
        sqlParam.Add(new SmartParam("@paramGcnSeqNo", (object) gcnSeqNo, ParameterDirection.Input));
        using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
            dosingInformation = new EntityHelper<GeriatricDosingInformation>(dt);
        }
      }
      return dosingInformation;
    }

    /// <summary>
    /// Returns a brand name for a med id and GCN pair. When either id is negative it reads
    /// fdb_med_single directly by both ids. Otherwise it self-joins fdb_med_name_search_mstr to
    /// find every med sharing name, dosage form and route with medId, and keeps those whose GCN
    /// matches. ExecuteSmartValue reads a single value, so only one name comes back even when
    /// several are distinct.
    /// </summary>
    public string GetMedicationName(int medId, int gcnSeqNo)

    {
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();

      sqlParam.Add(new SmartParam("@gcn_seqno", (object)gcnSeqNo, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@medId", (object)medId, ParameterDirection.Input));
      if (medId < 0 || gcnSeqNo < 0)
      {
        sb.Append("select brand_name from fdb_med_single where gcn_seqno =  @gcn_seqno and medid = @medId");
      }
      else
      {
        sb.Append("SELECT distinct  m.brand_name FROM fdb_med_name_search_mstr s INNER JOIN fdb_med_name_search_mstr a ");
        sb.Append("ON s.med_name_id = a.med_name_id and a.med_dosage_form_id = s.med_dosage_form_id and a.med_route_id = s.med_route_id ");
        sb.Append("INNER JOIN fdb_med_single m on m.medid = s.medid LEFT JOIN fdb_tall_man_name_mstr t on t.medid = s.medid WHERE ");
        sb.Append(" a.medid = @medId and s.gcn_seqno = @gcn_seqno ");
      }
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        var brandName = dbClient.ExecuteSmartValue(sb.ToString(), sqlParam.ToArray()).GetString();
        return brandName;
      }
    }

    /// <summary>
    /// Reads medication_provider_mstr.no_dea_check_ind for a provider and NDC pair; returns false
    /// when no row exists, otherwise the first row's flag.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool GetDeaCheckIndicator(Guid providerId, string ndcId)

    {
      bool flag = false;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@provider_id", (object) providerId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@ndc_id", (object) ndcId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT no_dea_check_ind FROM medication_provider_mstr ");
      sb.Append("WHERE provider_id = @provider_id AND ndc_id = @ndc_id ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            flag = reader["no_dea_check_ind"].GetBoolean();
        }
      }
      return flag;
    }

    /// <summary>
    /// Delegates to GetSimpleOrderList. An empty providerId returns every non-deleted sig order for
    /// medId, while a real one returns the orders reachable through that provider's order groups.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<DosageOrder> GetBasicDefaultOrderList(int medId, Guid providerId)

    {
      return this.GetSimpleOrderList(medId, providerId);
    }

    /// <summary>
    /// Returns the first default dosage order for a GCN, tagged PDDefault, with its default text
    /// lines appended. Default orders are found through fdb_med_dosage_default_xref. Returns null
    /// when the GCN has no default order; when several exist the first row read is used, since the
    /// query has no ORDER BY.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosageOrder GetDefaultOrder(int gcnSeqNo)
    {
      DosageOrder order = null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.poeostrid, c.text_code, c.dose_calculation_unit, c.calc_required, c.per_day_calc ");
      sb.Append("FROM fdb_med_dosage_order_def c ");
      sb.Append("WHERE c.poeostrid IN ");
      // The IN subquery lets one GCN map to several default sets; every matching definition is
      // loaded, though only the first is kept.
      sb.Append("(SELECT POEOSETID FROM fdb_med_dosage_default_xref WHERE gcn_seqno = @gcn_seqno)");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        // The table is disposed before the text reader opens on the same dbClient.
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          IEnumerable<DosageOrder> drivers = new EntityHelper<DosageOrder>(dt);
          if (drivers != null && drivers.Count<DosageOrder>() > 0)
          {
            order = drivers.First<DosageOrder>();
            order.SigCategory = SigType.PDDefault;
          }
        }
        // Text rows for order.TextCode are concatenated in text_sequence order with no separator,
        // and empty strings are skipped. string.Format renders a null AdditionalTextFdb as empty,
        // so the lines "Take " and "with food" give "Take with food".
        if (order != null)
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.Append("SELECT text FROM fdb_med_dosage_default_text WHERE text_code = @textCode ORDER BY text_sequence ASC");
          List<SmartParam> source = new List<SmartParam>() {new SmartParam("@textCode", (object) order.TextCode, ParameterDirection.Input)};
          using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), dbClient, source.ToArray()))
          {
            foreach (IDbReaderRow dbReaderRow in smartDataReader)
            {
              string str = dbReaderRow[0].GetString();
              if (str.Length > 0)
                order.AdditionalTextFdb = string.Format("{0}{1}", (object) order.AdditionalTextFdb, (object) str);
            }
          }
        }
      }
      return order;
    }

    /// <summary>
    /// Loads the dosage order definition with exactly this poeostrid, tags it PDDefault and appends
    /// its default text the same way GetDefaultOrder does; returns null when the id is unknown.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosageOrder GetOrderByPoeostrid(int poeostrid)
    {
      DosageOrder order = null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@poeostrid", (object) poeostrid, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.poeostrid, c.text_code, c.dose_calculation_unit, c.calc_required, c.per_day_calc ");
      sb.Append("FROM fdb_med_dosage_order_def c ");
      sb.Append("WHERE c.poeostrid = @poeostrid");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          IEnumerable<DosageOrder> drivers = new EntityHelper<DosageOrder>(dt);
          if (drivers != null && drivers.Count<DosageOrder>() > 0)
          {
            order = drivers.First<DosageOrder>();
            order.SigCategory = SigType.PDDefault;
          }
        }
        if (order != null)
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.Append("SELECT text FROM fdb_med_dosage_default_text WHERE text_code = @textCode ORDER BY text_sequence ASC");
          List<SmartParam> source = new List<SmartParam>() {new SmartParam("@textCode", (object) order.TextCode, ParameterDirection.Input)};
          using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), dbClient, source.ToArray()))
          {
            foreach (IDbReaderRow dbReaderRow in smartDataReader)
            {
              string str = dbReaderRow[0].GetString();
              if (str.Length > 0)
                order.AdditionalTextFdb = string.Format("{0}{1}", (object) order.AdditionalTextFdb, (object) str);
            }
          }
        }
      }
      return order;
    }

    /// <summary>
    /// Records a patient medication's sig against its provider by bumping or creating a
    /// fdb_med_provider_sig_xref row. An empty transactionId runs the write on a new connection
    /// without beginning a transaction. Otherwise the write goes through the client
    /// SmartTransactionManager returns for that id, which this method does not dispose. If
    /// POEOStrId is 0 and CustomDosageId is empty, nothing is written.
    /// </summary>
    public void SaveProviderSigDetails(PatientMedication patientMedication, Guid transactionId)

    {
      if (transactionId == Guid.Empty)
      {
        using (DatabaseClient databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
          this.UpdateProviderSigDetails(patientMedication.LocationId, patientMedication.ProviderId, patientMedication.POEOStrId, patientMedication.CustomDosageId, patientMedication.GCN_SeqNo, databaseClient);
      }
      else
      {
        DatabaseClient databaseClient = SmartTransactionManager.GetDatabaseClient(transactionId);
        this.UpdateProviderSigDetails(patientMedication.LocationId, patientMedication.ProviderId, patientMedication.POEOStrId, patientMedication.CustomDosageId, patientMedication.GCN_SeqNo, databaseClient);
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<DosageOrder> GetNonDefaultOrders(int gcnSeqNo)

    {
      IEnumerable<DosageOrder> drivers = (IEnumerable<DosageOrder>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@sub_gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.poeostrid, c.text_code, c.dose_calculation_unit, c.calc_required, c.per_day_calc ");
      sb.Append("FROM fdb_med_dosage_order_def c ");
      sb.Append("WHERE c.poeostrid IN ");
      sb.Append("(SELECT POEOSETID FROM fdb_med_dxid_gcn_xref WHERE gcn_seqno = @gcn_seqno) ");
      sb.Append("AND c.poeostrid NOT IN ");
      sb.Append("(SELECT d.poeostrid FROM fdb_med_dosage_order_def d, fdb_med_dosage_default_xref x ");
      sb.Append("WHERE d.poeostrid = x.poeosetid and x.gcn_seqno = @sub_gcn_seqno )");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          drivers = (IEnumerable<DosageOrder>) new EntityHelper<DosageOrder>(dt);
          // The projection sets SigCategory to UserDefault on each order it enumerates, and ToList
          // forces it to run.
          Enumerable.Select<DosageOrder, DosageOrder>(drivers, (Func<DosageOrder, DosageOrder>) (c =>
          {
            c.SigCategory = SigType.UserDefault;
            return c;
          })).ToList<DosageOrder>();
        }
        // Each order issues its own text query on the shared dbClient, so n orders cost n + 1
        // queries in all.
        foreach (DosageOrder dosageOrder in drivers)
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.Append("SELECT text FROM fdb_med_dosage_default_text WHERE text_code = @textCode ORDER BY text_sequence ASC");
          List<SmartParam> source = new List<SmartParam>() {new SmartParam("@textCode", (object) dosageOrder.TextCode, ParameterDirection.Input)};
          using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), dbClient, source.ToArray()))
          {
            foreach (IDbReaderRow dbReaderRow in smartDataReader)
            {
              string str = dbReaderRow[0].GetString();
              if (str.Length > 0)
                dosageOrder.AdditionalTextFdb = string.Format("{0}{1}", (object) dosageOrder.AdditionalTextFdb, (object) str);
            }
          }
        }
      }
      return drivers;
    }

    /// <summary>
    /// Returns the custom dosage orders a provider saved for a GCN, most used first and, among
    /// equal counts, most recently modified first. Usage comes from an inner join to
    /// fdb_med_provider_sig_xref, so a custom order with no xref row is not returned.
    /// additional_text is read directly from the custom table, and no text_code lookup is done.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<DosageOrder> GetCustomOrdersForProvider(int gcnSeqNo, Guid providerId)

    {
      IEnumerable<DosageOrder> drivers = (IEnumerable<DosageOrder>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@provider_id", (object) providerId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.additional_text, x.usage_count, c.uniq_id ");
      sb.Append("FROM fdb_med_dosage_order_custom c ");
      sb.Append("INNER JOIN fdb_med_provider_sig_xref x ON c.uniq_id = x.custom_dosage_uniq_id ");
      sb.Append("WHERE c.gcn_seqno = @gcn_seqno and c.provider_id = @provider_id ");
      sb.Append("ORDER BY x.usage_count DESC, x.modify_timestamp DESC");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, false, sqlParam.ToArray()))
        {
          drivers = (IEnumerable<DosageOrder>) new EntityHelper<DosageOrder>(dt);
          // The projection sets SigCategory to CustomDosage on each enumerated order.
          Enumerable.Select<DosageOrder, DosageOrder>(drivers, (Func<DosageOrder, DosageOrder>) (c =>
          {
            c.SigCategory = SigType.CustomDosage;
            return c;
          })).ToList<DosageOrder>();
        }
      }
      return drivers;
    }

    /// <summary>
    /// Returns the dosage order the provider uses most for a GCN, as chosen by
    /// GetMostUsedPoeostrid. With no usage row it returns null, not an empty sequence. A nonzero
    /// poeostrid wins even when a custom id is also set; only when poeostrid is 0 is the order
    /// loaded from fdb_med_dosage_order_custom instead.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<DosageOrder> GetMostUsedOrders(int gcnSeqNo, Guid providerId)

    {
      IEnumerable<DosageOrder> drivers = (IEnumerable<DosageOrder>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();
      Guid customDosageId;
      int mostUsedPoeostrid = this.GetMostUsedPoeostrid(gcnSeqNo, providerId, out customDosageId);
      // GetMostUsedPoeostrid reports 0 and Guid.Empty when no xref row exists, and the method
      // stops here before opening its own connection.
      if (mostUsedPoeostrid == 0 && customDosageId == Guid.Empty)
        return drivers;
      if (mostUsedPoeostrid == 0)
      {
        sqlParam.Add(new SmartParam("@customDosageId", (object) customDosageId, ParameterDirection.Input));
        sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
        sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
        sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
        sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
        sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
        sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
        sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
        sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
        // The literal columns give the custom row the same column names as the standard query:
        // poeostrid and text_code as 0, calculation fields empty or 0. The same DosageOrder
        // mapping and text loop then apply to both branches.
        sb.Append("0 AS poeostrid, 0 AS text_code, '' AS dose_calculation_unit, ");
        sb.Append("'' AS calc_required, 0 AS per_day_calc, c.uniq_id, c.additional_text ");
        sb.Append("FROM fdb_med_dosage_order_custom AS c ");
        sb.Append("WHERE c.uniq_id = @customDosageId ");
      }
      else
      {
        sqlParam.Add(new SmartParam("@poeostr_id", (object) mostUsedPoeostrid, ParameterDirection.Input));
        sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
        sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
        sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
        sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
        sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
        sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
        sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
        sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
        sb.Append("c.poeostrid, c.text_code, c.dose_calculation_unit, c.calc_required, c.per_day_calc ");
        sb.Append("FROM fdb_med_dosage_order_def c ");
        sb.Append("WHERE c.poeostrid = @poeostr_id ");
      }
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          drivers = (IEnumerable<DosageOrder>) new EntityHelper<DosageOrder>(dt);
          Enumerable.Select<DosageOrder, DosageOrder>(drivers, (Func<DosageOrder, DosageOrder>) (c =>
          {
            // The projection sets SigCategory to MostUsed on each enumerated order.
            c.SigCategory = SigType.MostUsed;
            return c;
          })).ToList<DosageOrder>();
        }
        // Custom rows reach this loop with TextCode 0 and are looked up like any other order.
        foreach (DosageOrder dosageOrder in drivers)
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.Append("SELECT text FROM fdb_med_dosage_default_text WHERE text_code = @textCode ORDER BY text_sequence ASC");
          List<SmartParam> source = new List<SmartParam>() {new SmartParam("@textCode", (object) dosageOrder.TextCode, ParameterDirection.Input)};
          using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), dbClient, source.ToArray()))
          {
            foreach (IDbReaderRow dbReaderRow in smartDataReader)
            {
              string str = dbReaderRow[0].GetString();
              if (str.Length > 0)
                dosageOrder.AdditionalTextFdb = string.Format("{0}{1}", (object) dosageOrder.AdditionalTextFdb, (object) str);
            }
          }
        }
      }
      return drivers;
    }

    /// <summary>
    /// Lists code and description of the fdb_ncpdp_potency_mstr qualifiers flagged available_ind =
    /// 'Y', sorted by description. sqlParam stays empty because the query has no placeholders.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<SigUnit> GetAllSigUnits()

    {
      IEnumerable<SigUnit> drivers = (IEnumerable<SigUnit>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT quantity_qualifier_code, quantity_qualifier_desc ");
      sb.Append("FROM fdb_ncpdp_potency_mstr ");
      sb.Append("WHERE available_ind = 'Y' ");
      sb.Append("ORDER BY quantity_qualifier_desc");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
          drivers = (IEnumerable<SigUnit>) new EntityHelper<SigUnit>(dt);
      }
      return drivers;
    }

    /// <summary>
    /// Same query shape as GetAllSigUnits, but reads fdb_ncpdp_qq_mstr.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<SigUnit> GetAllCustomSigUnits()

    {
      IEnumerable<SigUnit> drivers = (IEnumerable<SigUnit>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT quantity_qualifier_code, quantity_qualifier_desc ");
      sb.Append("FROM fdb_ncpdp_qq_mstr ");
      sb.Append("WHERE available_ind = 'Y' ");
      sb.Append("ORDER BY quantity_qualifier_desc");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
          drivers = (IEnumerable<SigUnit>) new EntityHelper<SigUnit>(dt);
      }
      return drivers;
    }

    /// <summary>
    /// Returns dea_id from fdb_med_single for a med id and GCN pair. The result is an empty string
    /// when medId is zero or negative, or when no row matches; the first matching row wins.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string GetDeaId(int medId, int gcnSeqNo)

    {
      string str = string.Empty;
      if (medId > 0)
      {
        List<SmartParam> sqlParam = new List<SmartParam>();
        sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
        StringBuilder sb = new StringBuilder();
        sb.Append("SELECT dea_id FROM fdb_med_single ");
        sb.Append("WHERE medid = @med_id AND gcn_seqno = @gcn_seqno ");
        using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sqlParam.ToArray()))
          {
            if (reader.Read())
              str = reader["dea_id"].GetString();
          }
        }
      }
      return str;
    }

    /// <summary>
    /// Saves a custom dosage order and records its use, returning order.UniqueId; the caller
    /// supplies that id and none is generated here. Quantity, Interval and Duration are split into
    /// low/high numbers before any database work, so malformed text throws before a connection
    /// opens. Quantity, Interval, Duration, Admin, Route, QuantityUnit and AdditionalText must be
    /// non-null, as each is trimmed or lower-cased unchecked. The INSERT runs only when
    /// order.IsNew; the usage record is updated either way.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public Guid SaveCustomDosageOrder(CustomDosageOrder order, Guid transactionId)
    {
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();
      sb.Append("INSERT INTO fdb_med_dosage_order_custom ");
      sb.Append("( uniq_id, Provider_id, location_id, gcn_seqno, admin_direction, admin_direction2, route_description_code, route, ");
      sb.Append("dosage_form_amount_low, dosage_form_amount_high, dosage_form_amount_unit_low, dosage_form_amount_unit_high, ");
      sb.Append("interval_unit_low, interval_unit_high, duration_low, duration_high, duration_unit_low, duration_unit_high, ");
      sb.Append("created_by, modified_by, create_timestamp, modify_timestamp, additional_text, dosage_low, dosage_unit_low, ");
      sb.Append("frequency_low, frequency_high, interval_low, interval_high, special_instruction, frequency_low2, frequency_high2, ");
      sb.Append("interval_low2, interval_high2, interval_unit_low2, interval_unit_high2, dosage_high, dosage_unit_high ) ");
      sb.Append("VALUES ( @uniqId, @providerId, @locationId, @gcnSeqno, @adminDirection1, @adminDirection2, @rteDescriptionCode, @route, ");
      sb.Append("@dosageFormAmountLow, @dosageFormAmountHigh, @dosageFormAmountUnitLow, @dosageFormAmountUnitHigh, ");
      sb.Append("@intervalUnitLow1, @intervalUnitHigh1, @durationLow, @durationHigh, @durationUnitLow, @durationUnitHigh, ");
      sb.Append("@createdBy, @modifiedBy, @createTimestamp, @modifyTimestamp, @additionalText, @dosageLow, @dosageUnitLow, ");
      sb.Append("@frequencyLow1, @frequencyHigh1, @intervalLow1, @intervalHigh1, @specialInstruction, @frequencyLow2, @frequencyHigh2, ");
      sb.Append("@intervalLow2, @intervalHigh2, @intervalUnitLow2, @intervalUnitHigh2, @dosageHigh, @dosageUnitHigh )");
      // low1/high1 hold the quantity range and low2/high2 the duration range as doubles;
      // low3/high3 (interval) and low4/high4 (frequency) are ints. Each pair stays at 0 and 0 when
      // its text is blank.
      double low1 = 0.0;
      double high1 = 0.0;
      double low2 = 0.0;
      double high2 = 0.0;
      int low3 = 0;
      int high3 = 0;
      int low4 = 0;
      int high4 = 0;
      if (order.Quantity.Trim().Length > 0)
        MedicationMasterDataAccess.ParseHighLowValues(order.Quantity, ref low1, ref high1);
      if (order.Interval.Trim().Length > 0)
      {
        // IntervalType decides the columns for the Interval text: Custom fills interval_low/high
        // through low3/high3, and any other type fills frequency_low/high through low4/high4. For
        // example, "1-2" with a non-custom type stores frequency 1 to 2 and interval 0 to 0.
        if (order.IntervalType == Interval.Custom)
          MedicationMasterDataAccess.ParseHighLowValues(order.Interval, ref low3, ref high3);
        else
          MedicationMasterDataAccess.ParseHighLowValues(order.Interval, ref low4, ref high4);
      }
      if (order.Duration.Trim().Length > 0)
        MedicationMasterDataAccess.ParseHighLowValues(order.Duration, ref low2, ref high2);
      // A null DosageUnit is stored as empty text in both dosage unit columns.
      if (order.DosageUnit == null)
        order.DosageUnit = string.Empty;
      sqlParam.Add(new SmartParam("@uniqId", (object) order.UniqueId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@providerId", (object) order.ProviderId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@locationId", (object) order.LocationId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@gcnSeqno", (object) order.GcnSeqNo, ParameterDirection.Input));
      // Both admin_direction columns receive the same lower-cased Admin text.
      sqlParam.Add(new SmartParam("@adminDirection1", (object) order.Admin.ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@adminDirection2", (object) order.Admin.ToLower(), ParameterDirection.Input));
      // route_description_code is always written as the constant 3.
      sqlParam.Add(new SmartParam("@rteDescriptionCode", (object) 3, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@route", (object) order.Route.ToLower(), ParameterDirection.Input));
      // The quantity bounds are stored as strings from double.ToString in the current culture:
      // "1-2" becomes "1" and "2", and a single "5" becomes "5" and "0".
      sqlParam.Add(new SmartParam("@dosageFormAmountLow", (object) low1.ToString(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageFormAmountHigh", (object) high1.ToString(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageFormAmountUnitLow", (object) order.QuantityUnit.ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageFormAmountUnitHigh", (object) order.QuantityUnit.ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalUnitLow1", (object) order.IntervalUnit.ToString().ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalUnitHigh1", (object) order.IntervalUnit.ToString().ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@durationLow", (object) low2, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@durationHigh", (object) high2, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@durationUnitLow", (object) order.DurationUnit.ToString().ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@durationUnitHigh", (object) order.DurationUnit.ToString().ToLower(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@createdBy", (object) this.Session.UserId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@modifiedBy", (object) this.Session.UserId, ParameterDirection.Input));
      // Both timestamps come from local DateTime.Now, read separately.
      sqlParam.Add(new SmartParam("@createTimestamp", (object) DateTime.Now, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@modifyTimestamp", (object) DateTime.Now, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@additionalText", (object) order.AdditionalText.Trim(), ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageLow", (object) order.Dosage, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageUnitLow", (object) order.DosageUnit, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@frequencyLow1", (object) low4, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@frequencyHigh1", (object) high4, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalLow1", (object) low3, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalHigh1", (object) high3, ParameterDirection.Input));
      // The second-slot frequency, interval and unit fields are always written as 0 or empty text
      // with explicit database types.
      sqlParam.Add(new SmartParam("@specialInstruction", (object) string.Empty, DBCommand.DbDataTypes.NText, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@frequencyLow2", (object) 0, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@frequencyHigh2", (object) 0, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalLow2", (object) 0, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalHigh2", (object) 0, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalUnitLow2", (object) string.Empty, DBCommand.DbDataTypes.NText, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@intervalUnitHigh2", (object) string.Empty, DBCommand.DbDataTypes.NText, ParameterDirection.Input));
      // dosage_high is always 0.0 and dosage_unit_high repeats DosageUnit, so only the low dosage
      // comes from the order.
      sqlParam.Add(new SmartParam("@dosageHigh", (object) 0.0, DBCommand.DbDataTypes.Double, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@dosageUnitHigh", (object) order.DosageUnit, ParameterDirection.Input));
      // With no transaction id the method owns the work: it opens a connection, begins a smart
      // transaction, inserts and bumps usage, then commits. Any exception rolls both writes back
      // and is rethrown. UpdateProviderSigDetails gets poeostrId 0, so the xref row is keyed by
      // the custom id.
      if (transactionId == Guid.Empty)
      {
        using (DatabaseClient databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          try
          {
            databaseClient.BeginSmartTransaction();
            if (order.IsNew)
              databaseClient.ExecuteNonQuery(sb.ToString(), sqlParam.ToArray());
            // GcnSeqNo goes through Convert.ToInt32 to match the int parameter of
            // UpdateProviderSigDetails.
            this.UpdateProviderSigDetails(order.LocationId, order.ProviderId, 0, order.UniqueId, Convert.ToInt32(order.GcnSeqNo), databaseClient);
            databaseClient.CommitSmartTransaction();
          }
          catch (Exception)
          {
            databaseClient.RollbackSmartTransaction();
            throw;
          }
        }
      }
      else
      {
        // With a transaction id the same two writes go through the client held for that id, with
        // no commit, rollback or disposal here.
        DatabaseClient databaseClient = SmartTransactionManager.GetDatabaseClient(transactionId);
        if (order.IsNew)
          databaseClient.ExecuteNonQuery(sb.ToString(), sqlParam.ToArray());
        this.UpdateProviderSigDetails(order.LocationId, order.ProviderId, 0, order.UniqueId, Convert.ToInt32(order.GcnSeqNo), databaseClient);
      }
      return order.UniqueId;
    }

    /// <summary>
    /// Same query and result as GetOrderByPoeostrid: the definition with this poeostrid tagged
    /// PDDefault with its default text appended, or null when none exists.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosageOrder GetDosageOrderFromPoeostrid(int poeostrid)
    {
      DosageOrder order = null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@poeostrid", (object) poeostrid, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.poeostrid, c.text_code, c.dose_calculation_unit, c.calc_required, c.per_day_calc ");
      sb.Append("FROM fdb_med_dosage_order_def c ");
      sb.Append("WHERE c.poeostrid = @poeostrid");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          IEnumerable<DosageOrder> drivers = new EntityHelper<DosageOrder>(dt);
          if (drivers.Count<DosageOrder>() > 0)
          {
            order = drivers.First<DosageOrder>();
            order.SigCategory = SigType.PDDefault;
          }
        }
        if (order != null)
        {
          StringBuilder stringBuilder = new StringBuilder();
          stringBuilder.Append("SELECT text FROM fdb_med_dosage_default_text WHERE text_code = @textCode ORDER BY text_sequence ASC");
          List<SmartParam> source = new List<SmartParam>() {new SmartParam("@textCode", (object) order.TextCode, ParameterDirection.Input)};
          using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), dbClient, source.ToArray()))
          {
            foreach (IDbReaderRow dbReaderRow in smartDataReader)
            {
              string str = dbReaderRow[0].GetString();
              if (str.Length > 0)
                order.AdditionalTextFdb = string.Format("{0}{1}", (object) order.AdditionalTextFdb, (object) str);
            }
          }
        }
      }
      return order;
    }

    /// <summary>
    /// Loads one custom dosage order by uniq_id and tags it CustomDosage; returns null when the id
    /// is unknown. An empty transactionId reads on a fresh connection. Otherwise the read goes
    /// through the client SmartTransactionManager returns for that id, the one
    /// SaveCustomDosageOrder writes through for the same id, and it is not disposed here. The
    /// selected columns include additional_text and gcn_seqno but not poeostrid or text_code, and
    /// no default text is appended.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosageOrder GetCustomDosageOrder(Guid customDosageOrderId, Guid transactionId)

    {
      DosageOrder order = null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@customDosageOrderId", (object) customDosageOrderId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT c.admin_direction, c.admin_direction2, c.route_description_code, c.route, ");
      sb.Append("c.dosage_form_amount_low, c.dosage_form_amount_high, ");
      sb.Append("c.dosage_form_amount_unit_low, c.dosage_form_amount_unit_high, ");
      sb.Append("c.dosage_low, c.dosage_high, c.dosage_unit_low, c.dosage_unit_high, ");
      sb.Append("c.frequency_low, c.frequency_high, c.frequency_low2, c.frequency_high2, ");
      sb.Append("c.interval_low, c.interval_high, c.interval_low2, c.interval_high2, ");
      sb.Append("c.interval_unit_high, c.interval_unit_low, c.interval_unit_high2, c.interval_unit_low2, ");
      sb.Append("c.duration_low, c.duration_high, c.duration_unit_low, c.duration_unit_high, ");
      sb.Append("c.additional_text, c.gcn_seqno ");
      sb.Append("FROM fdb_med_dosage_order_custom c ");
      sb.Append("WHERE c.uniq_id = @customDosageOrderId");
      if (transactionId == Guid.Empty)
      {
        using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
        {
          using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
          {
            IEnumerable<DosageOrder> drivers = new EntityHelper<DosageOrder>(dt);
            if (drivers.Count<DosageOrder>() > 0)
            {
              order = drivers.First<DosageOrder>();
              order.SigCategory = SigType.CustomDosage;
            }
          }
        }
      }
      else
      {
        DatabaseClient databaseClient = SmartTransactionManager.GetDatabaseClient(transactionId);
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), databaseClient, sqlParam.ToArray()))
        {
          IEnumerable<DosageOrder> drivers = new EntityHelper<DosageOrder>(dt);
          if (drivers.Count<DosageOrder>() > 0)
          {
            order = drivers.First<DosageOrder>();
            order.SigCategory = SigType.CustomDosage;
          }
        }
      }
      return order;
    }

    /// <summary>
    /// Reads one provider_order_mstr row by order id into a ProviderOrder, or returns null when
    /// none exists. The sig_id column holds either a Guid or a key, and custom_sig_ind decides
    /// which property receives it.
    /// </summary>
    public ProviderOrder GetProviderOrderForId(Guid providerOrderId)

    {
      ProviderOrder providerOrder = (ProviderOrder) null;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SELECT order_group_id, order_id, medid, sig_id, sig_desc, custom_sig_ind, refills, quantity, duration, generic_ok_ind, ndc_id,prn_ind,limit_renewal,rx_comment,rx_units ");
      stringBuilder.Append("FROM provider_order_mstr ");
      stringBuilder.Append("WHERE order_id = @providerOrderId");
      List<SmartParam> source = new List<SmartParam>() {new SmartParam("@providerOrderId", (object) providerOrderId, ParameterDirection.Input)};
      using (DatabaseClient databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      using (SmartDataReader smartDataReader = new SmartDataReader(stringBuilder.ToString(), databaseClient, source.ToArray()))
      {
        int result;
        if (smartDataReader.Read())
        {
          providerOrder = new ProviderOrder()
          {
            OrderGroupId = smartDataReader["order_group_id"].GetSysGuidSafe(),
            OrderId = smartDataReader["order_id"].GetSysGuidSafe(),
            MedId = smartDataReader["medid"].GetInt32(),
            SigDescription = smartDataReader["sig_desc"].GetString(),
            Refills = smartDataReader["refills"].GetInt32(),
            Quantity = smartDataReader["quantity"].GetString(),
            Duration = smartDataReader["duration"].GetInt32(),
            GenericOk = smartDataReader["generic_ok_ind"].GetString(),
            NdcId = smartDataReader["ndc_id"].GetString(),
            prn_ind = smartDataReader["prn_ind"].GetBoolean(),
            rx_comment = smartDataReader["rx_comment"].GetString(),
            rx_units = smartDataReader["rx_units"].GetString(),
            limit_renewal = smartDataReader["limit_renewal"].GetBoolean()
          };
          // When custom_sig_ind is set, only CustomSigId is filled from sig_id. Otherwise Sig_Id
          // always gets Convert.ToString of the column. PoeostrId is set only when that text is
          // non-empty and parses as an int: a key of 1234 sets PoeostrId 1234, while a non-numeric
          // key leaves PoeostrId unset.
          if (smartDataReader["custom_sig_ind"].GetBoolean())
            providerOrder.CustomSigId = smartDataReader["sig_id"].GetSysGuidSafe();
          else
          {
            if (Enumerable.Count<char>((IEnumerable<char>) smartDataReader["sig_id"].GetString()) > 0 && int.TryParse(Convert.ToString(smartDataReader["sig_id"]), out result))
              providerOrder.PoeostrId = smartDataReader["sig_id"].GetInt32();
            providerOrder.Sig_Id = Convert.ToString(smartDataReader["sig_id"]);
          }
        }
      }
      return providerOrder;
    }

    /// <summary>
    /// True when GetNdcFromGenericMedId finds an fdb_medication row with available_ind = 'Y' for
    /// this med id.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool MedicationAvailablityCheck(int medId)

    {
      return !string.IsNullOrEmpty(this.GetNdcFromGenericMedId(medId.ToString()));
    }

    /// <summary>
    /// Returns medId unchanged when fdb_med_single has an NDC for it. Otherwise falls back to
    /// FetchGenericMedId, which may map the id to a related med id or return it unchanged.
    /// </summary>
    public int GetGenericMedId(int medId)
    {
      string ndcFromMedId = this.GetNdcFromMedId(medId.ToString());
      if (!string.IsNullOrEmpty(ndcFromMedId))
        return medId;
      return this.FetchGenericMedId(medId);
    }

    /// <summary>
    /// Returns the description, not the code, of the first available potency qualifier linked to
    /// the NDC's dose form through fdb_dose_form_qq_xref. The result is an empty string when no row
    /// exists or that description is NULL.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
		public string GetRxUnitCodeByNdcId(string ndcId)
		{
			string result = string.Empty;
			List<SmartParam> sqlParam = new List<SmartParam>();
			sqlParam.Add(new SmartParam("@ndc_id", (object)ndcId, ParameterDirection.Input));
			StringBuilder sqlQuery = new StringBuilder();
			sqlQuery.Append("SELECT c.quantity_qualifier_code, c.quantity_qualifier_desc ");
			sqlQuery.Append("FROM fdb_medication a ");
			sqlQuery.Append("join fdb_dose_form_qq_xref b on a.dose_form_id = b.dose_form_id ");
			sqlQuery.Append("join fdb_ncpdp_potency_mstr c on c.quantity_qualifier_id = b.quantity_qualifier_id ");
			sqlQuery.Append("WHERE a.ndc_id = @ndc_id AND c.available_ind = 'Y'");
			using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				using (SmartDataReader reader = new SmartDataReader(sqlQuery.ToString(), dbClient, sqlParam.ToArray()))
				{
					// reader[1] is quantity_qualifier_desc, the column read on success.
					if (reader.Read() && !reader[1].IsDBNull)
					{
						result = reader["quantity_qualifier_desc"].GetString();
					}
				}
			}
			return result;
		}



		/// <summary>
		/// Returns descriptions of medication_reasons rows with delete_ind 'N', in database order;
		/// the list is empty when there are none, never null.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
    public IList<string> GetPRNReasons()

    {
      IList<string> stringList = (IList<string>) new List<string>();
      List<SmartParam> sqlParam = new List<SmartParam>();
      string str = "select medication_reason_desc from medication_reasons where delete_ind = 'N'";
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable smartDataTable = new SmartDataTable(str, dbClient, sqlParam.ToArray()))
        {
          foreach (SmartRow smartRow in smartDataTable)
            stringList.Add(smartRow["medication_reason_desc"].GetString());
        }
      }
      return stringList;
    }

    /// <summary>
    /// Lists the strengths available for a medication: every med sharing name, dosage form and
    /// route with medId, sorted by numeric strength and reduced to one entry per description. The
    /// session's tall-man setting decides whether tm_alt names and descriptions replace the
    /// standard ones; the CASE expressions fall back to the standard text when no alternate exists.
    /// medId is written into the SQL text, and sqlParam stays empty.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IList<MedicationStrength> GetMedicationStregths(int medId)

    {
      StringBuilder stringBuilder = new StringBuilder();
      List<SmartParam> sqlParam = new List<SmartParam>();
      bool enableTallMan = new MedicationMaster().IsTallManEnabled(this.Session.UserId.ToString(), this.Session.PracticeId, this.Session.EnterpriseId);
      if (!enableTallMan)
      {
        stringBuilder.Append("SELECT distinct m.ndc_id,a.med_name_id,s.medid_desc,s.medid, s.med_name,s.med_strength,");
        stringBuilder.Append("s.med_strength_uom, s.gcn_seqno, m.hicl_seqno,s.med_ref_dea_class_code,s.generic_medid,m.generic_name,");
        stringBuilder.Append("s.med_route_id,s.med_dosage_form_id,s.med_dosage_form_desc,route_desc as med_route_desc, s.med_dosage_form_desc,");
        stringBuilder.Append("CASE m.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind,s.med_strength_numeric ");
        stringBuilder.Append(" FROM fdb_med_name_search_mstr s INNER JOIN fdb_med_name_search_mstr a ON");
        stringBuilder.Append(" s.med_name_id = a.med_name_id and a.med_dosage_form_id = s.med_dosage_form_id and a.med_route_id = s.med_route_id");
        // In this branch the fdb_tall_man_name_mstr join contributes no columns.
        stringBuilder.Append(" INNER JOIN fdb_med_single m on m.medid = s.medid LEFT JOIN fdb_tall_man_name_mstr t on t.medid = s.medid WHERE ");
        stringBuilder.Append(" a.medid = " + medId + " ORDER BY s.med_strength_numeric ASC ");
      }
      else
      {
        stringBuilder.Append("SELECT distinct m.ndc_id,a.med_name_id,s.medid, CASE WHEN (t.tm_alt_med_name_desc IS NULL) THEN s.med_name ELSE t.tm_alt_med_name_desc END  as med_name,s.med_strength,");
        stringBuilder.Append("s.med_strength_uom,CASE WHEN (t.tm_alt_medid_desc IS NULL) THEN s.medid_desc ELSE t.tm_alt_medid_desc END   as medid_desc, s.gcn_seqno, m.hicl_seqno,s.med_ref_dea_class_code,s.generic_medid,m.generic_name,");
        stringBuilder.Append("s.med_route_id,s.med_dosage_form_id,s.med_dosage_form_desc,route_desc as med_route_desc, s.med_dosage_form_desc,");
        stringBuilder.Append("CASE m.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind,s.med_strength_numeric ");
        stringBuilder.Append(" FROM fdb_med_name_search_mstr s INNER JOIN fdb_med_name_search_mstr a ON");
        stringBuilder.Append(" s.med_name_id = a.med_name_id and a.med_dosage_form_id = s.med_dosage_form_id and a.med_route_id = s.med_route_id");
        stringBuilder.Append(" INNER JOIN fdb_med_single m on m.medid = s.medid LEFT JOIN fdb_tall_man_name_mstr t on t.medid = s.medid WHERE ");
        stringBuilder.Append(" a.medid = " + medId + " ORDER BY s.med_strength_numeric ASC ");
      }

      IList<MedicationStrength> stregths = (IList<MedicationStrength>) null;
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dataTable = new SmartDataTable(stringBuilder.ToString(), dbClient, sqlParam.ToArray()))
        {
          stregths = (IList<MedicationStrength>) new EntityHelper<MedicationStrength>(dataTable).ToList<MedicationStrength>();
          // GroupBy keeps groups in first-seen order, and First takes each group's earliest row.
          // For repeated MedDescription values, the row read first under the strength ordering
          // survives; for example, two rows with the same description but different NDCs collapse
          // to one.
          stregths = Enumerable.ToList<MedicationStrength>(Enumerable.Select<IGrouping<string, MedicationStrength>, MedicationStrength>(Enumerable.GroupBy<MedicationStrength, string>((IEnumerable<MedicationStrength>) stregths, (Func<MedicationStrength, string>) (z => z.MedDescription)), (Func<IGrouping<string, MedicationStrength>, MedicationStrength>) (z => Enumerable.First<MedicationStrength>((IEnumerable<MedicationStrength>) z))));
        }
      }
      return stregths;
    }

    /// <summary>
    /// Returns brand alternatives whose generic_medid is medId, one per brand name, excluding meds
    /// hidden for the session's enterprise. When medId itself has an NDC in fdb_med_single the
    /// method returns null instead of a list, so callers meet both null and empty results.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IList<MedicationMaster> GetGenericMeds(int medId)

    {
      IList<MedicationMaster> medicationMasterList = (IList<MedicationMaster>) null;
      if (!string.IsNullOrEmpty(this.GetNdcFromMedId(medId.ToString())))
        return medicationMasterList;
      StringBuilder stringBuilder = new StringBuilder();
      medicationMasterList = (IList<MedicationMaster>) new List<MedicationMaster>();
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@enterprise_id", (object) this.Session.EnterpriseId, ParameterDirection.Input));
      stringBuilder.Append("SELECT f.medid, m.brand_name FROM fdb_med_name_search_mstr f ");
      // The derived table j picks MIN(ndc_id) per brand_name among available, non-deleted
      // fdb_med_single rows for this generic; joining back on that NDC gives one med row per
      // brand.
      stringBuilder.Append("inner join fdb_med_single m on m.medid = f.medid inner join (select MIN(ndc_id) as ndc from fdb_med_single g  inner join fdb_med_name_search_mstr s on s.medid = g.medid and ");
      stringBuilder.Append("g.available_ind = 'Y' and g.delete_ind = 'N' where s.generic_medid = " + medId + " group by g.brand_name) ");
      stringBuilder.Append("j on j.ndc = m.ndc_id LEFT JOIN fdb_tall_man_name_mstr t on t.medid = m.medid LEFT OUTER JOIN ");
      // The outer join on medication_hidden keeps meds with no hidden row for this enterprise as
      // well as those whose hidden_flag is 'N'.
      stringBuilder.Append("medication_hidden h ON m.medid = h.medid AND h.enterprise_id = @enterprise_id where(h.hidden_flag is null OR h.hidden_flag = 'N') ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable smartDataTable = new SmartDataTable(stringBuilder.ToString(), dbClient, false, sqlParam.ToArray()))
          medicationMasterList = (IList<MedicationMaster>) new EntityHelper<MedicationMaster>(smartDataTable).ToList<MedicationMaster>();
      }
      return medicationMasterList;
    }

    /// <summary>
    /// Maps medid through FetchGenericMedId and reports whether fdb_med_single has any row for the
    /// resulting id. For example, if the name search lists generic_medid 250 for med 100, rows for
    /// 250 are counted; if no mapping is found, rows for 100 itself are counted.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public bool GenericAvailable(int medid)

    {
      int num = 0;
      medid = this.FetchGenericMedId(medid);
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_id", (object) medid, ParameterDirection.Input));
      string sqlCmd = "select count(*) as med_count FROM FDB_MED_SINGLE WHERE MEDID = @med_id";
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sqlCmd, dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            num = reader["med_count"].GetInt16();
        }
      }
      if (num != 0)
        return true;
      return false;
    }

    /// <summary>
    /// Returns search results for one med id as the union of two sources, both excluding meds
    /// flagged hidden in medication_hidden. The first is its fdb_med_name_search_mstr row, with
    /// route, GCN and HIC details and the tall-man description when present. The second is any
    /// fdb_medication row for the same medid whose NDC starts with UDM. Results are sorted by
    /// columns 2, 12, 13 and 4: med_name, med_dosage_form_desc, med_route_desc, med_strength.
    /// </summary>
    public IList<MedicationMasterSearchResult> GetMedicationMaster(int medId)

    {
      StringBuilder stringBuilder = new StringBuilder();
      List<SmartParam> sqlParam = new List<SmartParam>();
      IList<MedicationMasterSearchResult> masterSearchResultList = (IList<MedicationMasterSearchResult>) new List<MedicationMasterSearchResult>();
      stringBuilder.Append("SELECT n.med_name_id, n.med_name, n.medid, n.med_strength,n.med_strength_uom,ISNULL(TM_alt_medid_desc,n.medid_desc) as medid_desc,");
      // In the name-search half, is_generic_ind is 'Y' when GENERIC_MEDID is 0 and 'N' otherwise,
      // and udm_ndc_id is always NULL.
      stringBuilder.Append("  n.gcn_seqno, n.med_ref_dea_class_code, n.generic_medid,n.med_route_id,n.med_dosage_form_id, n.med_dosage_form_desc,mr.med_route_desc,CASE n.GENERIC_MEDID WHEN 0 THEN 'Y' ELSE 'N' END AS is_generic_ind,g.med_name as generic_name,h.hic3, h.hicl_seqno, NULL AS udm_ndc_id ");
      stringBuilder.Append("FROM fdb_med_name_search_mstr n LEFT OUTER JOIN fdb_med_name_search_mstr g ON g.medid = n.generic_medid INNER JOIN fdb_med_route_mstr mr ON mr.med_route_id = n.med_route_id INNER JOIN gcnseqnotbl h ON h.gcn_seqno = n.gcn_seqno ");
      // The UDM half fills med_name_id with -1 and the id columns with 0, and coalesce turns a
      // NULL medid into 0, so both halves supply the same column count for the UNION.
      stringBuilder.Append("LEFT OUTER JOIN fdb_tall_man_name_mstr tm ON tm.Medid = n.medid LEFT OUTER JOIN medication_hidden m ON m.medid = n.medid  WHERE n.medid = '" + medId + "' AND ISNULL(m.hidden_flag,'') != 'Y' UNION SELECT -1, u.brand_name AS med_name, coalesce(u.medid, 0, u.medid), u.dose as med_strength, '',");
      // A UDM row whose generic_indicator is not 2 gets medid_desc from the generic name, dose,
      // route and form: generic "G", dose "500 mg", route "oral" and form "capsule" give "G 500 mg
      // oral capsule". generic_indicator 2 starts with the brand name instead, and ISNULL turns
      // missing parts into empty strings.
      stringBuilder.Append("CASE u.generic_indicator WHEN 2 THEN u.brand_name  + ' ' + ISNULL(u.dose, '') + ' ' + ISNULL(u.route_desc, '') + ' ' + ISNULL(u.dose_form_desc, '') ELSE u.generic_name + ' ' + ISNULL(u.dose, '') + ' ' + ISNULL(u.route_desc, '') + ' ' + ISNULL(u.dose_form_desc, '') END as medid_desc, u.gcn_seqno as gcn_Seqno,");
      stringBuilder.Append("u.dea_id as med_ref_dea_class_code, 0, 0, 0, u.dose_form_desc as med_dosage_form_desc, u.route_desc as med_route_desc,CASE u.generic_indicator WHEN 2 THEN 'N' ELSE 'Y' END AS is_generic_ind, u.generic_name, u.hic3, u.hicl_seqno, u.ndc_id as udm_ndc_id  FROM fdb_medication u  LEFT OUTER JOIN medication_hidden m ON u.medid = m.medid WHERE ");
      stringBuilder.Append("u.medid = '" + medId + "' AND u.ndc_id LIKE 'UDM%' AND ISNULL(m.hidden_flag,'') != 'Y'  ORDER BY 2, 12, 13, 4");

      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable smartDataTable = new SmartDataTable(stringBuilder.ToString(), dbClient, false, sqlParam.ToArray()))
          masterSearchResultList = (IList<MedicationMasterSearchResult>) new EntityHelper<MedicationMasterSearchResult>(smartDataTable).ToList<MedicationMasterSearchResult>();
      }
      return masterSearchResultList;
    }

    /// <summary>
    /// Resolves an NDC id for a search result in order. It tries the result's own NdcId, then a
    /// name match when MedId is 0 and GcnSeqNo is not positive, then fdb_med_single by MedId, and
    /// finally an available fdb_medication row for the id from FetchGenericMedId. Returns null or
    /// empty when every step fails.
    /// </summary>
    private string GetNdcId(MedicationMasterSearchResult med)

    {
      if (!string.IsNullOrEmpty(med.NdcId))
        return med.NdcId;
      if (med.MedId == 0 && med.GcnSeqNo <= 0)
        return this.GetNdcFromMedName(med);
      string ndcFromMedId = this.GetNdcFromMedId(med.MedId.ToString());
      if (string.IsNullOrEmpty(ndcFromMedId))
        return this.GetNdcFromGenericMedId(this.FetchGenericMedId(med.MedId).ToString());
      return ndcFromMedId;
    }

    /// <summary>
    /// Maps a med id to a related med id, or returns it unchanged when no mapping is found. If the
    /// name-search row gives a generic_medid other than "0", that value is used, so 100 can map to
    /// 250. If it is "0", the first med listing medId as its generic is used instead.
    /// </summary>
    private int FetchGenericMedId(int medId)
    {
      string medId1 = medId.ToString();
      string genericMedIdFromMedId = this.GetGenericMedIdFromMedId(medId1);
      string medIdFromGenericMedId = genericMedIdFromMedId != "0" ? genericMedIdFromMedId : this.GetMedIdFromGenericMedId(medId1);
      try
      {
        // Any parse failure is swallowed, including the empty string a missing row produces, so
        // the original medId is returned.
        medId = int.Parse(medIdFromGenericMedId);
      }
      catch (Exception)
      {
      }
      return medId;
    }

    /// <summary>
    /// Finds an NDC in fdb_med_single by name, matching generic_name when IsGenericInd is set and
    /// brand_name otherwise. Returns null when nothing matches, and the first row's NDC when
    /// several do.
    /// </summary>
    private string GetNdcFromMedName(MedicationMasterSearchResult med)

    {
      string str = (string) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_name", (object) med.MedName, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT ndc_id FROM fdb_med_single ");
      sb.Append("WHERE ");
      if (med.IsGenericInd)
        sb.Append("generic_name = @med_name ");
      else
        sb.Append("brand_name = @med_name ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            str = reader["ndc_id"].GetString();
        }
      }
      return str;
    }

    /// <summary>
    /// Returns the first fdb_med_single NDC for a med id, or null when there is none.
    /// GetGenericMedId, GetGenericMeds and GetNdcId branch on whether this result is empty.
    /// </summary>
    private string GetNdcFromMedId(string medId)

    {
      string str = (string) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT ndc_id FROM fdb_med_single ");
      sb.Append("WHERE medid = @med_id ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            str = reader["ndc_id"].GetString();
        }
      }
      return str;
    }

    /// <summary>
    /// Like GetNdcFromMedId, but reads fdb_medication and requires available_ind = 'Y'.
    /// MedicationAvailablityCheck and the last step of GetNdcId use it.
    /// </summary>
    private string GetNdcFromGenericMedId(string medId)

    {
      string str = (string) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT ndc_id FROM fdb_medication ");
      sb.Append("WHERE medid = @med_id AND available_ind = 'Y'");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            str = reader["ndc_id"].GetString();
        }
      }
      return str;
    }

    /// <summary>
    /// Returns the generic_medid text from the first name-search row for medId, or an empty string
    /// when no row exists. FetchGenericMedId tells the value "0" apart from this empty result.
    /// </summary>
    private string GetGenericMedIdFromMedId(string medId)

    {
      string sqlCmd = "SELECT generic_medid FROM fdb_med_name_search_mstr WHERE medid = @med_id";
      List<SmartParam> sqlParam = new List<SmartParam>();
      string str = string.Empty;
      sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sqlCmd, dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            str = reader["generic_medid"].GetString();
        }
      }
      return str;
    }

    /// <summary>
    /// Reverse lookup: the first medid whose generic_medid equals the argument, as text, or an
    /// empty string when none exists.
    /// </summary>
    private string GetMedIdFromGenericMedId(string genericMedId)

    {
      string sqlCmd = "SELECT medid FROM fdb_med_name_search_mstr WHERE generic_medid = @generic_medid";
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@generic_medid", (object) genericMedId, ParameterDirection.Input));
      string str = string.Empty;
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(sqlCmd, dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
            str = reader["medid"].GetString();
        }
      }
      return str;
    }

    private void PopulateUDMDetails(ref MedicationMaster med)

    {
      bool flag1;
      IApplicationInfoDataAccess applicationInfoDataAccess = this.CreateService<IApplicationInfoDataAccess>();
      // The service is disposed only when it implements IDisposable; otherwise the as-cast yields
      // null and using on null does nothing.
      using (applicationInfoDataAccess as IDisposable)
      {
        flag1 = new System.Version(applicationInfoDataAccess.GetDbVersion()).CompareTo(new System.Version("5.7.0.0")) < 0;
      }
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@ndc_id", (object) med.NdcId, ParameterDirection.Input));
      StringBuilder stringBuilder = new StringBuilder();
      if (flag1)
      {
        stringBuilder.Append("SELECT default_generic_ok, default_sig, default_qty, default_refills ");
        stringBuilder.Append("FROM medication ");
        stringBuilder.Append("WHERE ndc_id = @ndc_id ");
      }
      else
      {
        stringBuilder.Append("select default_qty,default_refills,default_sig,default_generic_ok from fdb_medication fm join medication_defaults md  on md.id = fm.medid ");
        stringBuilder.Append("WHERE ndc_id = @ndc_id ");
      }
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataReader reader = new SmartDataReader(stringBuilder.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (reader.Read())
          {
            // DispenseAsWritten is always the inverse of GenericOkInd. SigKey is set to "0", and
            // both SigDescription and SigDesc receive default_sig.
            med.GenericOkInd = reader["default_generic_ok"].GetBoolean();
            med.SigKey = "0";
            med.SigDescription = reader["default_sig"].GetString();
            med.SigDesc = reader["default_sig"].GetString();
            med.Quantity = reader["default_qty"].GetString();
            med.Refills = reader["default_refills"].GetString();
            med.DispenseAsWritten = !reader["default_generic_ok"].GetBoolean();
          }
        }
      }
    }

    /// <summary>
    /// Returns the sig orders for a med id that the provider can reach through provider_order_mstr
    /// and provider_order_group_xref. An empty providerId delegates to the overload that ignores
    /// providers.
    /// </summary>
    private IEnumerable<DosageOrder> GetSimpleOrderList(int medId, Guid providerId)

    {
      IEnumerable<DosageOrder> drivers = (IEnumerable<DosageOrder>) null;
      if (providerId == Guid.Empty)
        return this.GetSimpleOrderList(medId);
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@provider_id", (object) providerId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT o.unique_id, o.quantity, o.refills, o.is_generic_ok, ");
      sb.Append("o.sequence_num, o.med_id, m.sig_key, m.description ");
      sb.Append("FROM sig_order_mstr o ");
      sb.Append("INNER JOIN sig_mstr m ON o.sig_code = m.sig_key ");
      sb.Append("INNER JOIN provider_order_mstr pm ON pm.medid = o.med_id ");
      sb.Append("INNER JOIN provider_order_group_xref x ON pm.order_group_id = x.order_group_id ");
      sb.Append("WHERE pm.medid = @med_id AND x.provider_id = @provider_id ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          drivers = (IEnumerable<DosageOrder>) new EntityHelper<DosageOrder>(dt);
          Enumerable.Select<DosageOrder, DosageOrder>(drivers, (Func<DosageOrder, DosageOrder>) (c =>
          {
            // The projection sets SigCategory to BasicPDDefault on each enumerated order.
            c.SigCategory = SigType.BasicPDDefault;
            return c;
          })).ToList<DosageOrder>();
        }
      }
      return drivers;
    }

    /// <summary>
    /// Returns the med's sig orders with delete_ind 'N', joined to sig_mstr for key and
    /// description, in sequence_num order.
    /// </summary>
    private IEnumerable<DosageOrder> GetSimpleOrderList(int medId)

    {
      IEnumerable<DosageOrder> drivers = (IEnumerable<DosageOrder>) null;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@med_id", (object) medId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT o.unique_id, o.quantity, o.refills, o.is_generic_ok, ");
      sb.Append("o.sequence_num, o.med_id, m.sig_key, m.description ");
      sb.Append("FROM sig_order_mstr o INNER JOIN sig_mstr m ON o.sig_code = m.sig_key ");
      sb.Append("WHERE o.med_id = @med_id ");
      sb.Append("AND o.delete_ind = 'N' ORDER BY o.sequence_num");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          drivers = (IEnumerable<DosageOrder>) new EntityHelper<DosageOrder>(dt);
          Enumerable.Select<DosageOrder, DosageOrder>(drivers, (Func<DosageOrder, DosageOrder>) (c =>
          {
            c.SigCategory = SigType.BasicPDDefault;
            return c;
          })).ToList<DosageOrder>();
        }
      }
      return drivers;
    }

    /// <summary>
    /// Parses "low-high" or a single number into ints. "2-4" gives low 2 and high 4, and "5" gives
    /// low 5 and high 0. "-3" has its dash at index 0, so it is read whole as low -3. Text such as
    /// "2-4-6", "1.5" or a null val fails and is rethrown as an Exception naming the input, with
    /// the original as inner exception.
    /// </summary>
    public static void ParseHighLowValues(string val, ref int low, ref int high)
    {
      try
      {
        high = 0;
        low = 0;
        string str = val.Trim();
        int length = str.IndexOf("-");
        if (length > 0)
        {
          string s1 = str.Substring(0, length).Trim();
          string s2 = str.Substring(length + 1).Trim();
          low = Convert.ToInt32(s1);
          high = Convert.ToInt32(s2);
        }
        else
          low = Convert.ToInt32(str);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("unable to parse {0} for high/low values", (object) val), ex);
      }
    }

    public static void ParseHighLowValues(string val, ref double low, ref double high)
    {
      try
      {
        high = 0.0;
        low = 0.0;
        string str = val.Trim();
        int length = str.IndexOf("-");
        if (length > 0)
        {
          string s1 = str.Substring(0, length).Trim();
          string s2 = str.Substring(length + 1).Trim();
          low = Convert.ToDouble(s1);
          high = Convert.ToDouble(s2);
        }
        else
          low = Convert.ToDouble(str);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("unable to parse {0} for high/low values", (object) val), ex);
      }
    }

    /// <summary>
    /// Bumps the usage count of the matching fdb_med_provider_sig_xref row, or inserts one with
    /// usage_count 1, and returns that row's uniq_id. Rows are keyed by location, provider, GCN,
    /// poeostrid and custom dosage id: a standard sig has a NULL custom id, a custom sig poeostrid
    /// 0 with its Guid. When both are unset it returns Guid.Empty without touching the database.
    /// All statements go through dbClient, which this method neither commits nor disposes.
    /// </summary>
    private Guid UpdateProviderSigDetails(Guid locationId, Guid providerId, int poeostrId, Guid customDosageId, int gcnSeqNo, DatabaseClient dbClient)

    {
      List<SmartParam> sqlParam = new List<SmartParam>();
      StringBuilder sb = new StringBuilder();
      Guid guid = Guid.Empty;
      if (poeostrId == 0 && customDosageId == Guid.Empty)
        return guid;
      sb.Append("SELECT uniq_id FROM fdb_med_provider_sig_xref ");
      sb.Append("WHERE location_id = @locationId ");
      sb.Append("AND provider_id = @providerId ");
      sb.Append("AND gcn_seqno = @gcnSeqno ");
      sb.Append("AND poeostrid = @poeostrId ");
      // An empty customDosageId is matched with "is null" because "= NULL" never matches in SQL;
      // @customDosageId is bound only when its placeholder is in the text.
      sb.Append(string.Format("AND custom_dosage_uniq_id {0} ", customDosageId == Guid.Empty ? (object) "is null" : (object) " = @customDosageId"));
      sqlParam.Add(new SmartParam("@locationId", (object) locationId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@providerId", (object) providerId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@poeostrId", (object) poeostrId, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
      if (customDosageId != Guid.Empty)
        sqlParam.Add(new SmartParam("@customDosageId", (object) customDosageId, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@gcnSeqno", (object) gcnSeqNo, ParameterDirection.Input));
      // If the lookup returns nothing or a non-Guid value, guid stays empty and a new row is
      // inserted. The first save of a sig therefore inserts usage 1, and the next save for the
      // same key raises it to 2.
      SmartValue smartValue = dbClient.ExecuteSmartValue(sb.ToString(), sqlParam.ToArray());
      if (!smartValue.IsNull && smartValue.IsGUID)
        guid = smartValue.GetSysGuidSafe();
      sb = new StringBuilder();
      // The list is cleared and rebuilt because the UPDATE and INSERT use different placeholder
      // sets.
      sqlParam.Clear();
      if (guid != Guid.Empty)
      {
        sb.Append("UPDATE fdb_med_provider_sig_xref ");
        sb.Append("SET modified_by = @modifiedBy, ");
        sb.Append("modify_timestamp = @modifyTimestamp, ");
        sb.Append("usage_count = usage_count + 1 ");
        sb.Append("WHERE uniq_id = @uniqId ");
        sqlParam.Add(new SmartParam("@uniqId", (object) guid, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@modifiedBy", (object) this.Session.UserId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@modifyTimestamp", (object) DateTime.Now, ParameterDirection.Input));
      }
      else
      {
        guid = Guid.NewGuid();
        sb.Append("INSERT INTO fdb_med_provider_sig_xref ");
        sb.Append("( uniq_id, location_id, provider_id, poeostrid, custom_dosage_uniq_id, gcn_seqno, usage_count, created_by, modified_by, create_timestamp, modify_timestamp ) ");
        // For standard sigs custom_dosage_uniq_id is written as a literal null, which the "is
        // null" lookup above matches on the next call.
        sb.Append(string.Format("VALUES ( @uniqId, @locationId, @providerId, @poeostrId, {0}, @gcnSeqno, @usageCount, @createdBy, @modifiedBy, @createTimestamp, @modifyTimestamp ) ", customDosageId == Guid.Empty ? (object) "null" : (object) "@customDosageId"));
        sqlParam.Add(new SmartParam("@uniqId", (object) guid, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@locationId", (object) locationId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@providerId", (object) providerId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@poeostrId", (object) poeostrId, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
        if (customDosageId != Guid.Empty)
          sqlParam.Add(new SmartParam("@customDosageId", (object) customDosageId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@gcnSeqno", (object) gcnSeqNo, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@usageCount", (object) 1, DBCommand.DbDataTypes.Int, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@createdBy", (object) this.Session.UserId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@modifiedBy", (object) this.Session.UserId, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@createTimestamp", (object) DateTime.Now, ParameterDirection.Input));
        sqlParam.Add(new SmartParam("@modifyTimestamp", (object) DateTime.Now, ParameterDirection.Input));
      }
      // One statement runs in either case; a failure propagates to the caller, and in
      // SaveCustomDosageOrder's own-transaction path that triggers its rollback.
      dbClient.ExecuteNonQuery(sb.ToString(), sqlParam.ToArray());
      return guid;
    }

    /// <summary>
    /// Picks the provider's top fdb_med_provider_sig_xref row for a GCN by usage_count, with ties
    /// going to the latest modify_timestamp. Returns its poeostrid read with GetInt32Safe, and sets
    /// customDosageId when that column is not NULL. With no row it returns 0 and Guid.Empty, which
    /// GetMostUsedOrders treats as nothing used yet.
    /// </summary>
    private int GetMostUsedPoeostrid(int gcnSeqNo, Guid providerId, out Guid customDosageId)

    {
      customDosageId = Guid.Empty;
      int num = 0;
      List<SmartParam> sqlParam = new List<SmartParam>();
      sqlParam.Add(new SmartParam("@gcn_seqno", (object) gcnSeqNo, ParameterDirection.Input));
      sqlParam.Add(new SmartParam("@provider_id", (object) providerId, ParameterDirection.Input));
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT TOP 1 poeostrid, custom_dosage_uniq_id FROM fdb_med_provider_sig_xref ");
      sb.Append("WHERE gcn_seqno = @gcn_seqno AND provider_id = @provider_id ORDER BY usage_count DESC,modify_timestamp DESC ");
      using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
      {
        using (SmartDataTable dt = new SmartDataTable(sb.ToString(), dbClient, sqlParam.ToArray()))
        {
          if (dt.DataTable.Rows.Count > 0)
          {
            num = dt[0]["poeostrid"].GetInt32Safe();
            if (!dt[0]["custom_dosage_uniq_id"].IsNull)
              customDosageId = dt[0]["custom_dosage_uniq_id"].GetSysGuidSafe();
          }
        }
      }
      return num;
    }
  }
}
