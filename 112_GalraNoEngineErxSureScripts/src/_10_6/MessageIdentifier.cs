/*
 * Inspects the text of an incoming message to find its type and read its routing header. The
 * constructor keeps the raw text and a copy with every space, tab and line break removed.
 * GetMessageType tries each enumSureScriptsMessageType name against the stripped copy.
 * GetMessageHeader and GetMessageHeaderValue first require a known type, then cut the last Header
 * element out of the raw text, load it as XML and pass it to XMLReaderBase.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    using System.Xml;

    public sealed class MessageIdentifier
    {
        /// <summary>
        /// Whitespace-stripped copy, used only for type detection.
        /// </summary>
        private string m_XML;
        /// <summary>
        /// Unchanged text, used for header extraction so that whitespace inside header values is
        /// kept.
        /// </summary>
        private string m_RawXML;

        public MessageIdentifier(string XML)
        {
            m_XML = XML;
            m_RawXML = XML;

            m_XML = m_XML.Replace("\r", string.Empty);
            m_XML = m_XML.Replace("\n", string.Empty);
            m_XML = m_XML.Replace("\t", string.Empty);
            // Spaces inside text and between attributes are removed as well, so a detection tag
            // such as "<Name>" matches only an element written without attributes.
            m_XML = m_XML.Replace(" ", string.Empty);
        }

        public enumSureScriptsMessageType GetMessageType()
        {
            enumSureScriptsMessageType type = enumSureScriptsMessageType.Unknown;

            // Values are tried in declaration order and the first match wins. Every value, Unknown
            // included, is tried by name, and Unknown is returned when none match.
            foreach (enumSureScriptsMessageType messageType in Enum.GetValues(typeof(enumSureScriptsMessageType)))
            {
                if (SearchX12Message(messageType.ToString()) || SearchMessage(messageType.ToString()))
                {
                    type = messageType;
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// Matches only when the opening tag appears and the element closes right before
        /// &lt;/Body&gt;, meaning it is Body's last child. For example
        /// "&lt;Body&gt;&lt;Status&gt;&lt;/Status&gt;&lt;/Body&gt;" matches "Status".
        /// </summary>
        private bool SearchMessage(string MessageType)
        {
            if (m_XML.Contains(string.Format("<{0}>", MessageType)))
            {
                if (m_XML.Replace("\n", string.Empty).Contains(string.Format("</{0}></Body>", MessageType)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for an unknown type and for any exception, including a message with no
        /// header, where LastIndexOf gives -1 and Substring throws.
        /// </summary>
        public RoutingInfo GetMessageHeader()
        {
            //Receives the RoutingInfo
            RoutingInfo routingInfo = null;

            string xmlHeaderString = string.Empty;

            try
            {
                // The tag search is case-insensitive through ToLower, but the slice is taken from
                // the raw text, and +9 is the length of "</header>". Example:
                // "<Message><Header><To>x</To></Header>" has "<Header>" at 9 and "</Header>" at
                // 27, so the length is 27 + 9 - 9 = 27, running from index 9 through the end of
                // "</Header>".
                if (GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    //Checking for "/header".
                    xmlHeaderString = m_RawXML.Substring(m_RawXML.ToLower().LastIndexOf("<header>")
                        , m_RawXML.ToLower().LastIndexOf("</header>") + 9
                        - m_RawXML.ToLower().LastIndexOf("<header>"));

                    //Builds an xml with the header info;
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(xmlHeaderString);

                    XMLReaderBase reader = new XMLReaderBase();
                    // SelectSingleNode("/Header") is case-sensitive, so the sliced root is found
                    // only if it is spelled exactly Header.
                    routingInfo = reader.ReadHeader(document.SelectSingleNode("/Header")); 
                }
            }
            catch (Exception)
            {
                routingInfo = null;
            }

            return routingInfo;
        }

        /// <summary>
        /// Uses the same header slice as GetMessageHeader and returns the text XMLReaderBase reads
        /// for the named node; an unknown message type returns an empty string.
        /// </summary>
        public string GetMessageHeaderValue(string Node)
        {
            string value = string.Empty;

            try
            {
                if (GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    //Checking for "/header".
                    value = m_RawXML.Substring(
                        m_RawXML.ToLower().LastIndexOf("<header>")
                        , m_RawXML.ToLower().LastIndexOf("</header>") + 9
                        - m_RawXML.ToLower().LastIndexOf("<header>"));

                    //Builds an xml with the header info;
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(value);

                    XMLReaderBase reader = new XMLReaderBase();
                    value = reader.ReadSingleNode(document.SelectSingleNode("/Header"), Node);
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// Checks if the xml string is an x12 xml message.
        /// </summary>
        /// <returns>
        /// Returns true when is an x12 message.
        /// </returns>
        private bool SearchX12Message(string MessageType)
        {
            bool result = false;

            // The length check keeps Substring from throwing on input shorter than three
            // characters. Only the enum value whose name upper-cases to X12MESSAGE can match, and
            // the stripped text must start with ISA in any letter case.
            if (MessageType.ToUpper() == "X12MESSAGE" && m_XML.Length >= 3 && m_XML.Substring(0, 3).ToUpper() == "ISA")
            {
                result = true;
            }

            return result;
        }
    }
}
