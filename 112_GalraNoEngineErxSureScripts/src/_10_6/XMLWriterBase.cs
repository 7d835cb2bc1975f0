/*
 * Builds e-prescribing XML messages into an in-memory string through one XmlTextWriter that every
 * Write method shares. The constructor fixes the message type and provider, and
 * SetMessageParameters derives from them the root element name, the namespaces and the To/From
 * qualifiers. StartScript must run first: it creates the writer and opens the root element with
 * version attributes chosen by provider and type. Callers then write the header, open the body,
 * write sections in the order the message needs, close the body, and call EndScript, which closes
 * the root and copies the text into XMLString. Many writers catch exceptions and return false, and
 * several change fields of the objects passed to them.
 */
using System;
using System.Text;
using System.Xml;
using GalraNo;

namespace GalraNo.Engine.Erx.SureScripts._10_6
    {/// <summary>
    /// Base class for creating SureScripts XML documents.
    /// </summary>
    internal sealed class XMLWriterBase : IDisposable
        {
        /// <summary>
        /// Shared writer used by every Write method; it is null until StartScript succeeds, and
        /// some methods throw on null so that their own catch turns it into false.
        /// </summary>
        private XmlTextWriter Writer;
        /// <summary>
        /// Receives everything Writer produces; EndScript reads the finished text from it with
        /// ToString.
        /// </summary>
        private StringWriterWithEncoding sw;
        // common string literals
        #region String Literals
        private string SSNameSpace = string.Empty;
        /// <summary>
        /// Root element name, filled by SetMessageParameters; for directory types with a provider
        /// other than SureScripts, eOutbound or RxHub it stays empty.
        /// </summary>
        private string SSMessageNode = string.Empty;
        private string msDefaultStatus = string.Empty;
        /// <summary>
        /// Chooses the root attributes, the header form, how IDs are split, how consent is written
        /// and the date format passed to Utility.FormatDate; the constructor always overwrites this
        /// default.
        /// </summary>
        private GalraNo.Contract.Erx.enumEnrollmentType meERxProvider = GalraNo.Contract.Erx.enumEnrollmentType.SureScripts;
        #endregion
        /// <summary>
        /// Written as the Qualifier attribute of the To and From header elements, and only for
        /// RxHub; SetMessageParameters sets both.
        /// </summary>
        private string sToQualifier = string.Empty;
        private string sFromQualifier = string.Empty;
        /// <summary>
        /// Default namespace written on the root instead of SSNameSpace when the provider is RxHub.
        /// </summary>
        private string sRxHubNamespace = string.Empty;

        /// <summary>
        /// Message type fixed at construction; it picks the version attributes, whether ClinicName,
        /// PlaceLocationQualifier and TransactionSupport are written, and how Identification is
        /// built.
        /// </summary>
        private enumSureScriptsMessageType eType = enumSureScriptsMessageType.Unknown;
        /// <summary>
        /// Stays empty until EndScript succeeds; a failed EndScript leaves the previous value in
        /// place.
        /// </summary>
        internal string XMLString { get; set; }
        /// <summary>
        /// Defaults the provider to SureScripts.
        /// </summary>
        public XMLWriterBase(enumSureScriptsMessageType Type) : this(Type, GalraNo.Contract.Erx.enumEnrollmentType.SureScripts) { }
        /// <summary>
        /// The provider is stored before SetMessageParameters runs, because for directory types
        /// that method reads meERxProvider to choose the root node name.
        /// </summary>
        public XMLWriterBase(enumSureScriptsMessageType Type, GalraNo.Contract.Erx.enumEnrollmentType ERxProvider)
            {
            this.meERxProvider = ERxProvider;
            XMLString = string.Empty;
            eType = Type;

            SetMessageParameters(Type);
            }
        /// <summary>
        /// Creates a fresh StringBuilder, string writer and XmlTextWriter, and opens the root
        /// element, which stays open until EndScript; every other Write method relies on the Writer
        /// set here.
        /// </summary>
        internal bool StartScript()
            {   // start the script
            StringBuilder sb = null;
            bool bReturn = false;
            try
                {
                sb = new StringBuilder();
                sw = new StringWriterWithEncoding(sb);
                Writer = new XmlTextWriter(sw);

                // Writes the XML declaration with standalone set to yes.
                Writer.WriteStartDocument(true);
                // With an empty SSMessageNode this call throws, so the catch returns false and
                // nothing further is written.
                Writer.WriteStartElement(SSMessageNode);

                #region SureScripts
                // eOutbound gets exactly the same root attributes as SureScripts.
                if (meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.SureScripts || meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.eOutbound)
                    {
                    // Declares SSNameSpace as the default namespace on the root element.
                    Writer.WriteAttributeString("xmlns", null, SSNameSpace);
                    // Types not listed in either group, such as RxHistoryRequest, get only the
                    // namespace and no version or release.
                    switch (eType)
                        {
                        // Script messages carry version 010 and release 006.
                        case enumSureScriptsMessageType.NewRx:
                        case enumSureScriptsMessageType.RefillResponse:
                        case enumSureScriptsMessageType.Error:
                        case enumSureScriptsMessageType.Status:
                        case enumSureScriptsMessageType.Verify:
                            Writer.WriteAttributeString("version", null, "010");
                            Writer.WriteAttributeString("release", null, "006");
                            break;
                        // Directory messages carry version 004 and release 004, plus an xsi
                        // namespace declaration and a schemaLocation pairing.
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
                            Writer.WriteAttributeString("xmlns:xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                            Writer.WriteAttributeString("version", null, "004");
                            Writer.WriteAttributeString("release", null, "004");
                            // schemaLocation holds the namespace and the schema file name
                            // separated by one space, as that attribute requires.
                            Writer.WriteAttributeString("xsi:schemaLocation", null, string.Format("{0} {1}", SSNameSpace, "SS_Directories_4_4_External.xsd"));
                            break;
                        default:
                            break;
                        }
                    }
                    #endregion
                #region RxHub
                else if (meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.RxHub)
                    {
                    // RxHub messages use sRxHubNamespace, which SetMessageParameters sets by
                    // message type.
                    Writer.WriteAttributeString("xmlns", null, sRxHubNamespace);
                    // ProviderUpdate gets version 001 and every other RxHub type 008; release is
                    // 001 for both.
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
                        // Only ProviderUpdate gets the standard attribute. A provider outside all
                        // three branches gets a root element with no attributes.
                        Writer.WriteAttributeString("standard", null, "PRVBRD");
                        }
                    }
                #endregion
                // True means the writer exists and the root element is open, so the caller must
                // later balance it with EndScript.
                bReturn = true;
                }
            catch (Exception)
                {
                // A failure here can leave Writer and sw partly set up; Dispose still closes
                // whatever exists.
                bReturn = false;
                }

            return bReturn;
            }
        /// <summary>
        /// Closes the innermost open element, which is the root only when every body and custom
        /// element has already been closed, then snapshots the text into XMLString.
        /// </summary>
        internal bool EndScript()
            {   // finish the script
            bool bReturn = false;
            try
                {
                // If Writer is null this throws, the empty catch swallows it, and the method
                // returns false with XMLString unchanged.
                Writer.WriteEndElement();
                XMLString = sw.ToString();
                bReturn = true;
                }
            catch (Exception)
                {
                }
            return bReturn;
            }
        /// <summary>
        /// Writes the Header element and may change Header: a default SentTime becomes the local
        /// time, an empty SMSVersion becomes 10.6, and empty AppVersion values are loaded. Returns
        /// false when Writer is null or anything throws, for example when Header.To is null for
        /// SureScripts.
        /// </summary>
        internal bool WriteHeader(RoutingInfo Header, bool WriteSureScriptsVersionTags)
            {
            bool bReturn;
            try
                {
                DateTime current = Header.SentTime;
                // Utility.DefaultDate marks an unset time; replacing it here means the SentTime
                // and Created elements below both use the new value.
                if (current.Equals(Utility.DefaultDate()))
                    {
                    Header.SentTime = DateTime.Now;
                    }
                string sTo = string.Empty;
                string sFrom = string.Empty;
                string sTestMessage = string.Empty;

                #region SureScripts
                // Only SureScripts and RxHub build To and From values; for eOutbound and any other
                // provider sTo and sFrom stay empty, so the To and From elements below are written
                // with empty text.
                switch (meERxProvider)
                    {
                    case Contract.Erx.enumEnrollmentType.SureScripts:
                        // The result is a mailto address made of the ID, a dot and the mail type
                        // at the SureScripts domain; for example To 1234567 with ToMailType spi
                        // yields mailto:1234567.spi at that domain. A To value that already
                        // contains mailto goes through Utility.GetIDFromEMail instead of being
                        // used as it stands.
                        sTo = string.Format("mailto:{0}.{1}@surescripts.com", Header.To.Contains("mailto") ? Utility.GetIDFromEMail(Header.To) : Header.To, Header.ToMailType);
                        sFrom = string.Format("mailto:{0}.{1}@surescripts.com", Header.From.Contains("mailto") ? Utility.GetIDFromEMail(Header.From) : Header.From, Header.FromMainType);
                        sTestMessage = string.Empty;
                        break;
                    #endregion
                    #region RxHub
                    // RxHub keeps To as given, passes From through Utility.ToSSGuid, and always
                    // sets the test flag to 1 or 0.
                    case GalraNo.Contract.Erx.enumEnrollmentType.RxHub:
                        sTo = Header.To;
                        sFrom = Utility.ToSSGuid(Header.From);
                        if (Header.TestMessageInd) { sTestMessage = "1"; } else { sTestMessage = "0"; }
                        break;
                    #endregion
                    }

                if (Writer != null)
                    {
                    Writer.WriteStartElement("Header");
                    // Presence is checked on the raw Header.To, not on the built sTo value.
                    if (!string.IsNullOrEmpty(Header.To))
                        {
                        Writer.WriteStartElement("To");
                        if (meERxProvider == Contract.Erx.enumEnrollmentType.RxHub)
                            {
                            // For RxHub the value comes from SetMessageParameters: ZZZ for
                            // directory, history and eligibility types, P otherwise.
                            Writer.WriteAttributeString("Qualifier", sToQualifier);
                            }
                        Writer.WriteString(sTo);
                        Writer.WriteEndElement();
                        }
                    if (!string.IsNullOrEmpty(Header.From))
                        {
                        Writer.WriteStartElement("From");
                        if (meERxProvider == Contract.Erx.enumEnrollmentType.RxHub)
                            {
                            // For RxHub this is ZZZ for directory, history and eligibility types
                            // and D otherwise.
                            Writer.WriteAttributeString("Qualifier", sFromQualifier);
                            }
                        Writer.WriteString(sFrom);
                        Writer.WriteEndElement();
                        }
                    // An empty Guid leaves out MessageID; any other is formatted with
                    // Utility.ToSSGuid and trimmed.
                    if (Header.MessageId != Guid.Empty) Writer.WriteElementString("MessageID", Utility.ToSSGuid(Header.MessageId).Trim());
                    if (!string.IsNullOrEmpty(Header.RelatesToMessageId)) Writer.WriteElementString("RelatesToMessageID", Header.RelatesToMessageId.Trim());
                    // SentTime is converted to universal time before formatting, so a local time
                    // set above is shifted by the machine's offset.
                    if (Header.SentTime > Utility.DefaultDate()) Writer.WriteElementString("SentTime", Utility.ToSSDateTime(Header.SentTime.ToUniversalTime()));

                    #region SureScripts
                    if (meERxProvider == Contract.Erx.enumEnrollmentType.SureScripts)
                        {
                        // The Security block is written only when AuthenticateInd is set; the
                        // password goes through Utility.EncryptSurescriptsPassword before it is
                        // written.
                        if (Header.AuthenticateInd)
                            {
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
                        // The SMSVersion value written here is also stored back into Header, so
                        // later use of the same header sees it.
                        if (WriteSureScriptsVersionTags)
                            {
                            if (string.IsNullOrEmpty(Header.SMSVersion))
                                {
                                Header.SMSVersion = "10.6";
                                }
                            Writer.WriteElementString("SMSVersion", Header.SMSVersion);
                            // An empty VendorName triggers LoadInitialValues before the three
                            // AppVersion fields are read.
                            if (string.IsNullOrEmpty(Header.AppVersion.VendorName)) { Header.AppVersion.LoadInitialValues(); }
                            Writer.WriteStartElement("AppVersion");
                            Writer.WriteElementString("VendorName", Header.AppVersion.VendorName);
                            Writer.WriteElementString("AppName", Header.AppVersion.AppName);
                            Writer.WriteElementString("ApplicationVersion", Header.AppVersion.ApplicationVersion);
                            Writer.WriteEndElement();
                            }
                        // The whole DigitalSignature block depends on SignatureValue alone;
                        // DigestValue and X509Data are written even when empty.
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
                    #endregion
                    #region RxHub
                    else if (meERxProvider == Contract.Erx.enumEnrollmentType.RxHub)
                        {
                        // RxHub writes its Security block through WriteRxHubSecurity instead, and
                        // its return value is not used.
                        WriteRxHubSecurity(Header);
                        }
                    #endregion
                    // RxHub always gets TestMessage with 0 or 1. For other providers it is written
                    // only when TestMessageInd is set, and then sTestMessage is empty, so an empty
                    // TestMessage element results.
                    if (meERxProvider == Contract.Erx.enumEnrollmentType.RxHub || Header.TestMessageInd)
                        {
                        Writer.WriteElementString("TestMessage", sTestMessage);
                        }
                    // Closes Header, which leaves the root element as the current parent for
                    // StartBody.
                    Writer.WriteEndElement();
                    bReturn = true;
                    }
                else
                    {
                    bReturn = false;
                    }
                }
            catch (Exception)
                {
                bReturn = false;
                }
            return bReturn;
            }
        /// <summary>
        /// Opens Body and inside it an element named after the enum value, for example NewRx for
        /// enumSureScriptsMessageType.NewRx; both stay open until EndBody closes them. Errors are
        /// swallowed with no signal to the caller.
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
        /// Closes the two elements StartBody opened, so any custom or section element still open
        /// inside the body must be closed first. There is no try here, so a writer error reaches
        /// the caller.
        /// </summary>
        internal bool EndBody()
            {
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return true;
            }
        /// <summary>
        /// An empty order number writes nothing and still returns true; a present one is formatted
        /// with Utility.ToSSGuid.
        /// </summary>
        internal bool WriteRxOrderNumber(string csOrderNumber)
            {
            bool bReturn = false;
            try
                {
                if (csOrderNumber != string.Empty) Writer.WriteElementString("PrescriberOrderNumber", Utility.ToSSGuid(csOrderNumber));
                bReturn = true;
                }
            catch (Exception)
                {
                bReturn = false;
                }
            return bReturn;
            }
        /// <summary>
        /// Writes the ID as given into the current element and skips it when empty; writer errors
        /// are swallowed.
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
        /// Same pattern as WriteDeliveredID: an empty value is skipped and errors are swallowed.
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
        /// The reference number is written unchanged, unlike the order number, which goes through
        /// Utility.ToSSGuid; empty writes nothing and returns true.
        /// </summary>
        internal bool WriteRxRefNumber(string csReferenceID)
            {
            bool bReturn = false;
            try
                {
                if (csReferenceID != string.Empty) Writer.WriteElementString("RxReferenceNumber", csReferenceID);
                bReturn = true;
                }
            catch (Exception)
                {
                bReturn = false;
                }
            return bReturn;
            }
        #region PHARMACY AND PRESCRIBER ELEMENTS
        /// <summary>
        /// Writes the Pharmacy element with children in a fixed order: Identification, StoreName,
        /// Pharmacist, PharmacistAgent, Address, Email, PhoneNumbers. The sub-writers' results are
        /// not checked, so the method returns true even when, for instance, WriteAddress returns
        /// false for a missing first line.
        /// </summary>
        internal bool WritePharmacy(Pharmacy Pharmacy)
            {
            try
                {
                if (Writer == null) throw new Exception("CreatePharmacy: 'XmlTextWriter is null'");
                // A null pharmacy throws before anything is written, so the caller gets false and
                // the document is unchanged.
                if (Pharmacy == null) throw new Exception("CreatePharmacy: 'Pharmacy is null'");
                Writer.WriteStartElement("Pharmacy");

                WriteIdentification(Pharmacy.PharmacyIDs, "Identification");
                // StoreName goes through Utility.SubString with a limit of 35.
                if (!string.IsNullOrEmpty(Pharmacy.StoreName)) Writer.WriteElementString("StoreName", Utility.SubString(Pharmacy.StoreName, 0, 35));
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
        /// Passing null for DirectoryInformation leaves that block out.
        /// </summary>
        internal bool WritePrescriber(Prescriber prescriber, GalraNo.DataAccess.Erx.SureScriptsSettings settings)
            {
            return WritePrescriber(prescriber, settings, null);
            }

        /// <summary>
        /// Writes the Prescriber element. The message type decides the details:
        /// UpdatePrescriberLocation leaves out ClinicName, RxHistoryRequest writes the name as
        /// given, every other type strips credentials through WriteProviderName, and only
        /// ProviderUpdate adds TransactionSupport.
        /// </summary>
        internal bool WritePrescriber(Prescriber prescriber, GalraNo.DataAccess.Erx.SureScriptsSettings settings, DirectoryInformation DI)
            {
            try
                {
                if (Writer == null) throw new Exception("WritePrescriber: 'XmlTextWriter is null'");
                Writer.WriteStartElement("Prescriber");
                // DirectoryInformation, when given, is the first child, ahead of Identification.
                if (DI != null)
                    {
                    WriteDirectoryInformation(DI);
                    }
                WriteIdentification(prescriber.PrescriberIDs);
                if (eType != enumSureScriptsMessageType.UpdatePrescriberLocation)
                    WriteClinicName(prescriber.ClinicName);
                if (eType == enumSureScriptsMessageType.RxHistoryRequest)
                    {
                    WriteName(prescriber.Name);
                    }
                else
                    {
                    // WriteProviderName changes prescriber.Name.LastName in place when settings is
                    // not null, so the caller's object keeps the stripped name.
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
                // A null prescriber throws after the Prescriber element has been opened; the catch
                // returns false and leaves that element open.
                Writer.WriteEndElement();
                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }

        /// <summary>
        /// A supervisor is optional: a null prescriber or an exactly empty last name writes nothing
        /// and counts as success. Unlike WritePrescriber, ClinicName is always attempted and the
        /// name always goes through credential stripping.
        /// </summary>
        internal bool WriteSupervisor(Prescriber prescriber, GalraNo.DataAccess.Erx.SureScriptsSettings settings)
            {
            try
                {
                if (Writer == null) throw new Exception("WriteSupervisor: 'XmlTextWriter is null'");
                if (prescriber == null)
                    return true;

                // A null Name throws here, and the catch returns false.
                if (prescriber.Name.LastName == string.Empty)
                    return true;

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
        #endregion        
        #region PATIENT ELEMENTS
        /// <summary>
        /// Writes the Patient element with children in a fixed order: PatientRelationship,
        /// Identification, Name, Gender, DateOfBirth, Address, Email, PhoneNumbers, and
        /// SubscriberEligibility only when requested. The sub-writers' results are ignored.
        /// </summary>
        internal bool WritePatient(erxPatient Patient, bool WriteSubscriberEligibility)
            {
            try
                {
                if (Writer == null) throw new Exception("CreatePatient: 'XmlTextWriter is null'");
                if (Patient == null) throw new Exception("CreatePatient: 'Patient is null'");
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
        /// Writes the numeric value of the enum rather than its name, and leaves the element out
        /// for None.
        /// </summary>
        private void WritePatientRelationship(erxPatient.enumPatientRelationship Relationship)
            {
            if (Relationship != erxPatient.enumPatientRelationship.None)
                {
                Writer.WriteElementString("PatientRelationship", Convert.ToInt32(Relationship).ToString());
                }
            }
        /// <summary>
        /// ServiceDate is formatted for the current provider. Elig is not checked for null, so a
        /// null value throws into WritePatient's catch.
        /// </summary>
        private bool WriteSubscriberEligibility(SubscriberEligibility Elig)
            {
            Writer.WriteStartElement("SubscriberEligibility");
            Writer.WriteElementString("ServiceDate", Utility.FormatDate(Elig.ServiceDate, this.meERxProvider));
            Writer.WriteElementString("RequestType", Elig.RequestType);
            Writer.WriteEndElement();
            return true;
            }
        /// <summary>
        /// Leaves out SubscriberEligibility.
        /// </summary>
        internal bool WritePatient(erxPatient Patient)
            {
            return WritePatient(Patient, false);
            }
        #endregion        
        #region MEDICATION
        /// <summary>
        /// Writes nothing and returns true when DrugDescription is empty. Otherwise eMedType picks
        /// the wrapper element name and WriteMedData fills it.
        /// </summary>
        internal bool WriteMedication(Medication Medication, enumSureScriptsMedType eMedType)
            {
            bool bReturn;
            try
                {
                if (Writer == null) throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                if (Medication == null) throw new Exception("CreateMedication: 'Medication is null'");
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
                        }
                    WriteMedData(Medication);

                    Writer.WriteEndElement();
                    }
                bReturn = true;
                }
            catch (Exception)
                {
                bReturn = false;
                }
            return bReturn;
            }
        /// <summary>
        /// Writes MedicationDispensed with the drug data followed by nested Pharmacy and Prescriber
        /// elements. There is no try and the nested results are ignored.
        /// </summary>
        internal void WriteDispensedMedication(DispensedMedication med, GalraNo.DataAccess.Erx.SureScriptsSettings settings)
            {
            Writer.WriteStartElement("MedicationDispensed");

            WriteMedData(med);

            WritePharmacy(med.Pharmacy);
            WritePrescriber(med.Prescriber,settings);

            Writer.WriteEndElement();
            }
        /// <summary>
        /// Writes the drug children into the element that is currently open, in a fixed order:
        /// DrugDescription, DrugCoded, Quantity, DaysSupply, Directions, Note, Refills,
        /// Substitutions, the three dates, Diagnosis, PriorAuthorization and
        /// DrugCoverageStatusCode. An exception partway returns false and leaves the children
        /// already written in place.
        /// </summary>
        internal bool WriteMedData(Medication Medication)
            {
            try
                {
                if (Writer == null) throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                if (Medication == null) throw new Exception("CreateMedication: 'Medication is null'");

                // DrugDescription is always written, through Utility.SubString with a limit of
                // 105.
                Writer.WriteElementString("DrugDescription", Utility.SubString(Medication.DrugDescription, 0, 105));
                WriteDrugCoded(Medication);
                WriteDrugQuantity(Medication);
                // A days supply of exactly 0 is treated like a missing one and left out.
                if (!String.IsNullOrEmpty(Medication.DaysSupplied) && Medication.DaysSupplied != "0")
                    Writer.WriteElementString("DaysSupply", Medication.DaysSupplied);

                if (!String.IsNullOrEmpty(Medication.Directions))
                    Writer.WriteElementString("Directions", Utility.SubString(Medication.Directions, 0, 140)); //SureScripts maximum text length is 140 texts or numbers

                if (!String.IsNullOrEmpty(Medication.Note))
                    Writer.WriteElementString("Note", Utility.SubString(Medication.Note, 0, 210)); //210 Max Message Per SureScripts Tech Support

                WriteRefillData(Medication);

                // The flag is inverted: SubstitutionAllowed true writes 0 and false writes 1.
                Writer.WriteElementString("Substitutions", Medication.SubstitutionAllowed ? "0" : "1");

                // Each date is written only when it is later than Utility.DefaultDate, which marks
                // unset values, and uses the provider's date format.
                if (Medication.WrittenDate > Utility.DefaultDate())
                    {
                    Writer.WriteElementString("WrittenDate", Utility.FormatDate(Medication.WrittenDate, this.meERxProvider));
                    }
                if (Medication.LastFillDate > Utility.DefaultDate())
                    {
                    Writer.WriteElementString("LastFillDate", Utility.FormatDate(Medication.LastFillDate, this.meERxProvider));
                    }
                if (Medication.EffectiveDate > Utility.DefaultDate())
                    {
                    Writer.WriteElementString("EffectiveDate", Utility.FormatDate(Medication.EffectiveDate, this.meERxProvider));
                    }

                // Diagnoses, PriorAuthorization and DrugCoverageStatusCode are not checked for
                // null; a null value throws into this method's catch.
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
        /// Each flag that is set writes its own DrugCoverageStatusCode element in this fixed order,
        /// so several can appear; for example NonFormulary and PriorAuthorizationRequired give NF
        /// followed by PA. With no flag set nothing is written.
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
        /// The block depends on Value alone; Qualifier is written even when empty.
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
        /// Writes one Diagnosis element per entry. The qualifier is the enum name as text and is
        /// left out for None; Primary and Secondary each need a non-empty value. An entry with
        /// neither code still gives an empty Diagnosis element.
        /// </summary>
        private void WriteDiagnosis(DiagnosisCollection Diagnoses)
            {
            if (Diagnoses.Count > 0)
                {
                foreach (Diagnosis d in Diagnoses)
                    {
                    Writer.WriteStartElement("Diagnosis");
                    if (d.ClinicalInformationQualifier != Diagnosis.enumClinicalInformationQualifier.None)
                        Writer.WriteElementString("ClinicalInformationQualifier", d.ClinicalInformationQualifier.ToString());
                    if (!string.IsNullOrEmpty(d.Primary.Value))
                        {
                        WriteDiagnosisCode(d.Primary, "Primary");
                        }
                    if (!string.IsNullOrEmpty(d.Secondary.Value))
                        {
                        WriteDiagnosisCode(d.Secondary, "Secondary");
                        }
                    Writer.WriteEndElement();
                    }
                }
            }

        /// <summary>
        /// Distinction becomes the element name, Primary or Secondary, around Qualifier and Value.
        /// </summary>
        private void WriteDiagnosisCode(DiagnosisCode DiagnosisCode, string Distinction)
            {
            Writer.WriteStartElement(Distinction);
            Writer.WriteElementString("Qualifier", DiagnosisCode.Qualifier);
            Writer.WriteElementString("Value", DiagnosisCode.Value);
            Writer.WriteEndElement();
            }
        /// <summary>
        /// Writes Quantity only when the quantity text is present. A missing or blank qualifier
        /// becomes 00, and CodeListQualifier is always 38; for example quantity " 30 " with no
        /// qualifier gives Qualifier 00 and Value 30.
        /// </summary>
        internal bool WriteDrugQuantity(Medication Medication)
            {
            try
                {
                if (Writer == null) throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                if (Medication == null) throw new Exception("CreateMedication: 'Medication is null'");
                if (!string.IsNullOrEmpty(Medication.Quantity))
                    {
                    string sQtyQualifier = string.Empty;
                    if (!string.IsNullOrEmpty(Medication.QuantityQualifier))
                        {
                        sQtyQualifier = Medication.QuantityQualifier.Trim();
                        }
                    Writer.WriteStartElement("Quantity");
                    Writer.WriteElementString("Qualifier", (!string.IsNullOrEmpty(sQtyQualifier)) ? sQtyQualifier : "00");
                    Writer.WriteElementString("Value", Medication.Quantity.Trim());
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
        /// The block is written only when ProductCode is present, so the ProductCode check inside
        /// always passes; each other field is written only when non-empty. DrugDBCode is trimmed
        /// and then limited to 35 with Utility.SubString.
        /// </summary>
        internal bool WriteDrugCoded(Medication Medication)
            {
            try
                {
                if (Writer == null) throw new Exception("CreateMedication: 'XmlTextWriter is null'");
                if (Medication == null) throw new Exception("CreateMedication: 'Medication is null'");
                if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode))
                    {
                    Writer.WriteStartElement("DrugCoded");
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode)) Writer.WriteElementString("ProductCode", Medication.DrugCoded.ProductCode);
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.ProductCodeQualifier)) Writer.WriteElementString("ProductCodeQualifier", Medication.DrugCoded.ProductCodeQualifier);
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DosageForm)) Writer.WriteElementString("DosageForm", Medication.DrugCoded.DosageForm);
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.Strength)) Writer.WriteElementString("Strength", Medication.DrugCoded.Strength);
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.StrengthUnits)) Writer.WriteElementString("StrengthUnits", Medication.DrugCoded.StrengthUnits);
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCode)) Writer.WriteElementString("DrugDBCode", Utility.SubString(Medication.DrugCoded.DrugDBCode.Trim(), 0, 35));
                    if (!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCodeQualifier)) Writer.WriteElementString("DrugDBCodeQualifier", Medication.DrugCoded.DrugDBCodeQualifier);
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
        /// eAS_NEEDED writes Refills with only the qualifier from RefillTypeXmlStr. Otherwise an
        /// empty quantity writes nothing, and a quantity that trims to exactly PRN, case included,
        /// writes only Qualifier PRN; for example " PRN" gives PRN alone, while "prn" and "3 " both
        /// give the RefillTypeXmlStr qualifier with Quantity "prn" or "3".
        /// </summary>
        internal bool WriteRefillData(Medication Medication)
            {
            try
                {
                if (Writer == null) throw new Exception("WriteRefillData: 'XmlTextWriter is null'");
                if (Medication == null) throw new Exception("WriteRefillData: 'Medication is null'");
                if (Medication.Refills.RefillType == enumSureScriptRefillType.eAS_NEEDED)
                    {
                    Writer.WriteStartElement("Refills");
                    Writer.WriteElementString("Qualifier", Medication.Refills.RefillTypeXmlStr);
                    Writer.WriteEndElement();
                    }
                else
                    {
                    if (!string.IsNullOrEmpty(Medication.Refills.Quantity))
                        {
                        Writer.WriteStartElement("Refills");
                        if (Medication.Refills.Quantity.Trim() == "PRN")
                            {
                            Writer.WriteElementString("Qualifier", "PRN");
                            }
                        else
                            {
                            Writer.WriteElementString("Qualifier", Medication.Refills.RefillTypeXmlStr);
                            Writer.WriteElementString("Quantity", Medication.Refills.Quantity.Trim());
                            }
                        Writer.WriteEndElement();
                        }
                    }
                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }

        #endregion
        /// <summary>
        /// The Specialty qualifier is always AM. A missing code writes nothing, and exceptions such
        /// as a null prescriber are swallowed silently.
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
        /// Returns true and writes nothing when all five fields are exactly empty strings. Null
        /// fields do not count as empty here, so an all-null address writes an empty Address
        /// element. The result is false whenever AddressLine1 is missing, even though the other
        /// parts were still written.
        /// </summary>
        private bool WriteAddress(Address Address)
            {
            try
                {
                if (Writer == null) throw new Exception("WriteAddress: 'XmlTextWriter is null'");
                if (Address == null) throw new Exception("WriteAddress: 'Address is null'");

                bool bSuccess = true;

                if (Address.AddressLine1 == string.Empty && Address.AddressLine2 == string.Empty && Address.City == string.Empty && Address.State == string.Empty && Address.Zip == string.Empty)
                    return true;

                Writer.WriteStartElement("Address");
                if (!string.IsNullOrEmpty(Address.AddressLine1))
                    {
                    Writer.WriteElementString("AddressLine1", Utility.SubString(Address.AddressLine1, 0, 35));
                    }
                else
                    {
                    bSuccess = false;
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
                    // State goes through Utility.SubString with a limit of 2, the address lines
                    // and city with 35, and the ZIP with 11.
                    Writer.WriteElementString("State", Utility.SubString(Address.State, 0, 2));
                    }
                if (!string.IsNullOrEmpty(Address.Zip))
                    {
                    Writer.WriteElementString("ZipCode", Utility.SubString(Address.Zip, 0, 11));
                    }
                // PlaceLocationQualifier follows ZipCode and is written only when there is a
                // second address line and the type is not one of the four prescriber add or update
                // types; without a given qualifier it defaults to AD2.
                if (!string.IsNullOrEmpty(Address.AddressLine2) && eType != enumSureScriptsMessageType.AddPrescriber && eType != enumSureScriptsMessageType.AddPrescriberLocation && eType != enumSureScriptsMessageType.UpdatePrescriber && eType != enumSureScriptsMessageType.UpdatePrescriberLocation)
                    {
                    if (!String.IsNullOrEmpty(Address.PlaceLocationQualifier))
                        Writer.WriteElementString("PlaceLocationQualifier", Address.PlaceLocationQualifier);
                    else
                        Writer.WriteElementString("PlaceLocationQualifier", "AD2");
                    }
                Writer.WriteEndElement();
                return bSuccess;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// Uses Name as the element name.
        /// </summary>
        internal bool WriteName(Name name)
            {
            return WriteName(name, "Name");
            }
        /// <summary>
        /// Strips credentials from the last name with settings.ProviderSuffixes and stores the
        /// result back into name, so the caller's object changes. Null settings writes the name
        /// unchanged.
        /// </summary>
        internal bool WriteProviderName(Name name, GalraNo.DataAccess.Erx.SureScriptsSettings settings)
            {
            if (settings != null)
                {
                name.LastName = Utility.StripProviderCredentials(name.LastName, settings.ProviderSuffixes);
                }
            return WriteName(name, "Name");
            }
        /// <summary>
        /// Opens csIDString only when a last or first name exists, and the optional parts are
        /// written only in that case. Returns false when nothing was written, and most callers
        /// ignore that. A null name throws into the catch.
        /// </summary>
        internal bool WriteName(Name name, string csIDString)
            {
            try
                {
                bool bSuccess = false;
                if (!string.IsNullOrEmpty(name.LastName) || !string.IsNullOrEmpty(name.FirstName))
                    {
                    Writer.WriteStartElement(csIDString);
                    if (!String.IsNullOrEmpty(name.LastName)) Writer.WriteElementString("LastName", Utility.SubString(name.LastName, 0, 35));
                    if (!String.IsNullOrEmpty(name.FirstName)) Writer.WriteElementString("FirstName", Utility.SubString(name.FirstName, 0, 35));
                    bSuccess = true;
                    }
                if (bSuccess)
                    {
                    if (!String.IsNullOrEmpty(name.MiddleName)) Writer.WriteElementString("MiddleName", Utility.SubString(name.MiddleName, 0, 35));
                    // Suffix and Prefix are limited to 10 through Utility.SubString; the other
                    // name parts use 35.
                    if (!String.IsNullOrEmpty(name.SuffixName)) Writer.WriteElementString("Suffix", Utility.SubString(name.SuffixName, 0, 10));
                    if (!String.IsNullOrEmpty(name.PrefixName)) Writer.WriteElementString("Prefix", Utility.SubString(name.PrefixName, 0, 10));
                    Writer.WriteEndElement();
                    }
                return bSuccess;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// Email goes through Utility.SubString with a limit of 80; an empty address writes nothing
        /// but returns true.
        /// </summary>
        internal bool WriteEmail(string EmailAddress)
            {
            try
                {
                if (!string.IsNullOrEmpty(EmailAddress))
                    Writer.WriteElementString("Email", Utility.SubString(EmailAddress, 0, 80));
                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// A date not after Utility.DefaultDate counts as unset and is skipped, but the method
        /// still returns true.
        /// </summary>
        internal bool WriteDateOfBirth(DateTime DateOfBirth)
            {
            try
                {
                if (DateOfBirth > Utility.DefaultDate()) Writer.WriteElementString("DateOfBirth", Utility.FormatDate(DateOfBirth, meERxProvider));
                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// Only female, male and unknown write a Gender letter; any other value writes nothing and
        /// still returns true.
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
        /// Uses Identification as the element name.
        /// </summary>
        internal bool WriteIdentification(IdentificationCollection IDList)
            {
            return WriteIdentification(IDList, "Identification");
            }
        /// <summary>
        /// Writes the ID list under csIDString, and an empty list writes nothing and returns false.
        /// ProviderUpdate writes a fixed set of entries; every other type writes each non-empty ID
        /// in list order. A null csIDString or IDList throws into the catch.
        /// </summary>
        internal bool WriteIdentification(IdentificationCollection IDList, string csIDString)
            {
            bool bSuccess;
            try
                {
                if (Writer == null) throw new Exception("WriteIdentification: 'XmlTextWriter is null'");
                // An empty element name falls back to Identification.
                if (csIDString.Length < 1) csIDString = "Identification";
                bSuccess = false;
                if (IDList.Count > 0)
                    {
                    Writer.WriteStartElement(csIDString);
                    // For ProviderUpdate the mutually defined ID is always written, even when
                    // Utility.GetID finds none, while DEA and NPI are written only when present
                    // and all other IDs are dropped.
                    if (this.eType == enumSureScriptsMessageType.ProviderUpdate)
                        {
                        Identification MutuallyDefined = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eMutuallyDefined), enumSureScriptsIDType.eMutuallyDefined);
                        Writer.WriteElementString(MutuallyDefined.IDTypeString, GetIDString(MutuallyDefined));
                        Identification DEA = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eDEA_NUMBER), enumSureScriptsIDType.eDEA_NUMBER);
                        if (!string.IsNullOrEmpty(DEA.Id))
                            {
                            Writer.WriteElementString(DEA.IDTypeString, GetIDString(DEA));
                            }
                        Identification NPI = new Identification(Utility.GetID(IDList, enumSureScriptsIDType.eNPI), enumSureScriptsIDType.eNPI);
                        if (!string.IsNullOrEmpty(NPI.Id))
                            {
                            Writer.WriteElementString(NPI.IDTypeString, GetIDString(NPI));
                            }
                        }
                    else
                        {
                        foreach (Identification id in IDList)
                            {
                            if (!string.IsNullOrEmpty(id.Id))
                                {
                                // SureScripts writes each ID whole. Every other provider,
                                // eOutbound included, splits it into pieces of 35 characters, and
                                // each piece becomes a repeated element with the same name.
                                if (this.meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.SureScripts)
                                    {
                                    Writer.WriteElementString(id.IDTypeString, GetIDString(id));
                                    }
                                else
                                    {
                                    string sLongString = GetIDString(id);
                                    // Rounds the piece count up. For an 80-character ID the count
                                    // is (80 + 34) / 35 = 3, giving pieces 0 to 34, 35 to 69 and
                                    // the last 10 characters. An ID of exactly 35 gives one piece:
                                    // the loop below does not run, and the last piece is the whole
                                    // string.
                                    string[] splitStrings = new string[(sLongString.Length + 35 - 1) / 35];
                                    for (int i = 0; i < splitStrings.Length - 1; i++)
                                        {
                                        splitStrings[i] = sLongString.Substring(i * 35, 35);
                                        }
                                    // The last piece takes everything that is left, so it can be
                                    // shorter than 35. The text being split is the GetIDString
                                    // output, so any Utility.ToSSGuid formatting is included in
                                    // the length.
                                    splitStrings[splitStrings.Length - 1] = sLongString.Substring((splitStrings.Length - 1) * 35);
                                    for (int i = 0; i < splitStrings.Length; i++)
                                        {
                                        Writer.WriteElementString(id.IDTypeString, splitStrings[i]);
                                        }
                                    }
                                }
                            }
                        }
                    Writer.WriteEndElement();
                    bSuccess = true;
                    }
                return bSuccess;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// Uses PhoneNumbers as the element name.
        /// </summary>
        internal bool WriteContactNumbers(ContactNumberCollection ContactNumbers)
            {
            return WriteContactNumbers(ContactNumbers, "PhoneNumbers");
            }
        /// <summary>
        /// Writes one Phone element per entry, with the number stripped by Utility.PhoneStrip and
        /// limited to 25, and the qualifier taken from TypeStr. Returns true only when at least one
        /// number was written; an empty collection writes nothing and returns false.
        /// </summary>
        internal bool WriteContactNumbers(ContactNumberCollection ContactNumbers, string csIDString)
            {
            bool bSuccess;
            try
                {
                if (Writer == null) throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");
                if (csIDString.Length < 1) csIDString = "PhoneNumbers";
                bSuccess = false;
                if (ContactNumbers.Count > 0)
                    {
                    Writer.WriteStartElement(csIDString);
                    foreach (ContactNumber cNumber in ContactNumbers)
                        {
                        Writer.WriteStartElement("Phone");
                        Writer.WriteElementString("Number", Utility.SubString(Utility.PhoneStrip(cNumber.Number), 0, 25));
                        Writer.WriteElementString("Qualifier", cNumber.TypeStr);
                        Writer.WriteEndElement();
                        bSuccess = true;
                        }
                    Writer.WriteEndElement();
                    }
                return bSuccess;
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
                if (Writer == null) throw new Exception("WriteMedRefills: 'XmlTextWriter is null'");
                if (MedRefills == null) throw new Exception("WriteMedRefills: 'MedRefills is null'");
                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }
        /// <summary>
        /// Writes all five DirectoryInformation children even when their values are empty. The two
        /// times go through Utility.ToSSDateTime without the universal-time conversion used for
        /// SentTime. A null argument throws after the wrapper has been opened, and the catch
        /// returns false.
        /// </summary>
        internal bool WriteDirectoryInformation(DirectoryInformation DirectoryInfo)
            {
            try
                {
                if (Writer == null) throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");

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
        /// ClinicName goes through Utility.SubString with a limit of 35; an empty name writes
        /// nothing and returns true.
        /// </summary>
        private bool WriteClinicName(string ClinicName)
            {
            try
                {
                if (Writer == null) throw new Exception("WriteContactNumbers: 'XmlTextWriter is null'");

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
        /// Writes its elements straight into the current parent, usually the body element.
        /// ReportDate is optional and always uses the RxHub date format, whatever the provider.
        /// PartnerAccountID and VersionID are always written.
        /// </summary>
        internal bool WritePharmacyDownLoad(PharmacyDownloadRequest PharmDownload)
            {
            try
                {
                Writer.WriteStartElement("PartnerAccountID");
                Writer.WriteString(PharmDownload.PartnerAccountID);
                Writer.WriteEndElement();
                if (PharmDownload.ReportDate > Utility.DefaultDate())
                    {
                    Writer.WriteStartElement("ReportDate");
                    Writer.WriteString(Utility.FormatDate(PharmDownload.ReportDate, Contract.Erx.enumEnrollmentType.RxHub));
                    Writer.WriteEndElement();
                    }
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
        /// <summary>
        /// Sets the root node name, namespaces, default status and To/From qualifiers for the
        /// message type, in three groups. The parameter hides the field of the same name, but the
        /// constructor passes the same value. Directory and provider types read meERxProvider, so
        /// it must already be set.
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
                    // For directory types the root node is set only for SureScripts, eOutbound or
                    // RxHub. Other providers leave it empty, and StartScript then fails when it
                    // writes the root element.
                    SSNameSpace = "http://www.surescripts.com/messaging";
                    // The RxHub branch sets the same root name as SureScripts and eOutbound.
                    if (meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.SureScripts || meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.eOutbound)
                        {
                        SSMessageNode = "Message";
                        }
                    else if (meERxProvider == GalraNo.Contract.Erx.enumEnrollmentType.RxHub)
                        {
                        SSMessageNode = "Message";
                        }

                    // Directory types use status Z and qualifier ZZZ for both To and From, and
                    // ProviderUpdate's RxHub root takes the PRVBRD namespace set next.
                    msDefaultStatus = "Z";
                    sToQualifier = "ZZZ";
                    sFromQualifier = "ZZZ";
                    sRxHubNamespace = "http://www.rxhub.net/schema/PRVBRD";
                    break;
                // History and eligibility types always get the root name Message and use the same
                // Z status and ZZZ qualifiers, with the SCRIPT namespace for RxHub.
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
                // Every other type, NewRx and RefillResponse included, uses status P, To qualifier
                // P and From qualifier D.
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
        /// <summary>
        /// v3.0 - new for Prescription History Request (RxChangeRequest)
        /// </summary>
        public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination)
            {
            // Passes true for WriteConsent, so the BenefitsCoordination element is always written
            // with a Consent child.
            return WriteBenefitsCoordination(benefitsCoordination, true);
            }
        /// <summary>
        /// Writes the block when consent is requested or when PayerName, CardholderID or GroupID
        /// differs from an empty string; each other field is compared the same way, and the two
        /// dates must be later than Utility.DefaultDate. A null Consent throws after the element
        /// has been opened, and the catch returns false.
        /// </summary>
        public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination, bool WriteConsent)
            {
            try
                {
                if (WriteConsent || benefitsCoordination.PayerName != string.Empty || benefitsCoordination.CardholderID != string.Empty || benefitsCoordination.GroupID != string.Empty)
                    {
                    Writer.WriteStartElement("BenefitsCoordination");
                    // Payer IDs are written under the PayerIdentification element name.
                    if (benefitsCoordination.PayerIDs.Count > 0) WriteIdentification(benefitsCoordination.PayerIDs, "PayerIdentification");
                    if (benefitsCoordination.PayerName != string.Empty) Writer.WriteElementString("PayerName", benefitsCoordination.PayerName);
                    if (benefitsCoordination.CardholderID != string.Empty) Writer.WriteElementString("CardholderID", benefitsCoordination.CardholderID);
                    if (benefitsCoordination.CardholderName != string.Empty) Writer.WriteElementString("CardholderName", benefitsCoordination.CardholderName);
                    if (benefitsCoordination.GroupID != string.Empty) Writer.WriteElementString("GroupID", benefitsCoordination.GroupID);
                    if (benefitsCoordination.EffectiveDate > Utility.DefaultDate()) Writer.WriteElementString("EffectiveDate", Utility.FormatDate(benefitsCoordination.EffectiveDate, this.meERxProvider));
                    if (benefitsCoordination.ExpirationDate > Utility.DefaultDate()) Writer.WriteElementString("ExpirationDate", Utility.FormatDate(benefitsCoordination.ExpirationDate, this.meERxProvider));
                    if (WriteConsent)
                        {
                        string sY_N = string.Empty;
                        // RxHub writes the consent upper-cased as given. SureScripts writes N only
                        // for n or N and Y for anything else, so an empty consent gives Y. For
                        // other providers, such as eOutbound, Consent is written empty.
                        if (this.meERxProvider == Contract.Erx.enumEnrollmentType.RxHub)
                            {
                            sY_N = benefitsCoordination.Consent.ToUpper();
                            }
                        else if (this.meERxProvider == Contract.Erx.enumEnrollmentType.SureScripts)
                            {
                            if (benefitsCoordination.Consent.ToUpper() == "N") { sY_N = "N"; } else { sY_N = "Y"; };
                            }
                        Writer.WriteElementString("Consent", sY_N);
                        }
                    // PBMMemberID comes after Consent, so it stays the last child of the block.
                    if (benefitsCoordination.PBMMemberID != string.Empty) Writer.WriteElementString("PBMMemberID", benefitsCoordination.PBMMemberID);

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
        /// Writes Source, then ThirdParty, then Identification holding SDPI, followed by
        /// OrganizationName inside ThirdParty. There is no try, so writer errors reach the caller.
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
        /// Writes Code, DescriptionCode and Description straight into the current element without a
        /// wrapper, skipping empty ones; Description is limited to 70.
        /// </summary>
        internal bool WriteMessageStatus(MessageStatus Msg)
            {
            try
                {
                if (!string.IsNullOrEmpty(Msg.Code)) Writer.WriteElementString("Code", Msg.Code);
                if (!string.IsNullOrEmpty(Msg.DescriptionCode)) Writer.WriteElementString("DescriptionCode", Msg.DescriptionCode);
                if (!string.IsNullOrEmpty(Msg.Description)) Writer.WriteElementString("Description", Utility.SubString(Msg.Description, 0, 70));
                }
            catch (Exception)
                {
                return false;
                }
            return true;
            }
        /// <summary>
        /// Always writes a Response element. When Approved is set, eAPPROVED gives Approved and
        /// eAPPROVED_WITH_CHANGES gives ApprovedWithChanges. When it is not set, only eDENIED
        /// writes a child. Any other pairing leaves Response empty. Notes are limited to 70.
        /// </summary>
        internal bool WriteResponseStatus(ApprovalStatus Status)
            {
            Writer.WriteStartElement("Response");
            if (Status.Approved)
                {
                if (Status.Response == enumSureScriptsRefillStatus.eAPPROVED)
                    {
                    Writer.WriteStartElement("Approved");
                    if (!string.IsNullOrEmpty(Status.Note)) Writer.WriteElementString("Note", Utility.SubString(Status.Note, 0, 70));
                    Writer.WriteEndElement();
                    }
                else if (enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES == Status.Response)
                    {
                    Writer.WriteStartElement("ApprovedWithChanges");
                    if (!string.IsNullOrEmpty(Status.Note)) Writer.WriteElementString("Note", Utility.SubString(Status.Note, 0, 70));
                    Writer.WriteEndElement();
                    }
                }
            else
                {
                if (enumSureScriptsRefillStatus.eDENIED == Status.Response)
                    {
                    // With the new-prescription-to-follow reason, the note is written as
                    // DenialReason and no DenialReasonCode is given.
                    if (enumSureScriptsDenyReason.eDENY_NEWRX_TO_FOLLOW == Status.DenyReason)
                        {
                        Writer.WriteStartElement("DeniedNewPrescriptionToFollow");
                        if (!string.IsNullOrEmpty(Status.Note)) Writer.WriteElementString("DenialReason", Utility.SubString(Status.Note, 0, 70));
                        Writer.WriteEndElement();
                        }
                    else
                        {
                        Writer.WriteStartElement("Denied");
                        // The code comes from DenyString and is left out for eNONE; the free-text
                        // note follows it as DenialReason.
                        if (Status.DenyReason != enumSureScriptsDenyReason.eNONE) Writer.WriteElementString("DenialReasonCode", Status.DenyString);
                        if (!string.IsNullOrEmpty(Status.Note)) Writer.WriteElementString("DenialReason", Utility.SubString(Status.Note, 0, 70));
                        Writer.WriteEndElement();
                        }
                    }
                }
            Writer.WriteEndElement();
            return true;
            }

        /// <summary>
        /// Writes the RxHub Security block: an empty Username, then Sender and Receiver elements
        /// that are always present. Their secondary and tertiary IDs are written only when they are
        /// non-blank after trimming, and the untrimmed value is the one written.
        /// </summary>
        private bool WriteRxHubSecurity(RoutingInfo Header)
            {
            bool bRetvalue = false;
            Writer.WriteStartElement("Security");
            Writer.WriteStartElement("UsernameToken");
            Writer.WriteElementString("Username", string.Empty);
            Writer.WriteEndElement();
            Writer.WriteStartElement("Sender");
            if (Header.Sender.SecondaryIdentification.Trim() != string.Empty) Writer.WriteElementString("SecondaryIdentification", Header.Sender.SecondaryIdentification);
            if (Header.Sender.TertiaryIdentification.Trim() != string.Empty) Writer.WriteElementString("TertiaryIdentification", Header.Sender.TertiaryIdentification);
            Writer.WriteEndElement();
            Writer.WriteStartElement("Receiver");
            if (Header.Receiver.SecondaryIdentification.Trim() != string.Empty) Writer.WriteElementString("SecondaryIdentification", Header.Receiver.SecondaryIdentification);
            if (Header.Receiver.TertiaryIdentification.Trim() != string.Empty) Writer.WriteElementString("TertiaryIdentification", Header.Receiver.TertiaryIdentification);
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return bRetvalue;
            }
        #region RxHubProviderUpdates
        /// <summary>
        /// Writes the BroadCast element with fixed qualifier PC and type U. ActionCode is a 0
        /// followed by the enum's integer value, so value 2 gives 02 and value 12 gives 012.
        /// </summary>
        internal bool BroadCastWriter(RxHubProviderUpdateRequest.enumBroadcastActionCode enumBroadcastActionCode)
            {
            bool bRetvalue = false;
            Writer.WriteStartElement("BroadCast");
            Writer.WriteElementString("BroadCastQualifier", "PC");
            Writer.WriteStartElement("BroadCastAction");
            Writer.WriteElementString("TypeCoded", "U");
            Writer.WriteElementString("ActionCode", string.Format("0{0}", Convert.ToString(Convert.ToInt32(enumBroadcastActionCode))));
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            return bRetvalue;
            }

        /// <summary>
        /// Treats the service level as bit flags, and each set bit writes a SupportQualifier
        /// element in ascending bit order; for example 5 gives NP then PC, and 96 gives MH then EL.
        /// Text that does not parse becomes 0, as does null by Convert.ToInt32, and any value of 0
        /// or less writes no TransactionSupport element.
        /// </summary>
        private bool WriteTransactionSupport(string ServiceLevel)
            {
            int iServiceLevel = 0;
            bool bRetvalue = false;
            try
                {
                iServiceLevel = Convert.ToInt32(ServiceLevel);
                }
            catch
                {
                iServiceLevel = 0;
                }
            if (iServiceLevel > 0)
                {
                Writer.WriteStartElement("TransactionSupport");
                //If Service Level the NP (1)new Prescription Request
                if ((iServiceLevel & 1) == 1)
                    Writer.WriteElementString("SupportQualifier", "NP");
                // If Service Level is PR (2)Prescription Request
                if ((iServiceLevel & 2) == 2)
                    Writer.WriteElementString("SupportQualifier", "PR");
                // If Service Level is PC (4)Cancel Rx
                if ((iServiceLevel & 4) == 4)
                    Writer.WriteElementString("SupportQualifier", "PC");
                // If Service Level is RF (8)Rx History
                if ((iServiceLevel & 8) == 8)
                    Writer.WriteElementString("SupportQualifier", "RF");
                // If Service Level is CX (16)Canceel Rx
                if ((iServiceLevel & 16) == 16)
                    Writer.WriteElementString("SupportQualifier", "CX");
                // If Service Level is MH (32)Patient Prescription Medication History
                if ((iServiceLevel & 32) == 32)
                    Writer.WriteElementString("SupportQualifier", "MH");
                // If Service Level is El (64)Benefits Coordination
                if ((iServiceLevel & 64) == 64)
                    Writer.WriteElementString("SupportQualifier", "EL");

                Writer.WriteEndElement();
                }
            bRetvalue = true;

            return bRetvalue;
            }
        #endregion
        private string GetNonce()
            {
            byte[] randomBytes = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator randNum = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                randNum.GetBytes(randomBytes);
                }
            return (BitConverter.ToUInt32(randomBytes, 0) % 9999).ToString();
            }
        /// <summary>
        /// Writes AccountID, VersionID, a Taxonomy element and, when the report date is set,
        /// DirectoryDate in the SureScripts date format. All of these go straight into the current
        /// parent.
        /// </summary>
        internal bool WriteDirectoryDownLoad(PharmacyDownloadRequest PharmDownload)
            {
            try
                {
                Writer.WriteElementString("AccountID", PharmDownload.PartnerAccountID);
                Writer.WriteElementString("VersionID", PharmDownload.VersionID);

                Writer.WriteStartElement("Taxonomy");
                // The first code is used for the full and nightly pharmacy download types, and the
                // second for every other type.
                Writer.WriteElementString("TaxonomyCode", (eType == enumSureScriptsMessageType.DirectoryDownloadFullPharmacy || eType == enumSureScriptsMessageType.DirectoryDownloadNightlyPharmacy) ? "183500000X" : "193200000X");
                Writer.WriteEndElement();

                if (PharmDownload.ReportDate > Utility.DefaultDate())
                    {
                    Writer.WriteStartElement("DirectoryDate");
                    Writer.WriteString(Utility.FormatDate(PharmDownload.ReportDate, Contract.Erx.enumEnrollmentType.SureScripts));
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
        /// File ID, social security, provider ID and mutually defined IDs go through
        /// Utility.ToSSGuid; every other ID type is returned unchanged.
        /// </summary>
        private string GetIDString(Identification ID)
            {
            string sIDString = string.Empty;
            switch (ID.IdType)
                {
                case enumSureScriptsIDType.eFILE_ID:
                case enumSureScriptsIDType.eSOCIAL_SECURITY:
                case enumSureScriptsIDType.ePROVIDER_ID:
                case enumSureScriptsIDType.eMutuallyDefined:
                    sIDString = Utility.ToSSGuid(ID.Id);
                    break;
                default:
                    sIDString = ID.Id;
                    break;
                }
            return sIDString;
            }

        /// <summary>
        /// Opens an arbitrary element that must be closed with EndCustomElement before EndBody or
        /// EndScript, or those will close it instead of their own element.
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
        /// Writes text into the current element; WriteString escapes markup characters such as
        /// ampersand and angle brackets.
        /// </summary>
        internal bool WriteCustomElementText(string Text)
            {
            Writer.WriteString(Text);
            return true;
            }
        #region IDisposable Members
        /// <summary>
        /// Closes the XML writer and then the string writer. XMLString keeps only what EndScript
        /// captured, so text written after EndScript, or without it, is not kept.
        /// </summary>
        public void Dispose()
            {
            if (Writer != null)
                {
                Writer.Close();
                }
            if (this.sw != null)
                {
                this.sw.Close();
                this.sw.Dispose();
                }
            }
        #endregion
        }
    }
