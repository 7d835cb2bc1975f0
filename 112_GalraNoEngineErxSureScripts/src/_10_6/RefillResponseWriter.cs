/*
 * Turns a RefillResponse into message XML through XMLWriterBase and keeps the resulting string in
 * Xml.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System.Xml;
    using GalraNo.iFX.Cache;
    using GalraNo.Erx;

    public class RefillResponseWriter
    {
        public string Xml { get; private set; }
        /// <summary>
        /// Passed to the prescriber and supervisor writers. No constructor sets it, so it is null
        /// until assigned.
        /// </summary>
        public GalraNo.DataAccess.Erx.SureScriptsSettings Settings { get; set; }

        public RefillResponseWriter()
            : this(GalraNo.Contract.Erx.enumEnrollmentType.Veradigm)
        {

        }

        private GalraNo.Contract.Erx.enumEnrollmentType m_ERxProvider=GalraNo.Contract.Erx.enumEnrollmentType.Veradigm;

        public RefillResponseWriter(GalraNo.Contract.Erx.enumEnrollmentType ERxProvider)
        {
            Xml = string.Empty;
            m_ERxProvider = ERxProvider;
        }

        /// <summary>
        /// The section order must match the message layout: header, then a body with reference and
        /// order numbers, approval status, pharmacy, prescriber, supervisor, patient, and finally
        /// the prescribed and dispensed medications. Unlike the new prescription writer, this
        /// method returns nothing. Xml is captured before the writer is disposed.
        /// </summary>
        public void WriteXML(RefillResponse response)
        {
            using (XMLWriterBase xmlWriter = new XMLWriterBase(enumSureScriptsMessageType.RefillResponse, m_ERxProvider))
            {
                xmlWriter.StartScript();
                xmlWriter.WriteHeader(response.Header, true);
                xmlWriter.StartBody(enumSureScriptsMessageType.RefillResponse);
                xmlWriter.WriteRxRefNumber(response.RxReferenceNumber);
                xmlWriter.WriteRxOrderNumber(response.OrderId.ToString());
                xmlWriter.WriteResponseStatus(response.ApprovalStatus);
                xmlWriter.WritePharmacy(response.Pharmacy);
                xmlWriter.WritePrescriber(response.Prescriber, Settings);
                xmlWriter.WriteSupervisor(response.Supervisor, Settings);
                xmlWriter.WritePatient(response.Patient);
                xmlWriter.WriteMedication(response.MedicationPrescribed, enumSureScriptsMedType.ePRESCRIBED);
                xmlWriter.WriteMedication(response.MedicationDispensed, enumSureScriptsMedType.eDISPENSED);
                xmlWriter.EndBody();
                xmlWriter.EndScript();
                Xml = xmlWriter.XMLString;
            }
        }
    }
}
