/*
 * Reads an incoming refill request message into a RefillRequest, which has the same members as
 * NewRxRequest and adds none. GetRxRefillRequest loads the XML and binds the root namespace to a
 * prefix when there is one. It then uses XMLReaderBase to fill the header, reference number, order
 * ID, prescriber, pharmacy, patient, first medication and supervisor from fixed paths under
 * Message/Body/RefillRequest. Any exception is logged and makes the result null.
 */
using System;
using System.Xml;
using GalraNo;
using GalraNo.Contract.Erx;
using GalraNo.Core.Logging;
using GalraNo.Contract.Erx.Beans;
using GalraNo.DataAccess.Erx;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Refill request from pharmacy to the physician
    /// </summary>
	public class RefillRequest:NewRxRequest
	{
        /// <summary>
        /// Default constructor
        /// </summary>
		public RefillRequest()
		{
            
		}        
    }

    /// <summary>
    /// Reader for refill request
    /// </summary>
	public class RefillRequestReader
	{
        /// <summary>
        /// eRx Provider type
        /// </summary>
        private enumEnrollmentType ErxProvider { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public RefillRequestReader()
            :this(enumEnrollmentType.eSURESCRIPTS)
        {
        }

        /// <summary>
        /// Constructor w/parameters
        /// </summary>
        /// <param name="type"></param>
        public RefillRequestReader(enumEnrollmentType type)
        {
            // The enrollment type is handed to the XMLReaderBase created for each read.
            this.ErxProvider = type;
        }

        /// <summary>
        /// Get Rx refill request from xml
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public RefillRequest GetRxRefillRequest(string xml)
        {
            RefillRequest refillRequest = null;

            try
            {
                refillRequest = new RefillRequest();

                XmlDocument doc = new XmlDocument();

                XMLReaderBase reader = new XMLReaderBase(this.ErxProvider);

                XmlNamespaceManager nsMgr = null;

                doc.LoadXml(xml);

                XmlElement root = doc.DocumentElement;
                string rootNamespace = root.NamespaceURI;
                string qualifier = string.Empty;
                string path = string.Empty;
                string prefix = string.Empty;

                // XPath cannot match elements in a default namespace without a prefix, so the root
                // namespace is bound to the local alias "def". With a namespace the header path
                // becomes "/def:Message/def:Header"; without one the manager stays null and the
                // paths are unqualified.
                if (rootNamespace.Length > 0)
                {
                    prefix = "def";
                    nsMgr = new XmlNamespaceManager(doc.NameTable);
                    nsMgr.AddNamespace(prefix, rootNamespace);
                    nsMgr.PushScope();
                }

                if (prefix.Length > 0)
                    qualifier = string.Format("{0}:", prefix);

                //Read header
                path = string.Format("/{0}Message/{0}Header", qualifier);
                refillRequest.Header = reader.ReadHeader(doc.SelectSingleNode(path, nsMgr));

                //Read Refill Reference Number
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest", qualifier);
                refillRequest.RxReferenceNumber = reader.ReadSingleNode(doc.SelectSingleNode(path, nsMgr), "RxReferenceNumber");

                //Read OrderId
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest", qualifier);
                // OrderId stays Guid.Empty when PrescriberOrderNumber is absent, empty or not a
                // valid Guid, because TryParse yields Guid.Empty on failure and its return value
                // is ignored.
                refillRequest.OrderId = Guid.Empty;
                string OrderID_str = reader.ReadSingleNode(doc.SelectSingleNode(path, nsMgr), "PrescriberOrderNumber");
                if (!String.IsNullOrEmpty(OrderID_str))
                {
                    Guid OrderID = Guid.Empty;
                    Guid.TryParse(OrderID_str, out OrderID);
                    refillRequest.OrderId = OrderID;
                }

                //Read Prescriber
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Prescriber", qualifier);
                refillRequest.Prescriber = reader.ReadPrescriber(doc.SelectSingleNode(path, nsMgr), nsMgr, prefix, path);

                //Read Pharmacy
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Pharmacy", qualifier);
                refillRequest.Pharmacy = reader.ReadPharmacy(doc.SelectSingleNode(path, nsMgr), nsMgr, prefix, path);

                //Read Patient
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Patient", qualifier);
                refillRequest.Patient = reader.ReadPatient(doc.SelectSingleNode(path, nsMgr), nsMgr, prefix, path);

                //Read Medication
                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}MedicationPrescribed", qualifier);
                // SelectNodes gathers every MedicationPrescribed element, but only the first item
                // the reader returns is kept, cast to Medication.
                refillRequest.Medication = (Medication)reader.ReadMedications(doc.SelectNodes(path, nsMgr), nsMgr, prefix, path)[0];

                path = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Supervisor", qualifier);
                refillRequest.Supervisor = reader.ReadPrescriber(doc.SelectSingleNode(path, nsMgr), nsMgr, prefix, path);

                
            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML, logs only the message and returns null.
                // Callers get null rather than a partly filled request and must check for it.
                Logger.Error(ex.Message);
                refillRequest = null;
            }            
            return refillRequest;
        }
    }
}
