/*
 * Builds one e-prescribing XML message as text with an XmlTextWriter. The root attributes, header
 * fields and many element details depend on the message type and provider given to the
 * constructor. A caller constructs the writer, calls StartScript to open the document and root
 * element, and WriteHeader for routing and security data. It then calls StartBody to open Body and
 * the message-type element, then any of the component writers, then EndBody. EndScript closes the
 * root and copies the text into XMLString, and Dispose closes the writer. All writers share the
 * one Writer, so elements nest in call order and each opened element must be closed in reverse
 * order; many methods catch exceptions and report them only as a false return or not at all.
 */
using GalraNo.Contract.Erx;
using System;
using System.Text;
using System.Xml;
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Holds one message in progress: the writer pair created by StartScript plus per-instance
    /// settings fixed at construction from the message type and provider. It implements IDisposable
    /// so the writer and its string sink can be closed when the caller is done.
    /// </summary>
    internal sealed class XMLWriterBase : IDisposable
    {
        #region protected members
        /// <summary>
        /// XML writer over sw. It is null until StartScript runs, and almost every write method
        /// uses it, so StartScript must be called first.
        /// </summary>
        XmlTextWriter Writer;
        /// <summary>
        /// Text sink under Writer, created in StartScript over a fresh StringBuilder. EndScript
        /// reads the finished document text from it.
        /// </summary>
        StringWriterWithEncoding sw;
        /// <summary>
        /// Empty after construction. EndScript fills it with the document text once the root
        /// element has been closed.
        /// </summary>
        internal string XMLString { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Shortcut for the Surescripts provider that chains to the two-argument constructor, so
        /// the same setup runs.
        /// </summary>
        public XMLWriterBase(enumSureScriptsMessageType Type)
            : this(Type, enumEnrollmentType.Surescripts)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Default namespace written on the root for Surescripts and MibeTro. Directory messages
        /// also use it as the first half of xsi:schemaLocation. SetMessageParameters sets it.
        /// </summary>
        private string SSNameSpace = string.Empty;
        /// <summary>
        /// Name of the root element opened by StartScript, set by SetMessageParameters.
        /// </summary>
        private string SSMessageNode = string.Empty;
        private string msDefaultStatus = string.Empty;
        /// <summary>
        /// Provider chosen at construction. It decides the root attributes, the header To/From
        /// format, the security block, whether IDs are split into pieces, the date formatting and
        /// the Consent text.
        /// </summary>
        private enumEnrollmentType meERxProvider = enumEnrollmentType.Surescripts;
        /// <summary>
        /// Qualifier attribute put on the header To element, for RxHub only: ZZZ for directory,
        /// provider-update, history and eligibility-request types, and P for every other type.
        /// </summary>
        private string sToQualifier = string.Empty;
        /// <summary>
        /// Qualifier attribute put on the header From element, for RxHub only: ZZZ for the same
        /// types as sToQualifier, and D otherwise.
        /// </summary>
        private string sFromQualifier = string.Empty;
        /// <summary>
        /// Default namespace written on the root instead of SSNameSpace when the provider is RxHub.
        /// </summary>
        private string sRxHubNamespace = string.Empty;
        /// <summary>
        /// Message type fixed at construction. Writers branch on it for root attributes, the
        /// identification layout, prescriber fields, the address qualifier, transaction support and
        /// the taxonomy code.
        /// </summary>
        private enumSureScriptsMessageType eType = enumSureScriptsMessageType.Unknown;
        #region constructor/destructor
        /// <summary>
        /// The provider is stored before SetMessageParameters is called because that method reads
        /// meERxProvider to choose the root name for directory messages. Calling it first would
        /// leave the root name unset in that branch.
        /// </summary>
        public XMLWriterBase(enumSureScriptsMessageType Type, enumEnrollmentType ERxProvider)
        {
            meERxProvider = ERxProvider;
            XMLString = string.Empty;
            eType = Type;
            SetMessageParameters(Type);
        }
        #endregion
        #region script/envelope methods
        /// <summary>
        /// Starts a new document: it creates the string sink and writer, writes the XML declaration
        /// and opens the root element named by SSMessageNode. It then adds the attributes for this
        /// provider and message type. It returns true once the root is open, and false if any step
        /// throws.
        /// </summary>
        internal bool StartScript()
        {
            StringBuilder oStringBuilder = null;
            try
            {
                // Each call builds a new builder, sink and writer, so text from an earlier
                // document does not appear in the new one.
                oStringBuilder = new StringBuilder();
                sw = new StringWriterWithEncoding(oStringBuilder);
                Writer = new XmlTextWriter(sw);
                // With true, the declaration carries standalone="yes".
                Writer.WriteStartDocument(true);//write xml tag
                // The root stays open until EndScript; the header and body are written inside it.
                Writer.WriteStartElement(SSMessageNode);//write Message
                // The MibeTro provider gets the same root attributes as Surescripts. Any other
                // provider that is not RxHub gets a bare root element with no namespace.
                if (meERxProvider == enumEnrollmentType.Surescripts ||
                   meERxProvider == enumEnrollmentType.MibeTro)
                {
                    // The default namespace is written first, then the attributes for the message
                    // type.
                    Writer.WriteAttributeString("xmlns", null, SSNameSpace);
                    // Message types fall into three groups. The first group gets only xmlns. The
                    // transactional group also gets version and release attributes. The directory
                    // group also gets the xsi namespace, version, release and schemaLocation.
                    // Types not listed, such as ProviderUpdate or Unknown, reach default and keep
                    // only xmlns.
                    switch (eType)
                    {
                        case enumSureScriptsMessageType.RefillRequest:
                        case enumSureScriptsMessageType.RxChangeRequest:
                        case enumSureScriptsMessageType.RxChangeResponse:
                        case enumSureScriptsMessageType.RxHistoryRequest:
                        case enumSureScriptsMessageType.RxHistoryResponse:
                        case enumSureScriptsMessageType.EligibilityRequest:
                        case enumSureScriptsMessageType.EligibilityResponse:
                        case enumSureScriptsMessageType.CancelRx:
                        case enumSureScriptsMessageType.CancelRxResponse:
                        case enumSureScriptsMessageType.RxFill:
                            break;
                        case enumSureScriptsMessageType.NewRx:
                        case enumSureScriptsMessageType.RefillResponse:
                        case enumSureScriptsMessageType.Error:
                        case enumSureScriptsMessageType.Status:
                        case enumSureScriptsMessageType.Verify:
                            // Version and release values used for NewRx, RefillResponse, Error,
                            // Status and Verify.
                            Writer.WriteAttributeString("version", null, "008");
                            Writer.WriteAttributeString("release", null, "01E");
                            break;
                        case enumSureScriptsMessageType.AddPrescriber:
                        case enumSureScriptsMessageType.AddPrescriberLocation:
                        case enumSureScriptsMessageType.UpdatePrescriber:
                        case enumSureScriptsMessageType.UpdatePrescriberLocation:
                        case enumSureScriptsMessageType.GetPrescriber:
                        case enumSureScriptsMessageType.GetPrescriberResponse:
                        case enumSureScriptsMessageType.GetPharmacy:
                        case enumSureScriptsMessageType.GetPharmacyResponse:
                        case enumSureScriptsMessageType.GetProvider:
                        case enumSureScriptsMessageType.GetProviderResponse:
                        case enumSureScriptsMessageType.DirectoryDownload:
                        case enumSureScriptsMessageType.DirectoryDownloadResponse:
                        case enumSureScriptsMessageType.DirectoryDownloadFullPharmacy:
                        case enumSureScriptsMessageType.DirectoryDownloadNightlyPharmacy:
                        case enumSureScriptsMessageType.AddPrescriberResponse:
                        case enumSureScriptsMessageType.AddPrescriberLocationResponse:
                        case enumSureScriptsMessageType.UpdatePrescriberResponse:
                        case enumSureScriptsMessageType.UpdatePrescriberLocationResponse:
                        case enumSureScriptsMessageType.DirectoryDownloadFullPrescriber:
                        case enumSureScriptsMessageType.DirectoryDownloadNightlyPrescriber:
                            // Declares the xsi prefix so the xsi:schemaLocation attribute written
                            // below has a bound prefix.
                            Writer.WriteAttributeString("xmlns:xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                            Writer.WriteAttributeString("version", null, "004");
                            Writer.WriteAttributeString("release", null, "004");
                            // The value is the namespace and the schema file name joined by one
                            // space, which is the namespace/location pair form that XML Schema
                            // expects.
                            Writer.WriteAttributeString("xsi:schemaLocation", null, string.Format("{0} {1}", SSNameSpace, "SS_Directories_4_4_External.xsd"));
                            break;
                        default:
                            break;
                    }
                }
                else if (meERxProvider == enumEnrollmentType.RxHub)
                {
                    // The RxHub root takes its namespace from SetMessageParameters: the PRVBRD one
                    // for directory and provider-update types, and the SCRIPT one otherwise.
                    Writer.WriteAttributeString("xmlns", null, sRxHubNamespace);
                    // ProviderUpdate gets version 001 and a standard attribute of PRVBRD. Every
                    // other RxHub type gets version 008, and release is 001 in both cases.
                    if (eType == enumSureScriptsMessageType.ProviderUpdate)
                    {
                        Writer.WriteAttributeString("version", null, "001");
                    }
                    else
                    {
                        Writer.WriteAttributeString("version", null, "008");
                    }
                    Writer.WriteAttributeString("release", null, "001");
                    if (eType == enumSureScriptsMessageType.ProviderUpdate)
                    {
                        Writer.WriteAttributeString("standard", null, "PRVBRD");
                    }
                }
                // True means only that the root element is open; which attribute branch ran is not
                // reported.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes the innermost open element, which after EndBody is the root from StartScript, and
        /// then stores the sink's text in XMLString. It returns false if the writer throws, for
        /// example when StartScript never ran and Writer is null. XMLString then keeps its previous
        /// value.
        /// </summary>
        internal bool EndScript()
        {
            bool returnvalue = false;
            try
            {
                Writer.WriteEndElement();
                XMLString = sw.ToString();
                returnvalue = true;
            }
            catch (Exception)
            {
            }
            return returnvalue;
        }
        /// <summary>
        /// Writes the Header element: To, From, MessageID, RelatesToMessageID and SentTime, then a
        /// provider-specific security and version block, then TestMessage. It changes the passed
        /// RoutingInfo: it may fill SentTime and SMSVersion and load AppVersion defaults. It
        /// returns false when Writer is null or when any step throws.
        /// </summary>
        internal bool WriteHeader(RoutingInfo Header, bool WriteSureScriptsVersionTags)
        {
            string sToValue;
            string sFromValue;
            string sTestMessageValue;
            try
            {
                // A SentTime equal to Utility.DefaultDate counts as unset and is replaced by the
                // local current time, so the SentTime test further down then passes.
                if (Header.SentTime.Equals(Utility.DefaultDate()))
                {
                    Header.SentTime = DateTime.Now;
                }
                #region prerequisite prep
                sToValue = string.Empty;
                sFromValue = string.Empty;
                sTestMessageValue = string.Empty;
                // The To, From and TestMessage texts are computed before anything is written.
                // Providers other than Surescripts and RxHub leave all three empty.
                switch (meERxProvider)
                {
                    case enumEnrollmentType.Surescripts:
                        // For Surescripts, each address is built as mailto: followed by the ID, a
                        // dot, the mail type and the fixed domain from the format string. A value
                        // that already contains mailto is first reduced to its ID with
                        // Utility.GetIDFromEMail, so it is not wrapped a second time.
                        sToValue = string.Format("mailto:{0}.{1}@surescripts.com",
                            Header.To.Contains("mailto") ? Utility.GetIDFromEMail(Header.To) : Header.To,
                            Header.ToMailType);
                        sFromValue = string.Format("mailto:{0}.{1}@surescripts.com",
                            Header.From.Contains("mailto") ? Utility.GetIDFromEMail(Header.From) : Header.From,
                            Header.FromMainType);
                        sTestMessageValue = string.Empty;
                        break;
                    case enumEnrollmentType.RxHub:
                        // For RxHub, To is sent as given, From goes through Utility.ToSSGuid, and
                        // TestMessage becomes 1 or 0 from TestMessageInd.
                        sToValue = Header.To;
                        sFromValue = Utility.ToSSGuid(Header.From);
                        if (Header.TestMessageInd)
                        {
                            sTestMessageValue = "1";
                        }
                        else
                        {
                            sTestMessageValue = "0";
                        }
                        break;
                    default:
                        break;
                }
                #endregion
                if (Writer != null)
                {
                    Writer.WriteStartElement("Header");
                    // To and From are written only when the raw header values are non-empty. For
                    // providers without a case above, the written text is then empty.
                    if (!string.IsNullOrEmpty(Header.To))
                    {
                        Writer.WriteStartElement("To");
                        if (meERxProvider == enumEnrollmentType.RxHub)
                        {
                            // Only RxHub adds a Qualifier attribute to To and From, using the
                            // values SetMessageParameters chose for this message type.
                            Writer.WriteAttributeString("Qualifier", sToQualifier);
                        }
                        Writer.WriteString(sToValue);
                        Writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(Header.From))
                    {
                        Writer.WriteStartElement("From");
                        if (meERxProvider == enumEnrollmentType.RxHub)
                        {
                            Writer.WriteAttributeString("Qualifier", sFromQualifier);
                        }
                        Writer.WriteString(sFromValue);
                        Writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(Header.MessageId))
                    {
                        // MessageID goes through Utility.ToSSGuid and is then trimmed, while
                        // RelatesToMessageID below is only trimmed.
                        Writer.WriteElementString("MessageID", Utility.ToSSGuid(Header.MessageId).Trim());
                    }
                    if (!string.IsNullOrEmpty(Header.RelatesToMessageId))
                    {
                        Writer.WriteElementString("RelatesToMessageID", Header.RelatesToMessageId.Trim());
                    }
                    if (Header.SentTime > Utility.DefaultDate())
                    {
                        // SentTime is converted to UTC before formatting. The Created value in the
                        // Surescripts security block formats the unconverted time.
                        Writer.WriteElementString("SentTime", Utility.ToSSDateTime(Header.SentTime.ToUniversalTime()));
                    }
                    // Security, version tags and the digital signature are written only for
                    // Surescripts. RxHub gets its own security block, and MibeTro or any other
                    // provider gets neither.
                    if (meERxProvider == enumEnrollmentType.Surescripts)
                    {
                        if (Header.AuthenticateInd)
                        {
                            // The UsernameToken holds LoginId, the password after
                            // Utility.EncryptSurescriptsPassword, a Nonce and the Created time,
                            // nested as Security/UsernameToken.
                            Writer.WriteStartElement("Security");
                            Writer.WriteStartElement("UsernameToken");
                            Writer.WriteElementString("Username", Header.LoginId);
                            Writer.WriteStartElement("Password");
                            Writer.WriteString(Utility.EncryptSurescriptsPassword(Header.Password));
                            Writer.WriteEndElement();
                            Writer.WriteElementString("Nonce", "3608");
                            Writer.WriteElementString("Created", Utility.ToSSDateTime(Header.SentTime));
                            Writer.WriteEndElement();
                            Writer.WriteEndElement();
                        }
                        // When requested, SMSVersion defaults to 8.1E if unset, and an AppVersion
                        // whose VendorName is empty is filled by LoadInitialValues before its
                        // three fields are written. Both defaults are stored back into Header.
                        if (WriteSureScriptsVersionTags)
                        {
                            if (string.IsNullOrEmpty(Header.SMSVersion))
                            {
                                Header.SMSVersion = "8.1E";
                            }
                            Writer.WriteElementString("SMSVersion", Header.SMSVersion);
                            //write AppVersion
                            if (string.IsNullOrEmpty(Header.AppVersion.VendorName))
                            {
                                Header.AppVersion.LoadInitialValues();
                            }
                            Writer.WriteStartElement("AppVersion");
                            Writer.WriteElementString("VendorName", Header.AppVersion.VendorName);
                            Writer.WriteElementString("AppName", Header.AppVersion.AppName);
                            Writer.WriteElementString("ApplicationVersion", Header.AppVersion.ApplicationVersion);
                            Writer.WriteEndElement();
                        }
                        // The signature block is written only when SignatureValue is present.
                        // DigestValue and X509Data are then written even if they are empty.
                        if (!string.IsNullOrEmpty(Header.DigitalSignature.SignatureValue))
                        {
                            Writer.WriteStartElement("DigitalSignature");
                            Writer.WriteAttributeString("version", "1.0");
                            Writer.WriteElementString("DigestValue", Header.DigitalSignature.DigestValue);
                            Writer.WriteElementString("SignatureValue", Header.DigitalSignature.SignatureValue);
                            Writer.WriteElementString("X509Data", Header.DigitalSignature.X509Data);
                            Writer.WriteEndElement();
                        }
                    }
                    else if (meERxProvider == enumEnrollmentType.RxHub)
                    {
                        // RxHub's security block carries sender and receiver identifications
                        // instead of a password token; its return value is not used here.
                        WriteRxHubSecurity(Header);
                    }
                    // RxHub always gets TestMessage with 1 or 0. Other providers get it only when
                    // TestMessageInd is set, and then with empty text, because sTestMessageValue
                    // was left empty for them.
                    if (meERxProvider == enumEnrollmentType.RxHub || Header.TestMessageInd)
                    {
                        Writer.WriteElementString("TestMessage", sTestMessageValue);
                    }
                    // Closes Header, leaving the root open for the body.
                    Writer.WriteEndElement();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Opens Body and, inside it, an element named after the enum member, for example NewRx for
        /// that value. Both stay open for the body writers until EndBody. Exceptions are swallowed
        /// and nothing is returned.
        /// </summary>
        internal void StartBody(enumSureScriptsMessageType eMessageType)
        {
            try
            {
                Writer.WriteStartElement("Body");
                Writer.WriteStartElement(eMessageType.ToString());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The first end call closes the message-type element opened by StartBody and the second
        /// closes Body, leaving only the root for EndScript. With no try block, a writer exception
        /// reaches the caller.
        /// </summary>
        internal bool EndBody()
        {
            Writer.WriteEndElement();//body
            Writer.WriteEndElement();//record/Message
            return true;
        }
        #endregion
        #region write refill/rx methods
        /// <summary>
        /// Writes PrescriberOrderNumber after Utility.ToSSGuid unless the number equals
        /// string.Empty. It returns true unless the writer throws.
        /// </summary>
        internal bool WriteRxOrderNumber(string csOrderNumber)
        {
            bool lbReturn = false;
            try
            {
                if (csOrderNumber != string.Empty)
                {
                    Writer.WriteElementString("PrescriberOrderNumber", Utility.ToSSGuid(csOrderNumber));
                }
                lbReturn = true;
            }
            catch (Exception)
            {
                lbReturn = false;
            }
            return lbReturn;
        }

        /// <summary>
        /// Writes DeliveredID when the value is not string.Empty. Exceptions are ignored and
        /// nothing is returned.
        /// </summary>
        internal void WriteDeliveredID(string DeliveredID)
        {
            try
            {
                if (DeliveredID != string.Empty)
                {
                    Writer.WriteElementString("DeliveredID", DeliveredID);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as WriteDeliveredID, with the element named exactly like the identifier.
        /// </summary>
        internal void WriteAcknowledementID(string AcknowledementID)
        {
            try
            {
                if (AcknowledementID != string.Empty)
                {
                    Writer.WriteElementString("AcknowledementID", AcknowledementID);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes RxReferenceNumber unchanged when it is not string.Empty. It returns false only if
        /// the writer throws.
        /// </summary>
        internal bool WriteRxRefNumber(string csReferenceID)
        {
            bool lbReturn = false;
            try
            {
                if (csReferenceID != string.Empty)
                {
                    Writer.WriteElementString("RxReferenceNumber", csReferenceID);
                }
                lbReturn = true;
            }
            catch (Exception)
            {
                lbReturn = false;
            }
            return lbReturn;
        }
        #endregion
        #region write body component methods
        /// <summary>
        /// Writes Pharmacy with its children in a fixed order: Identification, StoreName,
        /// Pharmacist, PharmacistAgent, Address, Email and phone numbers. Each child writer skips
        /// parts with no data, and their results are not checked. A null writer or pharmacy is
        /// raised as an exception inside the try and reported as false.
        /// </summary>
        internal bool WritePharmacy(Pharmacy Pharmacy)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreatePharmacy: 'XmlTextWriter is null'");
                }
                if (Pharmacy == null)
                {
                    throw new Exception("CreatePharmacy: 'Pharmacy is null'");
                }
                Writer.WriteStartElement("Pharmacy");
                WriteIdentification(Pharmacy.PharmacyIDs, "Identification");
                if (!string.IsNullOrEmpty(Pharmacy.StoreName))
                {
                    // StoreName is limited with Utility.SubString(…, 0, 35).
                    Writer.WriteElementString("StoreName", Utility.SubString(Pharmacy.StoreName, 0, 35));
                }
                WriteName(Pharmacy.Pharmacist, "Pharmacist");
                WriteName(Pharmacy.PharmacistAgent, "PharmacistAgent");
                WriteAddress(Pharmacy.Address);
                WriteEmail(Pharmacy.EmailAddress);
                WriteContactNumbers(Pharmacy.ContactNumbers);
                Writer.WriteEndElement();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Overload without directory information; it passes null for DI.
        /// </summary>
        internal bool WritePrescriber(Prescriber prescriber, DataAccess.Erx.SureScriptsSettings settings)
        {
            return WritePrescriber(prescriber, settings, null);
        }
        /// <summary>
        /// Writes one Prescriber element. Child order is DirectoryInformation (only when DI is
        /// given), Identification, ClinicName, Name, Specialty, PrescriberAgent, Address, Email,
        /// PhoneNumbers and, for ProviderUpdate, TransactionSupport. A null prescriber throws
        /// inside the try and yields false.
        /// </summary>
        internal bool WritePrescriber(Prescriber prescriber, DataAccess.Erx.SureScriptsSettings settings, DirectoryInformation DI)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WritePrescriber: 'XmlTextWriter is null'");
                }
                Writer.WriteStartElement("Prescriber");
                if (DI != null)
                {
                    WriteDirectoryInformation(DI);
                }
                WriteIdentification(prescriber.PrescriberIDs);
                // ClinicName is left out only for UpdatePrescriberLocation.
                if (eType != enumSureScriptsMessageType.UpdatePrescriberLocation)
                {
                    WriteClinicName(prescriber.ClinicName);
                }
                // RxHistoryRequest writes the name as stored. Other types go through
                // WriteProviderName, which removes the configured provider suffixes from the last
                // name first.
                if (eType == enumSureScriptsMessageType.RxHistoryRequest)
                {
                    WriteName(prescriber.Name);
                }
                else
                {
                    WriteProviderName(prescriber.Name, settings);
                }
                WriteSpecialty(prescriber);
                WriteName(prescriber.AgentName, "PrescriberAgent");
                WriteAddress(prescriber.Address);
                WriteEmail(prescriber.EmailAddress);
                WriteContactNumbers(prescriber.ContactNumbers);
                if (eType == enumSureScriptsMessageType.ProviderUpdate)
                {
                    WriteTransactionSupport(prescriber.ServiceLevel);
                }
                Writer.WriteEndElement();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same layout as WritePrescriber but under Supervisor, without directory information and
        /// with ClinicName always attempted. A null prescriber or a last name equal to string.Empty
        /// writes nothing and still returns true, so callers can call it without checking first.
        /// </summary>
        internal bool WriteSupervisor(Prescriber prescriber, DataAccess.Erx.SureScriptsSettings settings)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteSupervisor: 'XmlTextWriter is null'");
                }
                if (prescriber == null)
                {
                    return true;
                }
                if (prescriber.Name.LastName == string.Empty)
                {
                    return true;
                }
                Writer.WriteStartElement("Supervisor");
                WriteIdentification(prescriber.PrescriberIDs);
                WriteClinicName(prescriber.ClinicName);
                WriteProviderName(prescriber.Name, settings);
                WriteSpecialty(prescriber);
                WriteName(prescriber.AgentName, "PrescriberAgent");
                WriteAddress(prescriber.Address);
                WriteEmail(prescriber.EmailAddress);
                WriteContactNumbers(prescriber.ContactNumbers);
                if (eType == enumSureScriptsMessageType.ProviderUpdate)
                {
                    WriteTransactionSupport(prescriber.ServiceLevel);
                }
                Writer.WriteEndElement();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes Patient with relationship, identification, name, gender, date of birth, address,
        /// email and phones, in that order. SubscriberEligibility comes last, and only when the
        /// flag is set. A null writer or patient gives false.
        /// </summary>
        internal bool WritePatient(erxPatient Patient, bool WriteSubscriberEligibility)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreatePatient: 'XmlTextWriter is null'");
                }
                if (Patient == null)
                {
                    throw new Exception("CreatePatient: 'Patient is null'");
                }
                Writer.WriteStartElement("Patient");
                WritePatientRelationship(Patient.PatientRelationship);
                WriteIdentification(Patient.PatientIds);
                WriteName(Patient.Name);
                WriteGender(Patient.Gender);
                WriteDateOfBirth(Patient.DateOfBirth);
                WriteAddress(Patient.Address);
                WriteEmail(Patient.EMailAddress);
                WriteContactNumbers(Patient.ContactNumbers);
                if (WriteSubscriberEligibility)
                {
                    // The this prefix is needed because the bool parameter has the same name as
                    // the method being called.
                    this.WriteSubscriberEligibility(Patient.SubscriberEligibility);
                }
                Writer.WriteEndElement();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the relationship as the enum's integer value, so a member whose value is 1 is
        /// written as 1. None writes nothing.
        /// </summary>
        private void WritePatientRelationship(erxPatient.enumPatientRelationship Relationship)
        {
            if (Relationship != erxPatient.enumPatientRelationship.None)
            {
                Writer.WriteElementString("PatientRelationship", Convert.ToInt32(Relationship).ToString());
            }
        }
        /// <summary>
        /// Writes ServiceDate, formatted for the current provider, and RequestType as given. It has
        /// no checks of its own, so a null argument throws into the catch of WritePatient.
        /// </summary>
        private bool WriteSubscriberEligibility(SubscriberEligibility Elig)
        {
            Writer.WriteStartElement("SubscriberEligibility");
            Writer.WriteElementString("ServiceDate", Utility.FormatDate(Elig.ServiceDate, meERxProvider));
            Writer.WriteElementString("RequestType", Elig.RequestType);
            Writer.WriteEndElement();
            return true;
        }
        /// <summary>
        /// Overload that leaves out subscriber eligibility.
        /// </summary>
        internal bool WritePatient(erxPatient Patient)
        {
            return WritePatient(Patient, false);
        }
        /// <summary>
        /// Wraps WriteMedData in an element chosen by eMedType: MedicationPrescribed,
        /// MedicationRequested or MedicationDispensed. A medication without DrugDescription writes
        /// nothing and still returns true.
        /// </summary>
        internal bool WriteMedication(Medication Medication, enumSureScriptsMedType eMedType)
        {
            bool lbReturn;
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                }
                if (Medication == null)
                {
                    throw new Exception("CreateMedication: 'Medication is null'");
                }
                if (!string.IsNullOrEmpty(Medication.DrugDescription))
                {
                    switch (eMedType)
                    {
                        case enumSureScriptsMedType.ePRESCRIBED:
                            Writer.WriteStartElement("MedicationPrescribed");
                            break;
                        case enumSureScriptsMedType.eREQUESTED:
                            Writer.WriteStartElement("MedicationRequested");
                            break;
                        case enumSureScriptsMedType.eDISPENSED:
                            Writer.WriteStartElement("MedicationDispensed");
                            break;
                        default:
                            break;
                    }
                    // The medication fields go inside the wrapper just opened, and the next line
                    // closes that wrapper.
                    WriteMedData(Medication);
                    Writer.WriteEndElement();
                }
                lbReturn = true;
            }
            catch (Exception)
            {
                lbReturn = false;
            }
            return lbReturn;
        }
        /// <summary>
        /// Writes MedicationDispensed containing the medication fields, then the dispensing
        /// Pharmacy and the Prescriber without directory information. There is no try here; the
        /// nested writers catch their own exceptions, and their results are discarded.
        /// </summary>
        internal void WriteDispensedMedication(DispensedMedication med, DataAccess.Erx.SureScriptsSettings settings)
        {
            Writer.WriteStartElement("MedicationDispensed");
            WriteMedData(med);
            WritePharmacy(med.Pharmacy);
            WritePrescriber(med.Prescriber, settings);
            Writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the medication fields without an enclosing element, so the caller supplies one.
        /// The order is DrugDescription, DrugCoded, Quantity, DaysSupply, Directions, Note,
        /// Refills, Substitutions, the three dates, Diagnosis, PriorAuthorization and the coverage
        /// codes.
        /// </summary>
        internal bool WriteMedData(Medication Medication)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                }
                if (Medication == null)
                {
                    throw new Exception("CreateMedication: 'Medication is null'");
                }
                // DrugDescription is always written here, limited with Utility.SubString(…, 0,
                // 105). Directions use 140 and Note uses 210 below.
                Writer.WriteElementString("DrugDescription", Utility.SubString(Medication.DrugDescription, 0, 105));
                WriteDrugCoded(Medication);
                WriteDrugQuantity(Medication);
                // A DaysSupplied of exactly 0 is treated like an empty value and omitted; text
                // such as 00 would still be written.
                if (!string.IsNullOrEmpty(Medication.DaysSupplied) && Medication.DaysSupplied != "0")
                {
                    Writer.WriteElementString("DaysSupply", Medication.DaysSupplied);
                }
                if (!string.IsNullOrEmpty(Medication.Directions))
                {
                    Writer.WriteElementString("Directions", Utility.SubString(Medication.Directions, 0, 140));
                }
                if (!string.IsNullOrEmpty(Medication.Note))
                {
                    Writer.WriteElementString("Note", Utility.SubString(Medication.Note, 0, 210));
                }
                WriteRefillData(Medication);
                // The flag is inverted: SubstitutionAllowed true writes 0, and false writes 1.
                Writer.WriteElementString("Substitutions", Medication.SubstitutionAllowed ? "0" : "1");
                // Each date is written only when it is later than Utility.DefaultDate, which marks
                // an unset date, and is formatted for the current provider.
                if (Medication.WrittenDate > Utility.DefaultDate())
                {
                    Writer.WriteElementString("WrittenDate", Utility.FormatDate(Medication.WrittenDate, meERxProvider));
                }
                if (Medication.LastFillDate > Utility.DefaultDate())
                {
                    Writer.WriteElementString("LastFillDate", Utility.FormatDate(Medication.LastFillDate, meERxProvider));
                }
                if (Medication.EffectiveDate > Utility.DefaultDate())
                {
                    Writer.WriteElementString("EffectiveDate", Utility.FormatDate(Medication.EffectiveDate, meERxProvider));
                }
                WriteDiagnosis(Medication.Diagnoses);
                WritePriorAuthorization(Medication.PriorAuthorization);
                WriteDrugCoverageStatusCode(Medication.DrugCoverageStatusCode);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes one DrugCoverageStatusCode element per set flag, in the fixed order below.
        /// Several flags give several sibling elements; for example, Approved and Preferred both
        /// set give AP and then PR. No set flags writes nothing.
        /// </summary>
        private void WriteDrugCoverageStatusCode(DrugCoverageStatus StatusCodes)
        {
            if (StatusCodes.Approved)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "AP");
            }
            if (StatusCodes.CompoundDrug)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "CP");
            }
            if (StatusCodes.ControlledSubstance)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "CS");
            }
            if (StatusCodes.DEAIFR)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "SI");
            }
            if (StatusCodes.DifferentialCoPay)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "DC");
            }
            if (StatusCodes.NonFormulary)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "NF");
            }
            if (StatusCodes.NotReimbursed)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "NR");
            }
            if (StatusCodes.Preferred)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "PR");
            }
            if (StatusCodes.PriorAuthorizationRequired)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "PA");
            }
            if (StatusCodes.StepTherapyRequired)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "ST");
            }
            if (StatusCodes.Supplies)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "SP");
            }
            if (StatusCodes.Unknown)
            {
                Writer.WriteElementString("DrugCoverageStatusCode", "UN");
            }
        }
        /// <summary>
        /// Writes PriorAuthorization with Qualifier and Value only when Value is non-empty. The
        /// Qualifier is then written even if empty.
        /// </summary>
        private void WritePriorAuthorization(PriorAuthorization PriorAuthorization)
        {
            if (!string.IsNullOrEmpty(PriorAuthorization.Value))
            {
                Writer.WriteStartElement("PriorAuthorization");
                Writer.WriteElementString("Qualifier", PriorAuthorization.Qualifier);
                Writer.WriteElementString("Value", PriorAuthorization.Value);
                Writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Writes one Diagnosis element per entry. It holds the qualifier enum's member name unless
        /// that is None, and the Primary and Secondary codes only when their Value is non-empty. An
        /// entry with none of these still yields an empty Diagnosis element.
        /// </summary>
        private void WriteDiagnosis(DiagnosisCollection Diagnoses)
        {
            if (Diagnoses.Count > 0)
            {
                foreach (Diagnosis diag in Diagnoses)
                {
                    Writer.WriteStartElement("Diagnosis");
                    if (diag.ClinicalInformationQualifier != Diagnosis.enumClinicalInformationQualifier.None)
                    {
                        Writer.WriteElementString("ClinicalInformationQualifier", diag.ClinicalInformationQualifier.ToString());
                    }
                    if (!string.IsNullOrEmpty(diag.Primary.Value))
                    {
                        WriteDiagnosisCode(diag.Primary, "Primary");
                    }
                    if (!string.IsNullOrEmpty(diag.Secondary.Value))
                    {
                        WriteDiagnosisCode(diag.Secondary, "Secondary");
                    }
                    Writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Writes a code group under the given element name (Primary or Secondary) with Qualifier
        /// and Value in that order.
        /// </summary>
        private void WriteDiagnosisCode(DiagnosisCode DiagnosisCode, string Distinction)
        {
            Writer.WriteStartElement(Distinction);
            Writer.WriteElementString("Qualifier", DiagnosisCode.Qualifier);
            Writer.WriteElementString("Value", DiagnosisCode.Value);
            Writer.WriteEndElement();
        }
        /// <summary>
        /// Writes Quantity only when the medication has a quantity. Qualifier is the trimmed
        /// QuantityQualifier, or 00 when that is null, empty or only spaces. Value is the trimmed
        /// quantity, and CodeListQualifier is the fixed value 38.
        /// </summary>
        internal bool WriteDrugQuantity(Medication Medication)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                }
                if (Medication == null)
                {
                    throw new Exception("CreateMedication: 'Medication is null'");
                }
                if (!string.IsNullOrEmpty(Medication.Quantity))
                {
                    string qQualifier = string.Empty;
                    if (!string.IsNullOrEmpty(Medication.QuantityQualifier))
                    {
                        qQualifier = Medication.QuantityQualifier.Trim();
                    }
                    Writer.WriteStartElement("Quantity");
                    Writer.WriteElementString("Qualifier", !string.IsNullOrEmpty(qQualifier) ? qQualifier : "00");
                    Writer.WriteElementString("Value", Medication.Quantity.Trim());//this allows alphabetic characters 

                    Writer.WriteElementString("CodeListQualifier", "38");
                    Writer.WriteEndElement();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes DrugCoded only when ProductCode is present. Each other child is written only when
        /// non-empty, and DrugDBCode is trimmed before Utility.SubString limits it to 35.
        /// </summary>
        internal bool WriteDrugCoded(Medication Medication)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                }
                if (Medication == null)
                {
                    throw new Exception("CreateMedication: 'Medication is null'");
                }
                if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode))
                {
                    Writer.WriteStartElement("DrugCoded");
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode))
                    {
                        Writer.WriteElementString("ProductCode", Medication.DrugCoded.ProductCode);
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCodeQualifier))
                    {
                        Writer.WriteElementString("ProductCodeQualifier", Medication.DrugCoded.ProductCodeQualifier);
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DosageForm))
                    {
                        Writer.WriteElementString("DosageForm", Medication.DrugCoded.DosageForm);
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.Strength))
                    {
                        Writer.WriteElementString("Strength", Medication.DrugCoded.Strength);
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.StrengthUnits))
                    {
                        Writer.WriteElementString("StrengthUnits", Medication.DrugCoded.StrengthUnits);
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCode))
                    {
                        Writer.WriteElementString("DrugDBCode", Utility.SubString(Medication.DrugCoded.DrugDBCode.Trim(), 0, 35));
                    }
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCodeQualifier))
                    {
                        Writer.WriteElementString("DrugDBCodeQualifier", Medication.DrugCoded.DrugDBCodeQualifier);
                    }
                    Writer.WriteEndElement();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Handles three cases. Refill type eAS_NEEDED writes only a Qualifier from
        /// RefillTypeXmlStr. Otherwise, a quantity whose trimmed text is PRN writes Qualifier PRN
        /// alone, and any other non-empty quantity writes the RefillTypeXmlStr qualifier plus the
        /// trimmed Quantity. No as-needed type and no quantity writes nothing.
        /// </summary>
        internal bool WriteRefillData(Medication Medication)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteRefillData: 'XmlTextWriter is null'");
                }
                if (Medication == null)
                {
                    throw new Exception("WriteRefillData: 'Medication is null'");
                }
                if (Medication.Refills.RefillType == enumSureScriptRefillType.eAS_NEEDED)
                {
                    Writer.WriteStartElement("Refills");
                    Writer.WriteElementString("Qualifier", Medication.Refills.RefillTypeXmlStr);
                    Writer.WriteEndElement();
                }
                else if (!string.IsNullOrEmpty(Medication.Refills.Quantity))
                {
                    Writer.WriteStartElement("Refills");
                    if (Medication.Refills.Quantity.Trim() == "PRN")
                    {
                        Writer.WriteElementString("Qualifier", "PRN");
                    }
                    else
                    {
                        Writer.WriteElementString("Qualifier", Medication.Refills.RefillTypeXmlStr);
                        Writer.WriteElementString("Quantity", Medication.Refills.Quantity.Trim());//this allows alphabetic characters 
                    }
                    Writer.WriteEndElement();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes Specialty with the fixed qualifier AM when SpecialtyCode is set. Failures are
        /// ignored.
        /// </summary>
        internal void WriteSpecialty(Prescriber prescriber)
        {
            try
            {
                if (!string.IsNullOrEmpty(prescriber.SpecialtyCode))
                {
                    Writer.WriteStartElement("Specialty");
                    Writer.WriteElementString("Qualifier", "AM");
                    Writer.WriteElementString("SpecialtyCode", prescriber.SpecialtyCode);
                    Writer.WriteEndElement();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes Address, or nothing when all five parts equal string.Empty. That test compares
        /// with string.Empty, so a null part keeps the element from being skipped. It returns false
        /// when the element was written without AddressLine1, and also on any exception, including
        /// a null address.
        /// </summary>
        private bool WriteAddress(Address Address)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteAddress: 'XmlTextWriter is null'");
                }
                if (Address == null)
                {
                    throw new Exception("WriteAddress: 'Address is null'");
                }
                // The result stays true unless AddressLine1 turns out to be missing below. The
                // element is written either way.
                bool retVal = true;
                if ((Address.AddressLine1 == string.Empty) && (Address.AddressLine2 == string.Empty) &&
                    (Address.City == string.Empty) && (Address.State == string.Empty) &&
                    (Address.Zip == string.Empty))
                {
                    return true;
                }
                Writer.WriteStartElement("Address");
                if (!string.IsNullOrEmpty(Address.AddressLine1))
                {
                    Writer.WriteElementString("AddressLine1", Utility.SubString(Address.AddressLine1, 0, 35));
                }
                else
                {
                    retVal = false;
                }
                if (!string.IsNullOrEmpty(Address.AddressLine2))
                {
                    Writer.WriteElementString("AddressLine2", Utility.SubString(Address.AddressLine2, 0, 35));
                }
                if (!string.IsNullOrEmpty(Address.City))
                {
                    Writer.WriteElementString("City", Utility.SubString(Address.City, 0, 35));
                }
                if (!string.IsNullOrEmpty(Address.State))
                {
                    // State is limited to 2 characters and ZipCode to 11 by Utility.SubString; the
                    // lines and the city are limited to 35.
                    Writer.WriteElementString("State", Utility.SubString(Address.State, 0, 2));
                }
                if (!string.IsNullOrEmpty(Address.Zip))
                {
                    Writer.WriteElementString("ZipCode", Utility.SubString(Address.Zip, 0, 11));
                }
                // PlaceLocationQualifier accompanies a second address line, except for the four
                // prescriber add and update message types. It defaults to AD2 when the address
                // carries none.
                if (!string.IsNullOrEmpty(Address.AddressLine2) &&
                    eType != enumSureScriptsMessageType.AddPrescriber &&
                    eType != enumSureScriptsMessageType.AddPrescriberLocation &&
                    eType != enumSureScriptsMessageType.UpdatePrescriber &&
                    eType != enumSureScriptsMessageType.UpdatePrescriberLocation)
                {
                    if (!string.IsNullOrEmpty(Address.PlaceLocationQualifier))
                    {
                        Writer.WriteElementString("PlaceLocationQualifier", Address.PlaceLocationQualifier);
                    }
                    else
                    {
                        Writer.WriteElementString("PlaceLocationQualifier", "AD2");
                    }
                }
                Writer.WriteEndElement();
                return retVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes under the default element name Name.
        /// </summary>
        internal bool WriteName(Name name)
        {
            return WriteName(name, "Name");
        }

        /// <summary>
        /// When settings are given, assigns the result of Utility.StripProviderCredentials with the
        /// configured ProviderSuffixes back to name.LastName before writing. With null settings the
        /// name is written as it is.
        /// </summary>
        internal bool WriteProviderName(Name name, DataAccess.Erx.SureScriptsSettings settings)
        {
            if (settings != null)
            {
                name.LastName = Utility.StripProviderCredentials(name.LastName, settings.ProviderSuffixes);
            }
            return WriteName(name, "Name");
        }

        /// <summary>
        /// Opens the element only when a last or first name exists. Middle name, suffix and prefix
        /// are written only inside it, so a name with only a middle name writes nothing. It returns
        /// true when the element was written and false otherwise. Suffix and Prefix are limited to
        /// 10 characters, the other parts to 35.
        /// </summary>
        internal bool WriteName(Name name, string csIDString)
        {
            try
            {
                bool writefirstname = false;
                if (!string.IsNullOrEmpty(name.LastName) || !string.IsNullOrEmpty(name.FirstName))
                {
                    Writer.WriteStartElement(csIDString);
                    if (!string.IsNullOrEmpty(name.LastName))
                    {
                        Writer.WriteElementString("LastName", Utility.SubString(name.LastName, 0, 35));
                    }
                    if (!string.IsNullOrEmpty(name.FirstName))
                    {
                        Writer.WriteElementString("FirstName", Utility.SubString(name.FirstName, 0, 35));
                    }
                    writefirstname = true;
                }
                if (writefirstname)
                {
                    if (!string.IsNullOrEmpty(name.MiddleName))
                    {
                        Writer.WriteElementString("MiddleName", Utility.SubString(name.MiddleName, 0, 35));
                    }
                    if (!string.IsNullOrEmpty(name.SuffixName))
                    {
                        Writer.WriteElementString("Suffix", Utility.SubString(name.SuffixName, 0, 10));
                    }
                    if (!string.IsNullOrEmpty(name.PrefixName))
                    {
                        Writer.WriteElementString("Prefix", Utility.SubString(name.PrefixName, 0, 10));
                    }
                    Writer.WriteEndElement();
                }
                return writefirstname;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Email is limited to 80 characters. An empty address writes nothing and still returns
        /// true.
        /// </summary>
        internal bool WriteEmail(string EmailAddress)
        {
            try
            {
                if (!string.IsNullOrEmpty(EmailAddress))
                {
                    Writer.WriteElementString("Email", Utility.SubString(EmailAddress, 0, 80));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// DateOfBirth is written only when later than Utility.DefaultDate, formatted for the
        /// current provider.
        /// </summary>
        internal bool WriteDateOfBirth(DateTime DateOfBirth)
        {
            try
            {
                if (DateOfBirth > Utility.DefaultDate())
                {
                    Writer.WriteElementString("DateOfBirth", Utility.FormatDate(DateOfBirth, meERxProvider));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Only eFEMALE, eMALE and eUNKNOWN write F, M or U. Any other value writes no Gender
        /// element and still returns true.
        /// </summary>
        internal bool WriteGender(enumSureScriptsGender eGender)
        {
            try
            {
                if (eGender == enumSureScriptsGender.eFEMALE)
                {
                    Writer.WriteElementString("Gender", "F");
                }
                else if (eGender == enumSureScriptsGender.eMALE)
                {
                    Writer.WriteElementString("Gender", "M");
                }
                else if (eGender == enumSureScriptsGender.eUNKNOWN)
                {
                    Writer.WriteElementString("Gender", "U");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Overload using the default element name Identification.
        /// </summary>
        internal bool WriteIdentification(IdentificationCollection IDList)
        {
            return WriteIdentification(IDList, "Identification");
        }
        /// <summary>
        /// Writes the identification group under csIDString only when the list has entries, and
        /// returns whether it was written. ProviderUpdate writes a fixed selection of ID types.
        /// Other message types write each non-empty ID: whole for the Surescripts provider, and in
        /// 35-character pieces for other providers.
        /// </summary>
        internal bool WriteIdentification(IdentificationCollection IDList, string csIDString)
        {
            bool retVal;
            Identification npi, dea, part;
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteIdentification: 'XmlTextWriter is null'");
                }
                // An empty name falls back to Identification. A null name throws on Length and
                // gives false.
                if (csIDString.Length < 1)
                {
                    csIDString = "Identification";
                }
                retVal = false;
                // An empty list writes nothing and returns false; callers such as WritePrescriber
                // do not check this.
                if (IDList.Count > 0)
                {
                    Writer.WriteStartElement(csIDString);
                    // For ProviderUpdate, IDs are picked by type with Utility.GetID. The mutually
                    // defined partner ID is always written, even if empty, then DEA and NPI only
                    // when found non-empty. Other types in the list are not written.
                    if (eType == enumSureScriptsMessageType.ProviderUpdate)
                    {
                        //write partner id (enumMutuallyDefined.)
                        part = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eMutuallyDefined), enumSureScriptsIDType.eMutuallyDefined);
                        Writer.WriteElementString(part.IDTypeString, GetIDString(part));
                        //write DEA number (DEANumber)
                        dea = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eDEA_NUMBER), enumSureScriptsIDType.eDEA_NUMBER);
                        if (!string.IsNullOrEmpty(dea.Id))
                        {
                            Writer.WriteElementString(dea.IDTypeString, GetIDString(dea));
                        }
                        //write NPI number (NPI)
                        npi = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eNPI), enumSureScriptsIDType.eNPI);
                        if (!string.IsNullOrEmpty(npi.Id))
                        {
                            Writer.WriteElementString(npi.IDTypeString, GetIDString(npi));
                        }
                    }
                    else
                    {
                        // Other message types keep the list order, and IDs with empty text are
                        // skipped.
                        foreach (Identification ID in IDList)
                        {
                            if (!string.IsNullOrEmpty(ID.Id))
                            {
                                if (meERxProvider == enumEnrollmentType.Surescripts)
                                {
                                    // The element name comes from the ID's IDTypeString, and the
                                    // value passes through GetIDString.
                                    Writer.WriteElementString(ID.IDTypeString, GetIDString(ID));
                                }
                                else
                                {

                                    // For providers other than Surescripts, the ID text is split
                                    // into 35-character pieces, each written as its own element
                                    // with the same name. For an 80-character value, (80 + 34) /
                                    // 35 = 3 pieces. The loop takes 35 characters at offsets 0 and
                                    // 35, and the last piece takes the remaining 10 from offset
                                    // 70.
                                    string[] arrStr;
                                    int i;
                                    int chunk = 35;
                                    string data = GetIDString(ID);
                                    // This is ceiling division: the smallest number of
                                    // 35-character pieces that covers the data, so 70 characters
                                    // give exactly 2.
                                    arrStr = new string[(data.Length + chunk - 1) / chunk];
                                    for (i = 0; i < arrStr.Length - 1; i++)
                                    {
                                        arrStr[i] = data.Substring(i * chunk, chunk);
                                    }
                                    // The last piece takes whatever remains, between 1 and 35
                                    // characters for non-empty data.
                                    arrStr[arrStr.Length - 1] = data.Substring((arrStr.Length - 1) * chunk);
                                    for (i = 0; i < arrStr.Length; i++)
                                    {
                                        Writer.WriteElementString(ID.IDTypeString, arrStr[i]);
                                    }
                                }
                            }
                        }
                    }
                    Writer.WriteEndElement();
                    retVal = true;
                }
                return retVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Overload using the default group name PhoneNumbers.
        /// </summary>
        internal bool WriteContactNumbers(ContactNumberCollection ContactNumbers)
        {
            return WriteContactNumbers(ContactNumbers, "PhoneNumbers");
        }
        /// <summary>
        /// Writes the group under csIDString (PhoneNumbers when that is empty) with one Phone per
        /// entry. Each Phone holds the number after Utility.PhoneStrip, limited to 25 characters,
        /// and the entry's TypeStr as Qualifier. It returns true when at least one Phone was
        /// written; an empty collection writes nothing and returns false.
        /// </summary>
        internal bool WriteContactNumbers(ContactNumberCollection ContactNumbers, string csIDString)
        {
            bool retVal;
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");
                }
                if (csIDString.Length < 1)
                {
                    csIDString = "PhoneNumbers";
                }
                retVal = false;
                if (ContactNumbers.Count > 0)
                {
                    Writer.WriteStartElement(csIDString);
                    foreach (ContactNumber cn in ContactNumbers)
                    {
                        Writer.WriteStartElement("Phone");
                        Writer.WriteElementString("Number", Utility.SubString(Utility.PhoneStrip(cn.Number), 0, 25));
                        Writer.WriteElementString("Qualifier", cn.TypeStr);
                        Writer.WriteEndElement();
                        retVal = true;
                    }
                    Writer.WriteEndElement();
                }
                return retVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool WriteMedRefills(ref MedicationRefills MedRefills)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteMedRefills: 'XmlTextWriter is null'");
                }
                if (MedRefills == null)
                {
                    throw new Exception("WriteMedRefills: 'MedRefills is null'");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes DirectoryInformation with PortalID, AccountID, ServiceLevel and the two active
        /// times formatted by Utility.ToSSDateTime. All five are always written, in this order. A
        /// null argument throws inside the try and yields false.
        /// </summary>
        internal bool WriteDirectoryInformation(DirectoryInformation DirectoryInfo)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");
                }
                Writer.WriteStartElement("DirectoryInformation");
                Writer.WriteStartElement("PortalID");
                Writer.WriteString(DirectoryInfo.PortalID);
                Writer.WriteEndElement();
                Writer.WriteStartElement("AccountID");
                Writer.WriteString(DirectoryInfo.AccountID);
                Writer.WriteEndElement();
                Writer.WriteStartElement("ServiceLevel");
                Writer.WriteString(DirectoryInfo.ServiceLevel);
                Writer.WriteEndElement();
                Writer.WriteStartElement("ActiveStartTime");
                Writer.WriteString(Utility.ToSSDateTime(DirectoryInfo.ActiveStartTime));
                Writer.WriteEndElement();
                Writer.WriteStartElement("ActiveEndTime");
                Writer.WriteString(Utility.ToSSDateTime(DirectoryInfo.ActiveEndTime));
                Writer.WriteEndElement();
                Writer.WriteEndElement();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes ClinicName limited to 35 characters, or nothing when it is empty.
        /// </summary>
        private bool WriteClinicName(string ClinicName)
        {
            try
            {
                if (Writer == null)
                {
                    throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");
                }
                if (!string.IsNullOrEmpty(ClinicName))
                {
                    Writer.WriteStartElement("ClinicName");
                    Writer.WriteString(Utility.SubString(ClinicName, 0, 35));
                    Writer.WriteEndElement();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the fields of a pharmacy download request directly into the currently open
        /// element: PartnerAccountID, an optional ReportDate, then VersionID. The date always uses
        /// the RxHub format, whichever provider this writer was built for.
        /// </summary>
        internal bool WritePharmacyDownLoad(PharmacyDownloadRequest PharmDownload)
        {
            try
            {
                //partnerid
                Writer.WriteStartElement("PartnerAccountID");
                // PartnerAccountID is written even when it is empty; only ReportDate is optional.
                Writer.WriteString(PharmDownload.PartnerAccountID);
                Writer.WriteEndElement();
                if (PharmDownload.ReportDate > Utility.DefaultDate())
                {
                    Writer.WriteStartElement("ReportDate");
                    Writer.WriteString(Utility.FormatDate(PharmDownload.ReportDate, enumEnrollmentType.RxHub));
                    Writer.WriteEndElement();
                }
                //version
                Writer.WriteStartElement("VersionID");
                Writer.WriteString(PharmDownload.VersionID);
                Writer.WriteEndElement();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region SureScripts protocol 4.4 implementation specific
        /// <summary>
        /// Sets the namespaces, the root name and the To/From qualifiers from the message type,
        /// reading meERxProvider, which the constructor has already assigned. Directory and
        /// provider-update types get ZZZ qualifiers and the PRVBRD RxHub namespace. History and
        /// eligibility requests get ZZZ with the SCRIPT namespace, and every other type gets To P,
        /// From D and the SCRIPT namespace. SSNameSpace has the same value in all three branches.
        /// </summary>
        private void SetMessageParameters(enumSureScriptsMessageType eType)
        {
            switch (eType)
            {
                case enumSureScriptsMessageType.AddPrescriber:
                case enumSureScriptsMessageType.AddPrescriberLocation:
                case enumSureScriptsMessageType.UpdatePrescriber:
                case enumSureScriptsMessageType.UpdatePrescriberLocation:
                case enumSureScriptsMessageType.ProviderUpdate:
                case enumSureScriptsMessageType.DirectoryDownload:
                case enumSureScriptsMessageType.DirectoryDownloadFullPharmacy:
                case enumSureScriptsMessageType.DirectoryDownloadNightlyPharmacy:
                case enumSureScriptsMessageType.AddPrescriberResponse:
                case enumSureScriptsMessageType.AddPrescriberLocationResponse:
                case enumSureScriptsMessageType.UpdatePrescriberResponse:
                case enumSureScriptsMessageType.UpdatePrescriberLocationResponse:
                case enumSureScriptsMessageType.DirectoryDownloadFullPrescriber:
                case enumSureScriptsMessageType.DirectoryDownloadNightlyPrescriber:
                    SSNameSpace = "http://www.surescripts.com/messaging";
                    // In this branch the root name is set only for the Surescripts and RxHub
                    // providers. For any other provider it keeps its initial empty value.
                    if (meERxProvider == enumEnrollmentType.Surescripts)
                    {
                        SSMessageNode = "Message";
                    }
                    else if (meERxProvider == enumEnrollmentType.RxHub)
                    {
                        SSMessageNode = "Message";
                    }
                    msDefaultStatus = "Z";
                    sToQualifier = "ZZZ";
                    sFromQualifier = "ZZZ";
                    sRxHubNamespace = "http://www.rxhub.net/schema/PRVBRD";
                    break;
                case enumSureScriptsMessageType.RxHistoryRequest:
                case enumSureScriptsMessageType.RxHistoryResponse:
                case enumSureScriptsMessageType.EligibilityRequest:
                    SSNameSpace = "http://www.surescripts.com/messaging";
                    SSMessageNode = "Message";
                    msDefaultStatus = "Z";
                    sToQualifier = "ZZZ";
                    sFromQualifier = "ZZZ";
                    sRxHubNamespace = "http://www.ncpdp.org/schema/SCRIPT";
                    break;
                default:
                    SSNameSpace = "http://www.surescripts.com/messaging";
                    SSMessageNode = "Message";
                    msDefaultStatus = "P";
                    sToQualifier = "P";
                    sFromQualifier = "D";
                    sRxHubNamespace = "http://www.ncpdp.org/schema/SCRIPT";
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Overload that always writes Consent, and therefore always writes the element.
        /// </summary>
        public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination)
        {
            return WriteBenefitsCoordination(benefitsCoordination, true);
        }

        /// <summary>
        /// Writes BenefitsCoordination when consent is requested or when at least one of PayerName,
        /// CardholderID and GroupID is not string.Empty. Otherwise it writes nothing and still
        /// returns true. CardholderName or PBMMemberID alone does not cause the element to be
        /// written when consent is off.
        /// </summary>
        public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination, bool WriteConsent)
        {
            try
            {
                if (WriteConsent ||
                    !(benefitsCoordination.PayerName == string.Empty &&
                    benefitsCoordination.CardholderID == string.Empty &&
                    benefitsCoordination.GroupID == string.Empty))
                {
                    Writer.WriteStartElement("BenefitsCoordination");

                    // PayerIDs go under PayerIdentification through WriteIdentification, so they
                    // follow the same provider-dependent layout, including the 35-character
                    // pieces.
                    if (benefitsCoordination.PayerIDs.Count > 0)
                    {
                        WriteIdentification(benefitsCoordination.PayerIDs, "PayerIdentification");
                    }
                    if (!(benefitsCoordination.PayerName == string.Empty))
                    {
                        Writer.WriteElementString("PayerName", benefitsCoordination.PayerName);
                    }
                    if (!(benefitsCoordination.CardholderID == string.Empty))
                    {
                        Writer.WriteElementString("CardholderID", benefitsCoordination.CardholderID);
                    }
                    if (!(benefitsCoordination.CardholderName == string.Empty))
                    {
                        Writer.WriteElementString("CardholderName", benefitsCoordination.CardholderName);
                    }
                    if (!(benefitsCoordination.GroupID == string.Empty))
                    {
                        Writer.WriteElementString("GroupID", benefitsCoordination.GroupID);
                    }
                    if (benefitsCoordination.EffectiveDate > Utility.DefaultDate())
                    {
                        Writer.WriteElementString("EffectiveDate", Utility.FormatDate(benefitsCoordination.EffectiveDate, meERxProvider));
                    }
                    if (benefitsCoordination.ExpirationDate > Utility.DefaultDate())
                    {
                        Writer.WriteElementString("ExpirationDate", Utility.FormatDate(benefitsCoordination.ExpirationDate, meERxProvider));
                    }
                    // The Consent text depends on the provider. Any provider other than RxHub and
                    // Surescripts gets a Consent element with empty text.
                    if (WriteConsent)
                    {
                        string cValue = string.Empty;
                        if (meERxProvider == enumEnrollmentType.RxHub)
                        {
                            cValue = benefitsCoordination.Consent.ToUpper(); // Y, N, U - Y and N can be true, T and F
                        }
                        else if (meERxProvider == enumEnrollmentType.Surescripts)
                        {
                            if (benefitsCoordination.Consent.ToUpper() == "N")
                            {
                                cValue = "N";
                            }
                            else
                            {
                                cValue = "Y"; //Y - default Y and U
                            }
                        }
                        Writer.WriteElementString("Consent", cValue);
                    }
                    if (!(benefitsCoordination.PBMMemberID == string.Empty))
                    {
                        Writer.WriteElementString("PBMMemberID", benefitsCoordination.PBMMemberID);
                    }
                    Writer.WriteEndElement();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes Source/ThirdParty with an Identification holding SDPI, followed by
        /// OrganizationName inside ThirdParty. The three end calls close Identification, ThirdParty
        /// and Source in that order. With no try block, exceptions reach the caller.
        /// </summary>
        internal bool WriteSource(EligibilityRequest request)
        {
            Writer.WriteStartElement("Source");
            Writer.WriteStartElement("ThirdParty");
            Writer.WriteStartElement("Identification");
            Writer.WriteElementString("SDPI", request.SDPI);
            Writer.WriteEndElement();
            Writer.WriteElementString("OrganizationName", request.OrganizationName);
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Writes Code, DescriptionCode and Description directly into the currently open element,
        /// each only when non-empty, with Description limited to 70 characters. The caller opens
        /// and closes the enclosing element.
        /// </summary>
        internal bool WriteMessageStatus(MessageStatus Msg)
        {
            try
            {
                if (!string.IsNullOrEmpty(Msg.Code))
                {
                    Writer.WriteElementString("Code", Msg.Code);
                }
                if (!string.IsNullOrEmpty(Msg.DescriptionCode))
                {
                    Writer.WriteElementString("DescriptionCode", Msg.DescriptionCode);
                }
                if (!string.IsNullOrEmpty(Msg.Description))
                {
                    Writer.WriteElementString("Description", Utility.SubString(Msg.Description, 0, 70));
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a Response element holding one choice. With Approved set, the Response value
        /// picks Approved or ApprovedWithChanges. With Approved clear and Response eDENIED, the
        /// deny reason picks DeniedNewPrescriptionToFollow or Denied. Any other combination leaves
        /// Response empty. With no try block, exceptions reach the caller.
        /// </summary>
        internal bool WriteResponseStatus(ApprovalStatus Status)
        {
            Writer.WriteStartElement("Response");
            if (Status.Approved)
            {
                if (Status.Response == enumSureScriptsRefillStatus.eAPPROVED)
                {
                    Writer.WriteStartElement("Approved");
                    if (!string.IsNullOrEmpty(Status.Note))
                    {
                        // Notes are limited to 70 characters. They are written as Note for
                        // approvals and as DenialReason for denials.
                        Writer.WriteElementString("Note", Utility.SubString(Status.Note, 0, 70));
                    }
                    Writer.WriteEndElement();
                }
                else if (enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES == Status.Response)
                {
                    Writer.WriteStartElement("ApprovedWithChanges");
                    if (!string.IsNullOrEmpty(Status.Note))
                    {
                        Writer.WriteElementString("Note", Utility.SubString(Status.Note, 0, 70));
                    }
                    Writer.WriteEndElement();
                }
            }
            else if (enumSureScriptsRefillStatus.eDENIED == Status.Response)
            {
                if (Status.DenyReason == enumSureScriptsDenyReason.eDENY_NEWRX_TO_FOLLOW)
                {
                    Writer.WriteStartElement("DeniedNewPrescriptionToFollow");
                    if (!string.IsNullOrEmpty(Status.Note))
                    {
                        Writer.WriteElementString("DenialReason", Utility.SubString(Status.Note, 0, 70));
                    }
                    Writer.WriteEndElement();
                }
                else
                {
                    Writer.WriteStartElement("Denied");
                    // Denied carries DenialReasonCode from DenyString unless the reason is eNONE;
                    // the free-text note follows as DenialReason.
                    if (Status.DenyReason != enumSureScriptsDenyReason.eNONE)
                    {
                        Writer.WriteElementString("DenialReasonCode", Status.DenyString);
                    }
                    if (!string.IsNullOrEmpty(Status.Note))
                    {
                        Writer.WriteElementString("DenialReason", Utility.SubString(Status.Note, 0, 70));
                    }
                    Writer.WriteEndElement();
                }
            }
            Writer.WriteEndElement();
            return true;
        }
        /// <summary>
        /// Writes the RxHub Security block: an empty Username, then Sender and Receiver. Each
        /// secondary and tertiary identification is written only when its trimmed value is
        /// non-empty, but the untrimmed value is the one written. Sender and Receiver are written
        /// even when both of their identifications are empty.
        /// </summary>
        private bool WriteRxHubSecurity(RoutingInfo Header)
        {
            bool retVal = false;
            Writer.WriteStartElement("Security");
            Writer.WriteStartElement("UsernameToken");
            Writer.WriteElementString("Username", string.Empty);
            Writer.WriteEndElement();
            Writer.WriteStartElement("Sender");
            if (!Header.Sender.SecondaryIdentification.Trim().Equals(string.Empty))
            {
                Writer.WriteElementString("SecondaryIdentification", Header.Sender.SecondaryIdentification);
            }
            if (!Header.Sender.TertiaryIdentification.Trim().Equals(string.Empty))
            {
                Writer.WriteElementString("TertiaryIdentification", Header.Sender.TertiaryIdentification);
            }
            Writer.WriteEndElement();
            Writer.WriteStartElement("Receiver");
            if (!Header.Receiver.SecondaryIdentification.Trim().Equals(string.Empty))
            {
                Writer.WriteElementString("SecondaryIdentification", Header.Receiver.SecondaryIdentification);
            }
            if (!Header.Receiver.TertiaryIdentification.Trim().Equals(string.Empty))
            {
                Writer.WriteElementString("TertiaryIdentification", Header.Receiver.TertiaryIdentification);
            }
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return retVal;
        }
        /// <summary>
        /// Writes the BroadCast block with qualifier PC and BroadCastAction holding TypeCoded U and
        /// an ActionCode. The ActionCode is a leading zero followed by the enum's integer value, so
        /// value 3 gives 03 and value 12 gives 012.
        /// </summary>
        internal bool BroadCastWriter(RxHubProviderUpdateRequest.enumBroadcastActionCode enumBroadcastActionCode)
        {
            bool retVal = false;
            Writer.WriteStartElement("BroadCast");
            Writer.WriteElementString("BroadCastQualifier", "PC"); // required
            Writer.WriteStartElement("BroadCastAction");
            Writer.WriteElementString("TypeCoded", "U"); //Required
            Writer.WriteElementString("ActionCode", string.Format("0{0}", Convert.ToString(Convert.ToInt32(enumBroadcastActionCode)))); //Required
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return retVal;
        }

        /// <summary>
        /// Reads ServiceLevel as an integer bit mask and writes one SupportQualifier per set bit,
        /// in bit order. For example, 13 = 1 + 4 + 8 gives NP, PC and RF. Zero, a negative value,
        /// or text that does not parse writes no TransactionSupport element.
        /// </summary>
        private bool WriteTransactionSupport(string ServiceLevel)
        {
            int intServiceLevel = 0;
            bool retVal = false;
            try
            {
                // Convert.ToInt32 gives 0 for a null string. Non-numeric or overflowing text
                // throws and is turned into 0 below.
                intServiceLevel = Convert.ToInt32(ServiceLevel);
            }
            catch
            {
                intServiceLevel = 0;
            }
            //['NP'-New Prescription: Doctor Requests, Pharmacy Cancellation/Rx Change Request Answers]
            //['PR,PC'-Pharmacy Rx Change Answers: Doctor Cancellation/Rx Change Request, Pharmacy answers Rx Changes]
            //['RF'-Refills: From PC to Dr and back, 4 transitions]
            //['CX' - Errors and Notifications]
            //['MH' - RxHistory and EligibilityHistory]
            //['EL' - EligibilityRequests for Benefits Coordination]
            if (intServiceLevel > 0)
            {
                Writer.WriteStartElement("TransactionSupport");
                if ((intServiceLevel & 1) == 1)
                {
                    Writer.WriteElementString("SupportQualifier", "NP");
                }
                if ((intServiceLevel & 2) == 2)
                {
                    Writer.WriteElementString("SupportQualifier", "PR");
                }
                if ((intServiceLevel & 4) == 4)
                {
                    Writer.WriteElementString("SupportQualifier", "PC");
                }
                if ((intServiceLevel & 8) == 8)
                {
                    Writer.WriteElementString("SupportQualifier", "RF");
                }
                if ((intServiceLevel & 16) == 16)
                {
                    Writer.WriteElementString("SupportQualifier", "CX");
                }
                if ((intServiceLevel & 32) == 32)
                {
                    Writer.WriteElementString("SupportQualifier", "MH");
                }
                if ((intServiceLevel & 64) == 64)
                {
                    Writer.WriteElementString("SupportQualifier", "EL");
                }
                Writer.WriteEndElement();
            }
            retVal = true;
            return retVal;
        }

        /// <summary>
        /// Writes the fields of a directory download request into the currently open element:
        /// AccountID, VersionID, a Taxonomy element and an optional DirectoryDate. DirectoryDate
        /// always uses the Surescripts date format and appears only when ReportDate is later than
        /// Utility.DefaultDate.
        /// </summary>
        internal bool WriteDirectoryDownLoad(PharmacyDownloadRequest PharmDownload)
        {
            try
            {
                Writer.WriteElementString("AccountID", PharmDownload.PartnerAccountID);
                Writer.WriteElementString("VersionID", PharmDownload.VersionID);
                Writer.WriteStartElement("Taxonomy");
                // The two pharmacy download types get the first taxonomy code; every other type,
                // including the prescriber downloads, gets the second.
                Writer.WriteElementString("TaxonomyCode", eType == enumSureScriptsMessageType.DirectoryDownloadFullPharmacy || eType == enumSureScriptsMessageType.DirectoryDownloadNightlyPharmacy ? "183500000X" : "193200000X");
                Writer.WriteEndElement();
                if (PharmDownload.ReportDate > Utility.DefaultDate())
                {
                    Writer.WriteStartElement("DirectoryDate");
                    Writer.WriteString(Utility.FormatDate(PharmDownload.ReportDate, enumEnrollmentType.Surescripts));
                    Writer.WriteEndElement();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// IDs of the file, social security, provider and mutually defined types go through
        /// Utility.ToSSGuid. All other types are returned as stored.
        /// </summary>
        private string GetIDString(Identification ID)
        {
            string retVal = string.Empty;
            switch (ID.IdType)
            {
                case enumSureScriptsIDType.eFILE_ID:
                case enumSureScriptsIDType.eSOCIAL_SECURITY:
                case enumSureScriptsIDType.ePROVIDER_ID:
                case enumSureScriptsIDType.eMutuallyDefined:
                    retVal = Utility.ToSSGuid(ID.Id);
                    break;
                default:
                    retVal = ID.Id;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Opens any element under the current one. The caller must close it with EndCustomElement
        /// before EndBody and EndScript so the nesting stays balanced.
        /// </summary>
        internal bool StartCustomElement(string CustomElement)
        {
            Writer.WriteStartElement(CustomElement);
            return true;
        }

        internal bool EndCustomElement()
        {
            Writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Writes text into the currently open element. XmlTextWriter escapes characters such as
        /// &lt; and &amp; in it.
        /// </summary>
        internal bool WriteCustomElementText(string Text)
        {
            Writer.WriteString(Text);
            return true;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the writer before its string sink. The null checks allow Dispose even when
        /// StartScript never ran. XMLString is not cleared, but it holds the document only if
        /// EndScript was called earlier.
        /// </summary>
        public void Dispose()
        {
            if (Writer != null)
            {
                Writer.Close();
            }
            if (sw != null)
            {
                sw.Close();
                sw.Dispose();
            }
        }

        #endregion
    }
}
