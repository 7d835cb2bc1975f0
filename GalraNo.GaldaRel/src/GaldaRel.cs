using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalraNo.Data;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Practice;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel
{
    /// <summary>A portal object asked for by id that is not stored (serializable, so a host can fault with it).</summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string message)
            : base(message)
        {
        }

        protected ObjectNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Kinds of principal a portal item is sent by, addressed or assigned to; stored by name.</summary>
    public enum EmrPrincipalTypes
    {
        User,
        Provider,
        TaskGroup,
        SecurityGroup,
        Patient
    }

    /// <summary>The EHR user a portal change is made by (Id is the user_id).</summary>
    public class EmrUser
    {
        public string Id { get; set; }
        public string EnterpriseId { get; set; }
        public string PracticeId { get; set; }
        public string LoginId { get; set; }
    }

    /// <summary>The maker of a portal web object.</summary>
    public class NGWebObject
    {
        public string CreatedBy { get; set; }
    }

    public static class UtilityFunctions
    {
        /// <summary>The local time of a time the portal stored in UTC; none stays none.</summary>
        public static DateTime? GetLocalDateTime(this DateTime? utc)
        {
            return utc.HasValue ? DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc).ToLocalTime() : (DateTime?)null;
        }
    }

    /// <summary>
    /// Who, where and for which application the portal library works on this thread; the caller sets
    /// it before work that writes to the chart (PatientChartManager).
    /// </summary>
    public sealed class GaldaRelSessionGlobals
    {
        [ThreadStatic]
        private static GaldaRelSessionGlobals instance;

        public enum ApplicationType
        {
            ePatientPortalApp
        }

        public static GaldaRelSessionGlobals Instance
        {
            get { return instance ?? (instance = new GaldaRelSessionGlobals()); }
        }

        public EmrUser CurrentUser { get; set; }
        public GaldaRelEnterprise CurrentEnterprise { get; set; }
        public GaldaRelPractice CurrentPractice { get; set; }
        public GaldaRelProvider CurrentProvider { get; set; }
        public GaldaRelLocation CurrentLocation { get; set; }
        public ApplicationType HostApplicationType { get; set; }
    }

    public enum GaldaRelObjectNoteTypes
    {
        EncounterNote
    }

    /// <summary>A note on a portal object (a renewal request); an object's notes are listed newest first.</summary>
    public class GaldaRelObjectNote
    {
        [Column("note_id")] public string Id { get; set; }
        [Column("object_id")] public string ObjectId { get; set; }
        [Column("note_text")] public string Text { get; set; }
        [Column("note_type")] public GaldaRelObjectNoteTypes Type { get; set; }
        [Column("created_by_first_name")] public string CreatedByFirstName { get; set; }
        [Column("created_by_last_name")] public string CreatedByLastName { get; set; }
        [Column("create_timestamp")] public DateTime CreateTimeStamp { get; set; }

        internal static List<GaldaRelObjectNote> Load(ClientDatabaseConnection db, string objectId)
        {
            return db.Load<GaldaRelObjectNote>("SELECT * FROM portal_object_note WHERE object_id = @id ORDER BY create_timestamp DESC", "@id", objectId);
        }

        /// <summary>Stores the notes of a newest-first list that are not stored yet (no Id), oldest first.</summary>
        internal static void SaveNew(ClientDatabaseConnection db, string objectId, IEnumerable<GaldaRelObjectNote> notes)
        {
            foreach (GaldaRelObjectNote note in notes.Where(n => n.Id == null).Reverse())
            {
                note.Id = Guid.NewGuid().ToString();
                note.ObjectId = objectId;
                note.CreateTimeStamp = DateTime.UtcNow;
                db.Execute("INSERT INTO portal_object_note (note_id, object_id, note_type, note_text, created_by_first_name, created_by_last_name, create_timestamp)"
                    + " VALUES (@id, @object, @type, @text, @first, @last, @when)",
                    "@id", note.Id, "@object", objectId, "@type", note.Type.ToString(), "@text", note.Text,
                    "@first", note.CreatedByFirstName, "@last", note.CreatedByLastName, "@when", note.CreateTimeStamp);
            }
        }
    }

    /// <summary>A patient (the EHR's person row) as the portal shows one.</summary>
    public class GaldaRelPatient
    {
        public GaldaRelPatient(ClientDatabaseConnection db, string patientId)
        {
            SmartRow row = db.Single("SELECT * FROM person WHERE person_id = @id", "No patient has the id " + patientId + ".", "@id", patientId);
            Id = patientId;
            FirstName = row["first_name"].GetString() ?? string.Empty;
            MiddleName = row["middle_name"].GetString() ?? string.Empty;
            LastName = row["last_name"].GetString() ?? string.Empty;
            AddressLine1 = row["address_line_1"].GetString() ?? string.Empty;
            AddressLine2 = row["address_line_2"].GetString() ?? string.Empty;
            City = row["city"].GetString();
            State = row["state"].GetString();
            Zip = row["zip"].GetString();
            HomePhone = row["home_phone"].GetString();
            WorkPhone = row["day_phone"].GetString();
            DateOfBirth = row["date_of_birth"].IsNullOrEmpty ? (DateTime?)null : row["date_of_birth"].GetDateTime();
        }

        public string Id { get; private set; }
        public string FirstName { get; private set; }
        public string MiddleName { get; private set; }
        public string LastName { get; private set; }
        public string AddressLine1 { get; private set; }
        public string AddressLine2 { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string Zip { get; private set; }
        public string HomePhone { get; private set; }
        public string WorkPhone { get; private set; }
        public DateTime? DateOfBirth { get; private set; }

        /// <summary>"Last, First Middle".</summary>
        public string BuildNameString()
        {
            return (LastName + ", " + FirstName + " " + MiddleName).Trim();
        }
    }
}
