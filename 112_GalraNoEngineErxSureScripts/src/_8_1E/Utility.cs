/*
 * Converts and looks up values: it pulls IDs out of addressing text, cuts trimmed fixed-position
 * fields, finds the first identifier or contact number of a given type, reformats phone numbers,
 * dates and GUIDs, maps error, dose-form and unit codes to text, and hashes strings. Every method
 * is static and works only on its arguments and the class constants, so calls need no particular
 * order; the compiled GUID pattern is the one shared field. Some methods build on others:
 * CreateRxHubProviderID and the Guid overload of ToSSGuid call the string ToSSGuid, ToGuid
 * restores the dashed form that IsGuid accepts, and ConvertToDate falls back to DefaultDate. Some
 * methods catch failures and return empty or false, while others let exceptions from null or short
 * input reach the caller.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Holds no mutable state. The GUID pattern is the only field that is not a constant, and after
    /// initialization it is only read, so members can be called from anywhere without setup.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Public const values are copied into calling assemblies at compile time, so changing any
        /// of these constants requires rebuilding those callers as well as this one.
        /// </summary>
        public const string SMS_VERSION = "8.1E";
        public const string GALRANO_PARTICIPANT_ID = "NXTGEN";
        public const string SURESCRIPTS_PARTICIPANT_ID = "SSSDIR";
        public const string RXHUB_PARTICIPANT_ID = "RXHUB";
        /// <summary>
        /// Declared static readonly rather than const, so callers read this value at run time and
        /// do not keep a compiled-in copy.
        /// </summary>
        public static readonly string RXHUB_MESSAGE_TYPE_ID = "A008110D-5C45-4753-A286-0C88DAD7526A";

        /// <summary>
        /// Anchored at both ends, so the whole candidate must be one dashed 8-4-4-4-12 group of
        /// hexadecimal digits in either case. Each brace is optional on its own. The pattern checks
        /// shape only and is shared by the Guid overload of IsGuid.
        /// </summary>
        private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

        /// <summary>
        /// Provisioning Server will send addressing in the following fomat to identify the ParticipantType you are registering for:
        ///
        /// 1. MPID:Mailbox.8315.Doctor
        /// 2. MPID:Mailbox.8315.Pharmacy
        /// 3. MPID:Mailbox.8315.Processor
        /// 4. MPID:Mailbox.8315.Payer
        /// 5. MPID:Mailbox.8315.prescriberorderconnect
        /// 6. mailto:EMail.1AbcdFAd489A41AAB8ABC9F470EA290D.DeliverToQueue
        /// 7. https://www.testing.surescripts.net/395d619c-79ad-4680-9980-f34350caa3a2/Routing
        /// 8. https://workflow-automation.dev.example/QueueHandling/Outbound/InternalQueueId/TestQueue
        /// 9. TestQueue
        /// </summary>
        /// <param name="Value">Input from addressing record.</param>
        /// <returns>The text after the first colon up to the first period, the whole value when it holds no colon, or string.Empty on failure.</returns>
        public static string GetIDFromEMail(string Value)
        {
            string[] parts;
            string returnValue = String.Empty;

            try
            {
                // Split with no options never returns an empty array. A value without colons gives
                // one element holding the whole value, and an empty value gives one empty element,
                // so the two branches below cover every non-null input. A null Value throws here.
                parts = Value.Split(':');

                // look for sample 6
                if (parts.Length > 1)
                {
                    // parts[1] is the text between the first and second colon, so anything after a
                    // second colon is dropped. Example: "MPID:Mailbox.8315.Doctor" gives
                    // "Mailbox.8315.Doctor", and splitting that on periods gives "Mailbox". A
                    // segment with no period comes back whole.
                    parts = parts[1].Split('.');
                    returnValue = parts[0];
                }
                // look for no sample
                else if (parts.Length == 1)
                {
                    // No colon: the value is returned as it is, with no trimming, so "TestQueue"
                    // comes back as "TestQueue".
                    returnValue = parts[0];
                }
            }
            catch (Exception)
            {
                // The Split calls throw only for a null Value, so in practice this maps null to
                // string.Empty instead of passing the exception to the caller.
                returnValue = String.Empty;
            }

            return returnValue;
        }

        /// <summary>
        /// Cuts Length characters starting at Start and trims the result, stopping at the end of
        /// value. There are three outcomes. A request that runs past the end returns the trimmed
        /// tail, or string.Empty when Start lies beyond the end. A positive Length that fits
        /// returns the trimmed slice. A Length of zero or less returns value whole and untrimmed. A
        /// null value throws.
        /// </summary>
        public static string SubString(string value, int Start, int Length)
        {
            // Example with "ABCDE" (length 5): Start 3 and Length 10 give 13 > 5, so the method
            // returns "DE". Start 5 returns an empty slice, and Start 7 fails the inner test and
            // returns string.Empty.
            if (Start + Length > value.Length)
            {
                if (value.Length >= Start)
                {
                    return value.Substring(Start, value.Length - Start).Trim();
                }

                return string.Empty;
            }

            // Here Start + Length fits inside value. For a non-negative Start, Length is then at
            // most value.Length, so the conditional below always yields Length. Example: "  AB
            // CD" with Start 0 and Length 4 gives "  AB", which trims to "AB".
            if (Length > 0)
            {
                return value.Substring(Start, value.Length > Length ? Length : value.Length).Trim();
            }

            // A Length of zero or less returns the original string unchanged and untrimmed, unlike
            // the trimmed results of the other paths.
            return value;
        }

        /// <summary>
        /// Returns the trimmed tail from Start. A Start at or beyond the end gives "".
        /// </summary>
        public static string SubString(string value, int Start)
        {
            // The Length passed is the remaining character count, which is positive here, so the
            // three-argument overload always takes its trimming slice path. Example: "AB  " from
            // Start 0 gives "AB". A null value throws when its Length is read.
            return Start >= value.Length ? string.Empty : Utility.SubString(value, Start, value.Length - Start);
        }

        /// <summary>
        /// Scans in collection order and returns the Id of the first entry whose IdType equals
        /// IDType. Later entries of the same type are ignored. The result is string.Empty when
        /// nothing matches or the collection is empty, and null when the matching entry's Id is
        /// null. A null collection throws in the foreach.
        /// </summary>
        public static string GetID(IdentificationCollection IDs, enumSureScriptsIDType IDType)
        {
            string value = string.Empty;
            foreach (Identification id in IDs)
            {
                if (id.IdType == IDType)
                {
                    value = id.Id;
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Uses the same first-match scan as GetID, keyed on Type. It returns the first matching
        /// Number, or string.Empty when none matches or the collection is empty.
        /// </summary>
        public static string GetContactNumber(ContactNumberCollection CNs, enumSureScriptsCNType CNType)
        {
            string value = string.Empty;
            foreach (ContactNumber id in CNs)
            {
                if (id.Type == CNType)
                {
                    value = id.Number;
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Removes only parentheses, hyphens and spaces. Periods, plus signs, letters and other
        /// characters stay. Example: "(12) 34-56" becomes "123456", while "12.34" is returned
        /// unchanged. Null and empty input both give string.Empty.
        /// </summary>
        public static string PhoneStrip(string PhoneNumber)
        {
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                return string.Empty;
            }

            return PhoneNumber.Replace("(", string.Empty).Replace(")", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
        }

        /// <summary>
        /// Builds the RxHub provider ID from the provider Guid and part of the practice identifier.
        /// </summary>
        /// <param name="ProviderID">Provider Guid</param>
        /// <param name="PracticeID">Practice Identifier</param>
        /// <returns>RxHub_ProviderID</returns>
        public static string CreateRxHubProviderID(string ProviderID, string PracticeID)
        {
            // ToSSGuid removes every dash from ProviderID, and Substring(1, 3) takes the second to
            // fourth characters of PracticeID, so "X123Y" contributes "123". A 36-character dashed
            // GUID gives 32 characters, plus those 3, for 35 in all. A PracticeID shorter than
            // four characters throws ArgumentOutOfRangeException, and a null argument throws.
            return String.Format("{0}{1}", Utility.ToSSGuid(ProviderID), PracticeID.Substring(1, 3));
        }

        /// <summary>
        /// Important: We have used this value in many places referencing a start date for pulling message from the history. To be fair,
        /// we should specify the meaning of the returned date instead of assuming it. Since it is so widely used I took the chance when
        /// refactoring this method to deviate and make it return a meaningful DateTime.
        /// </summary>
        /// <returns>January 1, 1800</returns>
        public static DateTime DefaultDate()
        {
            // Builds a new DateTime with Kind Unspecified and no time part. ConvertToDate starts
            // from this value and returns it for zero or unrecognised input, so callers compare a
            // parsed result with DefaultDate() to detect that no date was read.
            return new DateTime(1800, 1, 1);
        }

        /// <summary>
        /// Only the RxHub enrollment type gets the eight-digit year-month-day form with no
        /// separators. Every other enrollment type gets the ten-character dashed form. The time
        /// part of Date is dropped in both cases.
        /// </summary>
        public static string FormatDate(DateTime Date, GalraNo.Contract.Erx.enumEnrollmentType ERxProvider)
        {
            string value = String.Empty;
            if (ERxProvider == Contract.Erx.enumEnrollmentType.RxHub)
            {
                value = String.Format("{0:yyyyMMdd}", Date);
            }
            else
            {
                value = String.Format("{0:yyyy-MM-dd}", Date);
            }

            return value;
        }

        /// <summary>
        /// Parses date text by its shape. "00000000" and "0" give DefaultDate(). Eight characters
        /// with no dash or slash are read as a four-digit year, two-digit month and two-digit day.
        /// Text containing Z has every Z removed and is then parsed. Other text with a dash or
        /// slash goes to Convert.ToDateTime under the current culture. Anything else falls through
        /// to DefaultDate(). Parse failures are not caught, and a null Date throws at Trim.
        /// </summary>
        public static DateTime ConvertToDate(string Date)
        {
            DateTime value = Utility.DefaultDate();

            if ((Date != "00000000") && (Date != "0"))
            {
                if ((Date.Trim().Length == 8) && (Date.IndexOf("-") == -1) && (Date.IndexOf("/") == -1))
                {
                    // The value is cut at characters 0-3, 4-5 and 6-7. A month of "13" makes the
                    // DateTime constructor throw ArgumentOutOfRangeException, and a letter makes
                    // Convert.ToInt32 throw FormatException.
                    value = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(4, 2)), Convert.ToInt32(Date.Substring(6, 2)));
                }
                else if (Date.Contains("Z"))
                {
                    // This branch is tested before the dash-or-slash branch, so ISO-style text
                    // ending in Z lands here. Removing the Z before parsing gives Kind Unspecified
                    // and keeps the clock time as written, with no conversion from UTC to local
                    // time.
                    value = Convert.ToDateTime(Date.Replace("Z", string.Empty));
                }
                else if ((Date.IndexOf("-") != -1) || (Date.IndexOf("/") != -1))
                {
                    value = Convert.ToDateTime(Date);
                }
            }

            // Still holds DefaultDate() for the zero values and for text that matches no branch,
            // such as "12345": it is not eight characters and has no Z, dash or slash.
            return value;
        }

        /// <summary>
        /// T, Z and the 0 before F are not DateTime format specifiers, so they are copied as
        /// literal text, giving one digit after the seconds point. Date is written as given: its
        /// Kind is not checked and no conversion to UTC is done.
        /// </summary>
        public static string ToSSDateTime(DateTime Date)
        {
            string value = string.Empty;

            // With zero milliseconds F prints nothing, so the seconds end in ".0Z" from the
            // literal 0. Any nonzero millisecond value takes the other branch, which produces the
            // same shape.
            if (Date.Millisecond == 0)
            {
                value = String.Format("{0:yyyy-MM-ddTHH:mm:ss.0FZ}", Date);
            }
            else
            {
                // "f" always writes the tenths digit, as the other versions do. So .250 becomes
                // ".2" and .040 becomes ".0".
                value = String.Format("{0:yyyy-MM-ddTHH:mm:ss.fZ}", Date);
            }

            return value;
        }

        /// <summary>
        /// Tests whether Value has every bit of ServiceLevel set. With ServiceLevel 4 and Value 6,
        /// 6 &amp; 4 = 4, so it returns true. With Value 3, 3 &amp; 4 = 0, so it returns false. A
        /// ServiceLevel that combines several flags needs all of them, and a ServiceLevel of 0
        /// always returns true because x &amp; 0 is 0.
        /// </summary>
        public static bool VerifyServiceLevel(enumServiceLevel ServiceLevel, int Value)
        {
            try
            {
                return ((int)ServiceLevel & Value) == (int)ServiceLevel ? true : false;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Removes at most one trailing credential. Suffixes are tried in the order given, and the
        /// first one that ends the name after ", " or after a space is cut off and the result
        /// returned at once. With suffix "MD", "Name DMD" is left alone. "Name, MD, PhD" with
        /// suffixes MD then PhD loses only ", PhD". EndsWith here is case-sensitive, and a null
        /// providerName throws.
        /// </summary>
        public static string StripProviderCredentials(string providerName, IEnumerable<string> SuffixesToRemove)
        {
            string value = providerName;
            string suffixToTest1;
            string suffixToTest2;
            foreach (string suffix in SuffixesToRemove)
            {
                // Empty entries are skipped because an empty suffix would become " " and ", " and
                // strip a trailing space or comma-space from any name.
                if (suffix != String.Empty)
                {
                    // The comma form is tested first, so "Name, MD" loses ", MD". If only " MD"
                    // were removed, "Name," would be left with a trailing comma.
                    suffixToTest1 = String.Format(" {0}", suffix);
                    suffixToTest2 = String.Format(", {0}", suffix);

                    // now check for , suffix
                    if (providerName.EndsWith(suffixToTest2))
                    {
                        // Only the trailing occurrence is removed; the rest of the name is kept.
                        return providerName.Substring(0, providerName.Length - suffixToTest2.Length);
                    }
                    else if (providerName.EndsWith(suffixToTest1))
                    {
                        // Space form: "Name MD" becomes "Name".
                        return providerName.Substring(0, providerName.Length - suffixToTest1.Length);
                    }
                }
            }

            // No suffix matched, or the list was empty: the name is returned exactly as passed,
            // with no trimming.
            return value;
        }

        /// <summary>
        /// Maps an error code to its text by exact string match, so "001" is recognised but "1" and
        /// "001 " are not. The cases run from "000" to "219" without gaps, and any other value,
        /// null included, falls to "Unknown error". Most texts name the segment of the failing
        /// message, such as UIB, PVD, PTT, COO or DRU.
        /// </summary>
        public static string GetErrorDescription(string ErrorCode)
        {
            string value = string.Empty;

            switch (ErrorCode)
            {
                // The first group, "000" to "008", covers validation, sender and receiver IDs,
                // passwords, processing and time-outs. Codes from "009" onward concern specific
                // segments, elements and counts.
                case "000":
                    value = "SCRIPT Validation Error: See free text for description";
                    break;
                case "001":
                    value = "Sender ID not on file";
                    break;
                case "002":
                    value = "Receiver ID not on file";
                    break;
                case "003":
                    value = "Invalid password for sender";
                    break;
                case "004":
                    value = "Invalid password for receive";
                    break;
                case "005":
                    value = "No password on file for sender";
                    break;
                case "006":
                    value = "No password on file for receiver";
                    break;
                case "007":
                    value = "Internal processing error has occurred";
                    break;
                case "008":
                    value = "Request timed out before response could be received";
                    break;
                case "009":
                    value = "Required segment UIB is missing";
                    break;
                case "010":
                    value = "Required segment UIH is missing";
                    break;
                case "011":
                    value = "Required segment UIT is missing";
                    break;
                case "012":
                    value = "Required segment UIZ is missing";
                    break;
                case "013":
                    value = "Unknown segment has been encountered";
                    break;
                case "014":
                    value = "Too many UIB segments";
                    break;
                case "015":
                    value = "Too many UIH segments";
                    break;
                case "016":
                    value = "Too many UIT segments";
                    break;
                case "017":
                    value = "Too many UIZ segments";
                    break;
                case "018":
                    value = "Password is blank";
                    break;
                case "019":
                    value = "Too many segments";
                    break;
                case "020":
                    value = "Unknown data element encountered";
                    break;
                case "021":
                    value = "Unsupported version in message";
                    break;
                case "022":
                    value = "Unsupported release in message";
                    break;
                case "023":
                    value = "Error found in an unused field";
                    break;
                case "024":
                    value = "Message ending problem";
                    break;
                case "025":
                    value = "UIB trace number is invalid";
                    break;
                case "026":
                    value = "UIB initiator reference is invalid";
                    break;
                case "027":
                    value = "UIB control agency is invalid";
                    break;
                case "028":
                    value = "UIB sender identification is invalid";
                    break;
                case "029":
                    value = "UIB date is invalid";
                    break;
                case "030":
                    value = "UIB time is invalid";
                    break;
                case "031":
                    value = "UIB time offset is invalid";
                    break;
                case "032":
                    value = "UIB duplicate flag is invalid. Also being used as \"message is a duplicate\"FOR interim. DERF numeration is pending";
                    break;
                case "033":
                    value = "UIB test flag is invalid";
                    break;
                case "034":
                    value = "UIH message type is invalid";
                    break;
                case "035":
                    value = "UIH function is invalid";
                    break;
                case "036":
                    value = "UIH association code is invalid";
                    break;
                case "037":
                    value = "UIH prescription number is invalid";
                    break;
                case "038":
                    value = "UIH initiator reference is invalid";
                    break;
                case "039":
                    value = "UIH initiator reference identifier IS invalid";
                    break;
                case "040":
                    value = "UIH control agency is invalid";
                    break;
                case "041":
                    value = "UIH responder control reference IS invalid";
                    break;
                case "042":
                    value = "REQ message function is invalid";
                    break;
                case "043":
                    value = "REQ reason code is invalid";
                    break;
                case "044":
                    value = "REQ reference is invalid";
                    break;
                case "045":
                    value = "REQ old password is invalid";
                    break;
                case "046":
                    value = "REQ new password is invalid";
                    break;
                case "047":
                    value = "RES response type is invalid";
                    break;
                case "048":
                    value = "RES response code is invalid";
                    break;
                case "049":
                    value = "RES reference is invalid";
                    break;
                case "050":
                    value = "RES free text is invalid";
                    break;
                case "051":
                    value = "STS status code is invalid";
                    break;
                case "052":
                    value = "STS reject code is invalid";
                    break;
                case "053":
                    value = "STS free text is invalid";
                    break;
                case "054":
                    value = "PVD provider type is invalid";
                    break;
                case "055":
                    value = "PVD reference is invalid";
                    break;
                case "056":
                    value = "PVD reference qualifier is invalid";
                    break;
                case "057":
                    value = "PVD agency qualifier is invalid";
                    break;
                case "058":
                    value = "PVD specialty code is invalid";
                    break;
                case "059":
                    value = "PVD prescriber last name is invalid";
                    break;
                case "060":
                    value = "PVD prescriber first name is invalid";
                    break;
                case "061":
                    value = "PVD prescriber middle name is invalid";
                    break;
                case "062":
                    value = "PVD prescriber name suffix is invalid";
                    break;
                case "063":
                    value = "PVD prescriber name prefix is invalid";
                    break;
                case "064":
                    value = "PVD prescriber postal code is invalid";
                    break;
                case "065":
                    value = "PVD clinic name is invalid";
                    break;
                case "066":
                    value = "PVD clinic street is invalid";
                    break;
                case "067":
                    value = "PVD clinic city is invalid";
                    break;
                case "068":
                    value = "PVD clinic country is invalid";
                    break;
                case "069":
                    value = "PVD clinic postal code is invalid";
                    break;
                case "070":
                    value = "PVD clinic place qualifier is invalid";
                    break;
                case "071":
                    value = "PVD clinic place name is invalid";
                    break;
                case "072":
                    value = "PVD communication reference IS invalid";
                    break;
                case "073":
                    value = "PVD communication qualifier is invalid";
                    break;
                case "074":
                    value = "PVD agent last name is invalid";
                    break;
                case "075":
                    value = "PVD agent first name is invalid";
                    break;
                case "076":
                    value = "PVD agent middle name is invalid";
                    break;
                case "077":
                    value = "PVD agent name suffix is invalid";
                    break;
                case "078":
                    value = "PVD agent name prefix is invalid";
                    break;
                case "079":
                    value = "PTT patient relationship is invalid";
                    break;
                case "080":
                    value = "PTT patient birth date is invalid";
                    break;
                case "081":
                    value = "PTT patient last name is invalid";
                    break;
                case "082":
                    value = "PTT patient first name is invalid";
                    break;
                case "083":
                    value = "PTT patient middle name is invalid";
                    break;
                case "084":
                    value = "PTT patient name suffix is invalid";
                    break;
                case "085":
                    value = "PTT patient name prefix is invalid";
                    break;
                case "086":
                    value = "PTT patient gender is invalid";
                    break;
                case "087":
                    value = "PTT patient reference is invalid";
                    break;
                case "088":
                    value = "PTT patient reference qualifier IS invalid";
                    break;
                case "089":
                    value = "PTT patient street is invalid";
                    break;
                case "090":
                    value = "PTT patient city is invalid";
                    break;
                case "091":
                    value = "PTT patient country is invalid";
                    break;
                case "092":
                    value = "PTT patient postal code is invalid";
                    break;
                case "093":
                    value = "PTT patient place qualifier is invalid";
                    break;
                case "094":
                    value = "PTT patient place name is invalid";
                    break;
                case "095":
                    value = "PTT communication reference is invalid";
                    break;
                case "096":
                    value = "PTT communication reference qualifier is invalid";
                    break;
                case "097":
                    value = "COO payer reference is invalid";
                    break;
                case "098":
                    value = "COO payer reference qualifier is invalid";
                    break;
                case "099":
                    value = "COO payer name is invalid";
                    break;
                case "100":
                    value = "COO service type is invalid";
                    break;
                case "101":
                    value = "COO cardholder reference is invalid";
                    break;
                case "102":
                    value = "COO cardholder reference qualifier IS invalid";
                    break;
                case "103":
                    value = "COO cardholder name is invalid";
                    break;
                case "104":
                    value = "COO group reference is invalid";
                    break;
                case "105":
                    value = "COO group name is invalid";
                    break;
                case "106":
                    value = "COO group street is invalid";
                    break;
                case "107":
                    value = "COO group city is invalid";
                    break;
                case "108":
                    value = "COO group country is invalid";
                    break;
                case "109":
                    value = "COO group postal code is invalid";
                    break;
                case "110":
                    value = "COO group place qualifier is invalid";
                    break;
                case "111":
                    value = "COO group place name is invalid";
                    break;
                case "112":
                    value = "COO date time qualifier is invalid";
                    break;
                case "113":
                    value = "COO date time is invalid";
                    break;
                case "114":
                    value = "COO date time format qualifier IS invalid";
                    break;
                case "115":
                    value = "COO insurance type is invalid";
                    break;
                case "116":
                    value = "COO holder street is invalid";
                    break;
                case "117":
                    value = "COO holder city is invalid";
                    break;
                case "118":
                    value = "COO holder country is invalid";
                    break;
                case "119":
                    value = "COO holder postal code is invalid";
                    break;
                case "120":
                    value = "COO holder place qualifier is invalid";
                    break;
                case "121":
                    value = "COO holder place name is invalid";
                    break;
                case "122":
                    value = "COO holder reference is invalid";
                    break;
                case "123":
                    value = "COO holder reference qualifier IS invalid";
                    break;
                case "124":
                    value = "COO response code is invalid";
                    break;
                case "125":
                    value = "DRU drug disposition code is invalid";
                    break;
                case "126":
                    value = "DRU drug name is invalid";
                    break;
                case "127":
                    value = "DRU drug item number is invalid";
                    break;
                case "128":
                    value = "DRU drug agency is invalid";
                    break;
                case "129":
                    value = "DRU drug agency qualifier is invalid";
                    break;
                case "130":
                    value = "DRU drug strength is invalid";
                    break;
                case "131":
                    value = "DRU drug strength qualifier is invalid";
                    break;
                case "132":
                    value = "DRU drug reference is invalid";
                    break;
                case "133":
                    value = "DRU drug reference qualifier is invalid";
                    break;
                case "134":
                    value = "DRU dosage quantity qualifier is invalid";
                    break;
                case "135":
                    value = "DRU dosage quantity is invalid";
                    break;
                case "136":
                    value = "DRU dosage info qualifier is invalid";
                    break;
                case "137":
                    value = "DRU dosage info is invalid";
                    break;
                case "138":
                    value = "DRU dosage free text is invalid";
                    break;
                case "139":
                    value = "DRU date time qualifier is invalid";
                    break;
                case "140":
                    value = "DRU date time is invalid";
                    break;
                case "141":
                    value = "DRU date time format qualifier IS invalid";
                    break;
                case "142":
                    value = "DRU substitution code is invalid";
                    break;
                case "143":
                    value = "DRU refill quantity qualifier is invalid";
                    break;
                case "144":
                    value = "DRU refill quantity is invalid";
                    break;
                case "145":
                    value = "DRU clinical info qualifier is invalid";
                    break;
                case "146":
                    value = "DRU clinical info level1 reference IS invalid";
                    break;
                case "147":
                    value = "DRU clinical info level1 qualifier IS invalid";
                    break;
                case "148":
                    value = "DRU clinical info level2 reference IS invalid";
                    break;
                case "149":
                    value = "DRU clinical info level2 qualifier IS invalid";
                    break;
                case "150":
                    value = "DRU prior authorization reference IS invalid";
                    break;
                case "151":
                    value = "DRU prior authorization qualifier IS invalid";
                    break;
                case "152":
                    value = "DRU free text is invalid";
                    break;
                case "153":
                    value = "OBS measurement dimension is invalid";
                    break;
                case "154":
                    value = "OBS measurement value is invalid";
                    break;
                case "155":
                    value = "OBS measurement qualifier is invalid";
                    break;
                case "156":
                    value = "OBS date time is invalid";
                    break;
                case "157":
                    value = "OBS date time qualifier is invalid";
                    break;
                case "158":
                    value = "OBS free text is invalid";
                    break;
                case "159":
                    value = "UIT reference number is invalid";
                    break;
                case "160":
                    value = "UIT segment count is invalid";
                    break;
                case "161":
                    value = "UIZ dial reference is invalid";
                    break;
                case "162":
                    value = "UIZ dial identifier is invalid";
                    break;
                case "163":
                    value = "UIZ control agency is invalid";
                    break;
                case "164":
                    value = "UIZ responder control ref is invalid";
                    break;
                case "165":
                    value = "UIZ message count is invalid";
                    break;
                case "166":
                    value = "Too many elements in COO segment";
                    break;
                case "167":
                    value = "Too many elements in DRU segment";
                    break;
                case "168":
                    value = "Too many elements in OBS segment";
                    break;
                case "169":
                    value = "Too many elements in PTT segment";
                    break;
                case "170":
                    value = "Too many elements in PVD segment";
                    break;
                case "171":
                    value = "Too many elements in REQ segment";
                    break;
                case "172":
                    value = "Too many elements in RES segment";
                    break;
                case "173":
                    value = "Too many elements in STS segment";
                    break;
                case "174":
                    value = "Too many elements in UIB segment";
                    break;
                case "175":
                    value = "Too many elements in UIH segment";
                    break;
                case "176":
                    value = "Too many elements in UIT segment";
                    break;
                case "177":
                    value = "Too many elements in UIZ segment";
                    break;
                case "178":
                    value = "Too many COO segments";
                    break;
                case "179":
                    value = "Too many DRU segments";
                    break;
                case "180":
                    value = "Too many OBS segments";
                    break;
                case "181":
                    value = "Too many PTT segments";
                    break;
                case "182":
                    value = "Too many PVD segments";
                    break;
                case "183":
                    value = "Too many REQ segments";
                    break;
                case "184":
                    value = "Too many RES segments";
                    break;
                case "185":
                    value = "Too many STS segments";
                    break;
                case "186":
                    value = "Too many UNA segments";
                    break;
                case "187":
                    value = "Too many COO element repetitions";
                    break;
                case "188":
                    value = "Too many DRU element repetitions";
                    break;
                case "189":
                    value = "Too many OBS element repetitions";
                    break;
                case "190":
                    value = "Too many PTT element repetitions";
                    break;
                case "191":
                    value = "Too many PVD element repetitions";
                    break;
                case "192":
                    value = "Too many REQ element repetitions";
                    break;
                case "193":
                    value = "Too many RES element repetitions";
                    break;
                case "194":
                    value = "Too many STS element repetitions";
                    break;
                case "195":
                    value = "Too many UIB element repetitions";
                    break;
                case "196":
                    value = "Too many UIH element repetitions";
                    break;
                case "197":
                    value = "Too many UIT element repetitions";
                    break;
                case "198":
                    value = "Too many UIZ element repetitions";
                    break;
                case "199":
                    value = "Segment count mismatch in UIT";
                    break;
                case "200":
                    value = "Message missing required REQ segment";
                    break;
                case "201":
                    value = "Message missing required RES segment";
                    break;
                case "202":
                    value = "Message missing required STS segment";
                    break;
                case "203":
                    value = "Message missing required PVD segment";
                    break;
                case "204":
                    value = "Message missing required PTT segment";
                    break;
                case "205":
                    value = "Message missing required COO segment";
                    break;
                case "206":
                    value = "Message missing required DRU segment";
                    break;
                case "207":
                    value = "Message missing required OBS segment";
                    break;
                case "208":
                    value = "Sender no longer active";
                    break;
                case "209":
                    value = "Receiver no longer active";
                    break;
                case "210":
                    value = "Unable to process transaction. Please resubmit";
                    break;
                case "211":
                    value = "DUE Reason For Service Code IS invalid";
                    break;
                case "212":
                    value = "DUE Professional Service Code IS invalid";
                    break;
                case "213":
                    value = "DUE Result Of Service Code is invalid";
                    break;
                case "214":
                    value = "DUE Co-Agent ID is invalid";
                    break;
                case "215":
                    value = "DUE Co-Agent ID Qualifier is invalid";
                    break;
                case "216":
                    value = "Drug Coverage Status Code is invalid";
                    break;
                case "217":
                    value = "COO Date/Time/Period Expiration date – of needed history is less than Effective Date(Begin) of needed history";
                    break;
                case "218":
                    value = "COO Patient Identifier is invalid";
                    break;
                case "219":
                    value = "COO Cannot process Medication History due to value of Condition/Response, coded (Patient Consent Indicator";
                    break;

                // Reached for any code not listed above, null included, so callers always get text
                // and never null or an exception.
                default:
                    value = "Unknown error";
                    break;
            }

            return value;
        }

        /// <summary>
        /// Accepts only the dashed hexadecimal shape, optionally in braces. The 32-digit form that
        /// ToSSGuid and NewSSGuidD produce does not match, so such values must go through ToGuid
        /// first. Null, empty or non-matching input returns false with output set to Guid.Empty.
        /// </summary>
        public static bool IsGuid(string candidate, out Guid output)
        {
            bool isValid = false;
            // An out parameter must be assigned on every path, so it is set here before any test,
            // with Guid.Empty as the failure value.
            output = Guid.Empty;

            if (!String.IsNullOrEmpty(candidate))
            {
                // Text that fails the pattern never reaches the Guid constructor, so ordinary
                // malformed input returns false without an exception.
                if (isGuid.IsMatch(candidate))
                {
                    output = new Guid(candidate);
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Wraps the Guid overload and returns the value as text: a braced or upper-case input
        /// comes back as lower-case dashed text without braces. On failure, output holds the text
        /// form of Guid.Empty rather than an empty string, so only the return value shows success.
        /// </summary>
        public static bool IsGuid(string candidate, out string output)
        {
            Guid g = Guid.Empty;
            bool IsValid = false;

            IsValid = Utility.IsGuid(candidate, out g);
            output = g.ToString();
            return IsValid;
        }

        /// <summary>
        /// Guid.ToString() gives the dashed lower-case form, so removing the dashes leaves 32
        /// lower-case hexadecimal digits, the same shape ToSSGuid returns.
        /// </summary>
        public static string NewSSGuidD()
        {
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        /// <summary>
        /// Gives the same 32-digit result as NewSSGuidD, but for an existing Guid, by routing its
        /// default text form through the string overload.
        /// </summary>
        public static string ToSSGuid(Guid Value)
        {
            return Utility.ToSSGuid(Value.ToString());
        }

        /// <summary>
        /// Removes every dash and nothing else: braces and letter case are kept, and the input is
        /// not checked to be a GUID. A null Value throws.
        /// </summary>
        public static string ToSSGuid(string Value)
        {
            return Value.Replace("-", string.Empty);
        }

        /// <summary>
        /// Reverses ToSSGuid. Any dash after the first character means the value is treated as
        /// already formatted and returned unchanged. Otherwise braces are removed and dashes are
        /// inserted after characters 8, 12, 16 and 20, turning 32 digits into the form IsGuid
        /// accepts. A null Value throws at LastIndexOf, before the try.
        /// </summary>
        public static string ToGuid(string Value)
        {
            if (Value.LastIndexOf("-") > 0)
            {
                return Value;
            }

            try
            {
                // With fewer than 32 characters left after brace removal, Substring throws and the
                // catch returns Value unchanged. Characters beyond the first 32 are dropped
                // without error, and the digits themselves are not validated.
                string id = Value.Replace("{", string.Empty).Replace("}", string.Empty);

                return id.Substring(0, 8) + "-" + id.Substring(8, 4) + "-" + id.Substring(12, 4) + "-" + id.Substring(16, 4) + "-" + id.Substring(20, 12);
            }
            catch
            {
                return Value;
            }
        }

        /// <summary>
        /// 706 - DoseForm.
        /// </summary>
        /// <param name="DoseForm">ID</param>
        /// <returns>Description</returns>
        public static string GetDoseFormDescription(string DoseForm)
        {
            // Matches the code as an exact string: "01" to "07" keep their leading zero, so "1"
            // does not match "01". Several codes map to "Not used". Any code not listed, null
            // included, returns "Not Specified", so the method never returns null.
            string returnValue = DoseForm;

            switch (returnValue)
            {
                case "100":
                    return "Aerosol";
                case "83":
                    return "Aerosol Powder";
                case "160":
                    return "Aerosol Solution";
                case "84":
                    return "Aerosol Spray";
                case "101":
                    return "Aerosol with adapter";
                case "102":
                    return "Bar";
                case "13":
                    return "Buccal or Sublingual Tablet";
                case "20":
                    return "Capsule";
                case "22":
                    return "Capsule Unspecified";
                case "104":
                    return "Capsule, extended release";
                case "103":
                    return "Capsule, sprinkle";
                case "06":
                    return "Chewable (candy) Bar";
                case "14":
                    return "Chewable Tablet";
                case "32":
                    return "Chewing Gum";
                case "01":
                    return "Combination Forms";
                case "105":
                    return "Concentrate";
                case "03":
                    return "Contraceptive Devices";
                case "79":
                    return "Contraceptive Sponge";
                case "106":
                    return "Cream";
                case "107":
                    return "Cream with applicator";
                case "108":
                    return "Crystal";
                case "87":
                    return "Dental Mouth Rinse";
                case "82":
                    return "Dental Product";
                case "04":
                    return "Devices";
                case "07":
                    return "Dosepak";
                case "77":
                    return "Douche";
                case "98":
                    return "Dressing or Bandage";
                case "65":
                    return "Drops";
                case "60":
                    return "Elixir";
                case "64":
                    return "Emulsion";
                case "76":
                    return "Enema";
                case "25":
                    return "Enteric Coated Capsule";
                case "109":
                    return "Not used";
                case "11":
                    return "Enteric Coated Tablet";
                case "81":
                    return "External Cream";
                case "85":
                    return "External Liquid";
                case "80":
                    return "External Ointment";
                case "86":
                    return "External Powder";
                case "161":
                    return "Extract";
                case "89":
                    return "Not used";
                case "111":
                    return "Film";
                case "112":
                    return "Film, extended release";
                case "113":
                    return "Flakes";
                case "114":
                    return "Foam";
                case "115":
                    return "Foam with applicator";
                case "91":
                    return "Gargle";
                case "116":
                    return "Gel";
                case "117":
                    return "Gel forming solution";
                case "118":
                    return "Gel with applicator";
                case "119":
                    return "Granule for reconstitution";
                case "120":
                    return "Granule, effervescent";
                case "121":
                    return "Granule, extended release";
                case "33":
                    return "Granules";
                case "122":
                    return "Gum";
                case "123":
                    return "Implant";
                case "94":
                    return "Inhalant";
                case "88":
                    return "Inhalant (Refill Canister Only)";
                case "43":
                    return "Injectable Lyophilized Powder";
                case "42":
                    return "Injectable Unspecified";
                case "40":
                    return "Injection";
                case "124":
                    return "Insert";
                case "31":
                    return "Internal Powder";
                case "90":
                    return "Irrigant";
                case "125":
                    return "Kit";
                case "126":
                    return "Leaves";
                case "67":
                    return "Liquid";
                case "127":
                    return "Lollipop";
                case "128":
                    return "Lotion";
                case "129":
                    return "Lozenge";
                case "30":
                    return "Lozenge or Troche";
                case "99":
                    return "Miscellaneous Unspecified";
                case "93":
                    return "Nasal";
                case "162":
                    return "Nebulize Solution";
                case "130":
                    return "Oil";
                case "131":
                    return "Ointment";
                case "132":
                    return "Ointment w/applicator";
                case "53":
                    return "Ophthalmic Liquid (Compliance Cap)";
                case "50":
                    return "Ophthalmic Liquid";
                case "52":
                    return "Ophthalmic or Otic";
                case "68":
                    return "Oral, Liquid, and Sustained Release";
                case "95":
                    return "Otic";
                case "133":
                    return "Pad";
                case "134":
                    return "Paste";
                case "05":
                    return "Patch or Disc";
                case "66":
                    return "Pediatric Liquid";
                case "135":
                    return "Pellet";
                case "136":
                    return "Powder";
                case "163":
                    return "Powder Effervescent";
                case "137":
                    return "Powder for injection";
                case "138":
                    return "Powder for reconstitution";
                case "69":
                    return "Rectal Cream or Ointment";
                case "70":
                    return "Rectal Suppository";
                case "139":
                    return "Ring";
                case "140":
                    return "Shampoo";
                case "96":
                    return "Soap";
                case "15":
                    return "Soluble Tablet";
                case "63":
                    return "Solution";
                case "141":
                    return "Spirit";
                case "142":
                    return "Sponge";
                case "143":
                    return "Spray";
                case "97":
                    return "Stick";
                case "164":
                    return "Strip";
                case "144":
                    return "Suppository(ies)";
                case "61":
                    return "Suspension";
                case "145":
                    return "Not used";
                case "146":
                    return "Suspension, extended release";
                case "21":
                    return "Sustained Release Capsule";
                case "41":
                    return "Sustained Release Injection";
                case "12":
                    return "Sustained Release Tablet";
                case "34":
                    return "Swabs";
                case "62":
                    return "Syrup";
                case "10":
                    return "Tablet";
                case "23":
                    return "Tablet 21 Day Supply";
                case "24":
                    return "Tablet 28 Day Supply";
                case "16":
                    return "Tablet Unspecified";
                case "147":
                    return "Tablet, chewable";
                case "148":
                    return "Tablet, coated particles";
                case "149":
                    return "Tablet, disintegrating";
                case "150":
                    return "Tablet, effervescent";
                case "151":
                    return "Tablet, extended release";
                case "152":
                    return "Tampon";
                case "153":
                    return "Tape";
                case "154":
                    return "Tar";
                case "155":
                    return "Test";
                case "02":
                    return "Test Kits";
                case "92":
                    return "Throat Spray and Swabs";
                case "156":
                    return "Tincture";
                case "159":
                    return "Troche";
                case "75":
                    return "Urethral Suppository";
                case "73":
                    return "Vaginal Cream";
                case "74":
                    return "Vaginal Foam";
                case "78":
                    return "Vaginal Ointment";
                case "71":
                    return "Vaginal Suppository";
                case "72":
                    return "Vaginal Tablet";
                case "157":
                    return "Wafer";
                case "158":
                    return "Wax";

                default:
                    return "Not Specified";
            }
        }

        /// <summary>
        /// UnitCode replace for Drugs Table - 653.
        /// </summary>
        /// <param name="UnitCode">Unit Code</param>
        /// <returns>Unit Description</returns>
        public static string GetUnitDescription(string UnitCode)
        {
            // Matching is exact and case-sensitive, so "ml" does not match "ML". Code "00" and
            // every unknown code, null included, both return "Not Specified", so the returned text
            // cannot tell them apart.
            string returnValue = UnitCode;

            switch (returnValue)
            {
                case "BG":
                    return "Bag";
                case "BO":
                    return "Bottle";
                case "BX":
                    return "Box";
                case "AV":
                    return "Capsule";
                case "CQ":
                    return "Cartridge";
                case "CH":
                    return "Container";
                case "X4":
                    return "Drop";
                case "GR":
                    return "Gram";
                case "IH":
                    return "Inhaler";
                case "F2":
                    return "International Unite";
                case "KT":
                    return "Kit";
                case "LT":
                    return "Liter";
                case "UU":
                    return "Lozenge";
                case "ME":
                    return "Milligram";
                case "ML":
                    return "Milliliter";
                case "UM":
                    return "Million Units";
                case "ZZ":
                    return "Mutually Defined";
                case "FO":
                    return "Fluid Ounce";
                case "00":
                    return "Not Specified";
                case "PH":
                    return "Pack";
                case "12":
                    return "Packet";
                case "PT":
                    return "Pint";
                case "AR":
                    return "Suppository";
                case "SZ":
                    return "Syringe";
                case "Y2":
                    return "Tablespoon";
                case "U2":
                    return "Tablet";
                case "Y3":
                    return "Teaspoon";
                case "FG":
                    return "Transdermal Patch";
                case "TB":
                    return "Tube";
                case "UN":
                    return "Unit";
                case "VI":
                    return "Vial";
                case "EA":
                    return "Each";
                case "Y7":
                    return "Gum";

                default:
                    return "Not Specified";
            }
        }

        /// <summary>
        /// Returns the MD5 digest of Value as 32 lower-case hexadecimal characters.
        /// UTF8Encoding.ASCII is the inherited Encoding.ASCII, so each non-ASCII character is
        /// encoded as '?', and strings that differ only in such characters hash alike. Any
        /// exception, such as from a null Value, yields string.Empty, which callers must treat as
        /// failure rather than as a digest.
        /// </summary>
        public static string HashValue(string Value)
        {
            string returnValue = string.Empty;

            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] returnBytes = UTF8Encoding.ASCII.GetBytes(Value);
                returnBytes = md5.ComputeHash(returnBytes);

                for (int i = 0; i < returnBytes.Length; i++)
                {
                    // "x2" writes each byte as two lower-case digits with a leading zero where
                    // needed, so 16 bytes give 32 characters. ToLower leaves the result as it is.
                    returnValue += returnBytes[i].ToString("x2").ToLower();
                }
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Produces a one-way SHA-1 digest, not a reversible ciphertext. The password is
        /// upper-cased with the current culture, trimmed, encoded as UTF-16 little-endian, hashed
        /// to 20 bytes and Base64-encoded to 28 characters ending in one '='. A null Password
        /// throws at ToUpper.
        /// </summary>
        public static string EncryptSurescriptsPassword(string Password)
        {
            UnicodeEncoding uEncode = new UnicodeEncoding();
            // Upper-casing and trimming before encoding make the digest ignore letter case and
            // surrounding whitespace, so "abc" and " ABC " give the same output. Removing or
            // reordering either step changes the output for many inputs.
            byte[] returnBytes = uEncode.GetBytes(Password.ToUpper().Trim());
            SHA1 sha = new SHA1CryptoServiceProvider();
            byte[] encryptedPassword = sha.ComputeHash(returnBytes);

            return Convert.ToBase64String(encryptedPassword);
        }
    }
}
