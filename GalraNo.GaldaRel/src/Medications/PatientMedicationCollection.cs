/*
 * Loads a patient's chart medications and the pharmacies a request can name from the client
 * database, filling [Column]-mapped objects through db.Load. The medication collection is filled
 * once, at construction, with every patient_medication row of the person, and does not filter out
 * deleted rows. Pharmacies of the EHR and pharmacies a patient named on the portal are read into
 * the same GaldaRelPharmacy shape, so callers can treat either kind through IPharmacyInfo. The
 * portal query aliases alt_pharmacy_id as pharmacy_id so that one mapping serves both tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Data;
using GalraNo.GaldaRel.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Medications
{
    /// <summary>A medication of a patient's chart (patient_medication).</summary>
    public class PatientMedication
    {
        [Column("uniq_id")] public string Id { get; set; }
        [Column("medication_name")] public string Name { get; set; }
        [Column("sig_desc")] public string Sig { get; set; }
        [Column("start_date", CustomConverter = true)] public DateTime? StartDate { get; set; }
        [Column("date_stopped", CustomConverter = true)] public DateTime? StopDate { get; set; }
        [Column("rx_refills")] public string RxRefills { get; set; }
        [Column("delete_ind")] public bool IsDeleted { get; set; }

        /// <summary>
        /// Returns the stored medication name as it is; nothing else from the row is added to it.
        /// </summary>
        public string BuildFullNameString()
        {
            return Name;
        }

        /// <summary>The dose as prescribed: the sig.</summary>
        public string BuildDoseString()
        {
            return Sig;
        }

        /// <summary>A chart date ('yyyyMMdd' text); none when empty.</summary>
        private static DateTime? ToDateTime(SmartValue value)
        {
            // Empty or missing text gives null instead of a parse attempt, so a blank chart date
            // reads as no date.
            return value.IsNullOrEmpty ? (DateTime?)null : value.GetDateTime();
        }
    }

    /// <summary>A patient's chart medications, deleted ones too.</summary>
    public class PatientMedicationCollection : List<PatientMedication>
    {
        /// <summary>
        /// The query has no delete_ind filter, so callers must check IsDeleted themselves.
        /// </summary>
        public PatientMedicationCollection(ClientDatabaseConnection db, GaldaRelPatient patient)
            : base(db.Load<PatientMedication>("SELECT uniq_id, medication_name, sig_desc, start_date, date_stopped, rx_refills, delete_ind FROM patient_medication WHERE person_id = @person",
                "@person", patient.Id))
        {
        }
    }

    public class GaldaRelAddress
    {
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }

    public interface IPharmacyInfo
    {
        string Id { get; }
        string Name { get; }
        GaldaRelAddress Address { get; }
        string Phone { get; }
        string AlternatePhone { get; }
    }

    /// <summary>A pharmacy: one of the EHR's (pharmacy_mstr) or one a patient named on the portal.</summary>
    public class GaldaRelPharmacy : IPharmacyInfo
    {
        [Column("pharmacy_id")] public string Id { get; set; }
        [Column("name")] public string Name { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("zip")] public string Zip { get; set; }
        [Column("phone")] public string Phone { get; set; }
        [Column("alt_phone")] public string AlternatePhone { get; set; }

        public GaldaRelAddress Address
        {
            // A new GaldaRelAddress is built on each read, so changing the returned object leaves
            // the pharmacy's own fields unchanged.
            get { return new GaldaRelAddress { AddressLine1 = AddressLine1, City = City, State = State, Zip = Zip }; }
        }
    }

    /// <summary>A pharmacy of the EHR; ObjectNotFoundException when there is none of the id.</summary>
    public class PharmacyDefinition : GaldaRelPharmacy
    {
        public PharmacyDefinition(ClientDatabaseConnection db, string pharmacyId)
        {
            // If more than one row carries the id, only the first one read is kept.
            GaldaRelPharmacy row = db.Load<GaldaRelPharmacy>("SELECT pharmacy_id, name, address_line_1, city, state, zip, phone, alt_phone FROM pharmacy_mstr WHERE pharmacy_id = @id",
                "@id", pharmacyId).FirstOrDefault();
            if (row == null)
            {
                // The id is put in the message so the failed lookup can be traced.
                throw new ObjectNotFoundException("No pharmacy has the id " + pharmacyId + ".");
            }
            // A constructor cannot replace the object, so each column is copied by hand. A column
            // added to GaldaRelPharmacy needs its own line here, or it stays unset.
            Id = row.Id;
            Name = row.Name;
            AddressLine1 = row.AddressLine1;
            City = row.City;
            State = row.State;
            Zip = row.Zip;
            Phone = row.Phone;
            AlternatePhone = row.AlternatePhone;
        }
    }

    /// <summary>The pharmacies a patient named on the portal under an id.</summary>
    public class PatientAlternatePharmacyCollection : List<GaldaRelPharmacy>
    {
        /// <summary>
        /// Aliasing alt_pharmacy_id to pharmacy_id lets GaldaRelPharmacy's [Column("pharmacy_id")]
        /// mapping fill Id from this table as well.
        /// </summary>
        public PatientAlternatePharmacyCollection(ClientDatabaseConnection db, string altPharmacyId)
            : base(db.Load<GaldaRelPharmacy>("SELECT alt_pharmacy_id AS pharmacy_id, name, address_line_1, city, state, zip, phone, alt_phone FROM portal_alt_pharmacy WHERE alt_pharmacy_id = @id",
                "@id", altPharmacyId))
        {
        }
    }
}
