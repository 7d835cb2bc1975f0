/*
 * Builds SCRIPT 10.6 XML text for outgoing messages. Each writer gathers its body segments from
 * Script helpers and hands them to Script.Message, which wraps them in a namespaced Message with a
 * Header and a Body. The helpers return null for segments with nothing to write, and LINQ to XML
 * skips null content, so empty parts simply disappear. A reply swaps the header's To and From, so
 * a RefillResponse seeded from a request goes back to the pharmacy. Some elements are always
 * written even when empty, while optional ones go through Opt and are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using GalraNo.Erx.Data;

namespace GalraNo.Erx
{
    /// <summary>
    /// Writes a RefillResponse message (SCRIPT 10.6), addressed back to the sender of the request
    /// whose routing the response's header holds.
    /// </summary>
    public class RxRefillResponseWriter
    {
        private readonly enumMessageSchema schema;

        public RxRefillResponseWriter(enumMessageSchema schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Response holds Approved or ApprovedWithChanges (with the note), Denied (reason code and
        /// the note as DenialReason) or, for a new prescription to follow, DeniedNewPrescriptionToFollow
        /// (with the note); notes are cut to the 70 characters the message allows.
        /// </summary>
        public string WriteXML(RxRefillResponse response)
        {
            ApprovalStatus status = response.ApprovalStatus;
            XElement answer;
            // Only Response decides which answer element is written.
            if (status.Response == enumSureScriptsRefillStatus.Denied)
            {
                string code;
                // DenyNewRxToFollow gets its own element with no reason code. For other reasons
                // the code comes from Codes.DenyReasons, and a reason missing there writes Denied
                // with only the note.
                answer = status.DenyReason == enumSureScriptsDenyReason.DenyNewRxToFollow
                    ? Script.E("DeniedNewPrescriptionToFollow", Script.Note("DenialReason", status.Note))
                    : Script.E("Denied",
                        Codes.DenyReasons.TryGetValue(status.DenyReason, out code) ? Script.E("DenialReasonCode", code) : null,
                        Script.Note("DenialReason", status.Note));
            }
            else
            {
                answer = Script.E(status.Response == enumSureScriptsRefillStatus.ApprovedChanged ? "ApprovedWithChanges" : "Approved",
                    Script.Note("Note", status.Note));
            }
            // Passing true swaps the routing, so the message goes To the request's sender (the
            // pharmacy) and From the prescriber. The body elements follow the order of these
            // arguments.
            return Script.Message(response.Header, true, "RefillResponse",
                Script.E("Response", answer),
                Script.Pharmacy(response.Pharmacy),
                Script.Prescriber("Prescriber", response.Prescriber),
                Script.Prescriber("Supervisor", response.Supervisor),
                Script.Patient(response.Patient),
                Script.Medication("MedicationPrescribed", response.MedicationPrescribed),
                Script.Medication("MedicationDispensed", response.MedicationDispensed));
        }
    }

    /// <summary>Writes a NewRx message.</summary>
    public class NewRxRequestWriter
    {
        private readonly enumMessageSchema schema;

        public NewRxRequestWriter(enumMessageSchema schema)
        {
            this.schema = schema;
        }

        public string WriteXML(NewRxRequest request)
        {
            // Not a reply, so the header's To and From are written as they are. No dispensed
            // medication is written.
            return Script.Message(request.Header, false, "NewRx",
                Script.Pharmacy(request.Pharmacy),
                Script.Prescriber("Prescriber", request.Prescriber),
                Script.Prescriber("Supervisor", request.Supervisor),
                Script.Patient(request.Patient),
                Script.Medication("MedicationPrescribed", request.MedicationPrescribed));
        }
    }

    /// <summary>The segments both writers share. Empty optional elements are left out.</summary>
    internal static class Script
    {
        /// <summary>
        /// Every element built through E gets this namespace, including those of the header.
        /// </summary>
        internal static readonly XNamespace Ns = "http://www.ncpdp.org/schema/SCRIPT";

        /// <summary>The message; a reply goes to the header's From, from its To.</summary>
        internal static string Message(Header header, bool reply, string bodyName, params object[] body)
        {
            // MessageID is always written, even when empty, while RelatesToMessageID is written
            // only when set. SentTime is written in UTC with one fractional digit; ToUniversalTime
            // treats a time of Unspecified kind as local. RxReferenceNumber and
            // PrescriberOrderNumber come first inside the body element, ahead of the segments.
            var message = E("Message",
                new XAttribute("version", "010"), new XAttribute("release", "006"),
                E("Header",
                    E("To", new XAttribute("Qualifier", Codes.MailQualifier(reply ? header.FromMailType : header.ToMailType)), reply ? header.From : header.To),
                    E("From", new XAttribute("Qualifier", Codes.MailQualifier(reply ? header.ToMailType : header.FromMailType)), reply ? header.To : header.From),
                    E("MessageID", header.MessageID),
                    Opt("RelatesToMessageID", header.RelatesToMessageID),
                    E("SentTime", header.SentTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fZ", CultureInfo.InvariantCulture)),
                    header.TestMessageInd ? E("TestMessage", "1") : null),
                E("Body", E(bodyName, Opt("RxReferenceNumber", header.RxReferenceNumber), Opt("PrescriberOrderNumber", header.PrescriberOrderNumber), body)));
            var text = new StringBuilder();
            // Disposing the writer flushes it, so the text is complete only after this block ends.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                new XDocument(new XDeclaration("1.0", "utf-8", null), message).Save(writer);
            }
            // A StringBuilder writer names utf-16 in the declaration; the message is sent as UTF-8.
            return text.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
        }

        internal static XElement Pharmacy(Pharmacy pharmacy)
        {
            // The Pharmacy element is always written, even when all of its parts are empty.
            return E("Pharmacy", Ids(pharmacy.PharmacyIDs), Opt("StoreName", pharmacy.StoreName),
                Name("Pharmacist", pharmacy.Pharmacist), Address(pharmacy.Address), Phones(pharmacy.ContactNumbers));
        }

        /// <summary>A prescriber or supervisor; a supervisor with no name and no ids is left out.</summary>
        internal static XElement Prescriber(string element, Prescriber prescriber)
        {
            // This applies to the prescriber as well as the supervisor: with no ids and no last
            // name, the element is left out.
            if (prescriber.PrescriberIDs.Count == 0 && string.IsNullOrEmpty(prescriber.Name.LastName))
            {
                return null;
            }
            return E(element, Ids(prescriber.PrescriberIDs), Opt("ClinicName", prescriber.ClinicName),
                Name("Name", prescriber.Name), Opt("Specialty", prescriber.SpecialtyCode),
                Name("PrescriberAgent", prescriber.AgentName), Address(prescriber.Address),
                Opt("Email", prescriber.EmailAddress), Phones(prescriber.ContactNumbers));
        }

        internal static XElement Patient(Patient patient)
        {
            // Unknown is written as "U", which the reader maps back to Unknown.
            string gender = patient.Gender == enumSureScriptsGender.Male ? "M" : patient.Gender == enumSureScriptsGender.Female ? "F" : "U";
            return E("Patient", Ids(patient.PatientIds), Name("Name", patient.Name), E("Gender", gender),
                Date("DateOfBirth", patient.DateOfBirth), Address(patient.Address), Phones(patient.ContactNumbers));
        }

        internal static XElement Medication(string element, Medication medication)
        {
            DrugCoded coded = medication.DrugCoded;
            // DrugDescription, DrugCoded, Quantity/Value, the Refills Qualifier and Substitutions
            // are always written, even when empty; the other parts are optional.
            return E(element,
                E("DrugDescription", medication.DrugDescription),
                E("DrugCoded", Opt("ProductCode", coded.ProductCode), Opt("ProductCodeQualifier", coded.ProductCodeQualifier),
                    Opt("Strength", coded.Strength), Opt("DosageForm", coded.DosageForm), Opt("StrengthUnits", coded.StrengthUnits)),
                E("Quantity", Opt("Qualifier", medication.Quantity.Qualifier), E("Value", medication.Quantity.Value),
                    Opt("PotencyUnitCode", medication.Quantity.PotencyUnitCode)),
                Opt("DaysSupply", medication.DaysSupplied),
                Opt("Directions", medication.Directions),
                Opt("Note", medication.Note),
                E("Refills", E("Qualifier", Codes.Refill(medication.Refills.RefillType)), Opt("Quantity", medication.Refills.Quantity)),
                E("Substitutions", medication.SubstitutionAllowed ? "0" : "1"),
                Date("WrittenDate", medication.WrittenDate),
                Date("LastFillDate", medication.LastFillDate));
        }

        private static XElement Ids(List<Identification> ids)
        {
            // An empty list gives no element, and ids with an empty Id are skipped. The element
            // name for each id comes from Codes.Ids by its type.
            return ids.Count == 0 ? null : E("Identification", ids.Where(i => i.Id.Length > 0).Select(i => E(Codes.Ids[i.Type], i.Id)));
        }

        private static XElement Phones(List<ContactNumber> numbers)
        {
            // Numbers with an empty Number are dropped, and the rest are written as
            // PhoneNumbers/Phone, the form the reader tries first.
            var kept = numbers.Where(n => n.Number.Length > 0).ToList();
            return kept.Count == 0 ? null : E("PhoneNumbers", kept.Select(n => E("Phone",
                E("Number", n.Number), Opt("Extension", n.Extension), E("Qualifier", Codes.Phones[n.Qualifier]))));
        }

        private static XElement Name(string element, Name name)
        {
            // A name without a last name is left out entirely, even if its other parts are set.
            return string.IsNullOrEmpty(name.LastName) ? null : E(element, E("LastName", name.LastName),
                Opt("FirstName", name.FirstName), Opt("MiddleName", name.MiddleName), Opt("Suffix", name.SuffixName), Opt("Prefix", name.PrefixName));
        }

        private static XElement Address(Address address)
        {
            // The whole address is dropped when both AddressLine1 and City are empty, even if
            // State or Zip is set.
            return string.IsNullOrEmpty(address.AddressLine1) && string.IsNullOrEmpty(address.City) ? null
                : E("Address", Opt("AddressLine1", address.AddressLine1), Opt("AddressLine2", address.AddressLine2),
                    Opt("City", address.City), Opt("State", address.State), Opt("ZipCode", address.Zip));
        }

        /// <summary>A Date child as yyyy-MM-dd; left out for Dates.None.</summary>
        private static XElement Date(string element, DateTime date)
        {
            // default(DateTime) is left out as well. Only the date part is written, so any time of
            // day is lost.
            return date == Dates.None || date == DateTime.MinValue ? null
                : E(element, E("Date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
        }

        internal static XElement E(string name, params object[] content)
        {
            // Content is passed straight to XElement, which ignores null items; this is what lets
            // helpers return null to omit an element.
            return new XElement(Ns + name, content);
        }

        internal static XElement Note(string name, string value)
        {
            // Longer notes keep only their first 70 characters, so an 85-character note loses its
            // last 15. A null or empty note writes no element.
            return Opt(name, value != null && value.Length > 70 ? value.Substring(0, 70) : value);
        }

        internal static XElement Opt(string name, string value)
        {
            // A null or empty value writes nothing.
            return string.IsNullOrEmpty(value) ? null : E(name, value);
        }
    }
}
