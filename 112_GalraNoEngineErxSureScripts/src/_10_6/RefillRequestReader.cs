/*
 * Parses refill request XML into a RefillRequest. The reader checks whether the root element has a
 * namespace and builds XPath expressions with or without a matching prefix. It then hands each
 * section node to XMLReaderBase, which turns it into the header, prescriber, pharmacy, patient,
 * medications and supervisor. Any exception during parsing is logged and makes the whole result
 * null.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    using System.Collections;
    using System.Xml;

    public class RefillRequestReader
    {
        /// <summary>
        /// Passed to XMLReaderBase; the parameterless constructor supplies the default enrollment
        /// type.
        /// </summary>
        private GalraNo.Contract.Erx.enumEnrollmentType ErxProvider { get; set; }

        public RefillRequestReader()
            : this(GalraNo.Contract.Erx.enumEnrollmentType.Veradigm)
        {
        }

        public RefillRequestReader(GalraNo.Contract.Erx.enumEnrollmentType type)
        {
            ErxProvider = type;
        }

        public RefillRequest GetRxRefillRequest(string xml)
        {
            RefillRequest request = null;
            XmlDocument doc = null;
            XMLReaderBase reader = null;
            XmlNamespaceManager nsmgr = null;
            string xPath = string.Empty;
            string strPrefix = string.Empty;
            string strDefaultNS = string.Empty;

            try
            {
                request = new RefillRequest();
                doc = new XmlDocument();
                // Clearing XmlResolver keeps XmlDocument from fetching external DTDs or entities
                // while it loads the input.
                doc.XmlResolver = null;
                reader = new XMLReaderBase(ErxProvider);
                doc.LoadXml(xml);
                XmlElement root = doc.DocumentElement;
                string ns = root.NamespaceURI;
                // When the root carries a namespace, it is bound to the prefix "def" and paths
                // read "/def:Message/def:Header". With no namespace, the manager stays null and
                // paths read "/Message/Header".
                if (ns.Length > 0)
                {
                    strDefaultNS = "def";
                    nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace(strDefaultNS, ns);
                    nsmgr.PushScope();
                }
                if (strDefaultNS.Length > 0)
                {
                    strPrefix = string.Format("{0}:", strDefaultNS);
                }
                else
                {
                    strPrefix = string.Empty;
                }
                xPath = string.Format("/{0}Message/{0}Header", strPrefix);
                request.Header = reader.ReadHeader(doc.SelectSingleNode(xPath, nsmgr));
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strPrefix);
                // The reference number, order number, acknowledgement ID and delivered ID are all
                // read as children of the same RefillRequest node.
                request.RxReferenceNumber = reader.ReadSingleNode(doc.SelectSingleNode(xPath, nsmgr), "RxReferenceNumber");
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strPrefix);
                string sOrderNumber = reader.ReadSingleNode(doc.SelectSingleNode(xPath, nsmgr), "PrescriberOrderNumber");
                // A missing order number leaves OrderId as Guid.Empty from the constructor. A
                // value that is present but not a Guid also ends as Guid.Empty, because TryParse
                // sets its out value to empty on failure and its result is not checked.
                if (!string.IsNullOrEmpty(sOrderNumber))
                {
                    Guid orderId;
                    Guid.TryParse(sOrderNumber, out orderId);
                    request.OrderId = orderId;
                }
                request.AcknowledgementId = reader.ReadSingleNode(doc.SelectSingleNode(xPath, nsmgr), "AcknowledementID");
                request.DeliveredId = reader.ReadSingleNode(doc.SelectSingleNode(xPath, nsmgr), "DeliveredID");
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Prescriber", strPrefix);
                request.Prescriber = reader.ReadPrescriber(doc.SelectSingleNode(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Pharmacy", strPrefix);
                request.Pharmacy = reader.ReadPharmacy(doc.SelectSingleNode(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Patient", strPrefix);
                request.Patient = reader.ReadPatient(doc.SelectSingleNode(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}MedicationPrescribed", strPrefix);
                // Only the first MedicationPrescribed element and the first MedicationDispensed
                // element are kept. If none is found, the empty Medication from the constructor
                // stays in place.
                ArrayList meds = reader.ReadMedications(doc.SelectNodes(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
                if (meds != null && meds.Count > 0)
                {
                    request.MedicationPrescribed = (Medication)meds[0];
                }
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}MedicationDispensed", strPrefix);
                ArrayList dispensed = reader.ReadMedications(doc.SelectNodes(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
                if (dispensed != null && dispensed.Count > 0)
                {
                    request.MedicationDispensed = (Medication)dispensed[0];
                }
                xPath = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Supervisor", strPrefix);
                // The supervisor section is read with the same prescriber reader as the prescriber
                // itself.
                request.Supervisor = reader.ReadPrescriber(doc.SelectSingleNode(xPath, nsmgr), nsmgr, strDefaultNS, xPath);
            }
            catch (Exception ex)
            {
                // On any exception the message is logged and null is returned. Callers must check
                // for null, and a partly filled request is never returned.
                GalraNo.Core.Logging.Logger.Error(ex.Message);
                request = null;
            }
            return request;
        }

    }
}
