/*
 * Classifies a raw message string and extracts its Header. The constructor keeps two copies of the
 * input: a whitespace-stripped copy used only for type detection, and the untouched text used for
 * header extraction. Both header methods call GetMessageType first and parse only when a type is
 * found.
 */
using System;
using System.Xml;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
	/// <summary>
	/// Summary description for MessageIdentifier.
	/// </summary>
	public sealed class MessageIdentifier
	{
        private string m_XML = string.Empty;
        private string m_RawXML = string.Empty;

        public MessageIdentifier(string XML)
        {
            m_XML = XML;
            m_RawXML = XML; //incoming messages may be messy formatted... we need to be able to send back the original XML without any tampering
            // With whitespace removed, tags split across lines still match exact "<Name>"
            // patterns, but an opening tag that carries attributes no longer does.
            m_XML = m_XML.Replace("\r", string.Empty);
            m_XML = m_XML.Replace("\n",string.Empty);
            m_XML = m_XML.Replace("\t", string.Empty);
            m_XML = m_XML.Replace(" ", string.Empty);
        }
        public enumSureScriptsMessageType GetMessageType()
        {
            enumSureScriptsMessageType CurrentType = enumSureScriptsMessageType.Unknown;

            // Enum member names must equal the element names. The first match in declaration order
            // wins, and Unknown is returned when nothing matches.
            foreach(enumSureScriptsMessageType sureType in Enum.GetValues(typeof(enumSureScriptsMessageType)))
            {
                if (SearchX12Message(sureType.ToString()) || SearchMessage(sureType.ToString()))
                {
                    CurrentType = sureType;
                    break;
                }
            }
            return CurrentType;
        }
        private bool SearchMessage(string MessageType)
        {
            // A type counts only if its opening tag appears and its closing tag is immediately
            // followed by </Body> in the stripped text.
            if (m_XML.Contains(string.Format("<{0}>", MessageType)))
            {    
                if (m_XML.Replace("\n", string.Empty).Contains(string.Format("</{0}></Body>", MessageType)))       
                {                        
                    return true;     
                }        
            }     
            return false; 
        }
        public RoutingInfo GetMessageHeader()
        {
            RoutingInfo Header = null;
            string sHeader = string.Empty;

            try
            {
                if (GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    // Cuts from the last "<header>" to the end of the last "</header>", ignoring
                    // case. The +9 is the length of that closing tag, so with the tags at 10 and
                    // 50 the length is 59 − 10 = 49.
                    sHeader = m_RawXML.Substring(m_RawXML.ToLower().LastIndexOf("<header>"), (m_RawXML.ToLower().LastIndexOf("</header>") + 9) - m_RawXML.ToLower().LastIndexOf("<header>"));

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(sHeader);

                    XMLReaderBase xmlBase = new XMLReaderBase();
                    Header = xmlBase.ReadHeader(xDoc.SelectSingleNode("/Header"));
                }
            }
            catch (Exception)
            {
                Header = null;
            }
            return Header;
        }
        public string GetMessageHeaderValue(string Node)
        {
            string sHeader = string.Empty;

            try
            {
                if (GetMessageType() != enumSureScriptsMessageType.Unknown)
                {
                    sHeader = m_RawXML.Substring(m_RawXML.ToLower().LastIndexOf("<header>"), (m_RawXML.ToLower().LastIndexOf("</header>") + 9) - m_RawXML.ToLower().LastIndexOf("<header>"));

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(sHeader);

                    XMLReaderBase xmlBase = new XMLReaderBase();
                    sHeader = xmlBase.ReadSingleNode(xDoc.SelectSingleNode("/Header"), Node);
                }
            }
            catch {}
            return sHeader;
        }
        private bool SearchX12Message(string MessageType)
        {
            bool Found = false;

            // Only the enum name X12MESSAGE, in any case, is tested here, and it matches when the
            // stripped text starts with ISA.
            if ((MessageType.ToUpper() == "X12MESSAGE") && (m_XML.Substring(0, 3).ToUpper() == "ISA"))
                Found = true;

            return Found;
        }
    }
}
