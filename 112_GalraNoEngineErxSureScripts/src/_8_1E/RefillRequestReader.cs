/*
 * Parses a refill request XML message into a RefillRequest. It loads the text with external
 * resolution turned off, registers the root's namespace under the prefix "def" when there is one,
 * and prefixes each element name in the XPath strings with it. XMLReaderBase reads each section
 * from the node those paths select. Any exception is logged and null is returned, so callers must
 * check the result for null rather than catch.
 */
using System;
using System.Xml;
using GalraNo.Core.Logging;
using System.Collections;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class RefillRequestReader
  {
    /// <summary>
    /// Passed to XMLReaderBase; NEWCROP by default.
    /// </summary>
    private enumEnrollmentType ErxProvider { get; set; }

    public RefillRequestReader() : this(enumEnrollmentType.NEWCROP) { }
    public RefillRequestReader(enumEnrollmentType type)
    {
      ErxProvider = type;
    }

    public RefillRequest GetRxRefillRequest(string xml)
    {
      RefillRequest r = null;
      XmlDocument doc = null;
      XMLReaderBase reader = null;
      XmlNamespaceManager NSmgr = null;

      string search = string.Empty;
      string strns = string.Empty;
      string definedns = string.Empty;

      try
      {
        r = new RefillRequest();

        doc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities.
        doc.XmlResolver = null;
        reader = new XMLReaderBase(ErxProvider);

        doc.LoadXml(xml);

        XmlElement root = doc.DocumentElement;

        string strNamespace = root.NamespaceURI;
        // With no namespace on the root, NSmgr stays null and the paths carry no prefix.
        if (strNamespace.Length > 0)
        {
          definedns = "def";
          NSmgr = new XmlNamespaceManager(doc.NameTable);
          NSmgr.AddNamespace(definedns, strNamespace);
          NSmgr.PushScope();
        }

        // A namespaced root gives paths such as "/def:Message/def:Header"; an un-namespaced root
        // gives "/Message/Header".
        if (definedns.Length > 0)    // Place the namespace alias before the nodenames
          strns = string.Format("{0}:", definedns);
        else
          strns = string.Empty;

        search = string.Format("/{0}Message/{0}Header", strns);
        r.Header = reader.ReadHeader(doc.SelectSingleNode(search, NSmgr));

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strns);
        r.RxReferenceNumber = reader.ReadSingleNode(doc.SelectSingleNode(search, NSmgr), "RxReferenceNumber");

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strns);
        string orderID = reader.ReadSingleNode(doc.SelectSingleNode(search, NSmgr), "PrescriberOrderNumber");
        // A missing or empty number leaves OrderId at the constructor's Guid.Empty. Text that is
        // not a GUID makes TryParse yield Guid.Empty too.
        if (!string.IsNullOrEmpty(orderID))
        {
          Guid erxOrderId;
          Guid.TryParse(orderID, out erxOrderId);
          r.OrderId = erxOrderId;
        }

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strns);
        r.AcknowledgementId = reader.ReadSingleNode(doc.SelectSingleNode(search, NSmgr), "AcknowledementID");

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest", strns);
        r.DeliveredId = reader.ReadSingleNode(doc.SelectSingleNode(search, NSmgr), "DeliveredID");

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Prescriber", strns);
        r.Prescriber = reader.ReadPrescriber(doc.SelectSingleNode(search, NSmgr), NSmgr, definedns, search);

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Pharmacy", strns);
        r.Pharmacy = reader.ReadPharmacy(doc.SelectSingleNode(search, NSmgr), NSmgr, definedns, search);

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Patient", strns);
        r.Patient = reader.ReadPatient(doc.SelectSingleNode(search, NSmgr), NSmgr, definedns, search);

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}MedicationPrescribed", strns);
        // All matching nodes are read, but only the first medication is kept. With none, the empty
        // Medication from the constructor remains.
        ArrayList medPrescribed = reader.ReadMedications(doc.SelectNodes(search, NSmgr), NSmgr, definedns, search);
        if (medPrescribed != null && medPrescribed.Count > 0)
          r.MedicationPrescribed = (Medication)medPrescribed[0];

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}MedicationDispensed", strns);
        ArrayList medDispensed = reader.ReadMedications(doc.SelectNodes(search, NSmgr), NSmgr, definedns, search);
        if (medDispensed != null && medDispensed.Count > 0)
          r.MedicationDispensed = (Medication)medDispensed[0];

        search = string.Format("/{0}Message/{0}Body/{0}RefillRequest/{0}Supervisor", strns);
        r.Supervisor = reader.ReadPrescriber(doc.SelectSingleNode(search, NSmgr), NSmgr, definedns, search);

      }
      catch (Exception ex)
      {
        // Only the exception message is logged, and any partly filled request is discarded.
        Logger.Error(ex.Message);
        r = null;
      }        
      
      return r;
    }
  }
}
