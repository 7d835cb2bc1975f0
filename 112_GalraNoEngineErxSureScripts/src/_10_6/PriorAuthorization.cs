/*
 * Holds a qualifier code and value pair, and translates the qualifier into readable text.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class PriorAuthorization
    {
        private string msQualifier;
        private string msValue;

        /// <summary>
        /// Read-only lookup on the stored qualifier using an exact, case-sensitive match. "DH"
        /// gives "DEA Number", while "dh", an empty string, null or any unlisted code gives
        /// "Unknown". Nothing is cached, so changing Qualifier changes this text on the next read.
        /// Most codes are two characters, but "HPI" is matched as three.
        /// </summary>
        public string QualifierDescription
        {
            get
            {
                switch (msQualifier)
                {
                    case "94": return "Pharmacy or Prescriber File ID";
                    case "0B": return "State License Number";
                    case "1C": return "Medicare Number";
                    case "1D": return "Medicaid Number";
                    case "1E": return "Dentist License Number";
                    case "1G": return "UPIN";
                    case "1J": return "Facility ID Number = ID number assigned by the LTC Facility to the patient";
                    case "1M": return "PPO Number";
                    case "2U": return "Payer Identification Number";
                    case "BO": return "BIN Location Number";
                    case "C1": return "Commercial";
                    case "EA": return "Medical Record Identification Number (EHR) = A unique number assigned to each patient by the provider of service (hospital) to assist in retrieval of medical records";
                    case "EJ": return "Patient Account Number (ID assigned by the CPOE system) = A unique number assigned to each patient by the provider of service to facilitate retrieval of individual case records tracking of claims submitted to a payer and posting of payment";
                    case "D3": return "NCPDP Provider ID Number";
                    case "DH": return "DEA Number";
                    case "G1": return "Prior Authorization";
                    case "HI": return "HIN";
                    case "HPI": return "National Provider ID";
                    case "IP": return "Individual Policy Number";
                    case "NC": return "Secondary Coverage Company Number";
                    case "NF": return "National Association of Insurance Commissioner’s Code";
                    case "PD": return "Promotion Number (Sample RX)";
                    case "SY": return "Social Security Number";
                    case "ZZ": return "Mutually Defined";
                    default: return "Unknown";
                }
            }
        }
        /// <summary>
        /// Value is stored as given, with no check against the qualifier.
        /// </summary>
        public string Value
        {
            get { return msValue;  }
            set { msValue = value; }
        }
        public string Qualifier
        {
            get { return msQualifier;  }
            set { msQualifier = value; }
        }
        /// <summary>
        /// Both fields start empty, so a new instance reports "Unknown" until Qualifier is set.
        /// </summary>
        public PriorAuthorization()
        {
            msQualifier = string.Empty;
            msValue = string.Empty;
        }
    }
}
