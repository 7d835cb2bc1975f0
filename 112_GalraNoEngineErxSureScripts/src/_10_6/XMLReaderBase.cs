/*
 * Turns the XML of prescription-network messages into contract objects: a header node becomes
 * RoutingInfo, and body fragments become prescribers, patients, pharmacies, medications, coverage
 * and response status. Most readers create their result object first and fill it only when the
 * node is present, so a missing section gives an empty object rather than null. Most leaf values
 * go through GetNodeText, which returns the empty string for a missing node, a missing child or
 * any error, and the composite readers call the smaller ones (name, address, identification,
 * contact numbers) for their parts. Overloads that take an XmlNamespaceManager, an alias and an
 * XPath prefix locate sub-sections by namespaced XPath, while the others use direct child lookups
 * by element name. The enrollment type fixed at construction decides which header layout is read
 * and whether transaction-support levels are collected.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    using System.Collections;
    using System.Xml;
    using GalraNo.Contract.Erx;

    /// <summary>
    /// Mostly common read methods for 8.1 messages and 10.6
    /// There are some minor differences in 10.6 message which are handled with an if stmt and passed in enumeration
    /// </summary>
    public class XMLReaderBase
    {
        /// <summary>
        /// Defaults to the eERX enrollment type, which selects the credential-reading branch of
        /// ReadHeader and leaves ServiceLevel unread on single prescribers and pharmacies.
        /// </summary>
        public XMLReaderBase() : this(enumEnrollmentType.eERX)
        {
        }
        /// <summary>
        /// Enrollment type shared by every read: ReadHeader branches on it, and only the
        /// ePrescriber value turns on the ServiceLevel read in ReadPrescriber and in the
        /// ReadPharmacy overloads that take no namespace manager.
        /// </summary>
        private enumEnrollmentType meERxProvider = enumEnrollmentType.eERX;
        /// <summary>
        /// Sets the enrollment type for the lifetime of the reader; no other member assigns it, so
        /// one instance reads every message with the same layout rules.
        /// </summary>
        public XMLReaderBase(enumEnrollmentType Type)
        {
            meERxProvider = Type;
        }
        /// <summary>
        /// Builds RoutingInfo from a message header node. To, From, MessageID, RelatesToMessageID
        /// and SentTime are read for every enrollment type; credentials, version and signature data
        /// only for eERX and eTransmitter; sender, receiver and mailbox only for ePrescriber.
        /// </summary>
        public RoutingInfo ReadHeader(XmlNode node)
        {
            RoutingInfo ri = null;
            try
            {
                // The object is created before the null check, so a null header still returns a
                // non-null RoutingInfo with none of the fields below set.
                ri = new RoutingInfo();

                if (node != null)
                {
                    ri.To = GetNodeText(node, "To");
                    ri.From = GetNodeText(node, "From");

                    // eERX and eTransmitter share this element-name layout; any type other than
                    // these and ePrescriber skips both branches and gets only the common fields
                    // read after them.
                    if ((meERxProvider == enumEnrollmentType.eERX) || meERxProvider == enumEnrollmentType.eTransmitter)
                    {
                        // Authentication wins when both Authentication and Security are present;
                        // Security is consulted only when Authentication is absent.
                        if (node["Authentication"] != null)
                        {
                            ri.LoginId = GetNodeText(node["Authentication"], "LoginID");
                            ri.Password = GetNodeText(node["Authentication"], "Password");
                        }
                        else if (node["Security"] != null)
                        {
                            // If Security has no UsernameToken child, the indexer yields null and
                            // GetNodeText turns that into empty strings instead of throwing.
                            ri.LoginId = GetNodeText(node["Security"]["UsernameToken"], "Username");
                            ri.Password = GetNodeText(node["Security"]["UsernameToken"], "Password");
                        }
                        // Marks the message as carrying credentials when either value differs from
                        // the empty string; a login ID with no password, for example, still sets
                        // it.
                        ri.AuthenticateInd = ri.LoginId != string.Empty || ri.Password != string.Empty;
                        // Only the presence of TestIndicator matters here, whatever its text; the
                        // ePrescriber branch instead requires the exact text "1" in TestMessage.
                        ri.TestMessageInd = node["TestIndicator"] != null;
                        ri.SMSVersion = GetNodeText(node, "SMSVersion");
                        // A missing AppVersion or DigitalSignature element gives a null node, and
                        // GetNodeText then returns empty strings for these properties.
                        ri.AppVersion.ApplicationVersion = GetNodeText(node["AppVersion"], "ApplicationVersion");
                        ri.AppVersion.AppName = GetNodeText(node["AppVersion"], "AppName");
                        ri.AppVersion.VendorName = GetNodeText(node["AppVersion"], "VendorName");
                        ri.DigitalSignature.DigestValue = GetNodeText(node["DigitalSignature"], "DigestValue");
                        ri.DigitalSignature.SignatureValue = GetNodeText(node["DigitalSignature"], "SignatureValue");
                        ri.DigitalSignature.X509Data = GetNodeText(node["DigitalSignature"], "X509Data");

                    }
                    else if (meERxProvider == enumEnrollmentType.ePrescriber)
                    {
                        // Binds the prefix def to the header's own namespace so the XPath below
                        // can address namespaced elements, which unprefixed XPath names would not
                        // match.
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                        nsmgr.AddNamespace("def", node.NamespaceURI);
                        // PushScope comes after AddNamespace, so def sits in the outer scope and
                        // stays visible to every query below.
                        nsmgr.PushScope();
                        ri.TestMessageInd = GetNodeText(node, "TestMessage") == "1";
                        // These paths start with a slash, so they are evaluated from the document
                        // root rather than from node, and they expect the document element to be
                        // Message with Header as its child.
                        ri.Sender = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Sender", nsmgr));
                        ri.Receiver = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Receiver", nsmgr));
                        // When a path matches nothing, ReadSecurity and ReadMailbox receive null
                        // and still return empty objects.
                        ri.MailBox = ReadMailbox(node.SelectSingleNode("/def:Message/def:Header/def:Mailbox", nsmgr));
                    }

                    // new Guid throws FormatException when MessageID is missing (empty text) or
                    // not in a GUID format, so a header without a valid MessageID makes ReadHeader
                    // throw instead of returning.
                    ri.MessageId = new Guid(GetNodeText(node, "MessageID"));
                    ri.RelatesToMessageId = GetNodeText(node, "RelatesToMessageID");
                    // SentTime text is handed to Utility.ConvertToDate as is, including the empty
                    // string when the element is missing.
                    ri.SentTime = Utility.ConvertToDate(GetNodeText(node, "SentTime"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ri;
        }


        /// <summary>
        /// Reads the mailbox identifiers used by the ePrescriber header; a null node gives a
        /// MailBox whose fields are left unset.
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
                throw ex;
            }
            return mailBox;
        }

        /// <summary>
        /// Reads the two identification fields of a header sender or receiver. There is no null
        /// check here: GetNodeText returns the empty string for a null node, so a missing Sender or
        /// Receiver still yields an object with both fields empty.
        /// </summary>
        private SecurityEntity ReadSecurity(XmlNode Node)
        {
            SecurityEntity secureEntity = null;
            try
            {
                secureEntity = new SecurityEntity();

                secureEntity.SecondaryIdentification = GetNodeText(Node, "SecondaryIdentification");
                secureEntity.TertiaryIdentification = GetNodeText(Node, "TertiaryIdentification");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return secureEntity;
        }

        /// <summary>
        /// Central leaf reader: Node[NodeName] finds the first child element whose qualified name
        /// equals NodeName, and that element's InnerText, all descendant text joined, is returned.
        /// A null node, a missing child or any exception gives the empty string, which is why
        /// callers can pass unchecked lookups such as node["Quantity"]. Because matching is on the
        /// qualified name, a child written with a namespace prefix is not found by its local name
        /// alone.
        /// </summary>
        private string GetNodeText(XmlNode Node, string NodeName)
        {
            try
            {
                if (Node != null && Node[NodeName] != null)
                {
                    return Node[NodeName].InnerText;
                }
                return string.Empty;
            }
            catch (Exception)
            { }
            // Reached only when the lookup threw; the error is dropped and treated like a missing
            // element.
            return string.Empty;

        }
        /// <summary>
        /// Same lookup and same empty-string rules as GetNodeText, typed for an XmlElement;
        /// ReadContactNumbers uses it on each phone entry.
        /// </summary>
        private string GetElementText(XmlElement Node, string NodeName)
        {
            try
            {
                if (Node != null && Node[NodeName] != null)
                {
                    return Node[NodeName].InnerText;
                }
                return string.Empty;
            }
            catch (Exception)
            { }
            return string.Empty;

        }
        /// <summary>
        /// Namespaced variant: XPathQuery addresses the prescriber element relative to Node, or
        /// from the root when it starts with a slash, and each section is found by appending
        /// "/alias:Element". For example XPathQuery "p:Prescriber" with Alias "p" looks up the name
        /// at "p:Prescriber/p:Name". ClinicName, Email and TransactionSupport are still read as
        /// direct children of Node.
        /// </summary>
        internal Prescriber ReadPrescriber(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Prescriber pre = null;

            try
            {
                pre = new Prescriber();

                if (Node != null)
                {
                    // XPathQuery becomes part of the format string, so any brace in it is read as
                    // format syntax and can make string.Format throw or substitute Alias.
                    pre.Name = (ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name", Alias), NSM)));
                    // PrescriberAgent goes through the same Name reader, so an agent gets first,
                    // last, middle, prefix and suffix just like the prescriber.
                    pre.AgentName = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PrescriberAgent", Alias), NSM));
                    pre.ClinicName = GetNodeText(Node, "ClinicName");
                    pre.EmailAddress = GetNodeText(Node, "Email");
                    pre.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    pre.PrescriberIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    pre.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));

                    // Specialty is selected once for each of its two fields; a missing Specialty
                    // gives null, and GetNodeText returns empty text for both.
                    pre.SpecialtyCode = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "SpecialtyCode");
                    pre.SpecialtyQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "Qualifier");
                    // Only ePrescriber readers collect transaction support; for other types
                    // ServiceLevel keeps whatever the Prescriber constructor set.
                    if (meERxProvider == enumEnrollmentType.ePrescriber)
                    {
                        pre.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pre;
        }
        /// <summary>
        /// Direct-child variant for fragments found without a namespace manager, as in
        /// DispensedMedications; it reads the same fields as the XPath overload.
        /// </summary>
        internal Prescriber ReadPrescriber(XmlNode Node)
        {
            Prescriber pre = null;

            try
            {
                pre = new Prescriber();

                if (Node != null)
                {
                    pre.Name = (ReadName(Node["Name"]));
                    pre.AgentName = ReadName(Node["PrescriberAgent"]);
                    pre.ClinicName = GetNodeText(Node, "ClinicName");
                    pre.EmailAddress = GetNodeText(Node, "Email");
                    pre.Address = ReadAddress(Node["Address"]);
                    pre.PrescriberIDs = ReadIdentification(Node["Identification"]);
                    pre.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);

                    pre.SpecialtyCode = GetNodeText(Node["Specialty"], "SpecialtyCode");
                    pre.SpecialtyQualifier = GetNodeText(Node["Specialty"], "Qualifier");
                    if (meERxProvider == enumEnrollmentType.ePrescriber)
                    {
                        pre.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pre;
        }
        /// <summary>
        /// Turns each child element of an identification block into an Identification, keeping
        /// document order and duplicates. The element name selects the ID type and its InnerText is
        /// the ID value; for example &lt;NPI&gt;123&lt;/NPI&gt; becomes Id "123" with eNPI. A null
        /// node gives an empty collection.
        /// </summary>
        private IdentificationCollection ReadIdentification(XmlNode Node)
        {
            IdentificationCollection ids = null;

            try
            {
                ids = new IdentificationCollection();

                if (Node != null)
                {
                    Identification id;
                    enumSureScriptsIDType lType;

                    // The loop casts every child to XmlElement, so a non-element child such as an
                    // XML comment raises InvalidCastException, which leaves the method through the
                    // rethrow.
                    foreach (XmlElement child in Node.ChildNodes)
                    {
                        id = new Identification();

                        id.Id = child.InnerText;

                        // Names are matched exactly and case-sensitively on the element's
                        // qualified name, so a prefixed element such as x:NPI reaches the default
                        // case.
                        switch (child.Name)
                        {
                            // Identifier for a Practitioner, see SPI keys 1 & 3
                            case "SPI":
                                lType = enumSureScriptsIDType.eSPI;
                                break;
                            // a unique File ID assigned to your Practitioner record
                            case "FileID":
                                lType = enumSureScriptsIDType.eFILE_ID;
                                break;
                            // The state license number of the prescriber.
                            case "StateLicenseNumber":
                                lType = enumSureScriptsIDType.eSTATE_LICENSE_NUMBER;
                                break;
                            // The Medicare identification number assigned by the Heath Care Financing Administration.
                            case "MedicareNumber":
                                lType = enumSureScriptsIDType.eMEDICARE_NUMBER;
                                break;
                            // The state-assigned number for Medicaid
                            case "MedicaidNumber":
                                lType = enumSureScriptsIDType.eMEDICAID_NUMBER;
                                break;
                            // A license number assigned by the state in which the prescriber resides.
                            case "DentistLicenseNumber":
                                lType = enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER;
                                break;
                            // Unique Physician Identification Number assigned by Medicare, formerly HCFA
                            case "UPIN":
                                lType = enumSureScriptsIDType.eUPIN;
                                break;
                            // A Physician Practice Organization (PPO) number.
                            case "PPONumber":
                                lType = enumSureScriptsIDType.ePPO_NUMBER;
                                break;
                            // The Drug Enforcement Agency (DEA) number of the prescriber.
                            case "DEANumber":
                                lType = enumSureScriptsIDType.eDEA_NUMBER;
                                break;
                            // The social security number of the prescriber.
                            case "SocialSecurity":
                                lType = enumSureScriptsIDType.eSOCIAL_SECURITY;
                                break;
                            // A National Provider Identification (NPI) number assigned for health care services.
                            case "NPI":
                                lType = enumSureScriptsIDType.eNPI;
                                break;
                            // A prior authorization number that a pharmacy can give to a payer.
                            case "PriorAuthorization":
                                lType = enumSureScriptsIDType.ePRIOR_AUTHORIZATION;
                                break;
                            // The national pharmacy identifier.
                            case "NCPDPID":
                                lType = enumSureScriptsIDType.eNCPDP;
                                break;
                            // The identifier assigned to a Pharmacy Benefit Manager (PBM) or payer by the NCPDP.
                            case "PayerID":
                                lType = enumSureScriptsIDType.ePAYER_ID;
                                break;
                            // The Bank Identification Number (BIN).
                            case "BINLocationNumber":
                                lType = enumSureScriptsIDType.eBIN_LOCATION_NUMBER;
                                break;
                            // household insurance number.
                            case "HIN":
                                lType = enumSureScriptsIDType.eHIN;
                                break;
                            // A unique coordination member ID for a COB transaction
                            case "SecondaryCoverage":
                                lType = enumSureScriptsIDType.eSECONDARY_COVERAGE;
                                break;
                            // The National Association Insurance Commissioner (NAIC) code.
                            case "NAICCode":
                                lType = enumSureScriptsIDType.eNAIC_CODE;
                                break;
                            // The promotion number.
                            case "PromotionNumber":
                                lType = enumSureScriptsIDType.ePROMOTION_NUMBER;
                                break;
                            // The plan number.
                            case "PlanNumber":
                                lType = enumSureScriptsIDType.ePlanNumber;
                                break;
                            // The cardholder identification number.
                            case "CardHolderID":
                                lType = enumSureScriptsIDType.eCardHolderID;
                                break;
                            // A number identifying a group of prescribers.
                            case "GroupNumber":
                                lType = enumSureScriptsIDType.eGroupNumber;
                                break;
                            // mutually defined value that ONLY sender and receiver understand
                            case "MutuallyDefined":
                                lType = enumSureScriptsIDType.eMutuallyDefined;
                                break;
                            // Code to identify which person has access.
                            case "PersonCode":
                                lType = enumSureScriptsIDType.ePersonCode;
                                break;
                            // An identifier for a formulary list.
                            case "FormularyList":
                                lType = enumSureScriptsIDType.eFormularyList;
                                break;
                            // An identification of the drug list by patient insurance number followed by the element technical value for Date of Service.
                            case "CoverageListID":
                                lType = enumSureScriptsIDType.eCoverageListID;
                                break;
                            // Unique ID for the member requirements
                            case "CoPayID":
                                lType = enumSureScriptsIDType.eCoPayID;
                                break;
                            // The personal identification number of the pharmacy or prescriber.
                            case "PersonalIDNumber":
                                lType = enumSureScriptsIDType.ePersonalIDNumber;
                                break;
                            // This is the facility number of either the pharmacy or the prescriber.
                            case "FacilityNumber":
                                lType = enumSureScriptsIDType.eFacilityNumber;
                                break;
                            // A contract number assigned by the payer to a pharmacy.
                            case "ContractNumber":
                                lType = enumSureScriptsIDType.eContractNumber;
                                break;
                            // electronic device security pin
                            case "ElectronicDevicePin":
                                lType = enumSureScriptsIDType.eElectronicDevicePin;
                                break;
                            // The Health Care Financial Association provider number.
                            case "HCFA":
                                lType = enumSureScriptsIDType.eHCFA;
                                break;
                            // The prescriber's or pharmacy's unique user id.
                            case "UserID":
                                lType = enumSureScriptsIDType.eUserID;
                                break;
                            // The number for a pharmacy instore within a bigger network.
                            case "FacilityNetworkNumber":
                                lType = enumSureScriptsIDType.eFacilityNetworkNumber;
                                break;
                            // The payer-assigned tax ID number of the client's employer. Can be social security number if the client is not employed.
                            case "TIN":
                                lType = enumSureScriptsIDType.eTIN;
                                break;
                            // A submitter identification.
                            case "SubmitterNumber":
                                lType = enumSureScriptsIDType.eSubmitterNumber;
                                break;
                            // A provider UID
                            case "ProviderUID":
                                lType = enumSureScriptsIDType.eProviderUID;
                                break;
                            // Any name not listed, including a prefixed one, is recorded as eSPI
                            // rather than rejected.
                            default:
                                lType = enumSureScriptsIDType.eSPI;
                                break;
                        }

                        id.IdType = lType;
                        ids.Add(id);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;

            }

            return ids;
        }

        /// <summary>
        /// Reads the five name parts from direct children; the Prefix and Suffix elements feed
        /// PrefixName and SuffixName. A null node returns a Name with nothing set.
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
                throw ex;
            }


            return name;
        }
        /// <summary>
        /// Reads a postal address from direct children; the ZipCode element maps to Zip. It is
        /// internal, so other classes in the assembly can call it.
        /// </summary>
        internal Address ReadAddress(XmlNode Node)
        {
            Address addr = null;

            try
            {
                addr = new Address();
                if (Node != null)
                {
                    addr.AddressLine1 = GetNodeText(Node, "AddressLine1");
                    addr.AddressLine2 = GetNodeText(Node, "AddressLine2");
                    addr.City = GetNodeText(Node, "City");
                    addr.State = GetNodeText(Node, "State");
                    addr.Zip = GetNodeText(Node, "ZipCode");
                    addr.PlaceLocationQualifier = GetNodeText(Node, "PlaceLocationQualifier");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return addr;
        }
        /// <summary>
        /// Builds an erxPatient: relationship, gender, birth date and email come from direct
        /// children of Node, while name, address, identification and phone numbers are located by
        /// XPathQuery plus "/alias:Element", as in ReadPrescriber.
        /// </summary>
        internal erxPatient ReadPatient(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            erxPatient erxPatientRef = null;

            try
            {
                erxPatientRef = new erxPatient();
                if (Node != null)
                {
                    // Relationship text that Enum.Parse cannot read makes it throw, and that
                    // exception leaves ReadPatient through the rethrow.
                    erxPatientRef.PatientRelationship = ReadPatientRelationship(GetNodeText(Node, "PatientRelationship"));
                    erxPatientRef.Name = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name", Alias), NSM));
                    // ReadGender receives the patient node and the element name, not the gender
                    // text itself.
                    erxPatientRef.Gender = ReadGender(Node, "Gender");
                    erxPatientRef.DateOfBirth = Utility.ConvertToDate(GetNodeText(Node, "DateOfBirth"));
                    erxPatientRef.EMailAddress = GetNodeText(Node, "Email");
                    erxPatientRef.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    erxPatientRef.PatientIds = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    erxPatientRef.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return erxPatientRef;
        }

        /// <summary>
        /// Maps relationship text to the enum by member name or by number. Missing text becomes
        /// "0", and Enum.Parse accepts any numeric string even when no member has that value, so
        /// "0" and "9" both parse; non-numeric text that is not a member name, matched
        /// case-sensitively, throws ArgumentException.
        /// </summary>
        private erxPatient.enumPatientRelationship ReadPatientRelationship(string Relationship)
        {
            string sPatientRelationship = Relationship;
            if (string.IsNullOrEmpty(Relationship))
            {
                sPatientRelationship = "0";
            }
            return (erxPatient.enumPatientRelationship)Enum.Parse(typeof(erxPatient.enumPatientRelationship), sPatientRelationship);
        }

        /// <summary>
        /// Upper-cases the gender text, so "m" and "M" both give eMALE and "f" and "F" both give
        /// eFEMALE; any other text, including a missing element, gives eUNKNOWN.
        /// </summary>
        private enumSureScriptsGender ReadGender(XmlNode Node, string Value)
        {
            enumSureScriptsGender gender = enumSureScriptsGender.eUNKNOWN;

            try
            {
                if (Node != null)
                {
                    string lstrGender = GetNodeText(Node, Value).ToUpper();
                    if (lstrGender == "M") gender = enumSureScriptsGender.eMALE;
                    else if (lstrGender == "F") gender = enumSureScriptsGender.eFEMALE;
                    else gender = enumSureScriptsGender.eUNKNOWN;
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return gender;
        }

        /// <summary>
        /// Each child of the phone block is one entry whose Number and Qualifier children give the
        /// number and its type; for example an entry with Qualifier FX becomes an eFAX number.
        /// Children are cast to XmlElement, entries keep document order, and a null node gives an
        /// empty collection.
        /// </summary>
        private ContactNumberCollection ReadContactNumbers(XmlNode Node)
        {
            ContactNumberCollection contactNumbers = null;

            try
            {
                contactNumbers = new ContactNumberCollection();
                if (Node != null)
                {
                    ContactNumber lclsNumber;
                    enumSureScriptsCNType lType;

                    foreach (XmlElement child in Node.ChildNodes)
                    {
                        lclsNumber = new ContactNumber();
                        lType = enumSureScriptsCNType.eUNKNOWN;

                        lclsNumber.Number = GetElementText(child, "Number");
                        // Qualifier codes are compared exactly and case-sensitively; a missing
                        // Qualifier gives the empty string and lands in the default case as
                        // eUNKNOWN.
                        switch (GetElementText(child, "Qualifier"))
                        {
                            case "BN":
                                lType = enumSureScriptsCNType.ePAGER;
                                break;
                            case "CP":
                                lType = enumSureScriptsCNType.eCELL;
                                break;
                            case "FX":
                                lType = enumSureScriptsCNType.eFAX;
                                break;
                            case "HP":
                                lType = enumSureScriptsCNType.eHOME_PHONE;
                                break;
                            case "NP":
                                lType = enumSureScriptsCNType.eNIGHT_PHONE;
                                break;
                            case "TE":
                                lType = enumSureScriptsCNType.eTELEPHONE;
                                break;
                            case "WP":
                                lType = enumSureScriptsCNType.eWORK_PHONE;
                                break;
                            // EM is mapped alongside the phone codes, so an email entry appears in
                            // the same collection with type eEMAIL and its address in Number.
                            case "EM":
                                lType = enumSureScriptsCNType.eEMAIL;
                                break;
                            default:
                                lType = enumSureScriptsCNType.eUNKNOWN;
                                break;
                        }

                        lclsNumber.Type = lType;
                        contactNumbers.Add(lclsNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return contactNumbers;
        }

        /// <summary>
        /// Reads coverage data: payer identifiers come from the PayerIdentification section found
        /// by XPath, every other field from direct children of Node, with the two dates passed as
        /// raw text to Utility.ConvertToDate.
        /// </summary>
        internal BenefitsCoordination ReadBenefitsCoordination(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            BenefitsCoordination bc = null;

            try
            {
                bc = new BenefitsCoordination();
                if (Node != null)
                {
                    bc.Consent = GetNodeText(Node, "Consent");
                    bc.PayerIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PayerIdentification", Alias), NSM));
                    bc.PayerName = GetNodeText(Node, "PayerName");
                    bc.CardholderID = GetNodeText(Node, "CardholderID");
                    bc.CardholderName = GetNodeText(Node, "CardholderName");
                    bc.GroupID = GetNodeText(Node, "GroupID");
                    bc.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                    bc.ExpirationDate = Utility.ConvertToDate(GetNodeText(Node, "ExpirationDate"));
                    bc.PBMMemberID = GetNodeText(Node, "PBMMemberID");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bc;
        }

        /// <summary>
        /// Reads each node of the list with ReadMedication, using the same namespace manager, alias
        /// and XPath prefix for all of them, and returns the results in list order; a null list
        /// gives an empty ArrayList.
        /// </summary>
        internal ArrayList ReadMedications(XmlNodeList Nodes, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ArrayList medications = null;

            try
            {
                medications = new ArrayList();
                if (Nodes != null)
                {
                    Medication lclsMedication;

                    foreach (XmlNode node in Nodes)
                    {
                        lclsMedication = new Medication();
                        // ReadMedication resolves its sections relative to the node it is given,
                        // so a relative XPathQuery has to be valid from each listed node.
                        lclsMedication = ReadMedication(node, NSM, Alias, XPathQuery);
                        medications.Add(lclsMedication);

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return medications;
        }

        /// <summary>
        /// Builds one Medication: scalar fields come from direct children of Node, while drug
        /// coding, quantity, refills, diagnoses, prior authorization and coverage codes are located
        /// by XPathQuery plus "/alias:Element" relative to Node.
        /// </summary>
        public Medication ReadMedication(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Medication med = null;
            string lstrValue = string.Empty;

            try
            {
                med = new Medication();

                if (Node != null)
                {
                    med.DrugDescription = GetNodeText(Node, "DrugDescription");
                    med.DrugCoded = ReadDrugCode(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DrugCoded", Alias), NSM));
                    // The Quantity section is selected three times, once per field; a missing
                    // section leaves all three values empty.
                    med.QuantityQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Qualifier");
                    med.Quantity = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Value");
                    med.CodeListQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "CodeListQualifier");
                    med.DaysSupplied = GetNodeText(Node, "DaysSupply");
                    med.Directions = GetNodeText(Node, "Directions");
                    med.Refills = ReadRefills(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Refills", Alias), NSM));
                    med.WrittenDate = Utility.ConvertToDate(GetNodeText(Node, "WrittenDate"));
                    med.LastFillDate = Utility.ConvertToDate(GetNodeText(Node, "LastFillDate"));
                    med.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                    med.Note = GetNodeText(Node, "Note");
                    lstrValue = GetNodeText(Node, "Substitutions");
                    // Substitution is disallowed only for the codes "1" and "7"; any other value,
                    // including a missing element read as the empty string, counts as allowed. For
                    // example "0" gives true and "7" gives false.
                    med.SubstitutionAllowed = (lstrValue == "1" || lstrValue == "7" ? false : true);
                    // SelectNodes collects every matching Diagnosis, so a medication can carry
                    // several diagnoses, kept in document order.
                    med.Diagnoses = ReadDiagnoses(Node.SelectNodes(string.Format(XPathQuery + "/{0}:Diagnosis", Alias), NSM));
                    med.PriorAuthorization = ReadPriorAuthorization(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PriorAuthorization", Alias), NSM));
                    med.DrugCoverageStatusCode = ReadDrugCoverageStatusCode(Node.SelectNodes(string.Format(XPathQuery + "/{0}:DrugCoverageStatusCode", Alias), NSM));
                    // The hash input is the full outer markup of the medication node, so any
                    // change to its elements, attributes or text changes what is hashed.
                    med.HashValue = Utility.HashValue(Node.OuterXml);
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return med;
        }

        /// <summary>
        /// Folds the coverage status codes into one DrugCoverageStatus by setting the matching
        /// flag: several codes set several flags, a repeated code changes nothing further, and
        /// unknown codes are ignored. A null or empty list returns the object with its default
        /// flags.
        /// </summary>
        private DrugCoverageStatus ReadDrugCoverageStatusCode(XmlNodeList Nodes)
        {
            DrugCoverageStatus lclsStatus = null;

            try
            {
                lclsStatus = new DrugCoverageStatus();
                if (Nodes != null && Nodes.Count > 0)
                {
                    foreach (XmlNode node in Nodes)
                    {
                        // Each code is compared to the whole InnerText, so surrounding whitespace
                        // or lower case means no flag is set.
                        if (node.InnerText == "AP") lclsStatus.Approved = true;
                        if (node.InnerText == "CP") lclsStatus.CompoundDrug = true;
                        if (node.InnerText == "CS") lclsStatus.ControlledSubstance = true;
                        if (node.InnerText == "SI") lclsStatus.DEAIFR = true;
                        if (node.InnerText == "DC") lclsStatus.DifferentialCoPay = true;
                        if (node.InnerText == "NF") lclsStatus.NonFormulary = true;
                        if (node.InnerText == "NR") lclsStatus.NotReimbursed = true;
                        if (node.InnerText == "PR") lclsStatus.Preferred = true;
                        if (node.InnerText == "PA") lclsStatus.PriorAuthorizationRequired = true;
                        if (node.InnerText == "ST") lclsStatus.StepTherapyRequired = true;
                        if (node.InnerText == "SP") lclsStatus.Supplies = true;
                        if (node.InnerText == "UN") lclsStatus.Unknown = true;
                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lclsStatus;
        }

        /// <summary>
        /// Reads the Qualifier and Value pair; a null node returns a PriorAuthorization with
        /// neither set.
        /// </summary>
        private PriorAuthorization ReadPriorAuthorization(XmlNode Node)
        {
            PriorAuthorization lclsPA = null;

            try
            {
                lclsPA = new PriorAuthorization();

                if (Node != null)
                {
                    lclsPA.Qualifier = GetNodeText(Node, "Qualifier");
                    lclsPA.Value = GetNodeText(Node, "Value");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lclsPA;
        }

        /// <summary>
        /// Builds one Diagnosis per matched node, in list order. A missing
        /// ClinicalInformationQualifier is read as "None" and then parsed; other text must match a
        /// member name case-sensitively or be numeric, otherwise Enum.Parse throws and the whole
        /// read fails.
        /// </summary>
        private DiagnosisCollection ReadDiagnoses(XmlNodeList Nodes)
        {

            DiagnosisCollection dCollection = null;
            string lValue = string.Empty;

            try
            {
                dCollection = new DiagnosisCollection();
                if (Nodes != null)
                {
                    Diagnosis lclsDiagnosis;

                    foreach (XmlNode node in Nodes)
                    {
                        lclsDiagnosis = new Diagnosis();
                        lValue = GetNodeText(node, "ClinicalInformationQualifier");
                        if (string.IsNullOrEmpty(lValue))
                        {
                            lValue = "None";
                        }
                        lclsDiagnosis.ClinicalInformationQualifier = (Diagnosis.enumClinicalInformationQualifier)Enum.Parse(typeof(Diagnosis.enumClinicalInformationQualifier), lValue);
                        // A missing Primary or Secondary element gives a null node, so its
                        // qualifier and value become empty strings instead of failing.
                        lclsDiagnosis.Primary.Qualifier = GetNodeText(node["Primary"], "Qualifier");
                        lclsDiagnosis.Primary.Value = GetNodeText(node["Primary"], "Value");
                        lclsDiagnosis.Secondary.Qualifier = GetNodeText(node["Secondary"], "Qualifier");
                        lclsDiagnosis.Secondary.Value = GetNodeText(node["Secondary"], "Value");

                        dCollection.Add(lclsDiagnosis);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dCollection;

        }

        /// <summary>
        /// Reads the refill quantity and maps the one-letter qualifier: R to number of refills, A
        /// to additional refills authorized, P to pharmacy-requested refills. Any other qualifier,
        /// including a missing one, becomes eAS_NEEDED; a null node skips both fields.
        /// </summary>
        private MedicationRefills ReadRefills(XmlNode Node)
        {

            MedicationRefills lclsRefills;

            try
            {
                lclsRefills = new MedicationRefills();
                if (Node != null)
                {
                    // Quantity stays as text; no numeric parsing happens here.
                    lclsRefills.Quantity = GetNodeText(Node, "Quantity");

                    switch (GetNodeText(Node, "Qualifier"))
                    {
                        case "R":
                            lclsRefills.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
                            break;
                        case "A":
                            lclsRefills.RefillType = enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
                            break;
                        case "P":
                            lclsRefills.RefillType = enumSureScriptRefillType.ePHARMACY_REQUESTED_REFILLS;
                            break;
                        default:
                            lclsRefills.RefillType = enumSureScriptRefillType.eAS_NEEDED;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return lclsRefills;
        }

        /// <summary>
        /// Has no null check of its own: GetNodeText gives the empty string for a null node, so a
        /// missing DrugCoded section still yields a CodedDrug with every field empty.
        /// </summary>
        private CodedDrug ReadDrugCode(XmlNode Node)
        {

            CodedDrug lclsCodedDrug;

            try
            {
                lclsCodedDrug = new CodedDrug();
                lclsCodedDrug.DosageForm = GetNodeText(Node, "DosageForm");
                lclsCodedDrug.DrugDBCode = GetNodeText(Node, "DrugDBCode");
                lclsCodedDrug.DrugDBCodeQualifier = GetNodeText(Node, "DrugDBCodeQualifier");
                lclsCodedDrug.Strength = GetNodeText(Node, "Strength");
                lclsCodedDrug.StrengthUnits = GetNodeText(Node, "StrengthUnits");
                lclsCodedDrug.ProductCode = GetNodeText(Node, "ProductCode");
                lclsCodedDrug.ProductCodeQualifier = GetNodeText(Node, "ProductCodeQualifier");


            }
            catch (Exception ex)
            {
                throw ex;

            }

            return lclsCodedDrug;
        }

        /// <summary>
        /// Reads dispensed medications from a node list. Drug coding, quantity and refills come
        /// from direct children, while diagnoses, prior authorization and coverage codes use
        /// XPathQuery plus "/alias:Element" relative to each node. Unlike ReadMedication, no Note
        /// or Substitutions value is read, and the embedded Prescriber and Pharmacy are read with
        /// the direct-child overloads.
        /// </summary>
        internal ArrayList DispensedMedications(XmlNodeList Nodes, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ArrayList DispMeds = null;

            try
            {
                DispMeds = new ArrayList();
                if (Nodes != null)
                {
                    DispensedMedication dmedication;

                    foreach (XmlNode node in Nodes)
                    {
                        dmedication = new DispensedMedication();
                        dmedication.DrugDescription = GetNodeText(node, "DrugDescription");
                        dmedication.DrugCoded = ReadDrugCode(node["DrugCoded"]);
                        dmedication.QuantityQualifier = GetNodeText(node["Quantity"], "Qualifier");
                        dmedication.Quantity = GetNodeText(node["Quantity"], "Value");
                        dmedication.CodeListQualifier = GetNodeText(node["Quantity"], "CodeListQualifier");
                        dmedication.DaysSupplied = GetNodeText(node, "DaysSupply");
                        dmedication.Directions = GetNodeText(node, "Directions");
                        dmedication.Refills = ReadRefills(node["Refills"]);
                        dmedication.WrittenDate = Utility.ConvertToDate(GetNodeText(node, "WrittenDate"));
                        dmedication.LastFillDate = Utility.ConvertToDate(GetNodeText(node, "LastFillDate"));
                        dmedication.EffectiveDate = Utility.ConvertToDate(GetNodeText(node, "EffectiveDate"));
                        dmedication.Diagnoses = ReadDiagnoses(node.SelectNodes(string.Format(XPathQuery + "/{0}:Diagnosis", Alias), NSM));
                        dmedication.PriorAuthorization = ReadPriorAuthorization(node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PriorAuthorization", Alias), NSM));
                        dmedication.DrugCoverageStatusCode = ReadDrugCoverageStatusCode(node.SelectNodes(string.Format(XPathQuery + "/{0}:DrugCoverageStatusCode", Alias), NSM));
                        // The one-argument ReadPrescriber and ReadPharmacy also read ServiceLevel
                        // when the enrollment type is ePrescriber.
                        dmedication.Prescriber = ReadPrescriber(node["Prescriber"]);
                        dmedication.Pharmacy = ReadPharmacy(node["Pharmacy"]);
                        // Hashes each dispensed node's outer markup, the same way ReadMedication
                        // does.
                        dmedication.HashValue = Utility.HashValue(node.OuterXml);
                        DispMeds.Add(dmedication);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return DispMeds;
        }

        /// <summary>
        /// Namespaced pharmacy reader: sections are found by XPathQuery plus "/alias:Element", and
        /// Email and StoreName are read from the node XPathQuery itself selects, so a query that
        /// matches nothing leaves both empty. This overload also reads Pharmacist and does not set
        /// ServiceLevel.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Pharmacy p = null;

            try
            {
                p = new Pharmacy();
                if (Node != null)
                {
                    p.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    p.PharmacyIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    p.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                    p.Pharmacist = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Pharmacist", Alias), NSM));
                    p.EmailAddress = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "Email");
                    p.StoreName = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "StoreName");
                    p.PharmacistAgent = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PharmacistAgent", Alias), NSM));
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return p;
        }

        /// <summary>
        /// Direct-child pharmacy reader; it reads the same fields as the single-argument overload,
        /// including ServiceLevel for the ePrescriber type, and does not read Pharmacist.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, string XPathQuery)
        {
            Pharmacy p = null;

            try
            {
                p = new Pharmacy();
                if (Node != null)
                {
                    p.Address = ReadAddress(Node["Address"]);
                    p.PharmacyIDs = ReadIdentification(Node["Identification"]);
                    p.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);
                    p.EmailAddress = GetNodeText(Node, "Email");
                    p.StoreName = GetNodeText(Node, "StoreName");
                    p.PharmacistAgent = ReadName(Node["PharmacistAgent"]);
                    if (this.meERxProvider == enumEnrollmentType.ePrescriber)
                    {
                        p.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return p;
        }

        /// <summary>
        /// Reads a pharmacy from direct children of Node; DispensedMedications uses it for the
        /// Pharmacy element inside each dispensed medication.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node)
        {
            Pharmacy p = null;

            try
            {
                p = new Pharmacy();
                if (Node != null)
                {
                    p.Address = ReadAddress(Node["Address"]);
                    p.PharmacyIDs = ReadIdentification(Node["Identification"]);
                    p.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);
                    p.EmailAddress = GetNodeText(Node, "Email");
                    p.StoreName = GetNodeText(Node, "StoreName");
                    p.PharmacistAgent = ReadName(Node["PharmacistAgent"]);
                    if (this.meERxProvider == enumEnrollmentType.ePrescriber)
                    {
                        p.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return p;
        }

        /// <summary>
        /// Encodes the supported transaction codes as a bit sum returned as text: NP 1, PR 2, PC 4,
        /// RF 8, CX 16, MH 32, EL 64. For example children NP and RF give 1 + 8 = "9". A null node,
        /// or one with no known codes, gives "0".
        /// </summary>
        public string ReadTransactionSupport(XmlNode Node)
        {
            int lclsSupport = 0;

            if (Node != null)
            {
                // Iterates every child node and compares its full InnerText; unknown codes add
                // nothing. A code listed twice is added twice, so two NP entries give "2", the
                // same as one PR.
                foreach (XmlNode node in Node)
                {
                    if (node.InnerText == "NP") lclsSupport = lclsSupport + 1;
                    if (node.InnerText == "PR") lclsSupport = lclsSupport + 2;
                    if (node.InnerText == "PC") lclsSupport = lclsSupport + 4;
                    if (node.InnerText == "RF") lclsSupport = lclsSupport + 8;
                    if (node.InnerText == "CX") lclsSupport = lclsSupport + 16;
                    if (node.InnerText == "MH") lclsSupport = lclsSupport + 32;
                    if (node.InnerText == "EL") lclsSupport = lclsSupport + 64;

                }

            }

            return lclsSupport.ToString();
        }

        /// <summary>
        /// Reads a list of pharmacy entries with the direct-child layout; unlike the single
        /// ReadPharmacy overloads, ServiceLevel is read for every enrollment type, and Status and
        /// LastModifiedDate are read too.
        /// </summary>
        internal ArrayList ReadPharmacies(XmlNodeList Nodes)
        {
            ArrayList Pharmacys = null;

            try
            {
                Pharmacys = new ArrayList();
                if (Nodes != null)
                {
                    Pharmacy p;

                    foreach (XmlNode node in Nodes)
                    {
                        p = new Pharmacy();
                        p.Address = ReadAddress(node["Address"]);
                        p.PharmacyIDs = ReadIdentification(node["Identification"]);
                        p.ContactNumbers = ReadContactNumbers(node["PhoneNumbers"]);
                        p.EmailAddress = GetNodeText(node, "Email");
                        p.StoreName = GetNodeText(node, "StoreName");
                        p.PharmacistAgent = ReadName(node["PharmacistAgent"]);
                        p.ServiceLevel = ReadTransactionSupport(node["TransactionSupport"]);
                        p.Status = GetNodeText(node, "Status");
                        // The LastModifiedDate text goes to Utility.ConvertToDate and is stored as
                        // LastUpdate.
                        p.LastUpdate = Utility.ConvertToDate(GetNodeText(node, "LastModifiedDate"));
                        Pharmacys.Add(p);

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return Pharmacys;
        }

        /// <summary>
        /// Summarises a response: Approved and Response depend on which child element is present
        /// directly under Node, while ReasonCode and Note are read inside the element found through
        /// XPathQuery plus "/alias:Element". The two agree when XPathQuery selects the element
        /// whose children Node also holds.
        /// </summary>
        internal ApprovalStatus ReadResponseStatus(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ApprovalStatus lclsStatus = null;

            try
            {
                lclsStatus = new ApprovalStatus();
                if (Node != null)
                {
                    lclsStatus.Approved = ReadRxHistoryApproval(Node);
                    lclsStatus.ReasonCode = ReadRxHistoryReasonCode(Node, NSM, Alias, XPathQuery);
                    lclsStatus.Note = ReadRxHistoryReasonNote(Node, NSM, Alias, XPathQuery);
                    lclsStatus.Response = ReadAprovalResponse(Node);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lclsStatus;

        }

        /// <summary>
        /// Checks the response elements in a fixed order and returns the first match: Approved,
        /// Filled and PartialFill all give eAPPROVED, then ApprovedWithChanges, Denied and
        /// DeniedNewPrescriptionToFollow. When none is present the result is eDENIED. Node must not
        /// be null; ReadResponseStatus checks that before calling.
        /// </summary>
        private enumSureScriptsRefillStatus ReadAprovalResponse(XmlNode Node)
        {
            if (Node["Approved"] != null) return enumSureScriptsRefillStatus.eAPPROVED;
            if (Node["Filled"] != null) return enumSureScriptsRefillStatus.eAPPROVED;
            if (Node["PartialFill"] != null) return enumSureScriptsRefillStatus.eAPPROVED;
            if (Node["ApprovedWithChanges"] != null) return enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES;
            if (Node["Denied"] != null) return enumSureScriptsRefillStatus.eDENIED;
            if (Node["DeniedNewPrescriptionToFollow"] != null) return enumSureScriptsRefillStatus.eDENIED_NEWRX_TO_FOLLOW;
            return enumSureScriptsRefillStatus.eDENIED;
        }

        /// <summary>
        /// True for Approved, Filled, PartialFill or ApprovedWithChanges; Denied,
        /// DeniedNewPrescriptionToFollow or no known element give false.
        /// </summary>
        private bool ReadRxHistoryApproval(XmlNode Node)
        {
            if (Node["Approved"] != null || Node["Filled"] != null || Node["PartialFill"] != null || Node["ApprovedWithChanges"] != null) return true;

            return false;
        }

        /// <summary>
        /// Returns the reason code of the first response type found, in this order: Approved and
        /// ApprovedWithChanges give ApprovalReasonCode, Denied gives DenialReasonCode, Filled gives
        /// its Note. PartialFill, DeniedNewPrescriptionToFollow or no match give the empty string.
        /// </summary>
        private string ReadRxHistoryReasonCode(XmlNode Node, XmlNamespaceManager NSM, string alias, string XPathQuery)
        {
            // Each branch evaluates its XPath twice, once to test for the element and once to read
            // from it.
            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", alias), NSM), "ApprovalReasonCode");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", alias), NSM), "ApprovalReasonCode");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", alias), NSM), "DenialReasonCode");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", alias), NSM), "Note");

            return string.Empty;
        }

        /// <summary>
        /// Returns the free-text note in an order that differs from the reason code: Approved gives
        /// Note, Denied gives DenialReason, Filled gives Note, ApprovedWithChanges gives Note,
        /// DeniedNewPrescriptionToFollow gives DenialReason. PartialFill or no match give the empty
        /// string.
        /// </summary>
        private string ReadRxHistoryReasonNote(XmlNode Node, XmlNamespaceManager NSM, string alias, string XPathQuery)
        {
            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", alias), NSM), "Note");


            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", alias), NSM), "DenialReason");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", alias), NSM), "Note");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", alias), NSM), "Note");

            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DeniedNewPrescriptionToFollow", alias), NSM) != null) return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DeniedNewPrescriptionToFollow", alias), NSM), "DenialReason");

            return string.Empty;
        }

        /// <summary>
        /// Exposes GetNodeText to other classes in the assembly, with the same empty-string rules
        /// for null nodes, missing children and errors.
        /// </summary>
        internal string ReadSingleNode(XmlNode Node, string NodeName)
        {
            return this.GetNodeText(Node, NodeName);
        }
        /// <summary>
        /// Reads portal, account, service level and the active time range from direct children of
        /// Node; both times are passed as raw text to Utility.ConvertToDate.
        /// </summary>
        internal DirectoryInformation ReadDirectoryInfo(XmlNode Node, XmlNamespaceManager nsm, string Alias, string MessageLocator)
        {
            DirectoryInformation lclsDirectoryInfo = null;

            try
            {
                lclsDirectoryInfo = new DirectoryInformation();
                if (Node != null)
                {
                    lclsDirectoryInfo.PortalID = GetNodeText(Node, "PortalID");
                    lclsDirectoryInfo.AccountID = this.GetNodeText(Node, "AccountID");
                    lclsDirectoryInfo.ServiceLevel = this.GetNodeText(Node, "ServiceLevel");
                    lclsDirectoryInfo.ActiveStartTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveStartTime"));
                    lclsDirectoryInfo.ActiveEndTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveEndTime"));

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lclsDirectoryInfo;
        }
        /// <summary>
        /// Reads Code, Description and DescriptionCode from a status node. A null node gives empty
        /// strings through ReadSingleNode, and any exception is swallowed rather than rethrown, so
        /// whatever was built is returned.
        /// </summary>
        internal MessageStatus ReadStatus(XmlNode Node)
        {
            MessageStatus lclsStatus = null;
            try
            {
                lclsStatus = new MessageStatus();
                lclsStatus.Code = this.ReadSingleNode(Node, "Code");
                lclsStatus.Description = this.ReadSingleNode(Node, "Description");
                lclsStatus.DescriptionCode = this.ReadSingleNode(Node, "DescriptionCode");
            }
            catch (Exception)
            { }
            return lclsStatus;
        }
    }
}
