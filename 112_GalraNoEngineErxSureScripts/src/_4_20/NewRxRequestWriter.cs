/*
 * Turns a filled NewRxRequest into NewRx XML. WriteXML opens an XMLWriterBase for the NewRx
 * message type and the enrollment type chosen at construction. Between the script and body markers
 * it writes, in order, the header, reference and order numbers, pharmacy, prescriber, supervisor,
 * patient, medication and benefits coordination, then stores the result in Xml. Settings is passed
 * unchanged to the prescriber and supervisor writers, so it should be set before WriteXML.
 */
using System;
using GalraNo;
using GalraNo.Core.Encode;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Erx.Beans;
using GalraNo.DataAccess.Erx;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Writer for NewRx Request
    /// </summary>
    public class NewRxRequestWriter
    {
        #region Properties
        /// <summary>
        /// XML String
        /// </summary>
        public string Xml { get; private set; }        
        
        /// <summary>
        /// SureScripts Settings
        /// </summary>
        public SureScriptsSettings Settings { get; set; }
        #endregion

        /// <summary>
        /// Default constructor:
        /// </summary>
        public NewRxRequestWriter()
            :this(enumEnrollmentType.eSURESCRIPTS)
        {
        }

        /// <summary>
        /// Both constructors end in the parameterised one, so this initial value is always
        /// overwritten.
        /// </summary>
        private enumEnrollmentType m_ERxProvider = enumEnrollmentType.eSURESCRIPTS;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ERxProvider"></param>
        public NewRxRequestWriter(enumEnrollmentType ERxProvider)
        {
            this.Xml = string.Empty;
            this.m_ERxProvider = ERxProvider;
        }

        /// <summary>
        /// Write Xml from NewRxRequest
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool WriteXML(NewRxRequest request)
        {
            // XmlString is copied into Xml inside the using block, before the writer is disposed.
            // If any step throws, the exception propagates and Xml keeps its previous value; a
            // normal return is always true.
            using(XMLWriterBase writer = new XMLWriterBase(enumSureScriptsMessageType.NewRx, m_ERxProvider))
            {
                writer.StartScript();
                writer.WriteHeader(request.Header, true);
                writer.StartBody(enumSureScriptsMessageType.NewRx);
                writer.WriteRxRefNumber(request.RxReferenceNumber);
                writer.WriteRxOrderNumber(request.OrderId);
                writer.WritePharmacy(request.Pharmacy);
                writer.WritePrescriber(request.Prescriber, this.Settings);
                writer.WriteSupervisor(request.Supervisor, this.Settings);
                writer.WritePatient(request.Patient);
                writer.WriteMedication(request.Medication);
                writer.WriteBenefitsCoordination(request.BenefitsCoordination, false);
                writer.EndBody();
                writer.EndScript();
                this.Xml = writer.XmlString;
            }
            return true;
        }
    }
}
