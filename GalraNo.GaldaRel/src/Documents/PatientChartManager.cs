using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Medications;
using GalraNo.GaldaRel.Practice;

namespace GalraNo.GaldaRel.Documents
{
    /// <summary>
    /// Sets up, for the calling thread, whom and where the portal's writes to the chart are made for;
    /// PatientChartManager needs it first.
    /// </summary>
    public static class DocmentManager
    {
        [ThreadStatic]
        private static GaldaRelSessionGlobals session;

        [ThreadStatic]
        private static GaldaRelPractice practice;

        public static void Initialize(ClientDatabaseConnection db, NGWebObject creator, GaldaRelPractice currentPractice, GaldaRelSessionGlobals globals)
        {
            if (globals == null || globals.CurrentUser == null)
            {
                throw new ArgumentException("The document manager needs the current user.", "globals");
            }
            session = globals;
            practice = currentPractice;
        }

        internal static GaldaRelSessionGlobals Session
        {
            get
            {
                if (session == null)
                {
                    throw new InvalidOperationException("DocmentManager.Initialize must come before the portal writes to the chart.");
                }
                return session;
            }
        }

        internal static GaldaRelPractice Practice
        {
            get { return practice; }
        }
    }

    /// <summary>Which line items of a renewal request go to the chart.</summary>
    public enum AddToChartType
    {
        /// <summary>Those approved, with or without changes.</summary>
        Approved
    }

    /// <summary>Writes what the portal's requests grant into the patient's chart.</summary>
    public class PatientChartManager
    {
        public PatientChartManager(ClientDatabaseConnection db)
        {
        }

        /// <summary>
        /// Charts the renewals of the requests in the encounter: each medication granted gets a new
        /// chart medication, renewed from it (renew_parent_id), started today by the current provider
        /// at the current location, with the request's answer as its renewal note.
        /// </summary>
        public void ChartMedRenewal(ClientDatabaseConnection db, IEnumerable<MedicationRenewalTransaction> requests, AddToChartType type, string encounterId)
        {
            GaldaRelSessionGlobals globals = DocmentManager.Session;
            GaldaRelPractice practice = DocmentManager.Practice ?? globals.CurrentPractice;
            DateTime now = DateTime.UtcNow;
            foreach (MedicationRenewalTransaction request in requests)
            {
                if (request.LineItems == null)
                {
                    request.LoadChildren(db);
                }
                foreach (MedicationRenewalLineItem item in request.LineItems.Where(i => !i.IsDeleted
                    && (i.Status == MedicationRenewalItemStatus.Approved || i.Status == MedicationRenewalItemStatus.ApprovedWithChanges)))
                {
                    db.Execute("INSERT INTO patient_medication (uniq_id, person_id, enc_id, enterprise_id, practice_id, location_id, provider_id, medication_name, ndc_id, gcn_seqno,"
                        + " sig_codes, sig_desc, rx_quanity, rx_units, rx_refills, start_date, renew_parent_id, rx_renew_note, delete_ind, created_by, create_timestamp, modified_by, modify_timestamp)"
                        + " SELECT @new, person_id, @enc, @enterprise, @practice, @location, @provider, medication_name, ndc_id, gcn_seqno, sig_codes, sig_desc, rx_quanity, rx_units,"
                        + " rx_refills, @today, uniq_id, @note, 'N', @user, @now, @user, @now FROM patient_medication WHERE uniq_id = @old",
                        "@new", Guid.NewGuid().ToString(), "@enc", encounterId, "@enterprise", practice == null ? null : practice.EnterpriseId,
                        "@practice", practice == null ? null : practice.PracticeId, "@location", globals.CurrentLocation == null ? null : globals.CurrentLocation.LocationID,
                        "@provider", globals.CurrentProvider == null ? null : globals.CurrentProvider.ProviderID, "@today", DateTime.Today.ToString("yyyyMMdd"),
                        "@note", request.RenewalResponse, "@user", globals.CurrentUser.Id, "@now", now, "@old", item.PatientMedicationId);
                }
                db.Execute("UPDATE portal_renewal_request SET enc_id = @enc WHERE request_id = @id", "@enc", encounterId, "@id", request.Id);
            }
        }
    }
}
