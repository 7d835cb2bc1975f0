/*
 * Stateless static helpers that read and build message fields. They cut and trim substrings, pick
 * the first matching identifier or contact number, and tidy phone numbers, provider names and GUID
 * text. They also format and parse dates and turn code strings into readable descriptions. The
 * methods share only read-only constants and one compiled GUID pattern, so they need no call order
 * and keep no state between calls. Several work in pairs: ToSSGuid removes dashes and ToGuid
 * restores them, and ConvertToDate falls back to DefaultDate and reads the Z-suffixed text that
 * ToSSDateTime writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
	/// <summary>
	/// Every member is static and the only fields are constants or read-only, so calls from
	/// different threads share no changing state.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Because this is a const, its value is copied into each calling assembly when that
		/// assembly is compiled; changing it needs those callers rebuilt.
		/// </summary>
		public const string SMS_VERSION = "4.20";

		/// <summary>
		/// These participant identifiers are const, so like the version they are fixed into callers
		/// at compile time.
		/// </summary>
		public const string GALRANO_PARTICIPANT_ID = "ALVELIN";
		public const string SURESCRIPTS_PARTICIPANT_ID = "SSSDIR";
		public const string RXHUB_PARTICIPANT_ID = "RXHUB";
		/// <summary>
		/// Unlike the const fields above, this one is static readonly, so callers read it at run
		/// time and a changed value takes effect without rebuilding them.
		/// </summary>
		public static readonly string RXHUB_MESSAGE_TYPE_ID = "A008110D-5C45-4753-A286-0C88DAD7526A";

		/// <summary>
		/// The pattern is anchored at both ends and needs hex groups of 8, 4, 4, 4 and 12
		/// characters joined by dashes. It also allows an opening and a closing brace, each
		/// optional on its own. A 32-character string with no dashes, such as ToSSGuid output, does
		/// not match, so such text must pass through ToGuid first.
		/// </summary>
		private static Regex isGuid = new Regex(
			"^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$",
			RegexOptions.Compiled);

		/// <summary>
		/// Returns the text between the first colon and the next dot, or the whole value when there
		/// is no colon. For example, "prefix:ABC.DEF" gives "ABC" and "ABC" gives "ABC". A null
		/// value throws inside the try and yields an empty string.
		/// </summary>
		public static string GetIDFromEMail(string Value)
		{
			string[] split = null;
			string EPCSKey = string.Empty;

			try
			{
				// String.Split never returns an empty array for a non-null string, so one of the
				// two branches below always runs.
				split = Value.Split(new char[] { ':' });
				if (split.Length > 1)
				{
					// Only the second colon-separated part is used; any text after a second colon
					// is ignored. If nothing follows the colon, the part is empty and the result
					// is an empty string.
					split = split[1].Split(new char[] { '.' });
					EPCSKey = split[0];
				}
				else
				if (split.Length == 1)
				{
					EPCSKey = split[0];
				}
			}
			catch(Exception)
			{
				// This also covers a null Value, since Split on null throws before any branch
				// runs.
				EPCSKey = string.Empty;
			}

			return EPCSKey;
		}

		/// <summary>
		/// Cuts Length characters starting at Start and trims the result. A window past the end is
		/// clipped, not rejected. For "ABCDE", (1, 2) gives "BC", (3, 5) gives "DE" and (7, 2)
		/// gives an empty string. A Length of zero or less returns the input whole and untrimmed. A
		/// null value or a negative Start throws.
		/// </summary>
		public static string SubString(string value, int Start, int Length)
		{
			// This branch handles a window that runs past the end of the value.
			if (Start + Length > value.Length)
			{
				// When Start equals value.Length, Substring returns an empty string, so this
				// branch and the next one agree at the boundary.
				if (value.Length >= Start)
				{
					return value.Substring(Start, value.Length - Start).Trim();
				}
				else
				{
					return string.Empty;
				}
			}
			else
			if (Length > 0)
			{

				// Here Start + Length is at most value.Length, so Length can never exceed
				// value.Length. The conditional therefore always passes Length, and the call is in
				// effect Substring(Start, Length).
				return value.Substring(Start, value.Length > Length ? Length : value.Length).Trim();
			}
			else
			{
				// This returns the whole value rather than an empty string, and it is not trimmed.
				return value;
			}
		}
		/// <summary>
		/// Returns everything from Start to the end, trimmed. For example, ("AB  CD ", 2) gives
		/// "CD".
		/// </summary>
		public static string SubString(string value, int Start)
		{
			// The guard returns an empty string before the three-argument overload runs. Past it,
			// the computed length is always positive, so the call takes the trimming branch and
			// not the untrimmed Length <= 0 branch.
			return Start >= value.Length ? string.Empty : SubString(value, Start, value.Length - Start);
		}

		/// <summary>
		/// Scans the collection in order and returns the Id of the first entry whose IdType equals
		/// IDType. It returns an empty string when no entry matches or the collection is empty, so
		/// a missing ID cannot be told from an empty one.
		/// </summary>
		public static string GetID(IdentificationCollection IDs, enumSureScriptsIDType IDType)
		{
			string result = string.Empty;

			foreach (Identification id in IDs)
			{
				if (id.IdType == IDType)
				{
					result = id.Id;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Works like GetID: it returns the Number of the first entry whose Type equals CNType, or
		/// an empty string when none matches.
		/// </summary>
		public static string GetContactNumber(ContactNumberCollection CNs, enumSureScriptsCNType CNType)
		{
			string result = string.Empty;

			foreach (ContactNumber cn in CNs)
			{
				if (cn.Type == CNType)
				{
					result = cn.Number;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Null or empty input gives an empty string instead of throwing.
		/// </summary>
		public static string PhoneStrip(string PhoneNumber)
		{
			if (string.IsNullOrEmpty(PhoneNumber))
			{
				return string.Empty;
			}
			else
			{
				// Only parentheses, dashes and spaces are removed; dots, plus signs and letters
				// stay. For example, "(555) 123-4567" becomes "5551234567".
				return PhoneNumber.Replace("(", string.Empty).Replace(")", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
			}
		}

		/// <summary>
		/// Builds the ID by joining the ProviderID without its dashes to three characters of
		/// PracticeID, taken from index 1 through 3. For example, ProviderID "ab-cd" with
		/// PracticeID "X123Y" gives "abcd123". A PracticeID shorter than four characters makes
		/// Substring throw.
		/// </summary>
		public static string CreateRxHubProviderID(string ProviderID, string PracticeID)
		{
			return string.Format("{0}{1}",
					Utility.ToSSGuid(ProviderID), PracticeID.Substring(1, 3));
		}

		/// <summary>
		/// ConvertToDate returns this fixed 1800-01-01 value when the text is a zero placeholder or
		/// matches none of its formats. Callers can compare against it to detect a date that is
		/// missing.
		/// </summary>
		public static DateTime DefaultDate()
		{
			return new DateTime(1800, 1, 1);
		}

		/// <summary>
		/// AUREP gets eight digits with no separators; every other enrollment type gets
		/// dash-separated year, month and day. For example, DefaultDate() gives "18000101" for
		/// AUREP and "1800-01-01" otherwise.
		/// </summary>
		public static string FormatDate(DateTime Date, GalraNo.Contract.Erx.enumEnrollmentType ERxProvider)
		{
			string result = string.Empty;
			if (ERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.AUREP)
			{
				result = string.Format("{0:yyyyMMdd}", Date);
			}
			else
			{
				result = string.Format("{0:yyyy-MM-dd}", Date);
			}

			return result;
		}

		/// <summary>
		/// Returns DefaultDate() for "00000000", "0" or text that has no separator and is not eight
		/// characters long. Text that looks like a date but does not parse throws, because nothing
		/// here catches errors. A null Date throws at Trim.
		/// </summary>
		public static DateTime ConvertToDate(string Date)
		{
			DateTime dt = DefaultDate();

			// These exact placeholder strings are checked before any parsing, so they never reach
			// Convert.ToInt32 with a zero month.
			if (Date != "00000000" && Date != "0")
			{
				// The eight-character compact form is tested first, so eight digits are read as
				// year, month and day rather than handed to Convert.ToDateTime. For example,
				// "18000102" gives 2 January 1800.
				if (Date.Trim().Length == 8 && Date.IndexOf("-") == -1 && Date.IndexOf("/") == -1)
				{
					// The substrings come from the untrimmed Date, so these offsets assume the
					// text has no leading whitespace.
					dt = new DateTime(Convert.ToInt32(Date.Substring(0, 4)),
							Convert.ToInt32(Date.Substring(4, 2)),
							Convert.ToInt32(Date.Substring(6, 2)));
				}
				else if (Date.Contains("Z"))
				{
					// Removing the Z lets this read ToSSDateTime output such as "...T12:30:45.0Z".
					// The result is the written clock time, parsed with the current culture and
					// not converted between time zones.
					dt = Convert.ToDateTime(Date.Replace("Z", string.Empty));
				}
				else if (Date.IndexOf("-") != -1 || Date.IndexOf("/") != -1)
				{
					// Text with dashes or slashes but no Z is parsed with the current culture, so
					// the order of day and month for slash dates depends on the machine's
					// settings.
					dt = Convert.ToDateTime(Date);
				}
			}
			// Text of another length with no separator, such as "180001", falls through all three
			// branches and keeps the default date.
			return dt;

		}

		/// <summary>
		/// Writes a sortable date and time with exactly one fraction digit and a literal Z, which
		/// ConvertToDate reads back through its Z branch.
		/// </summary>
		public static string ToSSDateTime(DateTime Date)
		{
			string result = string.Empty;
			// In a custom format, "F" writes one fraction digit only when it is non-zero, and "f"
			// always writes it. When milliseconds are zero, the literal "0" keeps a ".0" in the
			// output. For example, 12:30:45.000 gives "...T12:30:45.0Z", 12:30:45.250 gives
			// "...T12:30:45.2Z" and 12:30:45.040 gives "...T12:30:45.0Z". The Z
			// is written as a literal character, and the DateTime is formatted as given without
			// any conversion to UTC.
			if (Date.Millisecond == 0)
			{
				result = string.Format("{0:yyyy-MM-ddTHH:mm:ss.0FZ}", Date);
			}
			else
			{
				result = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fZ}", Date);
			}
			return result;
		}

		/// <summary>
		/// Tests whether every bit set in ServiceLevel is also set in Value. For example, level 2
		/// against value 6 gives true, and against 5 gives false. A level whose value is 0 is true
		/// for any Value.
		/// </summary>
		public static bool VerifyServiceLevel(enumServiceLevel ServiceLevel, int Value)
		{
			try
			{
				// The mask keeps only the level's bits, so extra bits in Value do not affect the
				// result.
				return ((int)ServiceLevel & Value) == (int)ServiceLevel;
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Removes one credential suffix from the end of providerName and returns the name
		/// unchanged when none matches. Empty entries in SuffixesToRemove are skipped.
		/// </summary>
		public static string StripProviderCredentials(string providerName, IEnumerable<string> SuffixesToRemove)
		{
			string result = providerName;
			foreach (string strValue in SuffixesToRemove)
			{
				// Skipping empty entries stops an empty suffix from matching any name that ends in
				// a space or a comma and a space.
				if (strValue != string.Empty)
				{
					var strCompare = string.Format(" {0}", strValue);
					var strTest2 = string.Format(", {0}", strValue);

					// The comma form is tested first. With suffix "MD", "NAME, MD" also ends with
					// " MD", and testing that form first would leave "NAME," with its trailing
					// comma.
					if (providerName.EndsWith(strTest2))
					{
						// The first suffix that matches ends the loop, so at most one credential
						// is removed per call, and only at the end. EndsWith is case-sensitive and
						// uses the current culture.
						return providerName.Substring(0, providerName.Length - strTest2.Length);
					}
					else if (providerName.EndsWith(strCompare))
					{
						return providerName.Substring(0, providerName.Length - strCompare.Length);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Maps a three-digit error code string to a readable description. Matching is exact and by
		/// string, so "1" or " 001" does not match "001". Any unmatched value, including null,
		/// falls to the default case.
		/// </summary>
		public static string GetErrorDescription(string ErrorCode)
		{
			string result = string.Empty;

			// A switch on a null string matches no case label and goes to default, so null input
			// returns "Unknown error" rather than throwing.
			switch (ErrorCode)
			{
				case "000":
					result = "SCRIPT Validation Error: See free text for description";
					break;
				case "001":
					result = "Sender ID not on file";
					break;
				case "002":
					result = "Receiver ID not on file";
					break;
				case "003":
					result = "Invalid password for sender";
					break;
				case "004":
					result = "Invalid password for receive";
					break;
				case "005":
					result = "No password on file for sender";
					break;
				case "006":
					result = "No password on file for receiver";
					break;
				case "007":
					result = "Internal processing error has occurred";
					break;
				case "008":
					result = "Request timed out before response could be received";
					break;
				case "009":
					result = "Required segment UIB is missing";
					break;
				case "010":
					result = "Required segment UIH is missing";
					break;
				case "011":
					result = "Required segment UIT is missing";
					break;
				case "012":
					result = "Required segment UIZ is missing";
					break;
				case "013":
					result = "Unknown segment has been encountered";
					break;
				case "014":
					result = "Too many UIB segments";
					break;
				case "015":
					result = "Too many UIH segments";
					break;
				case "016":
					result = "Too many UIT segments";
					break;
				case "017":
					result = "Too many UIZ segments";
					break;
				case "018":
					result = "Password is blank";
					break;
				case "019":
					result = "Too many segments";
					break;
				case "020":
					result = "Unknown data element encountered";
					break;
				case "021":
					result = "Unsupported version in message";
					break;
				case "022":
					result = "Unsupported release in message";
					break;
				case "023":
					result = "Error found in an unused field";
					break;
				case "024":
					result = "Message ending problem";
					break;
				case "025":
					result = "UIB trace number is invalid";
					break;
				case "026":
					result = "UIB initiator reference is invalid";
					break;
				case "027":
					result = "UIB control agency is invalid";
					break;
				case "028":
					result = "UIB sender identification is invalid";
					break;
				case "029":
					result = "UIB date is invalid";
					break;
				case "030":
					result = "UIB time is invalid";
					break;
				case "031":
					result = "UIB time offset is invalid";
					break;
				case "032":
					result = "UIB duplicate flag is invalid. Also being used as \"message is a duplicate\"FOR interim. DERF numeration is pending";
					break;
				case "033":
					result = "UIB test flag is invalid";
					break;
				case "034":
					result = "UIH message type is invalid";
					break;
				case "035":
					result = "UIH function is invalid";
					break;
				case "036":
					result = "UIH association code is invalid";
					break;
				case "037":
					result = "UIH prescription number is invalid";
					break;
				case "038":
					result = "UIH initiator reference is invalid";
					break;
				case "039":
					result = "UIH initiator reference identifier IS invalid";
					break;
				case "040":
					result = "UIH control agency is invalid";
					break;
				case "041":
					result = "UIH responder control reference IS invalid";
					break;
				case "042":
					result = "REQ message function is invalid";
					break;
				case "043":
					result = "REQ reason code is invalid";
					break;
				case "044":
					result = "REQ reference is invalid";
					break;
				case "045":
					result = "REQ old password is invalid";
					break;
				case "046":
					result = "REQ new password is invalid";
					break;
				case "047":
					result = "RES response type is invalid";
					break;
				case "048":
					result = "RES response code is invalid";
					break;
				case "049":
					result = "RES reference is invalid";
					break;
				case "050":
					result = "RES free text is invalid";
					break;
				case "051":
					result = "STS status code is invalid";
					break;
				case "052":
					result = "STS reject code is invalid";
					break;
				case "053":
					result = "STS free text is invalid";
					break;
				case "054":
					result = "PVD provider type is invalid";
					break;
				case "055":
					result = "PVD reference is invalid";
					break;
				case "056":
					result = "PVD reference qualifier is invalid";
					break;
				case "057":
					result = "PVD agency qualifier is invalid";
					break;
				case "058":
					result = "PVD specialty code is invalid";
					break;
				case "059":
					result = "PVD prescriber last name is invalid";
					break;
				case "060":
					result = "PVD prescriber first name is invalid";
					break;
				case "061":
					result = "PVD prescriber middle name is invalid";
					break;
				case "062":
					result = "PVD prescriber name suffix is invalid";
					break;
				case "063":
					result = "PVD prescriber name prefix is invalid";
					break;
				case "064":
					result = "PVD prescriber postal code is invalid";
					break;
				case "065":
					result = "PVD clinic name is invalid";
					break;
				case "066":
					result = "PVD clinic street is invalid";
					break;
				case "067":
					result = "PVD clinic city is invalid";
					break;
				case "068":
					result = "PVD clinic country is invalid";
					break;
				case "069":
					result = "PVD clinic postal code is invalid";
					break;
				case "070":
					result = "PVD clinic place qualifier is invalid";
					break;
				case "071":
					result = "PVD clinic place name is invalid";
					break;
				case "072":
					result = "PVD communication reference IS invalid";
					break;
				case "073":
					result = "PVD communication qualifier is invalid";
					break;
				case "074":
					result = "PVD agent last name is invalid";
					break;
				case "075":
					result = "PVD agent first name is invalid";
					break;
				case "076":
					result = "PVD agent middle name is invalid";
					break;
				case "077":
					result = "PVD agent name suffix is invalid";
					break;
				case "078":
					result = "PVD agent name prefix is invalid";
					break;
				case "079":
					result = "PTT patient relationship is invalid";
					break;
				case "080":
					result = "PTT patient birth date is invalid";
					break;
				case "081":
					result = "PTT patient last name is invalid";
					break;
				case "082":
					result = "PTT patient first name is invalid";
					break;
				case "083":
					result = "PTT patient middle name is invalid";
					break;
				case "084":
					result = "PTT patient name suffix is invalid";
					break;
				case "085":
					result = "PTT patient name prefix is invalid";
					break;
				case "086":
					result = "PTT patient gender is invalid";
					break;
				case "087":
					result = "PTT patient reference is invalid";
					break;
				case "088":
					result = "PTT patient reference qualifier IS invalid";
					break;
				case "089":
					result = "PTT patient street is invalid";
					break;
				case "090":
					result = "PTT patient city is invalid";
					break;
				case "091":
					result = "PTT patient country is invalid";
					break;
				case "092":
					result = "PTT patient postal code is invalid";
					break;
				case "093":
					result = "PTT patient place qualifier is invalid";
					break;
				case "094":
					result = "PTT patient place name is invalid";
					break;
				case "095":
					result = "PTT communication reference is invalid";
					break;
				case "096":
					result = "PTT communication reference qualifier is invalid";
					break;
				case "097":
					result = "COO payer reference is invalid";
					break;
				case "098":
					result = "COO payer reference qualifier is invalid";
					break;
				case "099":
					result = "COO payer name is invalid";
					break;
				case "100":
					result = "COO service type is invalid";
					break;
				case "101":
					result = "COO cardholder reference is invalid";
					break;
				case "102":
					result = "COO cardholder reference qualifier IS invalid";
					break;
				case "103":
					result = "COO cardholder name is invalid";
					break;
				case "104":
					result = "COO group reference is invalid";
					break;
				case "105":
					result = "COO group name is invalid";
					break;
				case "106":
					result = "COO group street is invalid";
					break;
				case "107":
					result = "COO group city is invalid";
					break;
				case "108":
					result = "COO group country is invalid";
					break;
				case "109":
					result = "COO group postal code is invalid";
					break;
				case "110":
					result = "COO group place qualifier is invalid";
					break;
				case "111":
					result = "COO group place name is invalid";
					break;
				case "112":
					result = "COO date time qualifier is invalid";
					break;
				case "113":
					result = "COO date time is invalid";
					break;
				case "114":
					result = "COO date time format qualifier IS invalid";
					break;
				case "115":
					result = "COO insurance type is invalid";
					break;
				case "116":
					result = "COO holder street is invalid";
					break;
				case "117":
					result = "COO holder city is invalid";
					break;
				case "118":
					result = "COO holder country is invalid";
					break;
				case "119":
					result = "COO holder postal code is invalid";
					break;
				case "120":
					result = "COO holder place qualifier is invalid";
					break;
				case "121":
					result = "COO holder place name is invalid";
					break;
				case "122":
					result = "COO holder reference is invalid";
					break;
				case "123":
					result = "COO holder reference qualifier IS invalid";
					break;
				case "124":
					result = "COO response code is invalid";
					break;
				case "125":
					result = "DRU drug disposition code is invalid";
					break;
				case "126":
					result = "DRU drug name is invalid";
					break;
				case "127":
					result = "DRU drug item number is invalid";
					break;
				case "128":
					result = "DRU drug agency is invalid";
					break;
				case "129":
					result = "DRU drug agency qualifier is invalid";
					break;
				case "130":
					result = "DRU drug strength is invalid";
					break;
				case "131":
					result = "DRU drug strength qualifier is invalid";
					break;
				case "132":
					result = "DRU drug reference is invalid";
					break;
				case "133":
					result = "DRU drug reference qualifier is invalid";
					break;
				case "134":
					result = "DRU dosage quantity qualifier is invalid";
					break;
				case "135":
					result = "DRU dosage quantity is invalid";
					break;
				case "136":
					result = "DRU dosage info qualifier is invalid";
					break;
				case "137":
					result = "DRU dosage info is invalid";
					break;
				case "138":
					result = "DRU dosage free text is invalid";
					break;
				case "139":
					result = "DRU date time qualifier is invalid";
					break;
				case "140":
					result = "DRU date time is invalid";
					break;
				case "141":
					result = "DRU date time format qualifier IS invalid";
					break;
				case "142":
					result = "DRU substitution code is invalid";
					break;
				case "143":
					result = "DRU refill quantity qualifier is invalid";
					break;
				case "144":
					result = "DRU refill quantity is invalid";
					break;
				case "145":
					result = "DRU clinical info qualifier is invalid";
					break;
				case "146":
					result = "DRU clinical info level1 reference IS invalid";
					break;
				case "147":
					result = "DRU clinical info level1 qualifier IS invalid";
					break;
				case "148":
					result = "DRU clinical info level2 reference IS invalid";
					break;
				case "149":
					result = "DRU clinical info level2 qualifier IS invalid";
					break;
				case "150":
					result = "DRU prior authorization reference IS invalid";
					break;
				case "151":
					result = "DRU prior authorization qualifier IS invalid";
					break;
				case "152":
					result = "DRU free text is invalid";
					break;
				case "153":
					result = "OBS measurement dimension is invalid";
					break;
				case "154":
					result = "OBS measurement value is invalid";
					break;
				case "155":
					result = "OBS measurement qualifier is invalid";
					break;
				case "156":
					result = "OBS date time is invalid";
					break;
				case "157":
					result = "OBS date time qualifier is invalid";
					break;
				case "158":
					result = "OBS free text is invalid";
					break;
				case "159":
					result = "UIT reference number is invalid";
					break;
				case "160":
					result = "UIT segment count is invalid";
					break;
				case "161":
					result = "UIZ dial reference is invalid";
					break;
				case "162":
					result = "UIZ dial identifier is invalid";
					break;
				case "163":
					result = "UIZ control agency is invalid";
					break;
				case "164":
					result = "UIZ responder control ref is invalid";
					break;
				case "165":
					result = "UIZ message count is invalid";
					break;
				case "166":
					result = "Too many elements in COO segment";
					break;
				case "167":
					result = "Too many elements in DRU segment";
					break;
				case "168":
					result = "Too many elements in OBS segment";
					break;
				case "169":
					result = "Too many elements in PTT segment";
					break;
				case "170":
					result = "Too many elements in PVD segment";
					break;
				case "171":
					result = "Too many elements in REQ segment";
					break;
				case "172":
					result = "Too many elements in RES segment";
					break;
				case "173":
					result = "Too many elements in STS segment";
					break;
				case "174":
					result = "Too many elements in UIB segment";
					break;
				case "175":
					result = "Too many elements in UIH segment";
					break;
				case "176":
					result = "Too many elements in UIT segment";
					break;
				case "177":
					result = "Too many elements in UIZ segment";
					break;
				case "178":
					result = "Too many COO segments";
					break;
				case "179":
					result = "Too many DRU segments";
					break;
				case "180":
					result = "Too many OBS segments";
					break;
				case "181":
					result = "Too many PTT segments";
					break;
				case "182":
					result = "Too many PVD segments";
					break;
				case "183":
					result = "Too many REQ segments";
					break;
				case "184":
					result = "Too many RES segments";
					break;
				case "185":
					result = "Too many STS segments";
					break;
				case "186":
					result = "Too many UNA segments";
					break;
				case "187":
					result = "Too many COO element repetitions";
					break;
				case "188":
					result = "Too many DRU element repetitions";
					break;
				case "189":
					result = "Too many OBS element repetitions";
					break;
				case "190":
					result = "Too many PTT element repetitions";
					break;
				case "191":
					result = "Too many PVD element repetitions";
					break;
				case "192":
					result = "Too many REQ element repetitions";
					break;
				case "193":
					result = "Too many RES element repetitions";
					break;
				case "194":
					result = "Too many STS element repetitions";
					break;
				case "195":
					result = "Too many UIB element repetitions";
					break;
				case "196":
					result = "Too many UIH element repetitions";
					break;
				case "197":
					result = "Too many UIT element repetitions";
					break;
				case "198":
					result = "Too many UIZ element repetitions";
					break;
				case "199":
					result = "Segment count mismatch in UIT";
					break;
				case "200":
					result = "Message missing required REQ segment";
					break;
				case "201":
					result = "Message missing required RES segment";
					break;
				case "202":
					result = "Message missing required STS segment";
					break;
				case "203":
					result = "Message missing required PVD segment";
					break;
				case "204":
					result = "Message missing required PTT segment";
					break;
				case "205":
					result = "Message missing required COO segment";
					break;
				case "206":
					result = "Message missing required DRU segment";
					break;
				case "207":
					result = "Message missing required OBS segment";
					break;
				case "208":
					result = "Sender no longer active";
					break;
				case "209":
					result = "Receiver no longer active";
					break;
				case "210":
					result = "Unable to process transaction. Please resubmit";
					break;
				case "211":
					result = "DUE Reason For Service Code IS invalid";
					break;
				case "212":
					result = "DUE Professional Service Code IS invalid";
					break;
				case "213":
					result = "DUE Result Of Service Code is invalid";
					break;
				case "214":
					result = "DUE Co-Agent ID is invalid";
					break;
				case "215":
					result = "DUE Co-Agent ID Qualifier is invalid";
					break;
				case "216":
					result = "Drug Coverage Status Code is invalid";
					break;
				case "217":
					result = "COO Date/Time/Period Expiration date – of needed history is less than Effective Date(Begin) of needed history";
					break;
				case "218":
					result = "COO Patient Identifier is invalid";
					break;
				case "219":
					result = "COO Cannot process Medication History due to value of Condition/Response, coded (Patient Consent Indicator";
					break;
				// Callers get a fixed text instead of an exception or an empty string for codes
				// outside this table.
				default:
					result = "Unknown error";
					break;
			}

			return result;
		}

		/// <summary>
		/// Returns true and the parsed Guid only when candidate passes the anchored pattern.
		/// Otherwise output stays Guid.Empty and the result is false.
		/// </summary>
		public static bool IsGuid(string candidate, out Guid output )
		{
			bool isValid = false;
			output = Guid.Empty;

			// Null and empty strings are rejected before the regex runs, so IsMatch is never given
			// null.
			if (!string.IsNullOrEmpty(candidate))
			{
				if (isGuid.IsMatch(candidate))
				{
					// The Guid constructor accepts upper- or lower-case hex, so mixed case in the
					// candidate is allowed.
					output = new Guid(candidate);
					isValid = true;
				}
			}

			return isValid;
		}

		/// <summary>
		/// Wraps the Guid overload and writes its result as text in the standard form: lower-case
		/// hex with dashes and no braces. For example, "{ABCDEF01-2345-6789-ABCD-EF0123456789}"
		/// gives "abcdef01-2345-6789-abcd-ef0123456789".
		/// </summary>
		public static bool IsGuid(string candidate, out string output)
		{
			Guid guid = Guid.Empty;
			bool isValid = false;
			isValid = IsGuid(candidate, out guid);
			// This runs even when validation fails, so output is always set; callers must check
			// the return value and not the output text.
			output = guid.ToString();
			return isValid;
		}



		/// <summary>
		/// Gives 32 lower-case hex characters with no dashes, the same shape ToSSGuid produces.
		/// </summary>
		public static string NewSSGuidD()
		{
			return Guid.NewGuid().ToString().Replace("-", string.Empty);
		}

		/// <summary>
		/// Guid.ToString() gives the dashed lower-case form, so the result is 32 lower-case hex
		/// characters.
		/// </summary>
		public static string ToSSGuid(Guid Value)
		{
			return ToSSGuid(Value.ToString());
		}

		/// <summary>
		/// Only dashes are removed; braces and letter case stay as given, and a null Value throws.
		/// </summary>
		public static string ToSSGuid(string Value)
		{
			return Value.Replace("-", string.Empty);
		}

		/// <summary>
		/// Reverses ToSSGuid by inserting dashes into a 32-character hex string. For example,
		/// "0123456789abcdef0123456789abcdef" becomes "01234567-89ab-cdef-0123-456789abcdef".
		/// </summary>
		public static string ToGuid(string Value)
		{
			// Any dash after the first character means the text is taken as already formatted and
			// returned as is. A single dash at index 0 gives 0, which fails the test, so such text
			// still goes on to the reformatting below. A null Value throws here, outside the try.
			if (Value.LastIndexOf("-") > 0)
			{
				return Value;
			}

			try
			{
				// Braces are removed before cutting, so "{...}" around a 32-character value still
				// formats correctly.
				string temp = Value.Replace("{", string.Empty).Replace("}", string.Empty);

				// The five pieces are 8, 4, 4, 4 and 12 characters, from offsets 0, 8, 12, 16 and
				// 20. Characters after the 32nd are dropped, and shorter text makes Substring
				// throw.
				return temp.Substring(0, 8) + "-" + temp.Substring(8, 4) + "-" + temp.Substring(12, 4) + "-" + temp.Substring(16, 4) + "-" + temp.Substring(20, 12);
			}
			catch
			{
				// A value too short to cut comes back exactly as passed in, braces included.
				return Value;
			}
		}


		/// <summary>
		/// Maps a dose-form code string to its description, returning "Not Specified" for any code
		/// not listed.
		/// </summary>
		public static string GetDoseFormDescription(string DoseForm)
		{
			// Matching is by exact string, so the zero-padded codes such as "01" through "07" do
			// not match "1" through "7".
			switch (DoseForm)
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
				// Several codes, here and at "89" and "145", return "Not used" rather than "Not
				// Specified", so callers can tell a listed code that is not used apart from an
				// unknown one.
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
				// Null and unlisted codes both end here.
				default:
					return "Not Specified";
			}
		}

		/// <summary>
		/// Maps a two-character unit code to its description. Matching is exact and case-sensitive,
		/// so "ml" does not match "ML".
		/// </summary>
		public static string GetUnitDescription(string UnitCode)
		{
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
				// The explicit "00" code and any unknown code both return "Not Specified", so the
				// result alone cannot tell them apart.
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
		/// Returns the MD5 digest of Value as 32 lower-case hex characters, or an empty string if
		/// hashing throws, for example on a null Value.
		/// </summary>
		public static string HashValue(string Value)
		{
			string result = string.Empty;

			try
			{
				MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();

				// ASCII encoding replaces each non-ASCII character with '?', so strings that
				// differ only in such characters hash to the same value.
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Value);

				bytes = MD5Provider.ComputeHash(bytes);
				for (int i = 0; i < bytes.Length; i++)
				{
					// The "x2" format already writes two lower-case hex digits per byte, each
					// zero-padded. A byte of 10, for example, becomes "0a", so each of the 16
					// digest bytes adds exactly two characters.
					result += bytes[i].ToString("x2").ToLower();
				}
			}
			catch (Exception)
			{
			}

			return result;
		}
	}
}
