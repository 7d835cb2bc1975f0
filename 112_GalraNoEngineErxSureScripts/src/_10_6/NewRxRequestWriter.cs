/*
 * Turns a filled NewRxRequest into message XML by driving an XMLWriterBase through a fixed
 * sequence of sections, and keeps the resulting string in Xml.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System.Xml;
    using GalraNo.iFX.Cache;

    public class NewRxRequestWriter
    {
        public string Xml { get; private set; }
        /// <summary>
        /// Settings is passed to the prescriber and supervisor writers. No constructor sets it, so
        /// it stays null until the caller assigns it.
        /// </summary>
        public GalraNo.DataAccess.Erx.SureScriptsSettings Settings { get; set; }

        public NewRxRequestWriter()
            : this(GalraNo.Contract.Erx.enumEnrollmentType.Veradigm)
        {

        }

        /// <summary>
        /// Set at construction and passed to each XMLWriterBase that WriteXML creates. The
        /// parameterless constructor supplies the default enrollment type.
        /// </summary>
        private GalraNo.Contract.Erx.enumEnrollmentType m_ERxProvider = GalraNo.Contract.Erx.enumEnrollmentType.Veradigm;

        public NewRxRequestWriter(GalraNo.Contract.Erx.enumEnrollmentType ERxProvider)
        {
            Xml = string.Empty;
            m_ERxProvider = ERxProvider;
        }
        /// <summary>
        /// The calls follow the message layout and must stay in this order: header, then a body
        /// holding reference and order numbers, delivered and acknowledgement IDs, pharmacy,
        /// prescriber, supervisor, patient, medication and benefits coordination. Xml is read
        /// before the writer is disposed, and the method returns true whenever no exception
        /// escapes.
        /// </summary>
        public bool WriteXML(NewRxRequest request)
        {
            using (XMLWriterBase xmlWriter = new XMLWriterBase(enumSureScriptsMessageType.NewRx, m_ERxProvider))
            {
                xmlWriter.StartScript();
                xmlWriter.WriteHeader(request.Header, true);
                xmlWriter.StartBody(enumSureScriptsMessageType.NewRx);
                xmlWriter.WriteRxRefNumber(request.RxReferenceNumber);
                xmlWriter.WriteRxOrderNumber(request.OrderId.ToString());
                xmlWriter.WriteDeliveredID(request.DeliveredId);
                xmlWriter.WriteAcknowledementID(request.AcknowledgementId);
                xmlWriter.WritePharmacy(request.Pharmacy);
                xmlWriter.WritePrescriber(request.Prescriber, Settings);
                xmlWriter.WriteSupervisor(request.Supervisor, Settings);
                xmlWriter.WritePatient(request.Patient);
                xmlWriter.WriteMedication(request.MedicationPrescribed, enumSureScriptsMedType.ePRESCRIBED);
                xmlWriter.WriteBenefitsCoordination(request.BenefitsCoordination, false);
                xmlWriter.EndBody();
                xmlWriter.EndScript();
                Xml = xmlWriter.XMLString;
            }
            return true;
        }
    }
}
