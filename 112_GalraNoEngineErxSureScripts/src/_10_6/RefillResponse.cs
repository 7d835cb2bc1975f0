/*
 * Response to a refill request that adds an approval status and the dispensed medication to the
 * NewRxRequest fields.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    using GalraNo.Erx;
    using GalraNo.iFX.Cache;
    
    public class RefillResponse : NewRxRequest
    {
        public ApprovalStatus ApprovalStatus { get; set; }

        public Medication MedicationDispensed { get; set; }

        public RefillResponse()
        {
            ApprovalStatus = new ApprovalStatus();
            MedicationDispensed = new Medication();
            Header.ToMailType = enumERxMailType.ncpdp;
            Header.FromMainType = enumERxMailType.spi;
        }
        /// <summary>
        /// Pharmacy, prescriber, patient and both medications are assigned by reference, so later
        /// edits to them also change the source request. The header addresses are swapped through
        /// Utility.GetIDFromEMail, RelatesToMessageId points at the request's MessageId, and a new
        /// MessageId comes from Utility.NewSSGuidD().
        /// </summary>
        public RefillResponse(RefillRequest request) : this()
        {
            RxReferenceNumber = request.RxReferenceNumber;
            Pharmacy = request.Pharmacy;
            Prescriber = request.Prescriber;
            Patient = request.Patient;
            MedicationPrescribed = request.MedicationPrescribed;
            MedicationDispensed = request.MedicationDispensed;
            OrderId = request.OrderId;            
            Header.To = Utility.GetIDFromEMail(request.Header.From);
            Header.From = Utility.GetIDFromEMail(request.Header.To);
            Header.RelatesToMessageId = request.Header.MessageId.ToString();
            Header.MessageId = new System.Guid(Utility.NewSSGuidD());
        }
    }
}
