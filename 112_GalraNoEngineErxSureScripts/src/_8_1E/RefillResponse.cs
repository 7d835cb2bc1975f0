/*
 * Builds the prescriber's answer to a refill request. The request-based constructor shares the
 * request's pharmacy, prescriber, patient and medication objects rather than copying them, so
 * changes to them show in both. It also reverses the routing: To and From are swapped after
 * passing through Utility.GetIDFromEMail, the request's MessageId becomes RelatesToMessageId, and
 * a new MessageId is generated. Supervisor is not taken from the request and stays the empty one
 * from the base constructor.
 */
using GalraNo.Engine.Erx.Constants;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class RefillResponse : NewRxRequest
  {
      public RefillResponse() : base()
      {
          this.ApprovalStatus = new ApprovalStatus();
          this.MedicationDispensed = new Medication();
          // These repeat the base defaults: prescriber (spi) to pharmacy (ncpdp).
          this.Header.ToMailType = enumERxMailType.ncpdp;
          this.Header.FromMainType = enumERxMailType.spi;
      }

      public RefillResponse(RefillRequest request):this()
      {
          RxReferenceNumber = request.RxReferenceNumber;
          Pharmacy = request.Pharmacy;
          Prescriber = request.Prescriber;
          Patient = request.Patient;
          MedicationPrescribed = request.MedicationPrescribed;
          MedicationDispensed = request.MedicationDispensed;
          OrderId = request.OrderId;

          this.Header.To = Utility.GetIDFromEMail(request.Header.From);
          this.Header.From = Utility.GetIDFromEMail(request.Header.To);
          this.Header.RelatesToMessageId = request.Header.MessageId.ToString();
          Header.MessageId = Utility.NewSSGuidD();
        }

        public ApprovalStatus ApprovalStatus { get; set; }
        public Medication MedicationDispensed { get; set; }
    }
}
