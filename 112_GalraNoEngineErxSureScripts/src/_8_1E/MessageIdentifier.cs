using System;
using System.Xml;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// This class attempts to determine the type of the surescripts message passed to the constructor, returning an enumeration from GetMessageType.
    /// </summary>
    public sealed class MessageIdentifier
    {
        private string m_XML;
        private string m_RawXML;

        /// <summary>
        /// Two copies are kept. The stripped copy has every whitespace character, including spaces,
        /// removed, so tag matching ignores formatting but text content is mangled. The raw copy is
        /// kept intact for extracting the header. A null XML throws NullReferenceException here.
        /// </summary>
        public MessageIdentifier(string XML)
        {
            this.m_XML = XML;

            m_RawXML = XML;

            m_XML = m_XML.Replace("\r", string.Empty);
            m_XML = m_XML.Replace("\n", string.Empty);
            m_XML = m_XML.Replace("\t", string.Empty);
            m_XML = m_XML.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Searches the XML looking for the string representation of the surescripts message type passed in
        /// to the constructor.
        /// </summary>
        /// <returns>
        /// Enumeration, detailing the type of surescripts message.  Will return "Unknown" if XML passed in
        /// fails to parse correctly to a known surescripts message type.
        /// </returns>
        public enumSureScriptsMessageType GetMessageType()
        {
            // set default value
            enumSureScriptsMessageType eMessageType = enumSureScriptsMessageType.Unknown;

            foreach (enumSureScriptsMessageType Message in Enum.GetValues(typeof(enumSureScriptsMessageType)))
            {
                if (this.SearchX12Message(Message.ToString()) || this.SearchMessage(Message.ToString()))
                {
                    eMessageType = Message;
                    break;
                }
            }

            return eMessageType;
        }

        /// <summary>
        /// A type matches only if its opening tag appears and its closing tag is directly followed
        /// by &lt;/Body&gt;. The check is case-sensitive, and a namespace prefix on either tag,
        /// such as &lt;ns:NewRx&gt;, prevents a match.
        /// </summary>
        private bool SearchMessage(string MessageType)
        {
            bool result = false;

            if (this.m_XML.Contains(string.Format("<{0}>", MessageType)))
            {
                if (this.m_XML.Replace("\n", string.Empty).Contains(string.Format("</{0}></Body>", MessageType)))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for unknown message types and for any failure, such as a missing or
        /// malformed Header, since every exception is swallowed.
        /// </summary>
        public RoutingInfo GetMessageHeader()
        {
            RoutingInfo objInfo = null;
            string routingInfo = string.Empty;

            try 
            {
                if (this.GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    // Takes the last <header>…</header> span case-insensitively. The 9 is the
                    // length of "</header>", so the end tag is included. For example, if <header>
                    // is at 10 and </header> is at 50, the span is 10 up to 59, a length of 49. If
                    // a tag is missing, LastIndexOf gives -1 and Substring throws, which lands in
                    // the catch.
                    routingInfo = m_RawXML.Substring(m_RawXML.ToLower().LastIndexOf("<header>"), (m_RawXML.ToLower().LastIndexOf("</header>") + 9) - m_RawXML.ToLower().LastIndexOf("<header>"));

                    XmlDocument objMsgHeader = new XmlDocument();
                    objMsgHeader.LoadXml(routingInfo);

                    XMLReaderBase objBase = new XMLReaderBase();
                    // SelectSingleNode is case-sensitive, so a lowercase <header> element is found
                    // by the slice but yields null here.
                    objInfo = objBase.ReadHeader(objMsgHeader.SelectSingleNode("/Header"));
                }
            }
            catch (Exception)
            {
                objInfo = null;
            }

            return objInfo;
        }

        /// <summary>
        /// Returns an empty string when the type is unknown or when extraction or parsing fails,
        /// because all exceptions are swallowed. An empty result therefore cannot tell "no value"
        /// from "error".
        /// </summary>
        public string GetMessageHeaderValue(string Node)
        {
            string HeaderValue = string.Empty;
            try 
            {
                if (this.GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    HeaderValue = m_RawXML.Substring(m_RawXML.ToLower().LastIndexOf("<header>"), (m_RawXML.ToLower().LastIndexOf("</header>") + 9) - m_RawXML.ToLower().LastIndexOf("<header>"));

                    XmlDocument objMsgHeader = new XmlDocument();
                    objMsgHeader.LoadXml(HeaderValue);

                    XMLReaderBase objBase = new XMLReaderBase();
                    HeaderValue = objBase.ReadSingleNode(objMsgHeader.SelectSingleNode("/Header"), Node);
                }
            }
            catch
            {}

            return HeaderValue;
        }

        /// <summary>
        /// Only the enum member named X12Message can match here, and it matches when the stripped
        /// text begins with "ISA" in any case. Because whitespace was removed, leading blanks do
        /// not block the match.
        /// </summary>
        private bool SearchX12Message(string MessageType)
        {
            bool result = false;

            // special rule to set messageType to X12
            if (MessageType.ToUpper() == "X12MESSAGE" && this.m_XML.ToUpper().StartsWith("ISA"))
                result = true;

            return result;
        }
    }
}
