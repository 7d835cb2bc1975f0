/*
 * Provides two Istrategy implementations, so a Builder can return either one's text. Each returns
 * a fixed SELECT over patient_medication, left-joined to prescription audit, medication data and
 * medication-name search tables. TallManQuery also joins the tall-man name table and prefers its
 * alternate description and name when they are present. Query resolves names from the name-search
 * table alone. Both texts end after the joins with a trailing space and have no WHERE or ORDER BY
 * clause.
 */
namespace GalraNo.DataAccess.ClinicalChart
{
    public class TallManQuery : Istrategy
    {

        #region Istrategy Members

        /// <summary>
        /// Builds the text anew on each call by string concatenation; the result never varies.
        /// </summary>
        public string BuidSQL()
        {
            string strSql = "SELECT pm.uniq_id, pm.created_by, pm.create_timestamp, pm.create_timestamp_tz, ";
            strSql += "pm.modified_by, pm.modify_timestamp, pm.modify_timestamp_tz, ";
            strSql += "pm.person_id, pm.enc_id, pm.enterprise_id, pm.practice_id, pm.location_id, ";
            // The unqualified TM_alt columns win over fms values when they are not NULL. If the
            // preferred description equals medication_name, with the fms description standing in
            // for a NULL name, that description is returned. Otherwise the first non-NULL of the
            // alternate name, fms.med_name and medication_name is returned. For example, alternate
            // NULL, fms.medid_desc D and medication_name NULL give D = D, so the result is D.
            strSql += "pm.provider_id, CASE WHEN ISNULL(TM_alt_medid_desc,fms.medid_desc) = ISNULL(pm.medication_name,fms.medid_desc) THEN ISNULL(TM_alt_medid_desc,fms.medid_desc)	ELSE COALESCE(tm_alt_med_name_desc,fms.med_name,pm.medication_name)	END as medication_name,  ";
            // Uses the same preference chain as the ELSE branch above. The aliases expose
            // rx_quanity and dispense_as_writtn_ind under corrected names, so readers must use the
            // alias names.
            strSql += "COALESCE(tm_alt_med_name_desc,fms.med_name, pm.medication_name) as patient_medication_name, pm.ndc_id, pm.gcn_seqno, pm.start_date, pm.date_stopped, pm.sig_codes, pm.rx_quanity AS rx_quantity, pm.rx_refills, pm.generic_ok_ind, pm.samples_ind, pm.dispense_as_writtn_ind AS dispense_as_written_ind, pm.org_refills, ";
            strSql += "pm.date_last_refilled, pm.sig_desc, pm.prescribed_else_ind, pm.rx_units, pm.rx_comment, pm.rx_special_instruction, ";
            strSql += "pm.print_spanish_ind, pm.selected_generic_ind, pm.diagnosis_code_id, pm.diagnosis_code_id2, pm.diagnosis_code_id3, ";
            strSql += "pm.reprndc_ind, pm.prn_ind, pm.prn_reason, pm.formulary_id, pm.Formu_Override_code, pm.Formu_Override_text, ";
            strSql += "pm.original_rx_ndc, pm.formu_status, pm.dur_audit_mask, pm.dur_audit_id, pm.send_audit_id, pm.last_audit_type, ";
            strSql += "pm.lot_number, pm.expiration_date, pm.renew_parent_id, pm.ng_med_rx_unit_code, pm.old_uniq_id, pm.rx_renew_note, ";
            strSql += "pm.poeostrid, pm.refill_limit, pm.refill_limit_date, pm.prescribed_else_location, pm.prior_auth_ind, pm.prior_auth_id, ";
            strSql += "pm.prior_auth_date, pm.privacy_ind, pm.refills_left, pm.custom_dosage_order_id, pm.auto_calc_ind, pm.pbm_id, ";
            strSql += "pm.formu_data, pm.formu_summ_data, pm.source_product_id, pm.medid, ";
            strSql += "med.hicl_seqno, med.brand_name, med.generic_name, med.generic_indicator, med.dose, ";
            // Aliased so it does not clash with pm.create_timestamp in the result set.
            strSql += "pa.create_timestamp AS pa_create_timestamp, pa.operation_type, pa.destination ";
            strSql += "FROM patient_medication pm ";
            strSql += "LEFT JOIN prescription_audit pa ON pm.send_audit_id = pa.uniq_id ";
            strSql += "LEFT JOIN fdb_medication med ON pm.ndc_id = med.ndc_id ";
            // A medid with several tall-man or name-search rows repeats the medication row once
            // per match.
            strSql += "LEFT OUTER JOIN fdb_tall_man_name_mstr tm ON tm.Medid = pm.medid ";
            strSql += "left OUTER join fdb_med_name_search_mstr fms  on fms.medid = pm.medid ";
            return strSql;
        }

        #endregion
    }


    /// <summary>
    /// Uses the same column list, aliases and order as TallManQuery, minus the tall-man join, so
    /// code reading the result by name works with either strategy.
    /// </summary>
    public class Query : Istrategy
    {
        #region Istrategy Members

        public string BuidSQL()
        {
            string strSql = "SELECT pm.uniq_id, pm.created_by, pm.create_timestamp, pm.create_timestamp_tz, ";
            strSql += "pm.modified_by, pm.modify_timestamp, pm.modify_timestamp_tz, ";
            strSql += "pm.person_id, pm.enc_id, pm.enterprise_id, pm.practice_id, pm.location_id, ";
            // With no fms row and medication_name M, the test is '' = M, which is false, so the
            // ELSE branch returns M. With fms.medid_desc D and medication_name D, the result is D.
            // When both the fms row and the name are missing, the comparison is with NULL, so the
            // ELSE branch yields NULL.
            strSql += "pm.provider_id, CASE WHEN ISNULL(fms.medid_desc,'') = ISNULL(pm.medication_name,fms.medid_desc) THEN ISNULL(fms.medid_desc,'')	ELSE ISNULL(fms.med_name,pm.medication_name)	END as medication_name, ";
            // Prefers the name-search table's name and falls back to the stored medication_name.
            strSql += "COALESCE(fms.med_name, pm.medication_name) as patient_medication_name, pm.ndc_id, pm.gcn_seqno, pm.start_date, pm.date_stopped, pm.sig_codes, pm.rx_quanity AS rx_quantity, pm.rx_refills, pm.generic_ok_ind, pm.samples_ind, pm.dispense_as_writtn_ind AS dispense_as_written_ind, pm.org_refills, ";
            strSql += "pm.date_last_refilled, pm.sig_desc, pm.prescribed_else_ind, pm.rx_units, pm.rx_comment, pm.rx_special_instruction, ";
            strSql += "pm.print_spanish_ind, pm.selected_generic_ind, pm.diagnosis_code_id, pm.diagnosis_code_id2, pm.diagnosis_code_id3, ";
            strSql += "pm.reprndc_ind, pm.prn_ind, pm.prn_reason, pm.formulary_id, pm.Formu_Override_code, pm.Formu_Override_text, ";
            strSql += "pm.original_rx_ndc, pm.formu_status, pm.dur_audit_mask, pm.dur_audit_id, pm.send_audit_id, pm.last_audit_type, ";
            strSql += "pm.lot_number, pm.expiration_date, pm.renew_parent_id, pm.ng_med_rx_unit_code, pm.old_uniq_id, pm.rx_renew_note, ";
            strSql += "pm.poeostrid, pm.refill_limit, pm.refill_limit_date, pm.prescribed_else_location, pm.prior_auth_ind, pm.prior_auth_id, ";
            strSql += "pm.prior_auth_date, pm.privacy_ind, pm.refills_left, pm.custom_dosage_order_id, pm.auto_calc_ind, pm.pbm_id, ";
            strSql += "pm.formu_data, pm.formu_summ_data, pm.source_product_id, pm.medid, ";
            strSql += "med.hicl_seqno, med.brand_name, med.generic_name, med.generic_indicator, med.dose, ";
            strSql += "pa.create_timestamp AS pa_create_timestamp, pa.operation_type, pa.destination ";
            strSql += "FROM patient_medication pm ";
            strSql += "LEFT JOIN prescription_audit pa ON pm.send_audit_id = pa.uniq_id ";
            strSql += "LEFT JOIN fdb_medication med ON pm.ndc_id = med.ndc_id ";
            strSql += "left OUTER join fdb_med_name_search_mstr fms  on fms.medid = pm.medid ";
            return strSql;
        }

        #endregion
    }
}
