/*
 * Static helpers for building and reading prescription messages. They pull identifiers out of
 * colon-prefixed strings and typed collections, cut and trim fixed-position text, and write and
 * read dates in two text layouts chosen by enrollment type. They also move GUIDs between the
 * 36-character dashed form and a 32-character undashed form, map error, dose-form and unit codes
 * to display text, and hash strings. Each method works only on its arguments, so no call order is
 * needed. Nothing is written to shared state: the only static data are constants and the compiled
 * pattern that IsGuid matches against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalraNo.Contract.Erx;
using System.Text.RegularExpressions;
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// Holds no instance state, and callers reach every member through the type name. Some helpers
    /// call others: CreateRxHubProviderID and ToSSGuid(Guid) go through ToSSGuid(string),
    /// ConvertToDate starts from DefaultDate, and the string overload of IsGuid wraps the Guid
    /// overload.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// These const values are copied into each calling assembly at compile time. A change here
        /// reaches code in another assembly only after that assembly is rebuilt.
        /// </summary>
        public const string SMS_VERSION = "10.6";
        public const string GALRANO_PARTICIPANT_ID = "NXTGEN";
        public const string SURESCRIPTS_PARTICIPANT_ID = "SSSDIR";
        public const string RXHUB_PARTICIPANT_ID = "RXHUB";
        /// <summary>
        /// Declared static readonly rather than const, so callers read it at run time and a change
        /// here reaches them without a rebuild. The value is in the dashed 36-character text form;
        /// ToSSGuid would turn it into the 32-character form.
        /// </summary>
        public static readonly string RXHUB_MESSAGE_TYPE_ID = "A008110D-5C45-4753-A286-0C88DAD7526A";

        /// <summary>
        /// Takes the identifier from a string of the form prefix:identifier.rest, keeping the text
        /// between the first colon and the next period. For "ab:12345.xy" the split on ':' gives
        /// ["ab", "12345.xy"], the second split gives ["12345", "xy"] and the result is "12345".
        /// Parts after a second colon are ignored, so "ab:cd:ef" yields "cd".
        /// </summary>
        public static string GetIDFromEMail(string Value)
        {
            string[] SValues = null;
            string RetVal = string.Empty;
            // A null Value makes Split throw, and the catch turns that into an empty result
            // instead of letting the exception reach the caller.
            try
            {
                SValues = Value.Split(new char[] { ':' });
                // Split on a non-null string yields at least one element, so one of the two
                // branches below always assigns RetVal for non-null input.
                if (SValues.Length > 1)
                {
                    // Only the text before the first period of the second part is kept. With no
                    // period the whole second part is returned, and "ab:" gives an empty string.
                    SValues = SValues[1].Split(new char[] { '.' });
                    RetVal = SValues[0];
                }
                else if (SValues.Length == 1)
                {
                    // Without any colon the input comes back whole, periods included: "12345.xy"
                    // gives "12345.xy", not "12345".
                    RetVal = SValues[0];
                }
            }
            catch (Exception)
            {
                RetVal = string.Empty;
            }
            return RetVal;
        }

        /// <summary>
        /// Returns a substring of specified length starting
        /// at a given position in a specified string.
        /// </summary>
        /// <param name="value">String to substring.</param>
        /// <param name="Start">Pos. where the substring starts.</param>
        /// <param name="Length">Length of the substring (going right).</param>
        /// <returns>substring at position of specified length</returns>
        public static string SubString(string value, int Start, int Length)
        {
            // When the requested window runs past the end, the result is clamped to the end of the
            // string instead of throwing. For ("ABCDEF", 4, 5), 4 + 5 = 9 exceeds 6, so
            // Substring(4, 2) gives "EF". A Start equal to the length gives an empty string, and
            // so does one past it.
            if (Start + Length > value.Length)
            {
                return value.Length >= Start ? value.Substring(Start, value.Length - Start).Trim() : string.Empty;
            }

            // Reached only when Start + Length fits inside the string. A Length of zero or less
            // skips the cut, and the whole value comes back untouched and untrimmed, so ("  AB  ",
            // 1, 0) returns "  AB  ".
            if (Length > 0)
            {
                // For a non-negative Start, Length is at most value.Length here, so the
                // conditional picks Length: ("ABCDEF", 1, 3) gives "BCD". Trim removes the padding
                // of fixed-width fields, so the result can be shorter than Length.
                return value.Substring(Start, value.Length > Length ? Length : value.Length).Trim();
            }

            return value;
        }

        /// <summary>
        /// Returns the substring starting at a given position
        /// in a specified string.
        /// </summary>
        /// <param name="value">String to substring.</param>
        /// <param name="Start">Pos. where the substring starts.</param>
        /// <returns>substring from the specified position</returns>
        public static string SubString(string value, int Start)
        {
            // The length runs from Start to the end, so ("ABCDEF", 2) gives "CDEF", trimmed. A
            // Start at or beyond the length returns "".
            return Start >= value.Length ? string.Empty : SubString(value, Start, value.Length - Start);
        }

        /// <summary>
        /// Scans the collection in order and returns the Id of the first entry whose IdType equals
        /// IDType. An empty collection or no match gives an empty string, which callers cannot tell
        /// apart from a matching entry whose Id is itself empty.
        /// </summary>
        public static string GetID(IdentificationCollection IDs, enumSureScriptsIDType IDType)
        {
            string Results = string.Empty;
            foreach (Identification Id in IDs)
            {
                if (Id.IdType == IDType)
                {
                    Results = Id.Id;
                    // Stopping here makes the first match win when the collection holds several
                    // entries of one type.
                    break;
                }
            }
            return Results;
        }

        /// <summary>
        /// Same first-match scan as GetID, over contact numbers keyed by their Type. It returns the
        /// Number of the earliest entry of CNType, or an empty string when none matches or the
        /// collection is empty.
        /// </summary>
        public static string GetContactNumber(ContactNumberCollection CNs, enumSureScriptsCNType CNType)
        {
            string Results = string.Empty;
            foreach (ContactNumber CN in CNs)
            {
                if (CN.Type == CNType)
                {
                    Results = CN.Number;

                    break;
                }
            }
            return Results;
        }

        /// <summary>
        /// Removes parentheses, hyphens and spaces so a formatted number becomes bare digits:
        /// "(123) 456-7890" becomes "1234567890". Any other character, such as a period, a plus
        /// sign or the letters of an extension, is left in place. Null or empty input returns an
        /// empty string rather than throwing.
        /// </summary>
        public static string PhoneStrip(string PhoneNumber)
        {
            if (string.IsNullOrEmpty(PhoneNumber)) return string.Empty;

            return PhoneNumber.Replace("(", string.Empty).Replace(")", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
        }

        /// <summary>
        /// Builds the identifier from the provider identifier with its hyphens removed, followed by
        /// the three characters of PracticeID at indexes 1 to 3. For a dashed 36-character
        /// ProviderID and a PracticeID of "P1234", the result is the 32 undashed characters plus
        /// "123", 35 characters in all. PracticeID needs at least four characters or Substring
        /// throws ArgumentOutOfRangeException, and neither argument may be null.
        /// </summary>
        public static string CreateRxHubProviderID(string ProviderID, string PracticeID)
        {
            return string.Format("{0}{1}", ToSSGuid(ProviderID), PracticeID.Substring(1, 3));
        }

        /// <summary>
        /// Returns 1 January 1800 at midnight with Kind Unspecified, the value ConvertToDate gives
        /// for zero-filled or unrecognised input. DateTime is a struct, so comparing a result
        /// against this value compares the date and time, not a reference.
        /// </summary>
        public static DateTime DefaultDate()
        {
            return new DateTime(1800, 1, 1);
        }

        /// <summary>
        /// Writes only the date part, in one of two layouts chosen by the enrollment type. The
        /// CompleRx type gets eight digits with no separators, and every other type gets
        /// year-month-day with hyphens. For year 2001, month 2, day 3 the results are "20010203"
        /// and "2001-02-03"; both drop the time of day.
        /// </summary>
        public static string FormatDate(DateTime Date, enumEnrollmentType ERxProvider)
        {
            string RetVal = string.Empty;
            if (ERxProvider == enumEnrollmentType.CompleRx)
            {
                // This layout is the one ConvertToDate reads back through its eight-digit branch.
                RetVal = string.Format(@"{0:yyyyMMdd}", Date);
            }
            else
            {
                // Any enum value other than CompleRx falls through to this hyphenated layout,
                // which ConvertToDate reads through its hyphen branch.
                RetVal = string.Format(@"{0:yyyy-MM-dd}", Date);
            }
            return RetVal;
        }

        /// <summary>
        /// Converts a string date into a DateTime object for presentation in the UI
        /// </summary>
        /// <remarks>
        /// CompleRx sends dates with minimal data elements. At a Minimum they will send
        /// a date without any seperators.  EX: 20090823. We must check for this and create
        /// a valid Date for presentation
        /// </remarks>
        public static DateTime ConvertToDate(string Date)
        {
            // Starts from the DefaultDate value, so input that matches none of the branches below,
            // such as "abc" or an empty string, comes back as 1 January 1800 rather than throwing.
            DateTime RetVal = DefaultDate();
            // The two zero placeholders are caught before any parsing, since "00000000" would
            // otherwise pass the eight-digit test and fail in the DateTime constructor with year,
            // month and day all zero.
            if (Date == "00000000" || Date == "0") return RetVal;

            // Eight characters with neither hyphen nor slash are read as yyyyMMdd, so "20010203"
            // becomes 3 February 2001, while "2001-2-3" is also eight characters but holds a
            // hyphen and moves on. Non-digits make Convert.ToInt32 throw FormatException, and an
            // impossible month or day makes the constructor throw; nothing here catches either. A
            // null Date passes the equality checks above and throws NullReferenceException at
            // Trim.
            if (Date.Trim().Length == 8 && !Date.Contains("-") && Date.IndexOf("/").Equals(-1))
            {
                RetVal = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(4, 2)), Convert.ToInt32(Date.Substring(6, 2)));
            }
            else if (Date.Contains("Z"))
            {
                // The Z is stripped before parsing because Convert.ToDateTime would treat text
                // with a Z as UTC and shift it to local time. Without the Z the clock fields are
                // kept as written and Kind is Unspecified, so ToSSDateTime output reads back with
                // the same time. This test must run before the hyphen test, since text such as
                // "2001-02-03T04:05:06Z" holds hyphens too.
                RetVal = Convert.ToDateTime(Date.Replace("Z", string.Empty));
            }
            else if (Date.Contains("-") || Date.Contains("/"))
            {
                // Any other text with a hyphen or slash goes to culture-dependent parsing. A
                // slashed date such as "03/02/2001" is read day-first or month-first according to
                // the current culture, and unreadable text throws FormatException to the caller.
                RetVal = Convert.ToDateTime(Date);
            }

            return RetVal;
        }

        /// <summary>
        /// Writes the date and time in an ISO-like layout with exactly one fractional-second digit
        /// and a literal Z. The two format strings exist because the F specifier writes nothing
        /// when the tenths digit is zero.
        /// </summary>
        public static string ToSSDateTime(DateTime Date)
        {
            string RetVal = string.Empty;
            // With Millisecond zero the tenths digit is zero, so F writes nothing, and the literal
            // 0 placed before it keeps one digit after the point. The time 14:05:09.000 therefore
            // gives "...T14:05:09.0Z", the same shape the other branch produces.
            if (Date.Millisecond == 0)
            {
                RetVal = string.Format(@"{0:yyyy-MM-ddTHH:mm:ss.0FZ}", Date);
            }
            else
            {
                // For 14:05:09.250, "f" writes "2" and the result is "...T14:05:09.2Z". "f" writes
                // the tenths digit even when it is zero, so 14:05:09.040 gives "...T14:05:09.0Z".
                // "Z" is appended whatever the DateTime's Kind, and no conversion to UTC is done.
                RetVal = string.Format(@"{0:yyyy-MM-ddTHH:mm:ss.fZ}", Date);
            }

            return RetVal;
        }

        /// <summary>
        /// Determines if the requested Service Lavel value is within the entered bit value
        /// </summary>
        /// <param name="ServiceLevel">Enum representation of the service level</param>
        /// <param name="Value">Bit Value From the PP Directory on service capabilities</param>
        /// <returns></returns>
        public static bool VerifyServiceLevel(enumServiceLevel ServiceLevel, int Value)
        {
            try
            {
                // Treats the enum value as a bit mask and returns true only when every bit it sets
                // is also set in Value. If ServiceLevel's value were 4, a Value of 6 gives 4 & 6 =
                // 4 and true, while 3 gives 4 & 3 = 0 and false. A ServiceLevel whose value is
                // zero matches any Value, and one that combines several bits needs all of them
                // present.
                return ((int)ServiceLevel & Value) == (int)ServiceLevel;
            }
            catch (Exception) { }

            return false;
        }
        /// <summary>
        /// This function will accept a full name and a list of words.  It then loops through the list 
        /// to check for the "Suffixes" entered.  If a Suffix is found then the Providers name will be returned without that value. If there is not a match 
        /// for a suffix then it will simply return the provider name.
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="SuffixesToRemove"></param>
        /// <returns></returns>
        public static string StripProviderCredentials(string providerName, IEnumerable<string> SuffixesToRemove)
        {
            // Default to return the provider name if nothing is found.
            string cleanedValue = providerName;
            string endSuffixesWithSpace;
            string endWithCommaSpaceSuffix;
            string cleanedProvidername;
            // Suffixes are tried in the order given, and the first match ends the call, so at most
            // one suffix is removed. With {"MD", "DO"}, the name "NAME MD, DO" becomes "NAME MD".
            // EndsWith here uses the current culture and is case-sensitive, so "NAME, md" is not
            // cut by "MD". A suffix that appears only inside the name is left alone.
            foreach (string suffix in SuffixesToRemove)
            {
                // An empty suffix would turn the endings below into ", " and " ", cutting a
                // trailing space off any name that has one, so it is skipped.
                if (suffix == string.Empty)
                    continue;
                endSuffixesWithSpace = string.Format(" {0}", suffix);
                endWithCommaSpaceSuffix = string.Format(", {0}", suffix);
                // The comma form is checked first because any name ending in ", MD" also ends in "
                // MD". Testing the space form first would turn "NAME, MD" into "NAME," instead of
                // "NAME".
                if (providerName.EndsWith(endWithCommaSpaceSuffix))
                {
                    // The cut keeps everything before the matched ending, so the separator goes
                    // with the suffix: "NAME, MD" has 8 characters, the ending ", MD" has 4, and
                    // Substring(0, 4) gives "NAME".
                    cleanedProvidername = providerName.Substring(0, providerName.Length - endWithCommaSpaceSuffix.Length);
                    return cleanedProvidername;
                }
                // Only a suffix preceded by a space counts, so a name that is just "MD", or one
                // ending in "XMD", is returned as it came.
                if (providerName.EndsWith(endSuffixesWithSpace))
                {
                    cleanedProvidername = providerName.Substring(0, providerName.Length - endSuffixesWithSpace.Length);
                    return cleanedProvidername;
                }

            }
            // Returning cleaned Value is default.
            return cleanedValue;
        }

        /// <summary>
        /// Allows us to convert an error code from the SureScripts list of errors
        /// and converts to a human readable format
        /// </summary>
        public static string GetErrorDescription(string ErrorCode)
        {
            // Maps a three-character code string to its description by exact match. There is no
            // trimming or number parsing, so "1", "001 " and "1000" all fall to "Unknown error". A
            // null code also reaches the default branch, since a string switch matches no case for
            // null.
            string RetVal = string.Empty;

            switch (ErrorCode)
            {
                // The description for 000 refers to free text that this method does not receive;
                // only the fixed sentence is returned.
                case "000":
                    RetVal = "SCRIPT Validation Error: See free text for description";
                    break;
                // Codes 001 to 008 cover sender and receiver identity, passwords, internal failure
                // and time-out.
                case "001":
                    RetVal = "Sender ID not on file";
                    break;
                case "002":
                    RetVal = "Receiver ID not on file";
                    break;
                case "003":
                    RetVal = "Invalid password for sender";
                    break;
                case "004":
                    RetVal = "Invalid password for receive";
                    break;
                case "005":
                    RetVal = "No password on file for sender";
                    break;
                case "006":
                    RetVal = "No password on file for receiver";
                    break;
                case "007":
                    RetVal = "Internal processing error has occurred";
                    break;
                case "008":
                    RetVal = "Request timed out before response could be received";
                    break;
                // Codes 009 to 024 mostly report structural problems, such as missing, unknown or
                // repeated segments, unknown elements and an unsupported version or release.
                case "009":
                    RetVal = "Required segment UIB is missing";
                    break;
                case "010":
                    RetVal = "Required segment UIH is missing";
                    break;
                case "011":
                    RetVal = "Required segment UIT is missing";
                    break;
                case "012":
                    RetVal = "Required segment UIZ is missing";
                    break;
                case "013":
                    RetVal = "Unknown segment has been encountered";
                    break;
                case "014":
                    RetVal = "Too many UIB segments";
                    break;
                case "015":
                    RetVal = "Too many UIH segments";
                    break;
                case "016":
                    RetVal = "Too many UIT segments";
                    break;
                case "017":
                    RetVal = "Too many UIZ segments";
                    break;
                case "018":
                    RetVal = "Password is blank";
                    break;
                case "019":
                    RetVal = "Too many segments";
                    break;
                case "020":
                    RetVal = "Unknown data element encountered";
                    break;
                case "021":
                    RetVal = "Unsupported version in message";
                    break;
                case "022":
                    RetVal = "Unsupported release in message";
                    break;
                case "023":
                    RetVal = "Error found in an unused field";
                    break;
                case "024":
                    RetVal = "Message ending problem";
                    break;
                // From 025 to 165 each description starts with the segment tag it concerns, in
                // blocks: UIB, UIH, REQ, RES, STS, PVD, PTT, COO, DRU, OBS, UIT and then UIZ. Each
                // code names one field found invalid.
                case "025":
                    RetVal = "UIB trace number is invalid";
                    break;
                case "026":
                    RetVal = "UIB initiator reference is invalid";
                    break;
                case "027":
                    RetVal = "UIB control agency is invalid";
                    break;
                case "028":
                    RetVal = "UIB sender identification is invalid";
                    break;
                case "029":
                    RetVal = "UIB date is invalid";
                    break;
                case "030":
                    RetVal = "UIB time is invalid";
                    break;
                case "031":
                    RetVal = "UIB time offset is invalid";
                    break;
                case "032":
                    RetVal = "UIB duplicate flag is invalid. Also being used as \"message is a duplicate\"FOR interim. DERF numeration is pending";
                    break;
                case "033":
                    RetVal = "UIB test flag is invalid";
                    break;
                case "034":
                    RetVal = "UIH message type is invalid";
                    break;
                case "035":
                    RetVal = "UIH function is invalid";
                    break;
                case "036":
                    RetVal = "UIH association code is invalid";
                    break;
                case "037":
                    RetVal = "UIH prescription number is invalid";
                    break;
                case "038":
                    RetVal = "UIH initiator reference is invalid";
                    break;
                case "039":
                    RetVal = "UIH initiator reference identifier IS invalid";
                    break;
                case "040":
                    RetVal = "UIH control agency is invalid";
                    break;
                case "041":
                    RetVal = "UIH responder control reference IS invalid";
                    break;
                case "042":
                    RetVal = "REQ message function is invalid";
                    break;
                case "043":
                    RetVal = "REQ reason code is invalid";
                    break;
                case "044":
                    RetVal = "REQ reference is invalid";
                    break;
                case "045":
                    RetVal = "REQ old password is invalid";
                    break;
                case "046":
                    RetVal = "REQ new password is invalid";
                    break;
                case "047":
                    RetVal = "RES response type is invalid";
                    break;
                case "048":
                    RetVal = "RES response code is invalid";
                    break;
                case "049":
                    RetVal = "RES reference is invalid";
                    break;
                case "050":
                    RetVal = "RES free text is invalid";
                    break;
                case "051":
                    RetVal = "STS status code is invalid";
                    break;
                case "052":
                    RetVal = "STS reject code is invalid";
                    break;
                case "053":
                    RetVal = "STS free text is invalid";
                    break;
                case "054":
                    RetVal = "PVD provider type is invalid";
                    break;
                case "055":
                    RetVal = "PVD reference is invalid";
                    break;
                case "056":
                    RetVal = "PVD reference qualifier is invalid";
                    break;
                case "057":
                    RetVal = "PVD agency qualifier is invalid";
                    break;
                case "058":
                    RetVal = "PVD specialty code is invalid";
                    break;
                case "059":
                    RetVal = "PVD prescriber last name is invalid";
                    break;
                case "060":
                    RetVal = "PVD prescriber first name is invalid";
                    break;
                case "061":
                    RetVal = "PVD prescriber middle name is invalid";
                    break;
                case "062":
                    RetVal = "PVD prescriber name suffix is invalid";
                    break;
                case "063":
                    RetVal = "PVD prescriber name prefix is invalid";
                    break;
                case "064":
                    RetVal = "PVD prescriber postal code is invalid";
                    break;
                case "065":
                    RetVal = "PVD clinic name is invalid";
                    break;
                case "066":
                    RetVal = "PVD clinic street is invalid";
                    break;
                case "067":
                    RetVal = "PVD clinic city is invalid";
                    break;
                case "068":
                    RetVal = "PVD clinic country is invalid";
                    break;
                case "069":
                    RetVal = "PVD clinic postal code is invalid";
                    break;
                case "070":
                    RetVal = "PVD clinic place qualifier is invalid";
                    break;
                case "071":
                    RetVal = "PVD clinic place name is invalid";
                    break;
                case "072":
                    RetVal = "PVD communication reference IS invalid";
                    break;
                case "073":
                    RetVal = "PVD communication qualifier is invalid";
                    break;
                case "074":
                    RetVal = "PVD agent last name is invalid";
                    break;
                case "075":
                    RetVal = "PVD agent first name is invalid";
                    break;
                case "076":
                    RetVal = "PVD agent middle name is invalid";
                    break;
                case "077":
                    RetVal = "PVD agent name suffix is invalid";
                    break;
                case "078":
                    RetVal = "PVD agent name prefix is invalid";
                    break;
                case "079":
                    RetVal = "PTT patient relationship is invalid";
                    break;
                case "080":
                    RetVal = "PTT patient birth date is invalid";
                    break;
                case "081":
                    RetVal = "PTT patient last name is invalid";
                    break;
                case "082":
                    RetVal = "PTT patient first name is invalid";
                    break;
                case "083":
                    RetVal = "PTT patient middle name is invalid";
                    break;
                case "084":
                    RetVal = "PTT patient name suffix is invalid";
                    break;
                case "085":
                    RetVal = "PTT patient name prefix is invalid";
                    break;
                case "086":
                    RetVal = "PTT patient gender is invalid";
                    break;
                case "087":
                    RetVal = "PTT patient reference is invalid";
                    break;
                case "088":
                    RetVal = "PTT patient reference qualifier IS invalid";
                    break;
                case "089":
                    RetVal = "PTT patient street is invalid";
                    break;
                case "090":
                    RetVal = "PTT patient city is invalid";
                    break;
                case "091":
                    RetVal = "PTT patient country is invalid";
                    break;
                case "092":
                    RetVal = "PTT patient postal code is invalid";
                    break;
                case "093":
                    RetVal = "PTT patient place qualifier is invalid";
                    break;
                case "094":
                    RetVal = "PTT patient place name is invalid";
                    break;
                case "095":
                    RetVal = "PTT communication reference is invalid";
                    break;
                case "096":
                    RetVal = "PTT communication reference qualifier is invalid";
                    break;
                case "097":
                    RetVal = "COO payer reference is invalid";
                    break;
                case "098":
                    RetVal = "COO payer reference qualifier is invalid";
                    break;
                case "099":
                    RetVal = "COO payer name is invalid";
                    break;
                case "100":
                    RetVal = "COO service type is invalid";
                    break;
                case "101":
                    RetVal = "COO cardholder reference is invalid";
                    break;
                case "102":
                    RetVal = "COO cardholder reference qualifier IS invalid";
                    break;
                case "103":
                    RetVal = "COO cardholder name is invalid";
                    break;
                case "104":
                    RetVal = "COO group reference is invalid";
                    break;
                case "105":
                    RetVal = "COO group name is invalid";
                    break;
                case "106":
                    RetVal = "COO group street is invalid";
                    break;
                case "107":
                    RetVal = "COO group city is invalid";
                    break;
                case "108":
                    RetVal = "COO group country is invalid";
                    break;
                case "109":
                    RetVal = "COO group postal code is invalid";
                    break;
                case "110":
                    RetVal = "COO group place qualifier is invalid";
                    break;
                case "111":
                    RetVal = "COO group place name is invalid";
                    break;
                case "112":
                    RetVal = "COO date time qualifier is invalid";
                    break;
                case "113":
                    RetVal = "COO date time is invalid";
                    break;
                case "114":
                    RetVal = "COO date time format qualifier IS invalid";
                    break;
                case "115":
                    RetVal = "COO insurance type is invalid";
                    break;
                case "116":
                    RetVal = "COO holder street is invalid";
                    break;
                case "117":
                    RetVal = "COO holder city is invalid";
                    break;
                case "118":
                    RetVal = "COO holder country is invalid";
                    break;
                case "119":
                    RetVal = "COO holder postal code is invalid";
                    break;
                case "120":
                    RetVal = "COO holder place qualifier is invalid";
                    break;
                case "121":
                    RetVal = "COO holder place name is invalid";
                    break;
                case "122":
                    RetVal = "COO holder reference is invalid";
                    break;
                case "123":
                    RetVal = "COO holder reference qualifier IS invalid";
                    break;
                case "124":
                    RetVal = "COO response code is invalid";
                    break;
                case "125":
                    RetVal = "DRU drug disposition code is invalid";
                    break;
                case "126":
                    RetVal = "DRU drug name is invalid";
                    break;
                case "127":
                    RetVal = "DRU drug item number is invalid";
                    break;
                case "128":
                    RetVal = "DRU drug agency is invalid";
                    break;
                case "129":
                    RetVal = "DRU drug agency qualifier is invalid";
                    break;
                case "130":
                    RetVal = "DRU drug strength is invalid";
                    break;
                case "131":
                    RetVal = "DRU drug strength qualifier is invalid";
                    break;
                case "132":
                    RetVal = "DRU drug reference is invalid";
                    break;
                case "133":
                    RetVal = "DRU drug reference qualifier is invalid";
                    break;
                case "134":
                    RetVal = "DRU dosage quantity qualifier is invalid";
                    break;
                case "135":
                    RetVal = "DRU dosage quantity is invalid";
                    break;
                case "136":
                    RetVal = "DRU dosage info qualifier is invalid";
                    break;
                case "137":
                    RetVal = "DRU dosage info is invalid";
                    break;
                case "138":
                    RetVal = "DRU dosage free text is invalid";
                    break;
                case "139":
                    RetVal = "DRU date time qualifier is invalid";
                    break;
                case "140":
                    RetVal = "DRU date time is invalid";
                    break;
                case "141":
                    RetVal = "DRU date time format qualifier IS invalid";
                    break;
                case "142":
                    RetVal = "DRU substitution code is invalid";
                    break;
                case "143":
                    RetVal = "DRU refill quantity qualifier is invalid";
                    break;
                case "144":
                    RetVal = "DRU refill quantity is invalid";
                    break;
                case "145":
                    RetVal = "DRU clinical info qualifier is invalid";
                    break;
                case "146":
                    RetVal = "DRU clinical info level1 reference IS invalid";
                    break;
                case "147":
                    RetVal = "DRU clinical info level1 qualifier IS invalid";
                    break;
                case "148":
                    RetVal = "DRU clinical info level2 reference IS invalid";
                    break;
                case "149":
                    RetVal = "DRU clinical info level2 qualifier IS invalid";
                    break;
                case "150":
                    RetVal = "DRU prior authorization reference IS invalid";
                    break;
                case "151":
                    RetVal = "DRU prior authorization qualifier IS invalid";
                    break;
                case "152":
                    RetVal = "DRU free text is invalid";
                    break;
                case "153":
                    RetVal = "OBS measurement dimension is invalid";
                    break;
                case "154":
                    RetVal = "OBS measurement value is invalid";
                    break;
                case "155":
                    RetVal = "OBS measurement qualifier is invalid";
                    break;
                case "156":
                    RetVal = "OBS date time is invalid";
                    break;
                case "157":
                    RetVal = "OBS date time qualifier is invalid";
                    break;
                case "158":
                    RetVal = "OBS free text is invalid";
                    break;
                case "159":
                    RetVal = "UIT reference number is invalid";
                    break;
                case "160":
                    RetVal = "UIT segment count is invalid";
                    break;
                case "161":
                    RetVal = "UIZ dial reference is invalid";
                    break;
                case "162":
                    RetVal = "UIZ dial identifier is invalid";
                    break;
                case "163":
                    RetVal = "UIZ control agency is invalid";
                    break;
                case "164":
                    RetVal = "UIZ responder control ref is invalid";
                    break;
                case "165":
                    RetVal = "UIZ message count is invalid";
                    break;
                // Codes 166 to 198 count excess items by segment tag. Codes 166 to 177 mean too
                // many elements in one segment, 178 to 186 too many segments of a tag, and 187 to
                // 198 too many element repetitions.
                case "166":
                    RetVal = "Too many elements in COO segment";
                    break;
                case "167":
                    RetVal = "Too many elements in DRU segment";
                    break;
                case "168":
                    RetVal = "Too many elements in OBS segment";
                    break;
                case "169":
                    RetVal = "Too many elements in PTT segment";
                    break;
                case "170":
                    RetVal = "Too many elements in PVD segment";
                    break;
                case "171":
                    RetVal = "Too many elements in REQ segment";
                    break;
                case "172":
                    RetVal = "Too many elements in RES segment";
                    break;
                case "173":
                    RetVal = "Too many elements in STS segment";
                    break;
                case "174":
                    RetVal = "Too many elements in UIB segment";
                    break;
                case "175":
                    RetVal = "Too many elements in UIH segment";
                    break;
                case "176":
                    RetVal = "Too many elements in UIT segment";
                    break;
                case "177":
                    RetVal = "Too many elements in UIZ segment";
                    break;
                case "178":
                    RetVal = "Too many COO segments";
                    break;
                case "179":
                    RetVal = "Too many DRU segments";
                    break;
                case "180":
                    RetVal = "Too many OBS segments";
                    break;
                case "181":
                    RetVal = "Too many PTT segments";
                    break;
                case "182":
                    RetVal = "Too many PVD segments";
                    break;
                case "183":
                    RetVal = "Too many REQ segments";
                    break;
                case "184":
                    RetVal = "Too many RES segments";
                    break;
                case "185":
                    RetVal = "Too many STS segments";
                    break;
                case "186":
                    RetVal = "Too many UNA segments";
                    break;
                case "187":
                    RetVal = "Too many COO element repetitions";
                    break;
                case "188":
                    RetVal = "Too many DRU element repetitions";
                    break;
                case "189":
                    RetVal = "Too many OBS element repetitions";
                    break;
                case "190":
                    RetVal = "Too many PTT element repetitions";
                    break;
                case "191":
                    RetVal = "Too many PVD element repetitions";
                    break;
                case "192":
                    RetVal = "Too many REQ element repetitions";
                    break;
                case "193":
                    RetVal = "Too many RES element repetitions";
                    break;
                case "194":
                    RetVal = "Too many STS element repetitions";
                    break;
                case "195":
                    RetVal = "Too many UIB element repetitions";
                    break;
                case "196":
                    RetVal = "Too many UIH element repetitions";
                    break;
                case "197":
                    RetVal = "Too many UIT element repetitions";
                    break;
                case "198":
                    RetVal = "Too many UIZ element repetitions";
                    break;
                // Codes 199 to 207 report a segment count mismatch and required segments that are
                // absent, one code per segment tag.
                case "199":
                    RetVal = "Segment count mismatch in UIT";
                    break;
                case "200":
                    RetVal = "Message missing required REQ segment";
                    break;
                case "201":
                    RetVal = "Message missing required RES segment";
                    break;
                case "202":
                    RetVal = "Message missing required STS segment";
                    break;
                case "203":
                    RetVal = "Message missing required PVD segment";
                    break;
                case "204":
                    RetVal = "Message missing required PTT segment";
                    break;
                case "205":
                    RetVal = "Message missing required COO segment";
                    break;
                case "206":
                    RetVal = "Message missing required DRU segment";
                    break;
                case "207":
                    RetVal = "Message missing required OBS segment";
                    break;
                // Codes 208 to 219 cover inactive parties, a resubmit request, and later field
                // checks on DUE, coverage status and COO data.
                case "208":
                    RetVal = "Sender no longer active";
                    break;
                case "209":
                    RetVal = "Receiver no longer active";
                    break;
                case "210":
                    RetVal = "Unable to process transaction. Please resubmit";
                    break;
                case "211":
                    RetVal = "DUE Reason For Service Code IS invalid";
                    break;
                case "212":
                    RetVal = "DUE Professional Service Code IS invalid";
                    break;
                case "213":
                    RetVal = "DUE Result Of Service Code is invalid";
                    break;
                case "214":
                    RetVal = "DUE Co-Agent ID is invalid";
                    break;
                case "215":
                    RetVal = "DUE Co-Agent ID Qualifier is invalid";
                    break;
                case "216":
                    RetVal = "Drug Coverage Status Code is invalid";
                    break;
                case "217":
                    RetVal = "COO Date/Time/Period Expiration date – of needed history is less than Effective Date(Begin) of needed history";
                    break;
                case "218":
                    RetVal = "COO Patient Identifier is invalid";
                    break;
                case "219":
                    RetVal = "COO Cannot process Medication History due to value of Condition/Response, coded (Patient Consent Indicator";
                    break;
                // Any code outside 000 to 219, and any string not written exactly as three digits,
                // lands here. Adding a code needs a new case, and a repeated case label would not
                // compile.
                default:
                    RetVal = "Unknown error";
                    break;
            }

            return RetVal;
        }

        /// <summary>
        /// Accepts the dashed 8-4-4-4-12 layout of hexadecimal digits in either case, with optional
        /// braces, anchored at both ends so no other text may surround it. The 32-digit undashed
        /// form from ToSSGuid and NewSSGuidD does not match, and ToGuid restores the hyphens first.
        /// RegexOptions.Compiled builds the matcher once, during type initialization, and every
        /// IsGuid call shares it.
        /// </summary>
        private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);
        /// <summary>
        /// Sets output to Guid.Empty first, so the caller receives that value whenever the method
        /// returns false. Null, empty and non-matching candidates all return false without
        /// throwing.
        /// </summary>
        public static bool IsGuid(string candidate, out Guid output)
        {
            bool isValid = false;
            output = Guid.Empty;

            // The null-or-empty test comes first because Regex.IsMatch throws
            // ArgumentNullException on a null input.
            if (!string.IsNullOrEmpty(candidate) && isGuid.IsMatch(candidate))
            {
                output = new Guid(candidate);
                isValid = true;
            }            
            return isValid;
        }

        /// <summary>
        /// Wraps the Guid overload and returns its result unchanged, writing the Guid back out in
        /// the default lowercase dashed form without braces. A match on a braced uppercase
        /// candidate therefore comes back lowercase and unbraced.
        /// </summary>
        public static bool IsGuid(string candidate, out string output)
        {
            Guid tempOut = Guid.Empty;
            bool isValid = IsGuid(candidate, out tempOut);
            // Runs on both outcomes, so output is never null; on failure it holds the text form of
            // Guid.Empty.
            output = tempOut.ToString();

            return isValid;
        }

        /// <summary>
        /// Creates a New CompleRx Compliant GUID without "-"
        /// </summary>
        /// <returns></returns>
        public static string NewSSGuidD()
        {
            // Guid.ToString() with no format gives the 36-character dashed lowercase form.
            // Removing the four hyphens leaves 32 lowercase hexadecimal digits, and each call
            // starts from a new value from Guid.NewGuid.
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        /// <summary>
        /// Formats a string into a CompleRx compliant GUID (#{32}) without "-" 
        /// </summary>
        /// <param name="Value">String Value to Convert</param>
        /// <returns></returns>
        public static string ToSSGuid(Guid Value)
        {
            // Goes through the string overload on the Guid's default dashed lowercase text, so the
            // result is 32 lowercase hexadecimal digits.
            return ToSSGuid(Value.ToString());
        }

        /// <summary>
        /// Formats a string into a CompleRx compliant GUID (#{32}) without "-" 
        /// </summary>
        /// <param name="Value">String Value to Convert</param>
        /// <returns></returns>
        public static string ToSSGuid(string Value)
        {
            // Only hyphens are removed. Braces, case and length are kept, and nothing checks that
            // the input is a GUID, so "{AB-CD}" gives "{ABCD}". Null input throws
            // NullReferenceException.
            return Value.Replace("-", string.Empty);
        }

        /// <summary>
        /// Formats a string into a CompleRx compliant GUID (#{32}) with "-" 
        /// </summary>
        /// <param name="Value">String Value to Convert</param>
        /// <returns></returns>
        public static string ToGuid(string Value)
        {
            // Check if it is already a GUID
            if (Value.LastIndexOf("-") > 0)
            {
                // The test looks only for a hyphen past index 0, and text that has one is returned
                // unchanged. A string whose only hyphen is its first character gives LastIndexOf 0
                // and falls through. A null Value throws at LastIndexOf, outside the try.
                return Value;
            }

            try
            {
                // Braces are removed wherever they appear in the text, not only at the ends,
                // before slicing.
                string Stripped = Value.Replace("{", string.Empty);
                Stripped = Stripped.Replace("}", string.Empty);

                // Slices positions 0-8, 8-12, 12-16, 16-20 and 20-32 and joins them with hyphens:
                // "0123456789abcdef0123456789abcdef" becomes
                // "01234567-89ab-cdef-0123-456789abcdef". Characters past position 32 are dropped,
                // case is kept, and the characters are not checked to be hexadecimal.
                return string.Format("{0}-{1}-{2}-{3}-{4}",
                    Stripped.Substring(0, 8),
                    Stripped.Substring(8, 4),
                    Stripped.Substring(12, 4),
                    Stripped.Substring(16, 4),
                    Stripped.Substring(20, 12));
            }
            catch
            {
                // Reached when the stripped text is shorter than 32 characters and a Substring
                // call throws. The input comes back as it came, braces included.
                return Value;
            }
        }

        public static string GetDoseFormDescription(string DoseForm)
        {
            // Looks up a dose-form code by exact string match and returns its text, or "Not
            // Specified" for anything unlisted, null included. Codes below ten carry a leading
            // zero, so "01" maps to Combination Forms while "1" does not match.
            switch (DoseForm)
            {
                // Cases are ordered by description rather than by code, so search for a code
                // before adding it; a repeated case label would not compile.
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
                // Codes 109, 89 and 145 all return "Not used". That text differs from the "Not
                // Specified" default, so callers can tell a listed but unused code from an unknown
                // one.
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

        public static string GetUnitDescription(string UnitCode)
        {
            // Maps a two-character unit code, compared exactly and case-sensitively, to its name,
            // so "ml" does not match "ML". Unknown codes, null included, return "Not Specified",
            // the same text as code "00", so the result alone cannot tell those apart.
            switch (UnitCode)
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

        public static string HashValue(string Value)
        {
            // Returns the MD5 digest of Value as 32 lowercase hexadecimal characters, or an empty
            // string if anything throws. The digest of any string, even an empty one, is 32
            // characters long, so an empty result marks a failure, such as a null Value making
            // GetBytes throw.
            string HashVal = string.Empty;

            try
            {
                var md5Service = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // Encoding.ASCII replaces each character outside 0-127 with '?', so two strings
                // that differ only in such characters give the same hash.
                var encodedBytes = Encoding.ASCII.GetBytes(Value);
                encodedBytes = md5Service.ComputeHash(encodedBytes);

                for (int i = 0; i < encodedBytes.Length; i++)
                {
                    // "x2" writes each of the 16 digest bytes as two lowercase hex digits,
                    // zero-padded, so a byte of 10 becomes "0a" and the output stays at 32
                    // characters.
                    HashVal += encodedBytes[i].ToString("x2").ToLower();
                }
            }
            catch (Exception)
            {
            }

            return HashVal;
        }

        /// <summary>
        /// Produces a one-way digest, not reversible ciphertext: the password is upper-cased,
        /// trimmed, encoded as UTF-16 little-endian, hashed with SHA-1 and returned as Base64. The
        /// 20-byte digest encodes to 28 characters ending in one '='. Case and surrounding spaces
        /// do not change the result, so "abc " and "ABC" match. A null Password throws
        /// NullReferenceException at ToUpper.
        /// </summary>
        public static string EncryptSurescriptsPassword(string Password)
        {
            // UnicodeEncoding with no arguments is little-endian, and GetBytes adds no byte-order
            // mark, so each character of the password becomes two bytes.
            System.Text.UnicodeEncoding Ue = new UnicodeEncoding();

            // ToUpper follows the current culture, so the same letters can upper-case differently
            // under another culture setting and then give a different digest.
            byte[] PasswordBytes = Ue.GetBytes(Password.ToUpper().Trim());

            System.Security.Cryptography.SHA1 sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();

            byte[] HashPassword = sha.ComputeHash(PasswordBytes);

            return Convert.ToBase64String(HashPassword);
        }
    }
}
