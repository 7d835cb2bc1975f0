/*
 * Turns a RefillResponse into RefillResponse XML with XMLWriterBase, in a fixed order. The body
 * holds the reference and order numbers, approval status, pharmacy, prescriber, supervisor,
 * patient, and prescribed then dispensed medication. Unlike NewRxRequestWriter, it writes no
 * delivered or acknowledgement IDs and no benefits coordination, and it returns nothing.
 */
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Engine.Erx.Constants;
using GalraNo.DataAccess.Erx;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class RefillResponseWriter
  {
    public string Xml { get; private set; }
    /// <summary>
    /// Passed to the prescriber and supervisor writes; set it before WriteXML.
    /// </summary>
    public SureScriptsSettings Settings { get; set; }

    private enumEnrollmentType m_ERxProvider = enumEnrollmentType.NEWCROP;

    public RefillResponseWriter() : this(enumEnrollmentType.NEWCROP) { }

    public RefillResponseWriter(enumEnrollmentType ERxProvider)
    {
      Xml = string.Empty;
      m_ERxProvider = ERxProvider;
    }

    public void WriteXML(RefillResponse response)
    {
      using (XMLWriterBase xmlBase = new XMLWriterBase(enumSureScriptsMessageType.RefillResponse, m_ERxProvider))
      {
        xmlBase.StartScript();
        xmlBase.WriteHeader(response.Header, true);
        xmlBase.StartBody(enumSureScriptsMessageType.RefillResponse);
        xmlBase.WriteRxRefNumber(response.RxReferenceNumber);
        xmlBase.WriteRxOrderNumber(response.OrderId.ToString());
        xmlBase.WriteResponseStatus(response.ApprovalStatus);
        xmlBase.WritePharmacy(response.Pharmacy);
        xmlBase.WritePrescriber(response.Prescriber, Settings);
        xmlBase.WriteSupervisor(response.Supervisor, Settings);
        xmlBase.WritePatient(response.Patient);
        xmlBase.WriteMedication(response.MedicationPrescribed, enumSureScriptsMedType.ePRESCRIBED);
        xmlBase.WriteMedication(response.MedicationDispensed, enumSureScriptsMedType.eDISPENSED);
        xmlBase.EndBody();
        xmlBase.EndScript();
        // Read before the using block disposes the writer.
        Xml = xmlBase.XMLString;
      }
    }
  }
}
