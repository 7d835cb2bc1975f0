/*
 * Turns the XML of e-prescribing messages into the contract objects: routing headers, prescribers,
 * patients, pharmacies, medications, benefits and directory data. The provider type is passed once
 * to the constructor and kept in a field. It decides how the header is parsed and whether a
 * transaction-support service level is read. Public and internal Read methods build each object
 * from small private readers, which all take values through GetNodeText, so missing elements
 * become empty strings rather than nulls. Almost every reader catches and discards its own
 * exceptions, so a parse failure gives back an object filled only up to the step that failed,
 * never an exception.
 */
using System;
using System.Collections;
using System.Xml;
using GalraNo.Contract.Erx;


namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Stateless apart from the provider type, so one instance can be reused for any number of
    /// nodes of the same message dialect.
    /// </summary>
    public class XMLReaderBase
    {
        /// <summary>
        /// The parameterless form chains to the typed constructor with ncpdp, so both paths store
        /// the provider in the same way.
        /// </summary>
        public XMLReaderBase() : this(enumEnrollmentType.ncpdp) { }
        /// <summary>
        /// Selects the dialect: ncpdp reads Authentication or Security credentials from the header,
        /// and sureScripts reads Security and Mailbox by XPath plus TransactionSupport in
        /// ReadPrescriber and the two-argument ReadPharmacy. Any other value skips both header
        /// branches.
        /// </summary>
        private enumEnrollmentType meERxProvider = enumEnrollmentType.ncpdp;

        public XMLReaderBase(enumEnrollmentType Type)
        {
            meERxProvider = Type;
        }


        /// <summary>
        /// Expects the header element itself. To and From are read for every provider, then the
        /// provider-specific block runs, then MessageID, RelatesToMessageID and SentTime. A null
        /// node still gives an empty RoutingInfo rather than null.
        /// </summary>
        public RoutingInfo ReadHeader(XmlNode node)
        {
            RoutingInfo routingInfo = null;
            // Any exception is swallowed, so the caller gets a partly filled RoutingInfo, with
            // every field set before the failing step kept and every later field left at its
            // default.
            try
            {
                routingInfo = new RoutingInfo();
                if (node != null)
                {
                    routingInfo.To = GetNodeText(node, "To");
                    routingInfo.From = GetNodeText(node, "From");
                    if (meERxProvider == enumEnrollmentType.ncpdp)
                    {
                        // Authentication wins when both blocks are present, and Security is read
                        // only as a fallback. If Security has no UsernameToken child, the indexer
                        // yields null and GetNodeText turns that into empty strings.
                        if (node["Authentication"] != null)
                        {
                            routingInfo.LoginId = GetNodeText(node["Authentication"], "LoginID");
                            routingInfo.Password = GetNodeText(node["Authentication"], "Password");
                        }
                        else if (node["Security"] != null)
                        {
                            routingInfo.LoginId = GetNodeText(node["Security"]["UsernameToken"], "Username");
                            routingInfo.Password = GetNodeText(node["Security"]["UsernameToken"], "Password");
                        }
                        // GetNodeText never returns null, so this is true as soon as either
                        // credential element holds any text. For example, a LoginID with an empty
                        // Password still sets AuthenticateInd.
                        routingInfo.AuthenticateInd = ((routingInfo.LoginId != string.Empty) || (routingInfo.Password != string.Empty))  ;
                        // Only the presence of a TestIndicator element counts, so even an empty or
                        // "0" TestIndicator marks the message as a test.
                        routingInfo.TestMessageInd = (node["TestIndicator"] != null);
                        routingInfo.SMSVersion = GetNodeText(node, "SMSVersion");
                        // These three lines assume AppVersion is already non-null on a new
                        // RoutingInfo. If it were null, the exception would be swallowed here and
                        // MessageID, SentTime and RelatesToMessageID would stay unread.
                        routingInfo.AppVersion.ApplicationVersion = GetNodeText(node["AppVersion"], "ApplicationVersion");
                        routingInfo.AppVersion.AppName = GetNodeText(node["AppVersion"], "AppName");
                        routingInfo.AppVersion.VendorName = GetNodeText(node["AppVersion"], "VendorName");
                    }
                    else if (meERxProvider == enumEnrollmentType.sureScripts)
                    {
                        // The namespace manager binds the prefix "def" to the header's own
                        // namespace, because XPath cannot match elements in a default namespace
                        // without a prefix.
                        XmlNamespaceManager nsm = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                        nsm.AddNamespace("def", node.NamespaceURI);
                        nsm.PushScope();
                        // Here the test flag depends on the content, not on presence: only the
                        // exact text "1" counts, and "true", "Y" or a missing element all give
                        // false.
                        routingInfo.TestMessageInd = (GetNodeText(node, "TestMessage") == "1");
                        // These paths are absolute from the document root, so they find
                        // /Message/Header wherever the passed node sits. The passed node only
                        // supplies the namespace and the owning document.
                        routingInfo.Sender = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Sender", nsm)); ;
                        routingInfo.Receiver = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Receiver", nsm));
                        routingInfo.MailBox = ReadMailbox(node.SelectSingleNode("/def:Message/def:Header/def:Mailbox", nsm));
                    }

                    // new Guid throws a FormatException on an empty or malformed MessageID.
                    // Because this line comes first, such a failure also leaves RelatesToMessageID
                    // and SentTime unset.
                    routingInfo.MessageId = new Guid(GetNodeText(node, "MessageID"));
                    routingInfo.RelatesToMessageId = GetNodeText(node, "RelatesToMessageID");
                    routingInfo.SentTime = Utility.ConvertToDate(GetNodeText(node, "SentTime"));
                }
            }
            catch (Exception ex)
            {

            }

            return routingInfo;
        }

        /// <summary>
        /// Returns an empty MailBox when Node is null, so RoutingInfo.MailBox is non-null even when
        /// the header has no Mailbox element.
        /// </summary>
        private MailBox ReadMailbox(XmlNode Node)
        {
            MailBox mailBox = null;
            try
            {
                mailBox = new MailBox();

                if (Node != null)
                {
                    mailBox.MailboxID = GetNodeText(Node, "MailboxID");
                    mailBox.AcknowledgementID = GetNodeText(Node, "AcknowledgementID");
                    mailBox.DeliveredID = GetNodeText(Node, "DeliveredID");
                }

            }

            catch (Exception ex)
            {
            }

            return mailBox;
        }


        /// <summary>
        /// There is no null check of its own. When the XPath found no Sender or Receiver,
        /// GetNodeText receives null and returns empty strings, so a SecurityEntity is still
        /// created.
        /// </summary>
        private SecurityEntity ReadSecurity(XmlNode Node)
        {
            SecurityEntity entity = null;
            try
            {
                entity = new SecurityEntity();
                entity.SecondaryIdentification = GetNodeText(Node, "SecondaryIdentification");
                entity.TertiaryIdentification = GetNodeText(Node, "TertiaryIdentification");
            }
            catch (Exception ex)
            {

            }

            return entity;
        }


        /// <summary>
        /// Central lookup used by nearly every reader. The indexer returns the first child element
        /// whose Name equals NodeName, and InnerText joins the text of all its descendants. A null
        /// Node or a missing child gives string.Empty.
        /// </summary>
        private string GetNodeText(XmlNode Node, string NodeName) 
        {
            try
            {
                // The name match is on the qualified name, so an element written with a prefix
                // such as "x:To" is not found by "To" and reads as empty.
                if (Node != null && Node[NodeName] != null)
                {
                   return Node[NodeName].InnerText;
                }
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetNodeText, typed for XmlElement. ReadContactNumbers uses it because its
        /// loop variables are already cast to XmlElement.
        /// </summary>
        private string GetElementText(XmlElement Node, string NodeName) 
        {
            try
            {
                if (Node != null && Node[NodeName] != null)
                {
                   return Node[NodeName].InnerText;
                }
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
            }

            return string.Empty;
        }

        #region Reader Methods

        /// <summary>
        /// Combines two lookup styles. Nested blocks (Name, Address, Identification, PhoneNumbers,
        /// Specialty) are found by XPath evaluated against Node with NSM, while ClinicName, Email
        /// and TransactionSupport must be direct children of Node. Alias must be a prefix
        /// registered in NSM.
        /// </summary>
        internal Prescriber ReadPrescriber(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Prescriber p = null;
            try
            {
                p = new Prescriber();

                if (Node != null )
                {
                    // The path is built by appending the step to XPathQuery and then formatting.
                    // For example, XPathQuery "def:Prescriber" with Alias "def" gives
                    // "def:Prescriber/def:Name". Since the whole string goes through
                    // string.Format, any brace in XPathQuery would be read as a format item.
                    p.Name = this.ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name",Alias), NSM));
                    // The agent reuses the name reader, so its FirstName and LastName children are
                    // read straight from PrescriberAgent.
                    p.AgentName = this.ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PrescriberAgent", Alias), NSM));
                    p.ClinicName = GetNodeText(Node, "ClinicName");
                    p.EmailAddress = GetNodeText(Node, "Email");
                    p.Address = this.ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    p.PrescriberIDs = this.ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));;
                    p.ContactNumbers = this.ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                    // The Specialty element is looked up once for SpecialtyCode and again for
                    // Qualifier. If it is absent, both become empty strings.
                    p.SpecialtyCode = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "SpecialtyCode");
                    p.SpecialtyQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "Qualifier");

                    // ServiceLevel is only filled for sureScripts. For ncpdp it keeps whatever
                    // default Prescriber gives it.
                    if (meERxProvider == enumEnrollmentType.sureScripts)
                        p.ServiceLevel = this.ReadTransactionSupport(Node["TransactionSupport"]);

                }

            }

            catch (Exception ex)
            {
            }

            return p;
        }


        /// <summary>
        /// Builds one Identification per child element of the identification block, taking the
        /// child's text as the id and its element name as the type. A null Node gives an empty
        /// collection.
        /// </summary>
        private IdentificationCollection ReadIdentification(XmlNode Node)
        {
            IdentificationCollection collection = null;

            try
            {
                collection = new IdentificationCollection();

                if (Node != null)
                {
                    Identification identification;
                    enumSureScriptsIDType idType;
                    // Each child is cast to XmlElement. A comment or other non-element child would
                    // throw on the cast, the catch below would swallow it, and only the ids read
                    // before it would be returned.
                    foreach (XmlElement child in Node.ChildNodes)
                    {
                        identification = new Identification();
                        // Any element name not listed in the switch keeps this eSPI default. For
                        // example, an unknown <Foo>123</Foo> is stored as an SPI id with value
                        // 123.
                        idType = enumSureScriptsIDType.eSPI;
                        identification.Id = child.InnerText;

                        // The match is exact and case-sensitive on the qualified name, so "npi" or
                        // a prefixed "x:NPI" also fall back to eSPI.
                        switch (child.Name)
                        {
                            case "SPI":
                                idType = enumSureScriptsIDType.eSPI;
                                break;
                            case "FileID":
                                idType = enumSureScriptsIDType.eFILE_ID;
                                break;

                            case "StateLicenseNumber":
                                idType = enumSureScriptsIDType.eSTATE_LICENSE_NUMBER;
                                break;

                            case "MedicareNumber":
                                idType = enumSureScriptsIDType.eMEDICARE_NUMBER;
                                break;

                            case "MedicaidNumber":
                                idType = enumSureScriptsIDType.eMEDICAID_NUMBER;
                                break;

                            case "DentistLicenseNumber":
                                idType = enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER;
                                break;

                            case "UPIN":
                                idType = enumSureScriptsIDType.eUPIN;
                                break;

                            case "PPONumber":
                                idType = enumSureScriptsIDType.ePPO_NUMBER;
                                break;

                            case "DEANumber":
                                idType = enumSureScriptsIDType.eDEA_NUMBER;
                                break;

                            case "SocialSecurity":
                                idType = enumSureScriptsIDType.eSOCIAL_SECURITY;
                                break;

                            case "NPI":
                                idType = enumSureScriptsIDType.eNPI;
                                break;

                            case "PriorAuthorization":
                                idType = enumSureScriptsIDType.ePRIOR_AUTHORIZATION;
                                break;

                            case "NCPDPID":
                                idType = enumSureScriptsIDType.eNCPDP;
                                break;

                            case "PayerID":
                                idType = enumSureScriptsIDType.ePAYER_ID;
                                break;

                            case "BINLocationNumber":
                                idType = enumSureScriptsIDType.eBIN_LOCATION_NUMBER;
                                break;

                            case "HIN":
                                idType = enumSureScriptsIDType.eHIN;
                                break;

                            case "SecondaryCoverage":
                                idType = enumSureScriptsIDType.eSECONDARY_COVERAGE;
                                break;

                            case "NAICCode":
                                idType = enumSureScriptsIDType.eNAIC_CODE;
                                break;

                            case "PromotionNumber":
                                idType = enumSureScriptsIDType.ePROMOTION_NUMBER;
                                break;

                            case "PlanNumber":
                                idType = enumSureScriptsIDType.ePlanNumber;
                                break;

                            case "CardHolderID":
                                idType = enumSureScriptsIDType.eCardHolderID;
                                break;

                            case "GroupNumber":
                                idType = enumSureScriptsIDType.eGroupNumber;
                                break;

                            case "MutuallyDefined":
                                idType = enumSureScriptsIDType.eMutuallyDefined;
                                break;

                            case "PersonCode":
                                idType = enumSureScriptsIDType.ePersonCode;
                                break;

                            case "FormularyList":
                                idType = enumSureScriptsIDType.eFormularyList;
                                break;

                            case "CoverageListID":
                                idType = enumSureScriptsIDType.eCoverageListID;
                                break;

                            case "CoPayID":
                                idType = enumSureScriptsIDType.eCoPayID;
                                break;

                            case "PersonalIDNumber":
                                idType = enumSureScriptsIDType.ePersonalIDNumber;
                                break;

                            case "FacilityNumber":
                                idType = enumSureScriptsIDType.eFacilityNumber;
                                break;

                            case "ContractNumber":
                                idType = enumSureScriptsIDType.eContractNumber;
                                break;

                            case "ElectronicDevicePin":
                                idType = enumSureScriptsIDType.eElectronicDevicePin;
                                break;

                            case "HCFA":
                                idType = enumSureScriptsIDType.eHCFA;
                                break;

                            case "UserID":
                                idType = enumSureScriptsIDType.eUserID;
                                break;

                            case "FacilityNetworkNumber":
                                idType = enumSureScriptsIDType.eFacilityNetworkNumber;
                                break;

                            case "TIN":
                                idType = enumSureScriptsIDType.eTIN;
                                break;

                            case "SubmitterNumber":
                                idType = enumSureScriptsIDType.eSubmitterNumber;
                                break;

                            case "ProviderUID":
                                idType = enumSureScriptsIDType.eProviderUID;
                                break;
                        }

                        identification.IdType = idType;

                        // Duplicates are kept as they are. Two NPI children give two entries with
                        // the same IdType.
                        collection.Add(identification);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return collection;
        }


        /// <summary>
        /// A null Node gives a Name whose parts stay at their defaults. The XML children Prefix and
        /// Suffix fill PrefixName and SuffixName.
        /// </summary>
        private Name ReadName(XmlNode Node)
        {
            Name name = null;

            try
            {
                name = new Name();

                if (Node != null)
                {
                    name.FirstName = GetNodeText(Node, "FirstName");
                    name.LastName = GetNodeText(Node, "LastName");
                    name.MiddleName = GetNodeText(Node, "MiddleName");
                    name.PrefixName = GetNodeText(Node, "Prefix");
                    name.SuffixName = GetNodeText(Node, "Suffix");
                }
            }
            catch (Exception ex)
            {
            }

            return name;
        }


        /// <summary>
        /// Reads the five postal fields from direct children. The XML element ZipCode fills Zip,
        /// and AddressLine2 is empty when absent.
        /// </summary>
        internal Address ReadAddress(XmlNode Node)
        {
            Address address = null;

            try
            {
                address = new Address();

                if (Node != null)
                {
                    address.AddressLine1 = GetNodeText(Node, "AddressLine1");
                    address.AddressLine2 = GetNodeText(Node, "AddressLine2");
                    address.City = GetNodeText(Node, "City");
                    address.State = GetNodeText(Node, "State");
                    address.Zip = GetNodeText(Node, "ZipCode");
                }
            }
            catch (Exception ex)
            {
            }

            return address;
        }


        /// <summary>
        /// Same mix as ReadPrescriber: Name, Address, Identification and PhoneNumbers are found by
        /// XPath built from XPathQuery and Alias, while Gender, DateOfBirth and Email are direct
        /// children of Node.
        /// </summary>
        internal erxPatient ReadPatient(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            erxPatient patient = null;
            try
            {
                patient = new erxPatient();

                if (Node != null )
                {
                    patient.Name = this.ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name", Alias), NSM));
                    patient.Gender = this.ReadGender(Node, "Gender");
                    // The date text goes through Utility.ConvertToDate. A missing DateOfBirth
                    // passes an empty string to it.
                    patient.DateOfBirth = Utility.ConvertToDate(GetNodeText(Node, "DateOfBirth"));
                    patient.EMailAddress = GetNodeText(Node, "Email");
                    patient.Address = this.ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    patient.PatientIds = this.ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    patient.ContactNumbers = this.ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                }

            }

            catch (Exception ex)
            {
            }

            return patient;
        }


        /// <summary>
        /// Value is the name of the child element to read, not the gender text itself.
        /// </summary>
        private enumSureScriptsGender ReadGender(XmlNode Node, string Value)
        {
            enumSureScriptsGender gender = enumSureScriptsGender.eUNKNOWN;

            try
            {
                if (Node != null)
                {
                    // Upper-casing makes the match case-insensitive, so "m" and "M" both give
                    // male. A missing element gives an empty string and falls through to eUNKNOWN.
                    string val = GetNodeText(Node, Value).ToUpper();
                    switch (val)
                    {
                        case "M":
                            gender = enumSureScriptsGender.eMALE;
                            break;

                       case "F":
                            gender = enumSureScriptsGender.eFEMALE;
                            break;


                        default :
                            gender = enumSureScriptsGender.eUNKNOWN;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return gender;
        }


        /// <summary>
        /// Each child of PhoneNumbers must have its own Number and Qualifier child elements. A
        /// child without a Qualifier still adds an entry, typed eUNKNOWN.
        /// </summary>
        private ContactNumberCollection ReadContactNumbers(XmlNode Node)
        {
            ContactNumberCollection collection = null;

            try
            {
                collection = new ContactNumberCollection();

                if (Node != null)
                {
                    ContactNumber number;
                    enumSureScriptsCNType type;

                    foreach (XmlElement child in Node.ChildNodes)
                    {
                        number = new ContactNumber();
                        type = enumSureScriptsCNType.eUNKNOWN;
                        number.Number = GetElementText(child, "Number");

                        // Unlike ReadGender, this match is case-sensitive, so "fx" does not become
                        // fax. Any code not listed keeps the eUNKNOWN set above.
                        switch (GetElementText(child, "Qualifier"))
                        {
                            case "BN":
                                type = enumSureScriptsCNType.ePAGER;
                                break;

                            case "CP":
                                type = enumSureScriptsCNType.eCELL;
                                break;

                            case "FX":
                                type = enumSureScriptsCNType.eFAX;
                                break;

                            case "HP":
                                type = enumSureScriptsCNType.eHOME_PHONE;
                                break;

                            case "NP":
                                type = enumSureScriptsCNType.eNIGHT_PHONE;
                                break;

                            case "TE":
                                type = enumSureScriptsCNType.eTELEPHONE;
                                break;

                            case "WP":
                                type = enumSureScriptsCNType.eWORK_PHONE;
                                break;

                            case "EM":
                                type = enumSureScriptsCNType.eEMAIL;
                                break;
                        }

                        number.Type = type;
                        collection.Add(number);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return collection;
        }


        /// <summary>
        /// PayerIdentification is found by XPath and parsed as an identification list, while the
        /// other benefit fields are direct children of Node. The two dates go through
        /// Utility.ConvertToDate.
        /// </summary>
        internal BenefitsCoordination ReadBenefitsCoordination(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            BenefitsCoordination benefitsCoordination = null;

            try
            {
                benefitsCoordination = new BenefitsCoordination();

                if (Node != null)
                {
                    benefitsCoordination.Consent = GetNodeText(Node, "Consent");
                    benefitsCoordination.PayerIDs = this.ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PayerIdentification", Alias), NSM));
                    benefitsCoordination.PayerName = GetNodeText(Node, "PayerName");
                    benefitsCoordination.CardholderID = GetNodeText(Node, "CardholderID");
                    benefitsCoordination.CardholderName = GetNodeText(Node, "CardholderName");
                    benefitsCoordination.GroupID = GetNodeText(Node, "GroupID");
                    benefitsCoordination.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                    benefitsCoordination.ExpirationDate = Utility.ConvertToDate(GetNodeText(Node, "ExpirationDate"));
                    benefitsCoordination.PBMMemberID = GetNodeText(Node, "PBMMemberID");
                }
            }
            catch (Exception ex)
            {
            }

            return benefitsCoordination;
        }


        /// <summary>
        /// Reads each node in order into a Medication and adds it to an untyped ArrayList. The same
        /// XPathQuery is passed for every node, so it has to be relative to each node to pick up
        /// that node's own DrugCoded, Quantity and Refills.
        /// </summary>
        internal ArrayList ReadMedications(XmlNodeList Nodes, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ArrayList collection = null;

            try
            {
                collection = new ArrayList();

                if (Nodes != null)
                {
                    Medication med;

                    foreach (XmlNode child in Nodes)
                    {
                        med = new Medication();
                        // ReadMedication catches its own exceptions and always creates a
                        // Medication first, so the list gets one entry per node, even if some are
                        // only partly filled.
                        med = ReadMedication(child, NSM,  Alias,  XPathQuery);

                        collection.Add(med);

                    }
                }
            }
            catch (Exception ex)
            {
            }

            return collection;
        }

        /// <summary>
        /// Scalar fields come from direct children of Node. DrugCoded, Quantity and Refills are
        /// found by the XPath built from XPathQuery and Alias.
        /// </summary>
        private Medication ReadMedication(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Medication med = null;

            try
            {
                med = new Medication();

                if (Node != null)
                {
                    med.DrugDescription = GetNodeText(Node, "DrugDescription");
                    med.DrugCoded = this.ReadDrugCode(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DrugCoded", Alias), NSM));
                        

                    // The Quantity element is selected three times, once for each of Qualifier,
                    // Value and CodeListQualifier. A missing Quantity leaves all three empty.
                    med.QuantityQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Qualifier");
                    med.Quantity = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Value");
                    med.CodeListQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "CodeListQualifier");
                    med.DaysSupplied = GetNodeText(Node, "DaysSupply");
                    med.Directions = GetNodeText(Node, "Directions");
                    med.Refills = this.ReadRefills(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Refills", Alias), NSM));
                    med.WrittenDate = Utility.ConvertToDate(GetNodeText(Node, "WrittenDate"));
                    med.LastFillDate = Utility.ConvertToDate(GetNodeText(Node, "LastFillDate"));
                    med.Note = GetNodeText(Node, "Note");

                    // Only the exact text "1" allows substitution. Any other code, or a missing
                    // element, gives false.
                    med.SubstitutionAllowed = ((GetNodeText(Node, "Substitutions") == "1") ? true : false);

                    // The hash input is the element's full markup, including its attributes and
                    // children, so any change in the medication's XML changes what
                    // Utility.HashValue receives.
                    med.HashValue = Utility.HashValue(Node.OuterXml);
                }

            }
            catch (Exception ex)
            {
            }

            return med;

        }


        /// <summary>
        /// A null Node gives MedicationRefills with its defaults, so the refill type is not set in
        /// that case.
        /// </summary>
        private MedicationRefills ReadRefills(XmlNode Node)
        {
            MedicationRefills refills = null;

            try
            {
                refills = new MedicationRefills();

                if (Node != null)
                {
                    refills.Quantity = GetNodeText(Node, "Quantity");
                    // Only the qualifier "R" means a counted number of refills. Any other
                    // qualifier, including an empty one, is read as as-needed.
                    refills.RefillType = ((GetNodeText(Node, "Qualifier") == "R") ? enumSureScriptRefillType.eNUMBER_OF_REFILLS : enumSureScriptRefillType.eAS_NEEDED);
                }
            }
            catch (Exception ex)
            {
            }

            return refills;
        }


        /// <summary>
        /// Has no null check of its own. A missing DrugCoded node reaches GetNodeText as null,
        /// which yields empty strings for all seven fields.
        /// </summary>
        private CodedDrug ReadDrugCode(XmlNode Node)
        {
            CodedDrug drug = null;

            try
            {
                drug = new CodedDrug();
                drug.DosageForm = GetNodeText(Node, "DosageForm");
                drug.DrugDBCode = GetNodeText(Node, "DrugDBCode");
                drug.DrugDBCodeQualifier = GetNodeText(Node, "DrugDBCodeQualifier");
                drug.Strength = GetNodeText(Node, "Strength");
                drug.StrengthUnits = GetNodeText(Node, "StrengthUnits");
                drug.ProductCode = GetNodeText(Node, "ProductCode");
                drug.ProductCodeQualifier = GetNodeText(Node, "ProductCodeQualifier");
            }
            catch (Exception ex)
            {
            }

            return drug;
        }


        /// <summary>
        /// The XPath form is for callers that hold a namespace manager. Unlike the other overload,
        /// EmailAddress and StoreName are read from the element the XPathQuery itself selects, and
        /// the tag name used is EmailAddress, not Email.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Pharmacy p = null;
            try
            {
                p = new Pharmacy();

                if (Node != null)
                {
                    p.Address = this.ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    p.PharmacyIDs = this.ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    p.ContactNumbers = this.ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                    // Only this overload fills Pharmacist. The other overload reads
                    // PharmacistAgent alone.
                    p.Pharmacist = this.ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Pharmacist", Alias), NSM));
                    p.EmailAddress = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "EmailAddress");
                    p.StoreName = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "StoreName");
                    p.PharmacistAgent = this.ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PharmacistAgent", Alias), NSM));
                }
            }
            catch (Exception ex)
            {
            }

            return p;
        }

        /// <summary>
        /// Plain child lookups by local element name, for pharmacy elements in no namespace or in
        /// the default namespace. Here the email tag is Email, and TransactionSupport is read only
        /// for sureScripts.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, string XPathQuery)
        {
            Pharmacy p = null;
            try
            {
                p = new Pharmacy();

                if (Node != null)
                {
                    p.Address = this.ReadAddress(Node["Address"]);
                    p.PharmacyIDs = this.ReadIdentification(Node["Identification"]);
                    p.ContactNumbers = this.ReadContactNumbers(Node["PhoneNumbers"]);
                    p.EmailAddress = GetNodeText(Node, "Email");
                    p.StoreName = GetNodeText(Node, "StoreName");
                    p.PharmacistAgent = this.ReadName(Node["PharmacistAgent"]);
                  
                    if (meERxProvider == enumEnrollmentType.sureScripts)
                        p.ServiceLevel = this.ReadTransactionSupport(Node["TransactionSupport"]);
                }
            }

            catch (Exception ex)
            {
            }

            return p;
        }

        /// <summary>
        /// Each code found among the children adds its own power of two: NP 1, PR 2, PC 4, RF 8, CX
        /// 16, MH 32, EL 64. For example, children NP, RF and CX give 1 + 8 + 16 = 25, returned as
        /// "25".
        /// </summary>
        public string ReadTransactionSupport(XmlNode Node)
        {
            int Serviceleve = 0;
            // A null node or one with no known codes gives "0". This method has no try/catch, so
            // any exception reaches the caller.
            if (Node != null)
            {
                foreach (XmlNode tsNode in Node)
                {
                    // The checks add rather than set bits, so a repeated code is counted twice.
                    // For example, NP twice gives 2, the same total as a single PR.
                    if (tsNode.InnerText == "NP")
                    {
                        Serviceleve = Serviceleve + 1; ;
                    }
                    if (tsNode.InnerText == "PR")
                    {
                        Serviceleve = Serviceleve + 2;
                    }
                    if (tsNode.InnerText == "PC")
                    {
                        Serviceleve = Serviceleve + 4;
                    }
                    if (tsNode.InnerText == "RF")
                    {
                        Serviceleve = Serviceleve + 8;
                    }
                    if (tsNode.InnerText == "CX")
                    {
                        Serviceleve = Serviceleve + 16;
                    }
                    if (tsNode.InnerText == "MH")
                    {
                        Serviceleve = Serviceleve + 32;
                    }
                    if (tsNode.InnerText == "EL")
                    {
                        Serviceleve = Serviceleve + 64;
                    }
                }
            }
            return Serviceleve.ToString();
        }

        /// <summary>
        /// Builds a Pharmacy from each node by direct child lookups, as in the two-argument
        /// ReadPharmacy. In addition it reads Status and LastModifiedDate, and it always reads
        /// ServiceLevel whatever the provider.
        /// </summary>
        internal ArrayList ReadPharmacies(XmlNodeList Nodes)
        {
            ArrayList collection = null;

            try
            {
                collection = new ArrayList();

                if (Nodes != null)
                {
                    Pharmacy p;

                    // An exception in any node ends the loop. The catch below swallows it, and
                    // only the pharmacies added before that node are returned.
                    foreach (XmlNode child in Nodes)
                    {
                        p = new Pharmacy();
                        p.Address = this.ReadAddress(child["Address"]);
                        p.PharmacyIDs = this.ReadIdentification(child["Identification"]);
                        p.ContactNumbers = this.ReadContactNumbers(child["PhoneNumbers"]);
                        p.EmailAddress = GetNodeText(child, "Email");
                        p.StoreName = GetNodeText(child, "StoreName");
                        p.PharmacistAgent = this.ReadName(child["PharmacistAgent"]);
                        p.ServiceLevel = this.ReadTransactionSupport(child["TransactionSupport"]);
                        p.Status = GetNodeText(child, "Status");
                        p.LastUpdate = Utility.ConvertToDate(GetNodeText(child, "LastModifiedDate"));

                        collection.Add(p);
                    }
                }
            }

            catch (Exception ex)
            {
            }

            return collection;
        }

        /// <summary>
        /// Lets other classes in the assembly reach the private GetNodeText, with the same rule of
        /// empty string for a null node or a missing child.
        /// </summary>
        internal string ReadSingleNode(XmlNode Node, string NodeName)
        {
           return GetNodeText(Node, NodeName);
        }

     
        /// <summary>
        /// Reads the directory fields from direct children of Node only. The two active times go
        /// through Utility.ConvertToDate.
        /// </summary>
        internal DirectoryInformation ReadDirectoryInfo(XmlNode Node, XmlNamespaceManager nsm, string Alias,  string MessageLocator)
        {
            DirectoryInformation dirInfo = null;
            try
            {
                dirInfo = new DirectoryInformation();
                if (Node != null)
                {
                    dirInfo.PortalID = GetNodeText(Node, "PortalID");
                    dirInfo.AccountID = GetNodeText(Node, "AccountID");
                    dirInfo.ServiceLevel = GetNodeText(Node, "ServiceLevel");
                    dirInfo.ActiveStartTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveStartTime"));
                    dirInfo.ActiveEndTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveEndTime"));
                }
            }
            catch (Exception)
            {
            }
            return dirInfo;
        }

       
        #endregion
    }
}
