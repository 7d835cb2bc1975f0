/*
 * Refill request whose header has the To and From mail types swapped relative to NewRxRequest,
 * plus a separate dispensed medication.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using GalraNo.iFX.Cache;

    public class RefillRequest : NewRxRequest
    {
        public Medication MedicationDispensed { get; set; }

        public RefillRequest()
        {
            MedicationDispensed = new Medication();
            Header.ToMailType = enumERxMailType.spi;
            Header.FromMainType = enumERxMailType.ncpdp;
        }
    }
}
