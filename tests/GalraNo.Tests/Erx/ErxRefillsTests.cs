/*
 * Exercises the refill-request manager from end to end. Each test seeds a fresh database with a
 * patient and one or more pharmacy refill requests through ErxRows. It then opens that patient's
 * chart on a TestHost session and calls IErxRefillManager through a client bound to that session.
 * Results are checked through the returned contract objects and by reading back the rows and the
 * SCRIPT XML that the manager stored. Response is the shared reader of the stored RefillResponse,
 * and it also asserts that the response sits in the export queue once.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GalraNo.Contract.ErxRefills;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.ErxRefills;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using GalraNo.Tests.Medications;
using Xunit;

namespace GalraNo.Tests.Erx
{
    /// <summary>Pharmacy refill requests answered by the provider (067) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class ErxRefillsTests
    {
        /// <summary>
        /// Namespace for the element lookups in the namespaced SCRIPT responses. The 5.7 test reads
        /// its response without it, because the elements written on that path carry no namespace.
        /// </summary>
        private static readonly XNamespace Script = "http://www.ncpdp.org/schema/SCRIPT";

        /// <summary>
        /// Each test gets its own host serving three managers. The refill tests also reach the
        /// chart manager, through LoadChart, on the same host and session.
        /// </summary>
        private static TestHost Host()
        {
            return new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(ErxRefillManager));
        }

        /// <summary>The RefillResponse written for the request: the one in the request's history row, also queued for sending.</summary>
        private static XElement Response(TestDatabase db, Guid request)
        {
            // The response XML is read from the history row keyed by the request's message id,
            // which is the same id the request row uses as request_id.
            string xml = (string)ErxRows.Scalar(db, "SELECT response_message FROM erx_message_history WHERE message_id = @r", "@r", request);
            // The exact XML text must also sit once in the export table as a REFILLRESPONSE with
            // status 'P'. Because the match is on the whole message text, any difference between
            // the two copies leaves a count of 0, and a second queued copy makes it 2.
            Assert.Equal(1L, Convert.ToInt64(ErxRows.Scalar(db, "SELECT COUNT(*) FROM surescripts_msg_export WHERE message = @m AND message_type = 'REFILLRESPONSE' AND status = 'P'", "@m", xml)));
            return XElement.Parse(xml);
        }

        /// <summary>
        /// The patient's pending request (2 refills asked) is counted, listed and read from its stored
        /// message, with the prescription to renew; approving none is refused; approving 3 renews
        /// the prescription and writes an approved-with-changes RefillResponse back to the pharmacy.
        /// </summary>
        [Fact]
        public void PendingRefillIsListedAndApproved()
        {
            // xUnit runs tests of the "Database" collection one at a time. Disposing the database
            // and the host at the end of each block keeps every test's rows and sessions apart.
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                // Seeds the patient and hands back, through medication, the id of the prescription
                // that the request should renew.
                Guid person = ErxRows.Patient(db, out Guid medication);
                // A pending request for this patient asking for 2 refills. Its id is both the
                // history row's message_id and the refill row's request_id.
                Guid request = ErxRows.Request(db, person, "2");
                // OpenChart returns the session id that the client is bound to.
                var refills = host.Client<IErxRefillManager>(MedicationRows.OpenChart(host, person));

                Assert.Equal(1, refills.GetPendingRefillsCount());
                RefillRequest pending = refills.GetPendingRefills().Single();
                // Expected value traced: the name "Amoxil 500 mg capsule", a space, and the
                // requested quantity "2".
                Assert.Equal("Amoxil 500 mg capsule 2", pending.MedicationName + " " + pending.RequestedRefillQuantity);
                DetailedRefillRequest detail = refills.GetDetailedRefillRequest(pending);
                // The six detail fields come from the pharmacy's stored message. Joining them with
                // '|' checks them all in one assertion, so a failure shows every value at once.
                Assert.Equal("Corner Drugs|Take 1 capsule 3 times a day|30|2|Lee, Ada|RX-778", string.Join("|", detail.PharmacyName, detail.Sig, detail.Quantity, detail.Refills, detail.PatientName, detail.RxReferenceNumber));
                // The prescription offered for the drug review is the one seeded with the patient.
                Assert.Equal(medication, refills.GetMedicationToDurFromRefillRequest(pending).UniqueId);

                // Zero refills is the refused case. The same object is reused below with only
                // Refills changed.
                var approval = new ApprovedRefillRequest { Request = pending, Refills = 0, MedicationUniqueIdToRenew = medication, Note = "Seen last week" };
                RefillResult refused = refills.Approve(approval);
                Assert.False(refused.Succeeded);
                // Exactly one error, so no other rule of the approval failed alongside the refill
                // count.
                Assert.Single(refused.Errors);

                approval.Refills = 3;
                Assert.True(refills.Approve(approval).Succeeded);
                // Each call to Response re-reads the history row and re-checks the single export
                // row.
                XElement body = Response(db, request).Element(Script + "Body").Element(Script + "RefillResponse");
                Assert.Equal("Seen last week", (string)body.Element(Script + "Response").Element(Script + "ApprovedWithChanges").Element(Script + "Note"));
                XElement prescribed = body.Element(Script + "MedicationPrescribed");
                // Refills in the response carry qualifier A and the approved quantity 3, not the 2
                // that the pharmacy asked for.
                Assert.Equal("A 3", prescribed.Element(Script + "Refills").Element(Script + "Qualifier").Value + " " + prescribed.Element(Script + "Refills").Element(Script + "Quantity").Value);
                XElement header = Response(db, request).Element(Script + "Header");
                // To is the pharmacy's NCPDP id, From is the prescriber's SPI, and
                // RelatesToMessageID is the request's header message id, all joined with spaces
                // into one expected string.
                Assert.Equal(ErxRows.Ncpdp + " " + ErxRows.Spi + " " + ErxRows.MessageId, header.Element(Script + "To").Value + " " + header.Element(Script + "From").Value + " " + header.Element(Script + "RelatesToMessageID").Value);
                // The refill row records the answer as 'A'.
                Assert.Equal("A", ErxRows.Scalar(db, "SELECT refill_response FROM rx_refill_request WHERE request_id = @r", "@r", request));
                // The seeded prescription plus the renewal written by the approval gives two
                // medication rows.
                Assert.Equal(2L, Convert.ToInt64(ErxRows.Scalar(db, "SELECT COUNT(*) FROM patient_medication WHERE person_id = @p", "@p", person)));
                // An answered request no longer counts as pending.
                Assert.Equal(0, refills.GetPendingRefillsCount());
            }
        }

        /// <summary>The patient shown for a request is the one in the pharmacy's message, whichever chart is open.</summary>
        [Fact]
        public void RequestShowsItsOwnPatientWhileAnotherChartIsOpen()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                // The other patient's rows are only inserted after the request has been listed for
                // the first patient.
                Guid person = ErxRows.Patient(db, out _), other = Guid.NewGuid();
                ErxRows.Request(db, person, "2");
                string session = MedicationRows.OpenChart(host, person);
                RefillRequest pending = host.Client<IErxRefillManager>(session).GetPendingRefills().Single();
                // Minimal person and patient rows in the same enterprise and practice, so that
                // LoadChart can switch the session to them.
                db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @e, 'Ng', 'Bo', '19900101', 'M', 'N')", "@id", other, "@e", MedicationRows.Enterprise);
                db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @e, @p, 'MRN-2')", "@id", other, "@e", MedicationRows.Enterprise, "@p", MedicationRows.Practice);
                // Switches the chart open in this same session to the other patient before the
                // detail is asked for.
                host.Client<GalraNo.Contract.Mobile.ClinicalChart.IClinicalChartManager>(session).LoadChart(other);
                // The name still comes from the request's own message, not from the open chart.
                Assert.Equal("Lee, Ada", host.Client<IErxRefillManager>(session).GetDetailedRefillRequest(pending).PatientName);
            }
        }

        /// <summary>A request whose header message id, as the pharmacy wrote it, is not a GUID is still shown.</summary>
        [Fact]
        public void RequestWithAMessageIdThatIsNoGuidIsShown()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                Guid person = ErxRows.Patient(db, out _);
                Guid request = ErxRows.Request(db, person, "2");
                // Replaces only the header message id in the stored request message with a value
                // that is not a GUID.
                db.Execute("UPDATE erx_message_history SET request_message = @m WHERE message_id = @r", "@m", ErxRows.Message("2").Replace(ErxRows.MessageId, "CD-20240320-0001"), "@r", request);
                var refills = host.Client<IErxRefillManager>(MedicationRows.OpenChart(host, person));

                DetailedRefillRequest detail = refills.GetDetailedRefillRequest(refills.GetPendingRefills().Single());
                // The other fields still read, and MessageId falls back to Guid.Empty.
                Assert.Equal("Lee, Ada|RX-778|" + Guid.Empty, detail.PatientName + "|" + detail.RxReferenceNumber + "|" + detail.MessageId);
            }
        }

        /// <summary>
        /// Denying a request as too soon, with a note, writes a Denied RefillResponse with the
        /// SCRIPT reason code AD and the note; an unmatched request is listed, and once matched to
        /// the patient it is pending for her.
        /// </summary>
        [Fact]
        public void RefillIsDeniedWithItsReasonAndUnmatchedOneIsMatched()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                Guid person = ErxRows.Patient(db, out _);
                Guid request = ErxRows.Request(db, person, "1");
                // A request with no person is unmatched and is not pending for this patient.
                Guid unmatched = ErxRows.Request(db, null, "1");
                var refills = host.Client<IErxRefillManager>(MedicationRows.OpenChart(host, person));

                // Single also proves that the unmatched request is not among this patient's
                // pending requests.
                RefillRequest pending = refills.GetPendingRefills().Single();
                Assert.True(refills.Deny(new DeniedRefillRequest { Request = pending, Reason = DenyReason.eREFILL_TOO_SOON, Note = "Filled on the 1st" }).Succeeded);
                XElement denied = Response(db, request).Element(Script + "Body").Element(Script + "RefillResponse").Element(Script + "Response").Element(Script + "Denied");
                // The response carries reason code AD and the note as DenialReason, joined by a
                // space.
                Assert.Equal("AD Filled on the 1st", denied.Element(Script + "DenialReasonCode").Value + " " + denied.Element(Script + "DenialReason").Value);
                // The denied request's row records 'D'.
                Assert.Equal("D", ErxRows.Scalar(db, "SELECT refill_response FROM rx_refill_request WHERE request_id = @r", "@r", request));

                Assert.Equal(new[] { unmatched }, refills.getUnMatchedRefills().Select(r => r.RequestId));
                // Matching the request to the patient and the drug returns the workflow task id as
                // a string. The comparison ignores case, so only the hex value has to agree.
                Assert.Equal(refills.GetWorkFlowTaskId(unmatched).ToString(), refills.MatchRefillRequest(person, unmatched, MedicationRows.Amoxicillin), StringComparer.OrdinalIgnoreCase);
                // Once matched, the former unmatched request is the only pending one, because the
                // denied request has left the pending list.
                Assert.Equal(new[] { unmatched }, refills.GetPendingRefills().Select(r => r.RequestId));
            }
        }

        /// <summary>
        /// On a 5.7 database the denial is read and written by the engine's own SCRIPT 8.1E classes:
        /// a RefillResponse relating to the request (its id in the SureScripts form), for the
        /// requesting pharmacy, denied with the reason code and the note.
        /// </summary>
        [Fact]
        public void DenialOnA57DatabaseIsWrittenInScript81E()
        {
            using (var db = new TestDatabase())
            using (var host = Host())
            {
                Guid person = ErxRows.Patient(db, out _);
                // The version '5.7.3' sends the denial through the SCRIPT 8.1E classes.
                db.Execute("UPDATE version SET version = '5.7.3'");
                // The pharmacy and the prescriber are seeded in master tables with the same NCPDP
                // and SPI values that the request's message uses.
                db.Execute("INSERT INTO pharmacy_mstr (pharmacy_id, name, ncpdp_id, address_line_1, city, state, zip, phone, delete_ind) VALUES (@id, 'Corner Drugs', @n, '1 Elm St', 'Springfield', 'IL', '62701', '2175550100', 'N')", "@id", ErxRows.Pharmacy, "@n", ErxRows.Ncpdp);
                db.Execute("INSERT INTO erx_provider_mstr (provider_id, practice_id, enterprise_id, spi_nbr, require_supervisor_ind) VALUES (@id, @p, @e, @spi, 'N')", "@id", MedicationRows.Provider, "@p", MedicationRows.Practice, "@e", MedicationRows.Enterprise, "@spi", ErxRows.Spi);
                // Refreshes the list cache so the new master rows are seen by the manager.
                GalraNo.iFX.Cache.ListCache.Refresh();
                Guid request = ErxRows.Request(db, person, "1");
                var refills = host.Client<IErxRefillManager>(MedicationRows.OpenChart(host, person));

                RefillResult result = refills.Deny(new DeniedRefillRequest { Request = refills.GetPendingRefills().Single(), Reason = DenyReason.eREFILL_TOO_SOON, Note = "Filled on the 1st" });
                // The errors are joined into the assertion message, so a refusal shows why it
                // happened.
                Assert.True(result.Succeeded, string.Join(" ", result.Errors));
                // This response has no namespace, so its elements are looked up by plain name.
                XElement response = Response(db, request).Element("Body").Element("RefillResponse");
                // The related message id is written as the request's id in this 32-hex-digit form
                // without dashes.
                Assert.Equal("5f0c2a9e1b7d4c3e9a612f4b8d7e6c10", Response(db, request).Element("Header").Element("RelatesToMessageID").Value);
                // The requesting pharmacy's NCPDP id and the prescription reference RX-778 from
                // the request, joined by a space.
                Assert.Equal(ErxRows.Ncpdp + " RX-778", response.Element("Pharmacy").Element("Identification").Element("NCPDPID").Value + " " + response.Element("RxReferenceNumber").Value);
                XElement denied = response.Element("Response").Element("Denied");
                Assert.Equal("AD Filled on the 1st", denied.Element("DenialReasonCode").Value + " " + denied.Element("DenialReason").Value);
                Assert.Equal("D", ErxRows.Scalar(db, "SELECT refill_response FROM rx_refill_request WHERE request_id = @r", "@r", request));
            }
        }
    }
}
