/*
 * Pairs a contact value with its kind, and TypeStr maps that kind to a two-letter code. The
 * parameterless constructor gives an empty number of kind eUNKNOWN.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public class ContactNumber
    {
        public ContactNumber()
        {
            Number = string.Empty;
            Type = enumSureScriptsCNType.eUNKNOWN;
        }
        /// <summary>
        /// Stores both arguments as given, with no checks, so a null number stays null.
        /// </summary>
        public ContactNumber(string PhoneNumber, enumSureScriptsCNType type)
        {
            Number = PhoneNumber;
            Type = type;
        }
        public string Number { get; set; }
        public enumSureScriptsCNType Type { get; set; }
        /// <summary>
        /// Read-only and recomputed from Type on every read; nothing is cached.
        /// </summary>
        public string TypeStr
        {
            get
            {
                string Str = string.Empty;
                switch (Type)
                {
                    case enumSureScriptsCNType.eCELL:
                        Str = "CP";
                        break;
                    case enumSureScriptsCNType.ePAGER:
                        Str = "BN";
                        break;
                    case enumSureScriptsCNType.eEMAIL:
                        Str = "EM";
                        break;
                    case enumSureScriptsCNType.eFAX:
                        Str = "FX";
                        break;
                    case enumSureScriptsCNType.eHOME_PHONE:
                        Str = "HP";
                        break;
                    case enumSureScriptsCNType.eNIGHT_PHONE:
                        Str = "NP";
                        break;
                    case enumSureScriptsCNType.eTELEPHONE:
                        Str = "TE";
                        break;
                    case enumSureScriptsCNType.eWORK_PHONE:
                        Str = "WP";
                        break;
                    // ePRIMARY_CONTACT yields the same code as eTELEPHONE, so the code alone
                    // cannot tell the two apart.
                    case enumSureScriptsCNType.ePRIMARY_CONTACT:
                        Str = "TE";
                        break;
                    // eUNKNOWN (the constructor default) and any unlisted value give "??".
                    default:
                        Str = "??";
                        break;
                }
                return Str;
            }
        }
    }
}
