/*
 * Plain data objects for the parts of an eRx message, filled by the request reader and turned back
 * into XML by the writers. Every string property starts empty, and every nested segment and list
 * starts allocated, so a freshly built object has no nulls. The lists are get-only, so callers add
 * entries to them rather than replacing them. Dates.None stands for a missing date on both sides:
 * the reader returns it when a date is absent or unparsable, and the writers leave such a date
 * out.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Erx.Data
{
    public class Name
    {
        public string PrefixName { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string MiddleName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string SuffixName { get; set; } = string.Empty;

        /// <summary>"Last, First Middle"; empty when no last name.</summary>
        public override string ToString()
        {
            // A name with no last name prints as empty, even when the first or middle name is set.
            if (string.IsNullOrEmpty(LastName))
            {
                return string.Empty;
            }
            // Trim followed by TrimEnd(',') removes the separator when the first and middle names
            // are empty: LastName "Doe" alone gives "Doe,  ", then "Doe,", then "Doe".
            return (LastName + ", " + FirstName + " " + MiddleName).Trim().TrimEnd(',');
        }
    }

    public class Address
    {
        public string AddressLine1 { get; set; } = string.Empty;
        public string AddressLine2 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;

        /// <summary>"Line1 Line2, City, State Zip" without empty parts.</summary>
        public override string ToString()
        {
            // Each step trims away commas and spaces left by empty parts. For example,
            // AddressLine1 "1 Main", City "Town", an empty State and Zip "12345" give street "1
            // Main" and cityState "Town" (from "Town, "). They then give text "1 Main, Town" and
            // the result "1 Main, Town 12345".
            string street = (AddressLine1 + " " + AddressLine2).Trim();
            string cityState = string.Join(", ", new[] { City, State }).Trim(',', ' ');
            string text = string.Join(", ", new[] { street, cityState }).Trim(',', ' ');
            // With an empty Zip the trailing space is trimmed off, and with every part empty the
            // result is an empty string.
            return (text + " " + Zip).Trim();
        }
    }

    public class ContactNumber
    {
        /// <summary>
        /// Creates a blank Alternate number; the writer drops numbers whose Number is empty, so
        /// such an entry never reaches a message.
        /// </summary>
        public ContactNumber() : this(string.Empty, enumSureScriptsCNType.Alternate) { }

        public ContactNumber(string number, enumSureScriptsCNType qualifier, string extension = null)
        {
            // A null number or extension is stored as empty; the reader passes no extension, so
            // read numbers always have an empty Extension.
            Number = number ?? string.Empty;
            Qualifier = qualifier;
            Extension = extension ?? string.Empty;
        }

        public string Number { get; set; }
        public enumSureScriptsCNType Qualifier { get; set; }
        public string Extension { get; set; }
    }

    public class Identification
    {
        public Identification(string id, enumSureScriptsIDType type)
        {
            // A null id becomes empty, and the writer skips ids whose Id is empty.
            Id = id ?? string.Empty;
            Type = type;
        }

        public string Id { get; set; }
        public enumSureScriptsIDType Type { get; set; }
    }

    public class Header
    {
        public string To { get; set; } = string.Empty;
        /// <summary>
        /// The mail types become the Qualifier attributes of To and From; the reader only ever sets
        /// Provider_Id or NCPDP here.
        /// </summary>
        public enumERxMailType ToMailType { get; set; }
        public string From { get; set; } = string.Empty;
        public enumERxMailType FromMailType { get; set; }
        public string MessageID { get; set; } = string.Empty;
        public string RelatesToMessageID { get; set; } = string.Empty;
        /// <summary>
        /// Set when the header is constructed; the reader overwrites it only when SentTime parses,
        /// and the writer converts it to UTC before formatting.
        /// </summary>
        public DateTime SentTime { get; set; } = DateTime.UtcNow;
        public string PrescriberOrderNumber { get; set; } = string.Empty;
        public string RxReferenceNumber { get; set; } = string.Empty;
        public bool TestMessageInd { get; set; }
        public bool AuthenticateInd { get; set; }
    }

    public class Pharmacy
    {
        public List<Identification> PharmacyIDs { get; } = new List<Identification>();
        public string StoreName { get; set; } = string.Empty;
        public Name Pharmacist { get; set; } = new Name();
        public Address Address { get; set; } = new Address();
        public List<ContactNumber> ContactNumbers { get; } = new List<ContactNumber>();
    }

    /// <summary>A prescriber or supervisor.</summary>
    public class Prescriber
    {
        public List<Identification> PrescriberIDs { get; } = new List<Identification>();
        public string ClinicName { get; set; } = string.Empty;
        public Name Name { get; set; } = new Name();
        public string SpecialtyCode { get; set; } = string.Empty;
        public Name AgentName { get; set; } = new Name();
        public Address Address { get; set; } = new Address();
        public string EmailAddress { get; set; } = string.Empty;
        public List<ContactNumber> ContactNumbers { get; } = new List<ContactNumber>();
    }

    public class Patient
    {
        public List<Identification> PatientIds { get; } = new List<Identification>();
        public Name Name { get; set; } = new Name();
        public enumSureScriptsGender Gender { get; set; }
        /// <summary>
        /// Dates.None marks an unknown birth date, and the writer omits DateOfBirth for it.
        /// </summary>
        public DateTime DateOfBirth { get; set; } = Dates.None;
        public Address Address { get; set; } = new Address();
        public List<ContactNumber> ContactNumbers { get; } = new List<ContactNumber>();
    }

    public class DrugCoded
    {
        public string ProductCode { get; set; } = string.Empty;
        public string ProductCodeQualifier { get; set; } = string.Empty;
        public string Strength { get; set; } = string.Empty;
        public string DosageForm { get; set; } = string.Empty;
        public string StrengthUnits { get; set; } = string.Empty;
    }

    public class Quantity
    {
        public string Qualifier { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string PotencyUnitCode { get; set; } = string.Empty;
    }

    public class Refills
    {
        public enumSureScriptRefillType RefillType { get; set; }
        /// <summary>
        /// Kept as text; the reader takes the Quantity child of Refills, or Value when Quantity is
        /// empty.
        /// </summary>
        public string Quantity { get; set; } = string.Empty;
    }

    public class Medication
    {
        public enumSureScriptsMedType MedType { get; set; }
        public string UniqID { get; set; } = string.Empty;
        public string MedName { get; set; } = string.Empty;
        public string FormText { get; set; } = string.Empty;
        public string DrugDescription { get; set; } = string.Empty;
        public DrugCoded DrugCoded { get; set; } = new DrugCoded();
        public Quantity Quantity { get; set; } = new Quantity();
        public string DaysSupplied { get; set; } = string.Empty;
        public string Directions { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public Refills Refills { get; set; } = new Refills();
        /// <summary>
        /// True is written as Substitutions 0 and false as 1; the reader turns a missing value, or
        /// any value but "1", into true.
        /// </summary>
        public bool SubstitutionAllowed { get; set; }
        public DateTime WrittenDate { get; set; } = Dates.None;
        public DateTime LastFillDate { get; set; } = Dates.None;
    }

    public class ApprovalStatus
    {
        public bool Approved { get; set; }
        /// <summary>
        /// Denied writes a denial element, ApprovedChanged writes ApprovedWithChanges, and any
        /// other value writes Approved.
        /// </summary>
        public enumSureScriptsRefillStatus Response { get; set; }
        /// <summary>
        /// Read only when Response is Denied: DenyNewRxToFollow switches to a separate element, and
        /// any other reason is looked up for its SCRIPT code.
        /// </summary>
        public enumSureScriptsDenyReason DenyReason { get; set; } = enumSureScriptsDenyReason.Other;
        public string Note { get; set; } = string.Empty;
    }

    /// <summary>The date the messages use for "no date" (1800-01-01).</summary>
    public static class Dates
    {
        /// <summary>
        /// The writer compares dates to this value by equality, so a date must match it exactly,
        /// time included, to be left out.
        /// </summary>
        public static readonly DateTime None = new DateTime(1800, 1, 1);
    }
}
