/*
 * Turns the XML elements of an electronic prescription message into contract objects: routing
 * header, prescriber, patient, pharmacy, medications, benefits, approval status, directory data
 * and message status. The enrollment type passed to the constructor is the only state. It decides
 * which header elements ReadHeader reads, and whether the name-based prescriber and pharmacy
 * readers collect a transaction-support level. Most readers come in one of two forms. One finds
 * child elements by name on the node itself. The other takes a namespace manager, a prefix alias
 * and a base XPath, and builds queries such as base + "/alias:Name". Shared helpers (GetNodeText,
 * ReadName, ReadAddress, ReadIdentification, ReadContactNumbers) sit under the higher-level
 * readers. The readers that take a single node or list return a new, empty object instead of null
 * when that node or list is null.
 */
using System;
using System.Collections;
using System.Xml;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Stateless apart from the enrollment type, so one instance can read many nodes of one
    /// message, provided they all come from the same kind of enrollment.
    /// </summary>
    public class XMLReaderBase
    {

        /// <summary>
        /// Delegates to the typed constructor with Portal, so a default instance parses headers the
        /// Portal/SPA way.
        /// </summary>
        public XMLReaderBase()
            : this(enumEnrollmentType.Portal)
        { }

        /// <summary>
        /// Read by ReadHeader, both ReadPrescriber overloads and the two name-based ReadPharmacy
        /// overloads. The XPath ReadPharmacy overload and ReadPharmacies do not consult it.
        /// </summary>
        private enumEnrollmentType meERxProvider = enumEnrollmentType.Portal;

        public XMLReaderBase(enumEnrollmentType Type)
        {
            // Overwrites the Portal value set by the field initializer, which runs before this
            // constructor body.
            meERxProvider = Type;
        }

        #region "Nodes"


        /// <summary>
        /// Returns a RoutingInfo with only its defaults when node is null. Otherwise To and From
        /// are read for every enrollment type, then a branch reads credentials for Portal/SPA or
        /// security and mailbox data for Direct, and finally the message IDs and sent time. Any
        /// other enrollment type gets only To, From, the message IDs and SentTime.
        /// </summary>
        public RoutingInfo ReadHeader(XmlNode node)
        {
            RoutingInfo oInfo = null;

            try
            {
                oInfo = new RoutingInfo();
                if (node != null)
                {

                    oInfo.To = GetNodeText(node, "To");
                    oInfo.From = GetNodeText(node, "From");
                    if (meERxProvider == enumEnrollmentType.Portal || meERxProvider == enumEnrollmentType.SPA)
                    {
                        // Authentication is checked first. If both Authentication and Security are
                        // present, only Authentication supplies the credentials.
                        if (node["Authentication"] != null)
                        {
                            oInfo.LoginId = GetNodeText(node["Authentication"], "LoginID");
                            oInfo.Password = GetNodeText(node["Authentication"], "Password");
                        }
                        else if (node["Security"] != null)
                        {
                            // If Security has no UsernameToken, the indexer yields null and
                            // GetNodeText turns both values into String.Empty instead of throwing.
                            oInfo.LoginId = GetNodeText(node["Security"]["UsernameToken"], "Username");
                            oInfo.Password = GetNodeText(node["Security"]["UsernameToken"], "Password");
                        }
                        // Depends on GetNodeText returning String.Empty rather than null for
                        // missing elements. For example, LoginID "abc" with no Password element
                        // gives true, and neither element present gives false.
                        oInfo.AuthenticateInd = ((oInfo.LoginId != String.Empty) || (oInfo.Password != String.Empty));
                        // Only the presence of TestIndicator matters here; its text is not
                        // inspected. The Direct branch instead requires TestMessage to equal "1".
                        oInfo.TestMessageInd = (node["TestIndicator"] != null);
                        oInfo.SMSVersion = GetNodeText(node, "SMSVersion");
                        // A missing AppVersion or DigitalSignature element makes the indexer
                        // return null, so each of these fields comes out as String.Empty.
                        oInfo.AppVersion.ApplicationVersion = GetNodeText(node["AppVersion"], "ApplicationVersion");
                        oInfo.AppVersion.AppName = GetNodeText(node["AppVersion"], "AppName");
                        oInfo.AppVersion.VendorName = GetNodeText(node["AppVersion"], "VendorName");
                        oInfo.DigitalSignature.DigestValue = GetNodeText(node["DigitalSignature"], "DigestValue");
                        oInfo.DigitalSignature.SignatureValue = GetNodeText(node["DigitalSignature"], "SignatureValue");
                        oInfo.DigitalSignature.X509Data = GetNodeText(node["DigitalSignature"], "X509Data");
                    }
                    else if (meERxProvider == enumEnrollmentType.Direct)
                    {
                        // The header's own namespace is bound to the prefix "def" because XPath
                        // 1.0 cannot match elements in a default namespace without a prefix.
                        // Unprefixed queries would find nothing in a namespaced message.
                        XmlNamespaceManager nsm = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                        nsm.AddNamespace("def", node.NamespaceURI);
                        nsm.PushScope();

                        // Only the exact text "1" marks a test message. An absent element gives
                        // String.Empty and therefore false.
                        oInfo.TestMessageInd = GetNodeText(node, "TestMessage") == "1";

                        // These paths start with "/", so they are evaluated from the document
                        // root, not from node. They only match when the owning document's root is
                        // a Message element in the header's namespace. When they miss,
                        // SelectSingleNode returns null and ReadSecurity builds an empty entity.
                        oInfo.Sender = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Sender", nsm));
                        oInfo.Receiver = ReadSecurity(node.SelectSingleNode("/def:Message/def:Header/def:Security/def:Receiver", nsm));

                        // A missing Mailbox likewise yields a MailBox with its defaults, because
                        // ReadMailbox skips filling it on null.
                        oInfo.MailBox = ReadMailbox(node.SelectSingleNode("/def:Message/def:Header/def:Mailbox", nsm));
                    }

                    // Common to every enrollment type: these are direct children of the header
                    // node, looked up by name.
                    oInfo.MessageId = GetNodeText(node, "MessageID");
                    oInfo.RelatesToMessageId = GetNodeText(node, "RelatesToMessageID");
                    oInfo.SentTime = Utility.ConvertToDate(GetNodeText(node, "SentTime"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return oInfo;

        }

        /// <summary>
        /// Reads three mailbox IDs by child name. A null node still returns a new MailBox so
        /// callers never receive null.
        /// </summary>
        private MailBox ReadMailbox(XmlNode Node)
        {
            MailBox oMailBox = null;
            try
            {
                oMailBox = new MailBox();

                if (Node != null)
                {
                    oMailBox.MailboxID = GetNodeText(Node, "MailboxID");
                    oMailBox.AcknowledgementID = GetNodeText(Node, "AcknowledgementID");
                    oMailBox.DeliveredID = GetNodeText(Node, "DeliveredID");
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return oMailBox;
        }

        /// <summary>
        /// Needs no null check of its own: GetNodeText returns String.Empty for a null node, so a
        /// missing Sender or Receiver gives an entity with two empty IDs.
        /// </summary>
        private SecurityEntity ReadSecurity(XmlNode Node)
        {
            SecurityEntity O = null;

            try
            {

                O = new SecurityEntity();
                O.SecondaryIdentification = GetNodeText(Node, "SecondaryIdentification");
                O.TertiaryIdentification = GetNodeText(Node, "TertiaryIdentification");


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;

        }

        /// <summary>
        /// Returns the InnerText of the first child element whose qualified Name equals NodeName.
        /// InnerText concatenates the text of all descendants. A null node, a missing child or any
        /// exception all give String.Empty, which lets callers chain lookups on nodes that may not
        /// exist.
        /// </summary>
        private string GetNodeText(XmlNode Node, string NodeName)
        {
            try
            {
                if ((Node != null) && (Node[NodeName] != null))
                {
                    return Node[NodeName].InnerText;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
            }
            return String.Empty;

        }

        /// <summary>
        /// Same lookup as GetNodeText but typed for XmlElement. ReadContactNumbers uses it because
        /// its loop variable is already an XmlElement.
        /// </summary>
        private string GetElementText(XmlElement Node, string NodeName)
        {
            try
            {
                if ((Node != null) && (Node[NodeName] != null))
                {
                    return Node[NodeName].InnerText;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
            }
            return String.Empty;

        }

        /// <summary>
        /// XPathQuery forms part of the format string, so it must not contain braces; only {0} is
        /// filled, with Alias. For example, Alias "def" and XPathQuery "def:Prescriber" give
        /// "def:Prescriber/def:Name", evaluated relative to Node. ClinicName and Email are still
        /// read as direct children by name. Missing sub-elements produce empty sub-objects.
        /// </summary>
        internal Prescriber ReadPrescriber(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Prescriber O = null;
            try
            {
                O = new Prescriber();

                if (Node != null)
                {
                    O.Name = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name", Alias), NSM));
                    O.AgentName = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PrescriberAgent", Alias), NSM));
                    O.ClinicName = GetNodeText(Node, "ClinicName");
                    O.EmailAddress = GetNodeText(Node, "Email");
                    O.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    O.PrescriberIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    O.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                    // The Specialty query runs twice, once for the code and once for the
                    // qualifier. Both values come from the first matching Specialty element.
                    O.SpecialtyCode = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "SpecialtyCode");
                    O.SpecialtyQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Specialty", Alias), NSM), "Qualifier");
                    // Only Direct enrollments get a ServiceLevel; for other types the Prescriber
                    // keeps whatever its constructor set.
                    if (meERxProvider == enumEnrollmentType.Direct)
                    {
                        O.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }

        /// <summary>
        /// The name-based twin of the overload above, used where the prescriber element sits
        /// directly under a known parent, as in DispensedMedications. The namespace of the children
        /// is not checked.
        /// </summary>
        internal Prescriber ReadPrescriber(XmlNode Node)
        {
            Prescriber O = null;
            try
            {
                O = new Prescriber();

                if (Node != null)
                {
                    O.Name = ReadName(Node["Name"]);
                    O.AgentName = ReadName(Node["PrescriberAgent"]);
                    O.ClinicName = GetNodeText(Node, "ClinicName");
                    O.EmailAddress = GetNodeText(Node, "Email");
                    O.Address = ReadAddress(Node["Address"]);
                    O.PrescriberIDs = ReadIdentification(Node["Identification"]);
                    O.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);
                    O.SpecialtyCode = GetNodeText(Node["Specialty"], "SpecialtyCode");
                    O.SpecialtyQualifier = GetNodeText(Node["Specialty"], "Qualifier");
                    if (meERxProvider == enumEnrollmentType.Direct)
                    {
                        O.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }


        /// <summary>
        /// Turns each child element into one Identification, with the element's text as the ID and
        /// its name mapped to an ID type. The loop casts every child to XmlElement, so the node is
        /// expected to hold only element children. Duplicates are kept: two SPI children give two
        /// entries. A null node gives an empty collection.
        /// </summary>
        private IdentificationCollection ReadIdentification(XmlNode Node)
        {
            IdentificationCollection oIds = null;

            try
            {
                oIds = new IdentificationCollection();

                if (Node != null)
                {
                    Identification oId;
                    enumSureScriptsIDType enumIdType;

                    foreach (XmlElement ChildNode in Node.ChildNodes)
                    {
                        oId = new Identification();
                        // Reset on every child so that a name not listed below falls back to eSPI.
                        // For example, <Foo>12</Foo> becomes Id "12" with type eSPI.
                        enumIdType = enumSureScriptsIDType.eSPI;
                        oId.Id = ChildNode.InnerText;

                        // Matches the qualified Name, so a prefixed child such as "x:NPI" does not
                        // match "NPI" and also falls back to eSPI.
                        switch (ChildNode.Name)
                        {
                            case "SPI":
                                enumIdType = enumSureScriptsIDType.eSPI;
                                break;
                            case "FileID":
                                enumIdType = enumSureScriptsIDType.eFILE_ID;
                                break;
                            case "StateLicenseNumber":
                                enumIdType = enumSureScriptsIDType.eSTATE_LICENSE_NUMBER;
                                break;
                            case "MedicareNumber":
                                enumIdType = enumSureScriptsIDType.eMEDICARE_NUMBER;
                                break;
                            case "MedicaidNumber":
                                enumIdType = enumSureScriptsIDType.eMEDICAID_NUMBER;
                                break;
                            case "DentistLicenseNumber":
                                enumIdType = enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER;
                                break;
                            case "UPIN":
                                enumIdType = enumSureScriptsIDType.eUPIN;
                                break;
                            case "PPONumber":
                                enumIdType = enumSureScriptsIDType.ePPO_NUMBER;
                                break;
                            case "DEANumber":
                                enumIdType = enumSureScriptsIDType.eDEA_NUMBER;
                                break;
                            case "SocialSecurity":
                                enumIdType = enumSureScriptsIDType.eSOCIAL_SECURITY;
                                break;
                            case "NPI":
                                enumIdType = enumSureScriptsIDType.eNPI;
                                break;
                            case "PriorAuthorization":
                                enumIdType = enumSureScriptsIDType.ePRIOR_AUTHORIZATION;
                                break;
                            case "NCPDPID":
                                enumIdType = enumSureScriptsIDType.eNCPDP;
                                break;
                            case "PayerID":
                                enumIdType = enumSureScriptsIDType.ePAYER_ID;
                                break;
                            case "BINLocationNumber":
                                enumIdType = enumSureScriptsIDType.eBIN_LOCATION_NUMBER;
                                break;
                            case "HIN":
                                enumIdType = enumSureScriptsIDType.eHIN;
                                break;
                            case "SecondaryCoverage":
                                enumIdType = enumSureScriptsIDType.eSECONDARY_COVERAGE;
                                break;
                            case "NAICCode":
                                enumIdType = enumSureScriptsIDType.eNAIC_CODE;
                                break;
                            case "PromotionNumber":
                                enumIdType = enumSureScriptsIDType.ePROMOTION_NUMBER;
                                break;
                            case "PlanNumber":
                                enumIdType = enumSureScriptsIDType.ePlanNumber;
                                break;
                            case "CardHolderID":
                                enumIdType = enumSureScriptsIDType.eCardHolderID;
                                break;
                            case "GroupNumber":
                                enumIdType = enumSureScriptsIDType.eGroupNumber;
                                break;
                            case "MutuallyDefined":
                                enumIdType = enumSureScriptsIDType.eMutuallyDefined;
                                break;
                            case "PersonCode":
                                enumIdType = enumSureScriptsIDType.ePersonCode;
                                break;
                            case "FormularyList":
                                enumIdType = enumSureScriptsIDType.eFormularyList;
                                break;
                            case "CoverageListID":
                                enumIdType = enumSureScriptsIDType.eCoverageListID;
                                break;
                            case "CoPayID":
                                enumIdType = enumSureScriptsIDType.eCoPayID;
                                break;
                            case "PersonalIDNumber":
                                enumIdType = enumSureScriptsIDType.ePersonalIDNumber;
                                break;
                            case "FacilityNumber":
                                enumIdType = enumSureScriptsIDType.eFacilityNumber;
                                break;
                            case "ContractNumber":
                                enumIdType = enumSureScriptsIDType.eContractNumber;
                                break;
                            case "ElectronicDevicePin":
                                enumIdType = enumSureScriptsIDType.eElectronicDevicePin;
                                break;
                            case "HCFA":
                                enumIdType = enumSureScriptsIDType.eHCFA;
                                break;
                            case "UserID":
                                enumIdType = enumSureScriptsIDType.eUserID;
                                break;
                            case "FacilityNetworkNumber":
                                enumIdType = enumSureScriptsIDType.eFacilityNetworkNumber;
                                break;
                            case "TIN":
                                enumIdType = enumSureScriptsIDType.eTIN;
                                break;
                            case "SubmitterNumber":
                                enumIdType = enumSureScriptsIDType.eSubmitterNumber;
                                break;
                            case "ProviderUID":
                                enumIdType = enumSureScriptsIDType.eProviderUID;
                                break;
                        }

                        oId.IdType = enumIdType;

                        oIds.Add(oId);
                    }
                }

                return oIds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Maps the five name parts by child name; the element "Prefix" fills PrefixName and
        /// "Suffix" fills SuffixName. A null node returns an empty Name rather than null.
        /// </summary>
        private Name ReadName(XmlNode Node)
        {
            Name O = null;

            try
            {
                O = new Name();
                if (Node != null)
                {


                    O.FirstName = GetNodeText(Node, "FirstName");
                    O.LastName = GetNodeText(Node, "LastName");
                    O.MiddleName = GetNodeText(Node, "MiddleName");
                    O.PrefixName = GetNodeText(Node, "Prefix");
                    O.SuffixName = GetNodeText(Node, "Suffix");


                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return O;
        }


        /// <summary>
        /// Reads the address lines, city, state, place qualifier and the ZipCode element into Zip.
        /// A missing address yields an Address with its defaults.
        /// </summary>
        internal Address ReadAddress(XmlNode Node)
        {

            Address O = null;

            try
            {
                O = new Address();

                if (Node != null)
                {

                    O.AddressLine1 = GetNodeText(Node, "AddressLine1");
                    O.AddressLine2 = GetNodeText(Node, "AddressLine2");
                    O.City = GetNodeText(Node, "City");
                    O.State = GetNodeText(Node, "State");
                    O.Zip = GetNodeText(Node, "ZipCode");
                    O.PlaceLocationQualifier = GetNodeText(Node, "PlaceLocationQualifier");

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Mixes two lookups. PatientRelationship, Gender, DateOfBirth and Email are direct
        /// children of Node found by name, while Name, Address, Identification and PhoneNumbers are
        /// found through XPathQuery + "/Alias:Element". XPathQuery therefore has to locate the
        /// patient element relative to Node.
        /// </summary>
        internal erxPatient ReadPatient(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            erxPatient O = null;

            try
            {
                O = new erxPatient();
                if (Node != null)
                {
                    // Throws, and so fails the whole patient read, when PatientRelationship holds
                    // text that Enum.Parse cannot convert.
                    O.PatientRelationship = ReadPatientRelationship(GetNodeText(Node, "PatientRelationship"));
                    O.Name = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Name", Alias), NSM));
                    O.Gender = ReadGender(Node, "Gender");
                    O.DateOfBirth = Utility.ConvertToDate(GetNodeText(Node, "DateOfBirth"));
                    O.EMailAddress = GetNodeText(Node, "Email");
                    O.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    O.PatientIds = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    O.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }


        /// <summary>
        /// An absent or empty relationship becomes "0", which Enum.Parse converts to the enum value
        /// whose underlying number is 0. Otherwise the text must be a member name (case-sensitive)
        /// or a number, or Enum.Parse throws ArgumentException.
        /// </summary>
        private erxPatient.enumPatientRelationship ReadPatientRelationship(string Relationship)
        {
            string sRelationship = Relationship;
            if (String.IsNullOrEmpty(Relationship))
                sRelationship = "0";

            return (erxPatient.enumPatientRelationship)Enum.Parse(typeof(erxPatient.enumPatientRelationship), sRelationship);
        }

        /// <summary>
        /// Value names the child element to read. The text is upper-cased first, so "m" and "M"
        /// both give male and "f" or "F" female. Anything else, including a missing element or a
        /// null node, gives eUNKNOWN.
        /// </summary>
        private enumSureScriptsGender ReadGender(XmlNode Node, string Value)
        {
            enumSureScriptsGender oRetVal = enumSureScriptsGender.eUNKNOWN;

            try
            {
                if (Node != null)
                {
                    string sGender = GetNodeText(Node, Value).ToUpper();

                    if (sGender == "M")
                    {
                        oRetVal = enumSureScriptsGender.eMALE;
                    }
                    else if (sGender == "F")
                    {
                        oRetVal = enumSureScriptsGender.eFEMALE;
                    }
                    else
                    {
                        oRetVal = enumSureScriptsGender.eUNKNOWN;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return oRetVal;
        }

        /// <summary>
        /// Each child element is one contact entry holding Number and Qualifier children. For
        /// example,
        /// &lt;Phone&gt;&lt;Number&gt;5551234&lt;/Number&gt;&lt;Qualifier&gt;FX&lt;/Qualifier&gt;&lt;/Phone&gt;
        /// becomes a fax number. The loop casts children to XmlElement, so only element children
        /// are expected.
        /// </summary>
        private ContactNumberCollection ReadContactNumbers(XmlNode Node)
        {
            ContactNumberCollection oContacts = null;

            try
            {
                oContacts = new ContactNumberCollection();
                if (Node != null)
                {
                    ContactNumber oContact;
                    enumSureScriptsCNType enumCNType;
                    foreach (XmlElement ChildNode in Node.ChildNodes)
                    {
                        oContact = new ContactNumber();
                        // Reset for every entry so that an unlisted or missing qualifier leaves
                        // eUNKNOWN rather than the previous entry's type.
                        enumCNType = enumSureScriptsCNType.eUNKNOWN;
                        oContact.Number = GetElementText(ChildNode, "Number");

                        switch (GetElementText(ChildNode, "Qualifier"))
                        {
                            case "BN":
                                enumCNType = enumSureScriptsCNType.ePAGER;
                                break;
                            case "CP":
                                enumCNType = enumSureScriptsCNType.eCELL;
                                break;
                            case "FX":
                                enumCNType = enumSureScriptsCNType.eFAX;
                                break;
                            case "HP":
                                enumCNType = enumSureScriptsCNType.eHOME_PHONE;
                                break;
                            case "NP":
                                enumCNType = enumSureScriptsCNType.eNIGHT_PHONE;
                                break;
                            case "TE":
                                enumCNType = enumSureScriptsCNType.eTELEPHONE;
                                break;
                            case "WP":
                                enumCNType = enumSureScriptsCNType.eWORK_PHONE;
                                break;
                            case "EM":
                                enumCNType = enumSureScriptsCNType.eEMAIL;
                                break;
                        }


                        oContact.Type = enumCNType;

                        oContacts.Add(oContact);
                    }
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oContacts;
        }

        /// <summary>
        /// PayerIdentification is located by XPath relative to Node, while the consent, payer,
        /// cardholder, group, PBM member and date fields are direct children read by name. A null
        /// node gives an object with its defaults.
        /// </summary>
        internal BenefitsCoordination ReadBenefitsCoordination(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            BenefitsCoordination O = null;

            try
            {
                O = new BenefitsCoordination();
                if (Node != null)
                {
                    O.Consent = GetNodeText(Node, "Consent");
                    O.PayerIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PayerIdentification", Alias), NSM));
                    O.PayerName = GetNodeText(Node, "PayerName");
                    O.CardholderID = GetNodeText(Node, "CardholderID");
                    O.CardholderName = GetNodeText(Node, "CardholderName");
                    O.GroupID = GetNodeText(Node, "GroupID");
                    O.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                    O.ExpirationDate = Utility.ConvertToDate(GetNodeText(Node, "ExpirationDate"));
                    O.PBMMemberID = GetNodeText(Node, "PBMMemberID");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }


        /// <summary>
        /// Builds one Medication per node through ReadMedication, passing the same NSM, Alias and
        /// XPathQuery each time. The queries are evaluated against each node in turn. For every
        /// medication to get its own parts, XPathQuery has to be relative; an absolute path
        /// resolves from the document root for every node. A null list gives an empty ArrayList.
        /// </summary>
        internal ArrayList ReadMedications(XmlNodeList Nodes, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ArrayList O = null;

            try
            {
                O = new ArrayList();

                if (Nodes != null)
                {
                    Medication Med;

                    foreach (XmlNode Node in Nodes)
                    {
                        Med = new Medication();
                        Med = ReadMedication(Node, NSM, Alias, XPathQuery);

                        O.Add(Med);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }

        /// <summary>
        /// Public so that the erx class can use these properties
        /// </summary>
        public Medication ReadMedication(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            // Scalar fields (description, days supply, directions, dates, note, substitutions) are
            // direct children read by name. Structured parts (DrugCoded, Quantity, Refills,
            // Diagnosis, PriorAuthorization, DrugCoverageStatusCode) are found via XPathQuery +
            // "/Alias:Element" relative to Node.
            Medication O = null;
            string sTemp = string.Empty;

            try
            {
                O = new Medication();
                if (Node != null)
                {
                    O.DrugDescription = GetNodeText(Node, "DrugDescription");
                    O.DrugCoded = ReadDrugCode(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DrugCoded", Alias), NSM));
                    // Quantity is selected three times, once per field; all three values come from
                    // the first matching Quantity element.
                    O.QuantityQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Qualifier");
                    O.Quantity = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "Value");
                    O.CodeListQualifier = GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Quantity", Alias), NSM), "CodeListQualifier");
                    O.DaysSupplied = GetNodeText(Node, "DaysSupply");
                    O.Directions = GetNodeText(Node, "Directions");
                    O.Refills = ReadRefills(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Refills", Alias), NSM));

                    O.WrittenDate = Utility.ConvertToDate(GetNodeText(Node, "WrittenDate"));
                    O.LastFillDate = Utility.ConvertToDate(GetNodeText(Node, "LastFillDate"));
                    O.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                    O.Note = GetNodeText(Node, "Note");
                    sTemp = GetNodeText(Node, "Substitutions");
                    // Only "1" or "7" forbids substitution. Any other value, including an absent
                    // element (String.Empty), allows it; for example "0" gives true and "7" gives
                    // false.
                    O.SubstitutionAllowed = ((sTemp == "1") || (sTemp == "7")) ? false : true;
                    // SelectNodes returns every matching Diagnosis, so a medication can carry
                    // several diagnoses. No match gives an empty DiagnosisCollection.
                    O.Diagnoses = ReadDiagnoses(Node.SelectNodes(string.Format(XPathQuery + "/{0}:Diagnosis", Alias), NSM));
                    O.PriorAuthorization = ReadPriorAuthorization(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PriorAuthorization", Alias), NSM));
                    O.DrugCoverageStatusCode = ReadDrugCoverageStatusCode(Node.SelectNodes(string.Format(XPathQuery + "/{0}:DrugCoverageStatusCode", Alias), NSM));
                    // The hash is taken over the whole serialized node, so any difference in the
                    // markup, not only in the fields read above, changes its input.
                    O.HashValue = Utility.HashValue(Node.OuterXml);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }


        /// <summary>
        /// Turns a list of status-code elements into boolean flags. Each node's exact,
        /// case-sensitive text is compared with twelve codes, and each match sets one flag. Several
        /// codes set several flags, repeats change nothing, and unknown codes are ignored. A null
        /// or empty list leaves every flag at its default.
        /// </summary>
        private DrugCoverageStatus ReadDrugCoverageStatusCode(XmlNodeList Nodes)
        {
            DrugCoverageStatus O = null;

            try
            {
                O = new DrugCoverageStatus();

                if (Nodes != null && Nodes.Count > 0)
                {
                    foreach (XmlNode Node in Nodes)
                    {
                        if (Node.InnerText == "AP")
                        {
                            O.Approved = true;
                        }

                        if (Node.InnerText == "CP")
                        {
                            O.CompoundDrug = true;
                        }
                        if (Node.InnerText == "CS")
                        {
                            O.ControlledSubstance = true;
                        }
                        if (Node.InnerText == "SI")
                        {
                            O.DEAIFR = true;
                        }

                        if (Node.InnerText == "DC")
                        {
                            O.DifferentialCoPay = true;
                        }
                        if (Node.InnerText == "NF")
                        {
                            O.NonFormulary = true;
                        }
                        if (Node.InnerText == "NR")
                        {
                            O.NotReimbursed = true;
                        }
                        if (Node.InnerText == "PR")
                        {
                            O.Preferred = true;
                        }
                        if (Node.InnerText == "PA")
                        {
                            O.PriorAuthorizationRequired = true;
                        }
                        if (Node.InnerText == "ST")
                        {
                            O.StepTherapyRequired = true;
                        }
                        if (Node.InnerText == "SP")
                        {
                            O.Supplies = true;
                        }
                        if (Node.InnerText == "UN")
                        {
                            O.Unknown = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }



        /// <summary>
        /// Reads the qualifier and value of a prior authorization by child name; a null node
        /// returns an object with its defaults.
        /// </summary>
        private PriorAuthorization ReadPriorAuthorization(XmlNode Node)
        {
            PriorAuthorization O = null;

            try
            {
                O = new PriorAuthorization();
                if (Node != null)
                {
                    O.Qualifier = GetNodeText(Node, "Qualifier");
                    O.Value = GetNodeText(Node, "Value");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Builds one Diagnosis per node. A missing ClinicalInformationQualifier becomes the member
        /// name "None". Any other text must match a member name or number or Enum.Parse throws,
        /// which aborts the whole medication read.
        /// </summary>
        private DiagnosisCollection ReadDiagnoses(XmlNodeList Nodes)
        {
            DiagnosisCollection O = null;
            string sTemp = string.Empty;

            try
            {
                O = new DiagnosisCollection();

                if (Nodes != null)
                {
                    Diagnosis D;

                    foreach (XmlNode Node in Nodes)
                    {
                        D = new Diagnosis();
                        sTemp = GetNodeText(Node, "ClinicalInformationQualifier");
                        if (string.IsNullOrEmpty(sTemp))
                        {
                            sTemp = "None";
                        }
                        D.ClinicalInformationQualifier = (Diagnosis.enumClinicalInformationQualifier)(Enum.Parse(typeof(Diagnosis.enumClinicalInformationQualifier), sTemp));
                        // A missing Primary or Secondary element makes the indexer return null,
                        // and GetNodeText then yields String.Empty for its qualifier and value.
                        D.Primary.Qualifier = GetNodeText(Node["Primary"], "Qualifier");
                        D.Primary.Value = GetNodeText(Node["Primary"], "Value");
                        D.Secondary.Qualifier = GetNodeText(Node["Secondary"], "Qualifier");
                        D.Secondary.Value = GetNodeText(Node["Secondary"], "Value");
                        O.Add(D);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// The refill count is read as text. The qualifier picks the refill type: "R", "A" and "P"
        /// map to their own types, and any other value, including a missing qualifier, gives
        /// eAS_NEEDED. When the Refills node itself is null, RefillType keeps the MedicationRefills
        /// default instead.
        /// </summary>
        private MedicationRefills ReadRefills(XmlNode Node)
        {
            MedicationRefills O = null;
            try
            {
                O = new MedicationRefills();

                if (Node != null)
                {
                    O.Quantity = GetNodeText(Node, "Quantity");
                    switch (GetNodeText(Node, "Qualifier"))
                    {
                        case "R":
                            O.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
                            break;
                        case "A":
                            O.RefillType = enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
                            break;
                        case "P":
                            O.RefillType = enumSureScriptRefillType.ePHARMACY_REQUESTED_REFILLS;
                            break;
                        default:
                            O.RefillType = enumSureScriptRefillType.eAS_NEEDED;
                            break;
                    }
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Has no null check because every field goes through GetNodeText; a missing DrugCoded
        /// element gives a CodedDrug with seven empty strings.
        /// </summary>
        private CodedDrug ReadDrugCode(XmlNode Node)
        {
            CodedDrug O = null;
            try
            {
                O = new CodedDrug();
                O.DosageForm = GetNodeText(Node, "DosageForm");
                O.DrugDBCode = GetNodeText(Node, "DrugDBCode");
                O.DrugDBCodeQualifier = GetNodeText(Node, "DrugDBCodeQualifier");
                O.Strength = GetNodeText(Node, "Strength");
                O.StrengthUnits = GetNodeText(Node, "StrengthUnits");
                O.ProductCode = GetNodeText(Node, "ProductCode");
                O.ProductCodeQualifier = GetNodeText(Node, "ProductCodeQualifier");



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }


        /// <summary>
        /// Like ReadMedications, but each dispensed entry is parsed inline and also carries a
        /// Prescriber and a Pharmacy. DrugCoded, Quantity, Refills, Prescriber and Pharmacy are
        /// found by child name. Diagnosis, PriorAuthorization and DrugCoverageStatusCode go through
        /// XPathQuery + "/Alias:Element" relative to each node, so XPathQuery has to be relative.
        /// Note and Substitutions are not read here.
        /// </summary>
        internal ArrayList DispensedMedications(XmlNodeList Nodes, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ArrayList O = null;

            try
            {
                O = new ArrayList();

                if (Nodes != null)
                {
                    DispensedMedication Med;

                    foreach (XmlNode Node in Nodes)
                    {
                        Med = new DispensedMedication();
                        Med.DrugDescription = GetNodeText(Node, "DrugDescription");
                        Med.DrugCoded = ReadDrugCode(Node["DrugCoded"]);
                        Med.QuantityQualifier = GetNodeText(Node["Quantity"], "Qualifier");
                        Med.Quantity = GetNodeText(Node["Quantity"], "Value");
                        Med.CodeListQualifier = GetNodeText(Node["Quantity"], "CodeListQualifier");
                        Med.DaysSupplied = GetNodeText(Node, "DaysSupply");
                        Med.Directions = GetNodeText(Node, "Directions");
                        Med.Refills = ReadRefills(Node["Refills"]);

                        Med.WrittenDate = Utility.ConvertToDate(GetNodeText(Node, "WrittenDate"));
                        Med.LastFillDate = Utility.ConvertToDate(GetNodeText(Node, "LastFillDate"));
                        Med.EffectiveDate = Utility.ConvertToDate(GetNodeText(Node, "EffectiveDate"));
                        Med.Diagnoses = ReadDiagnoses(Node.SelectNodes(string.Format(XPathQuery + "/{0}:Diagnosis", Alias), NSM));
                        Med.PriorAuthorization = ReadPriorAuthorization(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PriorAuthorization", Alias), NSM));
                        Med.DrugCoverageStatusCode = ReadDrugCoverageStatusCode(Node.SelectNodes(string.Format(XPathQuery + "/{0}:DrugCoverageStatusCode", Alias), NSM));
                        // The name-based overloads are used here, so ServiceLevel on the nested
                        // prescriber and pharmacy is filled only for Direct enrollments.
                        Med.Prescriber = ReadPrescriber(Node["Prescriber"]);
                        Med.Pharmacy = ReadPharmacy(Node["Pharmacy"]);
                        // Hashed over the entry's full OuterXml, including its nested prescriber
                        // and pharmacy markup.
                        Med.HashValue = Utility.HashValue(Node.OuterXml);
                        O.Add(Med);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return O;
        }

        /// <summary>
        /// Every part is located through XPath. Email and StoreName are read from the element that
        /// XPathQuery itself selects, not from Node, so XPathQuery must point at the pharmacy
        /// element. This overload also reads Pharmacist, which the name-based overloads do not, and
        /// it never sets ServiceLevel.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            Pharmacy O = null;
            try
            {
                O = new Pharmacy();

                if (Node != null)
                {
                    O.Address = ReadAddress(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Address", Alias), NSM));
                    O.PharmacyIDs = ReadIdentification(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Identification", Alias), NSM));
                    O.ContactNumbers = ReadContactNumbers(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PhoneNumbers", Alias), NSM));
                    O.Pharmacist = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Pharmacist", Alias), NSM));
                    O.EmailAddress = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "Email");
                    O.StoreName = GetNodeText(Node.SelectSingleNode(XPathQuery, NSM), "StoreName");
                    O.PharmacistAgent = ReadName(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:PharmacistAgent", Alias), NSM));

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Reads the pharmacy by child name exactly like the single-argument overload below,
        /// including the Direct-only ServiceLevel.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node, string XPathQuery)
        {
            Pharmacy O = null;
            try
            {
                O = new Pharmacy();

                if (Node != null)
                {
                    O.Address = ReadAddress(Node["Address"]);
                    O.PharmacyIDs = ReadIdentification(Node["Identification"]);
                    O.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);
                    O.EmailAddress = GetNodeText(Node, "Email");
                    O.StoreName = GetNodeText(Node, "StoreName");
                    O.PharmacistAgent = ReadName(Node["PharmacistAgent"]);
                    if (meERxProvider == enumEnrollmentType.Direct)
                    {
                        O.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Name-based pharmacy reader used for nested Pharmacy elements; ServiceLevel is filled
        /// only when the enrollment type is Direct.
        /// </summary>
        internal Pharmacy ReadPharmacy(XmlNode Node)
        {
            Pharmacy O = null;
            try
            {
                O = new Pharmacy();

                if (Node != null)
                {
                    O.Address = ReadAddress(Node["Address"]);
                    O.PharmacyIDs = ReadIdentification(Node["Identification"]);
                    O.ContactNumbers = ReadContactNumbers(Node["PhoneNumbers"]);
                    O.EmailAddress = GetNodeText(Node, "Email");
                    O.StoreName = GetNodeText(Node, "StoreName");
                    O.PharmacistAgent = ReadName(Node["PharmacistAgent"]);
                    if (meERxProvider == enumEnrollmentType.Direct)
                    {
                        O.ServiceLevel = ReadTransactionSupport(Node["TransactionSupport"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Encodes the listed transaction types as a sum of powers of two and returns it as a
        /// decimal string. For example, children "NP" and "RF" give 1 + 8 = "9", and a null or
        /// empty node gives "0". Duplicates are not collapsed: "NP" twice adds 2 and gives the same
        /// result as "PR" alone. Enumerating an XmlNode walks its child nodes, and text matching is
        /// exact.
        /// </summary>
        public string ReadTransactionSupport(XmlNode Node)
        {
            int iTemp = 0;

            if (Node != null)
            {
                foreach (XmlNode TransactionTypes in Node)
                {
                    if (TransactionTypes.InnerText == "NP")
                    {
                        iTemp = iTemp + 1;
                    }
                    if (TransactionTypes.InnerText == "PR")
                    {
                        iTemp = iTemp + 2;
                    }
                    if (TransactionTypes.InnerText == "PC")
                    {
                        iTemp = iTemp + 4;
                    }
                    if (TransactionTypes.InnerText == "RF")
                    {
                        iTemp = iTemp + 8;
                    }
                    if (TransactionTypes.InnerText == "CX")
                    {
                        iTemp = iTemp + 16;
                    }
                    if (TransactionTypes.InnerText == "MH")
                    {
                        iTemp = iTemp + 32;
                    }
                    if (TransactionTypes.InnerText == "EL")
                    {
                        iTemp = iTemp + 64;
                    }
                }
            }
            return iTemp.ToString();

        }

        /// <summary>
        /// Reads a directory-style list of pharmacies by child name. Unlike the single ReadPharmacy
        /// overloads, it fills ServiceLevel for every enrollment type and also reads Status and
        /// LastModifiedDate (into LastUpdate). A null list gives an empty ArrayList.
        /// </summary>
        internal ArrayList ReadPharmacies(XmlNodeList Nodes)
        {
            ArrayList Pharmacies = null;

            try
            {
                Pharmacies = new ArrayList();

                if (Nodes != null)
                {
                    Pharmacy Node;

                    foreach (XmlNode NodePharmacy in Nodes)
                    {
                        Node = new Pharmacy();

                        Node.Address = ReadAddress(NodePharmacy["Address"]);
                        Node.PharmacyIDs = ReadIdentification(NodePharmacy["Identification"]);
                        Node.ContactNumbers = ReadContactNumbers(NodePharmacy["PhoneNumbers"]);
                        Node.EmailAddress = GetNodeText(NodePharmacy, "Email");
                        Node.StoreName = GetNodeText(NodePharmacy, "StoreName");
                        Node.PharmacistAgent = ReadName(NodePharmacy["PharmacistAgent"]);
                        Node.ServiceLevel = ReadTransactionSupport(NodePharmacy["TransactionSupport"]);
                        Node.Status = GetNodeText(NodePharmacy, "Status");
                        Node.LastUpdate = Utility.ConvertToDate(GetNodeText(NodePharmacy, "LastModifiedDate"));

                        Pharmacies.Add(Node);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Pharmacies;
        }


        /// <summary>
        /// Combines four readers. Approved and Response test direct children of Node by name, while
        /// ReasonCode and Note find the response element through XPathQuery + "/Alias:Element". The
        /// two lookups agree only when XPathQuery, evaluated from Node, reaches the same children.
        /// A null node returns an ApprovalStatus with its defaults.
        /// </summary>
        internal ApprovalStatus ReadResponseStatus(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            ApprovalStatus O = null;

            try
            {
                O = new ApprovalStatus();
                if (Node != null)
                {
                    O.Approved = ReadRxHistoryApproval(Node);
                    O.ReasonCode = ReadRxHistoryReasonCode(Node, NSM, Alias, XPathQuery);
                    O.Note = ReadRxHistoryReasonNote(Node, NSM, Alias, XPathQuery);
                    O.Response = ReadAprovalResponse(Node);

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }

        /// <summary>
        /// Checks the response elements in a fixed order and returns on the first one present.
        /// Filled and PartialFill count as approved, and a node with none of the six elements is
        /// treated as denied. Node must not be null; ReadResponseStatus checks this before calling.
        /// </summary>
        private enumSureScriptsRefillStatus ReadAprovalResponse(XmlNode Node)
        {
            if (Node["Approved"] != null)
            {
                return enumSureScriptsRefillStatus.eAPPROVED;
            }
            else if (Node["Filled"] != null)
            {
                return enumSureScriptsRefillStatus.eAPPROVED;
            }
            else if (Node["PartialFill"] != null)
            {
                return enumSureScriptsRefillStatus.eAPPROVED;
            }
            else if (Node["ApprovedWithChanges"] != null)
            {
                return enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES;
            }
            else if (Node["Denied"] != null)
            {
                return enumSureScriptsRefillStatus.eDENIED;
            }
            else if (Node["DeniedNewPrescriptionToFollow"] != null)
            {
                return enumSureScriptsRefillStatus.eDENIED_NEWRX_TO_FOLLOW;
            }
            else
            {
                return enumSureScriptsRefillStatus.eDENIED;
            }

        }

        /// <summary>
        /// True for the same four elements that ReadAprovalResponse maps to an approved status
        /// (Approved, Filled, PartialFill, ApprovedWithChanges); Denied,
        /// DeniedNewPrescriptionToFollow or nothing gives false.
        /// </summary>
        private bool ReadRxHistoryApproval(XmlNode Node)
        {
            if (Node["Approved"] != null || Node["Filled"] != null
                || Node["PartialFill"] != null || Node["ApprovedWithChanges"] != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tries Approved, ApprovedWithChanges, Denied and Filled in that order and returns from
        /// the first match. Approvals return ApprovalReasonCode, Denied returns DenialReasonCode,
        /// and Filled returns its Note text as the code. PartialFill, DeniedNewPrescriptionToFollow
        /// or no match gives String.Empty. Each query is evaluated twice, once to test and once to
        /// read.
        /// </summary>
        private string ReadRxHistoryReasonCode(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", Alias), NSM), "ApprovalReasonCode");
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", Alias), NSM), "ApprovalReasonCode");
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", Alias), NSM) != null)
            {
                {
                    return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", Alias), NSM), "DenialReasonCode");
                }
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", Alias), NSM), "Note");
            }
            return string.Empty;

        }

        /// <summary>
        /// Tries Approved, Denied, Filled, ApprovedWithChanges and DeniedNewPrescriptionToFollow in
        /// that order. Approvals and Filled return their Note, while both denial forms return
        /// DenialReason. PartialFill or no match gives String.Empty.
        /// </summary>
        private string ReadRxHistoryReasonNote(XmlNode Node, XmlNamespaceManager NSM, string Alias, string XPathQuery)
        {
            if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Approved", Alias), NSM), "Note");
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", Alias), NSM) != null)
            {
                {
                    return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Denied", Alias), NSM), "DenialReason");
                }
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:Filled", Alias), NSM), "Note");
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:ApprovedWithChanges", Alias), NSM), "Note");
            }
            else if (Node != null && Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DeniedNewPrescriptionToFollow", Alias), NSM) != null)
            {
                return GetNodeText(Node.SelectSingleNode(string.Format(XPathQuery + "/{0}:DeniedNewPrescriptionToFollow", Alias), NSM), "DenialReason");
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives other classes in the assembly access to the private GetNodeText lookup, with the
        /// same String.Empty result for a null node or a missing child.
        /// </summary>
        internal string ReadSingleNode(XmlNode Node, string NodeName)
        {
            return GetNodeText(Node, NodeName);
        }


        /// <summary>
        /// Reads the portal and account IDs, the service level as raw text and the active start and
        /// end times by child name. A null node returns an object with its defaults.
        /// </summary>
        internal DirectoryInformation ReadDirectoryInfo(XmlNode Node, XmlNamespaceManager nsm, string Alias, string MessageLocator)
        {
            DirectoryInformation O = null;

            try
            {
                O = new DirectoryInformation();
                if (Node != null)
                {
                    O.PortalID = GetNodeText(Node, "PortalID");
                    O.AccountID = GetNodeText(Node, "AccountID");
                    O.ServiceLevel = GetNodeText(Node, "ServiceLevel");
                    O.ActiveStartTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveStartTime"));
                    O.ActiveEndTime = Utility.ConvertToDate(GetNodeText(Node, "ActiveEndTime"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return O;
        }


        /// <summary>
        /// Passes the node straight to ReadSingleNode, so a null node gives a MessageStatus with
        /// three empty strings. Unlike the other readers, an exception here is caught and the
        /// object built so far is returned instead of being rethrown.
        /// </summary>
        internal MessageStatus ReadStatus(XmlNode Node)
        {
            MessageStatus O = null;
            try
            {
                O = new MessageStatus();
                O.Code = ReadSingleNode(Node, "Code");
                O.Description = ReadSingleNode(Node, "Description");
                O.DescriptionCode = ReadSingleNode(Node, "DescriptionCode");
            }
            catch (Exception ex)
            {
            }
            return O;
        }


        #endregion




    }


}
