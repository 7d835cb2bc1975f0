using GalraNo.Erx.Data;

namespace GalraNo.Erx
{
    /// <summary>A new prescription going from the prescriber to a pharmacy.</summary>
    public class NewRxRequest
    {
        public Header Header { get; set; } = new Header();
        public Pharmacy Pharmacy { get; set; } = new Pharmacy();
        public Prescriber Prescriber { get; set; } = new Prescriber();
        public Prescriber Supervisor { get; set; } = new Prescriber();
        public Patient Patient { get; set; } = new Patient();
        public Medication MedicationPrescribed { get; set; } = new Medication();
    }

    /// <summary>A pharmacy's request to renew a prescription.</summary>
    public class RxRefillRequest : NewRxRequest
    {
        public Medication MedicationDispensed { get; set; } = new Medication();
    }

    /// <summary>
    /// The prescriber's answer to a refill request. Seeded from the request: the segments are
    /// shared with it, the header keeps the request's routing (To the prescriber, From the
    /// pharmacy; the writer sends the answer back the other way) and RelatesToMessageID names the
    /// request.
    /// </summary>
    public class RxRefillResponse : RxRefillRequest
    {
        public RxRefillResponse(RxRefillRequest request)
        {
            Header = new Header
            {
                To = request.Header.To,
                ToMailType = request.Header.ToMailType,
                From = request.Header.From,
                FromMailType = request.Header.FromMailType,
                RelatesToMessageID = request.Header.MessageID,
                PrescriberOrderNumber = request.Header.PrescriberOrderNumber,
                RxReferenceNumber = request.Header.RxReferenceNumber
            };
            Pharmacy = request.Pharmacy;
            Prescriber = request.Prescriber;
            Supervisor = request.Supervisor;
            Patient = request.Patient;
            MedicationPrescribed = request.MedicationPrescribed;
            MedicationDispensed = request.MedicationDispensed;
        }

        public ApprovalStatus ApprovalStatus { get; set; } = new ApprovalStatus();
    }
}
