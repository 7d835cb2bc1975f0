/*
 * Translates between message enum values and SCRIPT codes. Three dictionaries map enum values to
 * codes, two methods work a code out from an enum, and Find goes the other way, from a code back
 * to an enum value through one of the dictionaries. Some codes are shared by several enum values,
 * so only uniquely coded values come back exactly as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Erx.Data;

namespace GalraNo.Erx
{
    /// <summary>The SCRIPT codes of the message enums, both ways.</summary>
    internal static class Codes
    {
        /// <summary>
        /// Several codes differ from their enum names (StateLicenseNumber, SocialSecurity, FileID
        /// for Proprietary), so codes must come from this table rather than from the enum's name.
        /// </summary>
        internal static readonly Dictionary<enumSureScriptsIDType, string> Ids = new Dictionary<enumSureScriptsIDType, string>
        {
            { enumSureScriptsIDType.NCPDPID, "NCPDPID" }, { enumSureScriptsIDType.SPI, "SPI" },
            { enumSureScriptsIDType.NPI, "NPI" }, { enumSureScriptsIDType.DEANumber, "DEANumber" },
            { enumSureScriptsIDType.StateIssuedLicenseNumber, "StateLicenseNumber" },
            { enumSureScriptsIDType.SocialSecurityNumber, "SocialSecurity" }, { enumSureScriptsIDType.Proprietary, "FileID" }
        };

        /// <summary>
        /// Three contact types share "TE", so Find given "TE" returns whichever of them the
        /// dictionary enumerates first, not necessarily the one that was written.
        /// </summary>
        internal static readonly Dictionary<enumSureScriptsCNType, string> Phones = new Dictionary<enumSureScriptsCNType, string>
        {
            { enumSureScriptsCNType.CallBackPhoneNumber, "TE" }, { enumSureScriptsCNType.Alternate, "TE" },
            { enumSureScriptsCNType.High_Priority_Sureripts, "TE" }, { enumSureScriptsCNType.HomePhone, "HP" },
            { enumSureScriptsCNType.OfficePhone, "WP" }, { enumSureScriptsCNType.PlaceofServiceFaxPhone, "FX" },
            { enumSureScriptsCNType.EmergencyDepartmentPhone, "NP" }
        };

        /// <summary>
        /// Each deny reason has its own code, so Find maps every code here back to exactly one
        /// reason.
        /// </summary>
        internal static readonly Dictionary<enumSureScriptsDenyReason, string> DenyReasons = new Dictionary<enumSureScriptsDenyReason, string>
        {
            { enumSureScriptsDenyReason.PersonUnknown, "AA" }, { enumSureScriptsDenyReason.PersonNeverAPatient, "AB" },
            { enumSureScriptsDenyReason.PersonNoLongerAPatient, "AC" }, { enumSureScriptsDenyReason.RefillRequestedTooSoon, "AD" },
            { enumSureScriptsDenyReason.MedicationNeverPrescribed, "AE" }, { enumSureScriptsDenyReason.PatientMustContactProviderFirst, "AF" },
            { enumSureScriptsDenyReason.RefillNotAppropriate, "AG" }, { enumSureScriptsDenyReason.PatientPickedUpPrescription, "AH" },
            { enumSureScriptsDenyReason.PatientPickedUpPartialFill, "AJ" }, { enumSureScriptsDenyReason.DrugReturnedToStock, "AK" },
            { enumSureScriptsDenyReason.ChangeNotAppropriate, "AL" }, { enumSureScriptsDenyReason.PatientNeedsAppointment, "AM" },
            { enumSureScriptsDenyReason.PrescriberNotAssociated, "AN" }, { enumSureScriptsDenyReason.NoAttemptForPriorAuthorization, "AO" },
            { enumSureScriptsDenyReason.AlreadyRespondedTo, "AP" }
        };

        internal static string MailQualifier(enumERxMailType type)
        {
            // Only NCPDP and Pharmacy give "P"; every other mail type gives "D".
            return type == enumERxMailType.NCPDP || type == enumERxMailType.Pharmacy ? "P" : "D";
        }

        internal static string Refill(enumSureScriptRefillType type)
        {
            // PRN gives "PRN", RpcgAdditionalRefillsAuth gives "A", and any other refill type
            // gives "R".
            return type == enumSureScriptRefillType.PRN ? "PRN" : type == enumSureScriptRefillType.RpcgAdditionalRefillsAuth ? "A" : "R";
        }

        /// <summary>The enum value whose code is given; fallback when none.</summary>
        internal static T Find<T>(Dictionary<T, string> codes, string code, T fallback)
        {
            // Case is ignored, so Find(Phones, "hp", x) returns HomePhone; DefaultIfEmpty makes an
            // unknown or null code return the fallback instead of throwing.
            return codes.Where(c => string.Equals(c.Value, code, StringComparison.OrdinalIgnoreCase))
                        .Select(c => c.Key).DefaultIfEmpty(fallback).First();
        }
    }
}
