/*
 * Seeds the rows and message text the eRx refill tests work on. Patient creates the person, the
 * prescription and the pharmacy, and returns the person id to pass to Request. Request then adds a
 * workflow task, a refill request row and the stored XML message for it, all under one request id.
 * Message builds that XML from the same constants (Ncpdp, Spi, MedicationRows.Amoxicillin) used in
 * the rows, so the stored row and the stored message describe the same request. Scalar reads a
 * single value back for asserts.
 */
using System;
using System.IO;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Medications;

namespace GalraNo.Tests.Erx
{
    /// <summary>
    /// Rows the refill tests insert: the medication tests' user, clinic, patient Lee and her
    /// amoxicillin prescription; the requesting pharmacy Corner Drugs (NCPDP 1234567) in the eRx
    /// pharmacy list; patient notices written to a temporary folder; and refill requests stored as
    /// the SureScripts 10.6 RefillRequest message the pharmacy sent, each with its workflow task.
    /// </summary>
    internal static class ErxRows
    {
        /// <summary>
        /// Ncpdp appears in the pharmacy rows, the request row and the message's From and Pharmacy
        /// elements. Spi is the prescriber in To and Prescriber.
        /// </summary>
        public const string Ncpdp = "1234567", Spi = "6541237890001", MessageId = "5f0c2a9e-1b7d-4c3e-9a61-2f4b8d7e6c10";
        /// <summary>
        /// Static readonly, so it is made once per process and shared by every test that uses these
        /// rows.
        /// </summary>
        public static readonly Guid Pharmacy = Guid.NewGuid();

        /// <summary>The patient (returned) with her prescription of amoxicillin (in medication).</summary>
        public static Guid Patient(TestDatabase db, out Guid medication)
        {
            // The user goes in first, then the patient with an encounter, then the prescription
            // dated 20240301 for that person and encounter.
            MedicationRows.User(db);
            Guid person = MedicationRows.Patient(db, out Guid encounter);
            medication = MedicationRows.Prescription(db, person, encounter, "20240301", null);
            db.Execute("INSERT INTO erx_pharmacy_mstr (ncpdp_id, name, address_line_1, city, state, zip, phone) VALUES (@n, 'Corner Drugs', '1 Elm St', 'Springfield', 'IL', '62701', '2175550100')", "@n", Ncpdp);
            // Maps the requesting NCPDP id to the Pharmacy id.
            db.Execute("INSERT INTO erx_pharmacy_xref (ncpdp_id, pharmacy_id) VALUES (@n, @id)", "@n", Ncpdp, "@id", Pharmacy);
            // CreateDirectory also succeeds when the folder already exists from an earlier run.
            string notices = Path.Combine(Path.GetTempPath(), "erx-notices");
            Directory.CreateDirectory(notices);
            db.Execute("INSERT INTO system_information (item_name, item_value) VALUES ('EnterpriseStoreEmailAsBlob', 'N')");
            db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'ErxPatientEmailFolderPath')");
            // The folder path is stored as the ErxPatientEmailFolderPath value for user -1.
            db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, @p)", "@p", notices);
            // Refreshes the preference cache so that the preference just inserted is seen.
            PreferenceCache.Refresh(true);
            return person;
        }

        /// <summary>
        /// A refill request of the pharmacy for the person (unmatched when null) asking for the
        /// given refills; returns its id, which is also the id of its stored message.
        /// </summary>
        public static Guid Request(TestDatabase db, Guid? person, string refills)
        {
            // Fresh request and task ids on every call, so one test can store several requests.
            Guid request = Guid.NewGuid(), task = Guid.NewGuid();
            // An open task (task_completed 0) for user 7 of type 'R', with the person as its
            // account (null for an unmatched request).
            db.Execute("INSERT INTO user_todo_list (enterprise_id, practice_id, user_id, task_id, task_completed, pat_acct_id, pat_item_type) VALUES (@e, @p, 7, @t, 0, @person, 'R')",
                "@e", MedicationRows.Enterprise, "@p", MedicationRows.Practice, "@t", task, "@person", person);
            // unmatched_request_ind is 'Y' only when no person is given. The requested refills go
            // to req_refill_qty, and quantity 30, days supply 10 and the sig match the message.
            db.Execute("INSERT INTO rx_refill_request (request_id, workflow_task_id, provider_id, matched_person_id, unmatched_request_ind, ndc_id, request_med, rx_request_name, requesting_ncpdp_id, " +
                "req_refill_qty, requested_amount, sig, days_supply, last_fill_date, notes, dea_class, written_date, create_timestamp) VALUES (@r, @t, @provider, @person, @u, @ndc, 'Amoxil 500 mg capsule', 'Lee, Ada', @n, " +
                "@q, '30', 'Take 1 capsule 3 times a day', '10', '20240301', 'Patient asked', '0', '20240301', '2024-03-20 10:00:00')",
                "@r", request, "@t", task, "@provider", MedicationRows.Provider, "@person", person, "@u", person == null ? "Y" : "N", "@ndc", MedicationRows.Amoxicillin, "@n", Ncpdp, "@q", refills);
            // Keyed by the request id, so the request and its stored message share one id.
            db.Execute("INSERT INTO erx_message_history (message_id, erx_type, request_type, request_message) VALUES (@r, 'SURESCRIPTS', 'REFILLREQUEST', @m)", "@r", request, "@m", Message(refills));
            return request;
        }

        /// <summary>The RefillRequest the pharmacy sent (SCRIPT 10.6), asking for the given refills.</summary>
        public static string Message(string refills)
        {
            // The refills text is placed into Refills/Quantity as given. The message is addressed
            // from the pharmacy (qualifier P) to the prescriber's SPI (qualifier D).
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Message xmlns=\"http://www.ncpdp.org/schema/SCRIPT\" version=\"010\" release=\"006\">" +
                "<Header><To Qualifier=\"D\">" + Spi + "</To><From Qualifier=\"P\">" + Ncpdp + "</From><MessageID>" + MessageId + "</MessageID><SentTime>2024-03-20T10:00:00.0Z</SentTime></Header>" +
                "<Body><RefillRequest><RxReferenceNumber>RX-778</RxReferenceNumber><PrescriberOrderNumber>PO-12</PrescriberOrderNumber>" +
                "<Pharmacy><Identification><NCPDPID>" + Ncpdp + "</NCPDPID></Identification><StoreName>Corner Drugs</StoreName><Address><AddressLine1>1 Elm St</AddressLine1><City>Springfield</City><State>IL</State><ZipCode>62701</ZipCode></Address>" +
                "<PhoneNumbers><Phone><Number>2175550100</Number><Qualifier>TE</Qualifier></Phone></PhoneNumbers></Pharmacy>" +
                "<Prescriber><Identification><SPI>" + Spi + "</SPI></Identification><ClinicName>Main St clinic</ClinicName><Name><LastName>Avery</LastName><FirstName>Sam</FirstName></Name></Prescriber>" +
                "<Patient><Name><LastName>Lee</LastName><FirstName>Ada</FirstName></Name><Gender>F</Gender><DateOfBirth><Date>1980-02-15</Date></DateOfBirth></Patient>" +
                "<MedicationPrescribed><DrugDescription>Amoxil 500 mg capsule</DrugDescription><DrugCoded><ProductCode>" + MedicationRows.Amoxicillin + "</ProductCode><ProductCodeQualifier>ND</ProductCodeQualifier></DrugCoded>" +
                "<Quantity><Qualifier>38</Qualifier><Value>30</Value><PotencyUnitCode>C48480</PotencyUnitCode></Quantity><DaysSupply>10</DaysSupply><Directions>Take 1 capsule 3 times a day</Directions>" +
                "<Refills><Qualifier>R</Qualifier><Quantity>" + refills + "</Quantity></Refills><Substitutions>0</Substitutions><WrittenDate><Date>2024-03-01</Date></WrittenDate></MedicationPrescribed>" +
                "</RefillRequest></Body></Message>";
        }

        /// <summary>
        /// namesAndValues alternates a parameter name with its value. Returns the first column of
        /// the first row, or null when the query yields no row.
        /// </summary>
        public static object Scalar(TestDatabase db, string sql, params object[] namesAndValues)
        {
            // Integer division pairs the items: 4 items give 2 parameters, and with 5 items the
            // last one is dropped.
            var parameters = new SmartParam[namesAndValues.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = new SmartParam((string)namesAndValues[2 * i], namesAndValues[2 * i + 1]);
            }
            // Both the client and the reader are disposed before the value is returned.
            using (DatabaseClient client = db.Client())
            using (var reader = new SmartDataReader(sql, client, parameters))
            {
                return reader.Read() ? reader[0].Value : null;
            }
        }
    }
}
