/*
 * Turns a NewRxRequest into a NewRx XML message by calling XMLWriterBase in a fixed order. That
 * order is: header, then a body holding the reference and order numbers, delivered and
 * acknowledgement IDs, pharmacy, prescriber, supervisor, patient, prescribed medication and
 * benefits coordination, then the closing tags. The finished string is copied into Xml before the
 * writer is disposed.
 */
using System.Xml;
using GalraNo.Engine.Erx.Constants;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.DataAccess.Erx;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class NewRxRequestWriter
  {
    public string Xml { get; private set; }
    /// <summary>
    /// Passed to the prescriber and supervisor writes, so it should be set before WriteXML.
    /// </summary>
    public SureScriptsSettings Settings { get; set; }

    private enumEnrollmentType m_ERxProvider = enumEnrollmentType.NEWCROP;

    public NewRxRequestWriter() : this(enumEnrollmentType.NEWCROP) { }

    public NewRxRequestWriter(enumEnrollmentType ERxProvider)
    {
      Xml = string.Empty;
      m_ERxProvider = ERxProvider;
    }

    /// <summary>
    /// Returns true whenever it completes. An exception from the writer propagates and leaves Xml
    /// at its previous value.
    /// </summary>
    public bool WriteXML(NewRxRequest request)
    {
      // Uses the enrollment type given to the constructor, NEWCROP by default.
      using (XMLWriterBase xmlBase = new XMLWriterBase(enumSureScriptsMessageType.NewRx, m_ERxProvider))
      {
        xmlBase.StartScript();
        xmlBase.WriteHeader(request.Header, true);
        xmlBase.StartBody(enumSureScriptsMessageType.NewRx);
        xmlBase.WriteRxRefNumber(request.RxReferenceNumber);
        xmlBase.WriteRxOrderNumber(request.OrderId.ToString());
        xmlBase.WriteDeliveredID(request.DeliveredId);
        xmlBase.WriteAcknowledementID(request.AcknowledgementId);
        xmlBase.WritePharmacy(request.Pharmacy);
        xmlBase.WritePrescriber(request.Prescriber, Settings);
        xmlBase.WriteSupervisor(request.Supervisor, Settings);
        xmlBase.WritePatient(request.Patient);
        xmlBase.WriteMedication(request.MedicationPrescribed, enumSureScriptsMedType.ePRESCRIBED);
        xmlBase.WriteBenefitsCoordination(request.BenefitsCoordination, false);
        xmlBase.EndBody();
        xmlBase.EndScript();
        Xml = xmlBase.XMLString;
      }
      return true;
    }


  }
}
