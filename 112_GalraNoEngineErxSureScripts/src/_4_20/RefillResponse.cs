/*
 * Builds outgoing refill response XML. RefillResponse is a NewRxRequest with an ApprovalStatus
 * added. RefillResponseWriter serializes it the way NewRxRequestWriter does a new prescription,
 * but with the RefillResponse message type, with the approval status written right after the order
 * number, and without benefits coordination. WriteXML returns nothing and leaves the result in
 * Xml.
 */
using System.Xml;
using GalraNo;
using GalraNo.Core.Encode;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Erx.Beans;
using GalraNo.DataAccess.Erx;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
	/// <summary>
	/// Refill Response
	/// </summary>
	public class RefillResponse:NewRxRequest
    {
        /// <summary>
        /// Default cosntructor
        /// </summary>
		public RefillResponse()
		{
			// The base constructor has already filled the inherited members. ApprovalStatus gets
			// its own empty object so the writer receives a non-null status by default.
			this.ApprovalStatus = new ApprovalStatus();
		}

        /// <summary>
        /// Approval status
        /// </summary>
        public ApprovalStatus ApprovalStatus { get; set; }        
    }

    /// <summary>
    /// Writer for Refill Response XML
    /// </summary>
    public class RefillResponseWriter
    {
        /// <summary>
        /// Xml text
        /// </summary>
        public string Xml { get; private set; }
        
        /// <summary>
        /// SS Settings
        /// </summary>
        public SureScriptsSettings Settings { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public RefillResponseWriter()
            :this(enumEnrollmentType.eSURESCRIPTS)
        {
        }

         /// <summary>
         /// Always overwritten by the constructor, since the parameterless constructor chains to
         /// it.
         /// </summary>
         private enumEnrollmentType m_ERxProvider = enumEnrollmentType.eSURESCRIPTS;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ERxProvider"></param>
        public RefillResponseWriter(enumEnrollmentType ERxProvider)
        {
            this.Xml = string.Empty;
            this.m_ERxProvider = ERxProvider;
        }

        /// <summary>
        /// Generate Xml from response object
        /// </summary>
        /// <param name="response"></param>
        public void WriteXML(RefillResponse response)
        {
            // Xml is assigned only after EndScript, so an exception in any step leaves the
            // previous Xml unchanged.
            using (XMLWriterBase writer = new XMLWriterBase(enumSureScriptsMessageType.RefillResponse, m_ERxProvider))
            {
                writer.StartScript();
                writer.WriteHeader(response.Header, true);
                writer.StartBody(enumSureScriptsMessageType.RefillResponse);
                writer.WriteRxRefNumber(response.RxReferenceNumber);
                writer.WriteRxOrderNumber(response.OrderId);
                writer.WriteResponseStatus(response.ApprovalStatus);
                writer.WritePharmacy(response.Pharmacy);
                writer.WritePrescriber(response.Prescriber, this.Settings);
                writer.WriteSupervisor(response.Supervisor, this.Settings);
                writer.WritePatient(response.Patient);
                writer.WriteMedication(response.Medication);
                writer.EndBody();
                writer.EndScript();
                this.Xml = writer.XmlString;
            }
        }
    }
}
