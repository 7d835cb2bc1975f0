/*
 * Parses a refill request's XML text into an RxRefillRequest by walking the element tree with El
 * and Text. Both helpers match elements by local name and turn a missing element into null or an
 * empty string. GetRxRefillRequestReader parses the text and finds Body/RefillRequest. It then
 * fills the header and each body segment through helpers that build a fresh segment object. Absent
 * segments never throw; they come back with empty strings, empty lists and Dates.None dates. The
 * result is null only when the text does not parse or holds no RefillRequest.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GalraNo.Erx.Data;

namespace GalraNo.Erx
{
    /// <summary>
    /// Reads a RefillRequest message (SCRIPT 10.6: Message/Header and Message/Body/RefillRequest).
    /// Elements are matched by local name, so any namespace is accepted; To and From may be plain
    /// ids with a Qualifier (P pharmacy, D prescriber) or mailto:id.ncpdp|spi@... addresses.
    /// </summary>
    public class RxRefillRequestReader
    {
        private readonly enumMessageSchema schema;

        public RxRefillRequestReader(enumMessageSchema schema)
        {
            this.schema = schema;
        }

        /// <summary>The request, or null when the text is not XML or holds no RefillRequest.</summary>
        public RxRefillRequest GetRxRefillRequestReader(string xml)
        {
            XElement root;
            try
            {
                // A null text becomes empty, which XDocument.Parse rejects with an XmlException,
                // so null input also yields null.
                root = XDocument.Parse(xml ?? string.Empty).Root;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            // El passes a null parent through, so a missing Body or RefillRequest gives null here.
            // The root element's own name is not checked.
            XElement body = El(El(root, "Body"), "RefillRequest");
            if (body == null)
            {
                return null;
            }
            // A missing Header leaves header as null; every Text and El call below then yields
            // empty values, and SentTime keeps its default.
            XElement header = El(root, "Header");
            var request = new RxRefillRequest();
            enumERxMailType type;
            // The same out variable serves both addresses, so each type is copied out right after
            // its call.
            request.Header.To = Address(El(header, "To"), out type);
            request.Header.ToMailType = type;
            request.Header.From = Address(El(header, "From"), out type);
            request.Header.FromMailType = type;
            request.Header.MessageID = Text(header, "MessageID");
            request.Header.RelatesToMessageID = Text(header, "RelatesToMessageID");
            // In the body in SCRIPT 10.6; earlier senders put them in the header.
            request.Header.PrescriberOrderNumber = Text(body, "PrescriberOrderNumber").Length > 0 ? Text(body, "PrescriberOrderNumber") : Text(header, "PrescriberOrderNumber");
            // Because Text trims, an element that holds only whitespace counts as absent and the
            // header value is used instead.
            request.Header.RxReferenceNumber = Text(body, "RxReferenceNumber").Length > 0 ? Text(body, "RxReferenceNumber") : Text(header, "RxReferenceNumber");
            // Only an exact "1", after trimming, marks a test message.
            request.Header.TestMessageInd = Text(header, "TestMessage") == "1";
            DateTime sent;
            // AdjustToUniversal converts an offset or Z time to UTC. When parsing fails, SentTime
            // keeps the time at which the Header was constructed.
            if (DateTime.TryParse(Text(header, "SentTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out sent))
            {
                request.Header.SentTime = sent;
            }

            XElement pharmacy = El(body, "Pharmacy");
            ReadIds(pharmacy, request.Pharmacy.PharmacyIDs);
            request.Pharmacy.StoreName = Text(pharmacy, "StoreName");
            request.Pharmacy.Pharmacist = ReadName(El(pharmacy, "Pharmacist"));
            request.Pharmacy.Address = ReadAddress(El(pharmacy, "Address"));
            ReadPhones(pharmacy, request.Pharmacy.ContactNumbers);

            // A prescriber object is returned even when the element is missing; with no ids and no
            // last name, the writer then omits it.
            request.Prescriber = ReadPrescriber(El(body, "Prescriber"));
            request.Supervisor = ReadPrescriber(El(body, "Supervisor"));

            XElement patient = El(body, "Patient");
            ReadIds(patient, request.Patient.PatientIds);
            request.Patient.Name = ReadName(El(patient, "Name"));
            string gender = Text(patient, "Gender");
            // Only an exact "M" or "F" maps to a gender; anything else, including "U" or nothing,
            // is Unknown.
            request.Patient.Gender = gender == "M" ? enumSureScriptsGender.Male : gender == "F" ? enumSureScriptsGender.Female : enumSureScriptsGender.Unknown;
            request.Patient.DateOfBirth = ReadDate(El(patient, "DateOfBirth"));
            request.Patient.Address = ReadAddress(El(patient, "Address"));
            ReadPhones(patient, request.Patient.ContactNumbers);

            request.MedicationPrescribed = ReadMedication(El(body, "MedicationPrescribed"));
            // Both medications are always non-null, even when the message lacks
            // MedicationDispensed.
            request.MedicationDispensed = ReadMedication(El(body, "MedicationDispensed"));
            return request;
        }

        /// <summary>The id of a To or From and its kind of mailbox (prescriber or pharmacy).</summary>
        private static string Address(XElement node, out enumERxMailType type)
        {
            // A missing node gives empty text and no qualifier, which ends up as NCPDP.
            string text = node?.Value.Trim() ?? string.Empty;
            string qualifier = node?.Attribute("Qualifier")?.Value ?? string.Empty;
            // The mailto form is matched case-insensitively, and its suffix decides the kind. For
            // "mailto:1234567.ncpdp@host", mailbox is "1234567.ncpdp" and the suffix is "ncpdp",
            // so the qualifier is "P" and the id is "1234567". A ".spi" suffix gives "D" instead.
            // A mailbox with no dot keeps its whole text and gets "P".
            if (text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                string mailbox = text.Substring(7).Split('@')[0];
                int dot = mailbox.LastIndexOf('.');
                qualifier = dot >= 0 && mailbox.Substring(dot + 1).Equals("spi", StringComparison.OrdinalIgnoreCase) ? "D" : "P";
                text = dot >= 0 ? mailbox.Substring(0, dot) : mailbox;
            }
            // Only "D" means a prescriber; "P", any other qualifier, or none is treated as NCPDP.
            type = qualifier == "D" ? enumERxMailType.Provider_Id : enumERxMailType.NCPDP;
            return text;
        }

        private static Prescriber ReadPrescriber(XElement node)
        {
            var prescriber = new Prescriber();
            ReadIds(node, prescriber.PrescriberIDs);
            prescriber.ClinicName = Text(node, "ClinicName");
            prescriber.Name = ReadName(El(node, "Name"));
            prescriber.SpecialtyCode = Text(node, "Specialty");
            prescriber.AgentName = ReadName(El(node, "PrescriberAgent"));
            prescriber.Address = ReadAddress(El(node, "Address"));
            prescriber.EmailAddress = Text(node, "Email");
            ReadPhones(node, prescriber.ContactNumbers);
            return prescriber;
        }

        private static Medication ReadMedication(XElement node)
        {
            var medication = new Medication();
            medication.DrugDescription = Text(node, "DrugDescription");
            XElement coded = El(node, "DrugCoded");
            medication.DrugCoded.ProductCode = Text(coded, "ProductCode");
            medication.DrugCoded.ProductCodeQualifier = Text(coded, "ProductCodeQualifier");
            medication.DrugCoded.Strength = Text(coded, "Strength");
            medication.DrugCoded.DosageForm = Text(coded, "DosageForm");
            medication.DrugCoded.StrengthUnits = Text(coded, "StrengthUnits");
            XElement quantity = El(node, "Quantity");
            medication.Quantity.Qualifier = Text(quantity, "Qualifier");
            medication.Quantity.Value = Text(quantity, "Value");
            medication.Quantity.PotencyUnitCode = Text(quantity, "PotencyUnitCode");
            medication.DaysSupplied = Text(node, "DaysSupply");
            medication.Directions = Text(node, "Directions");
            medication.Note = Text(node, "Note");
            XElement refills = El(node, "Refills");
            string qualifier = Text(refills, "Qualifier");
            // "PRN" and "A" map to their own kinds; "R", an empty value or any other qualifier
            // counts as a number of refills.
            medication.Refills.RefillType = qualifier == "PRN" ? enumSureScriptRefillType.PRN
                : qualifier == "A" ? enumSureScriptRefillType.RpcgAdditionalRefillsAuth : enumSureScriptRefillType.NumberOfRefills;
            // The Quantity child is preferred, and Value is used when Quantity is absent or empty.
            medication.Refills.Quantity = Text(refills, "Quantity").Length > 0 ? Text(refills, "Quantity") : Text(refills, "Value");
            // Substitutions 0 lets the pharmacy substitute; 1 is dispense as written.
            medication.SubstitutionAllowed = Text(node, "Substitutions") != "1";
            medication.WrittenDate = ReadDate(El(node, "WrittenDate"));
            medication.LastFillDate = ReadDate(El(node, "LastFillDate"));
            return medication;
        }

        private static Name ReadName(XElement node)
        {
            return new Name
            {
                LastName = Text(node, "LastName"),
                FirstName = Text(node, "FirstName"),
                MiddleName = Text(node, "MiddleName"),
                SuffixName = Text(node, "Suffix"),
                PrefixName = Text(node, "Prefix")
            };
        }

        private static Address ReadAddress(XElement node)
        {
            return new Address
            {
                AddressLine1 = Text(node, "AddressLine1"),
                AddressLine2 = Text(node, "AddressLine2"),
                City = Text(node, "City"),
                State = Text(node, "State"),
                Zip = Text(node, "ZipCode")
            };
        }

        private static void ReadIds(XElement node, System.Collections.Generic.List<Identification> ids)
        {
            // Each child of Identification becomes one entry, typed by looking up its element name
            // in Codes.Ids with Proprietary as the fallback. Entries are appended, and a missing
            // Identification adds none.
            foreach (XElement id in El(node, "Identification")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                ids.Add(new Identification(id.Value.Trim(), Codes.Find(Codes.Ids, id.Name.LocalName, enumSureScriptsIDType.Proprietary)));
            }
        }

        /// <summary>PhoneNumbers/Phone, or CommunicationNumbers/Communication as later versions name them.</summary>
        private static void ReadPhones(XElement node, System.Collections.Generic.List<ContactNumber> numbers)
        {
            // PhoneNumbers wins when both lists are present. Every child is read whatever its
            // element name, and its Qualifier is looked up in Codes.Phones with Alternate as the
            // fallback.
            XElement list = El(node, "PhoneNumbers") ?? El(node, "CommunicationNumbers");
            foreach (XElement number in list?.Elements() ?? Enumerable.Empty<XElement>())
            {
                numbers.Add(new ContactNumber(Text(number, "Number"),
                    Codes.Find(Codes.Phones, Text(number, "Qualifier"), enumSureScriptsCNType.Alternate)));
            }
        }

        /// <summary>A Date (or DateTime) child as yyyy-MM-dd or yyyyMMdd; Dates.None when absent.</summary>
        private static DateTime ReadDate(XElement node)
        {
            // A Date child is tried first, and DateTime only when Date is empty.
            string text = Text(node, "Date");
            if (text.Length == 0)
            {
                text = Text(node, "DateTime");
            }
            DateTime date;
            // The text must match one of these formats exactly, so a value such as yyyyMMdd parses
            // but other layouts return Dates.None. Any time part in the text is kept in the
            // result.
            return DateTime.TryParseExact(text, new[] { "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : Dates.None;
        }

        internal static XElement El(XElement parent, string name)
        {
            // Returns the first matching child only, ignoring its namespace; a null parent gives
            // null.
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        private static string Text(XElement parent, string name)
        {
            // XElement.Value joins the text of all descendants, so an element that has children
            // yields their combined, trimmed text.
            return El(parent, name)?.Value.Trim() ?? string.Empty;
        }
    }
}
