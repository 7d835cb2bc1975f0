/*
 * A refill request from a pharmacy: a NewRxRequest plus the dispensed medication, with the routing
 * reversed to run from pharmacy (ncpdp) to prescriber (spi).
 */
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Engine.Erx.Constants;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class RefillRequest : NewRxRequest
  { 
    public Medication MedicationDispensed { get; set; }
    public RefillRequest()
    {
      MedicationDispensed=new Medication();

      Header.ToMailType = enumERxMailType.spi;
      Header.FromMainType = enumERxMailType.ncpdp;

    }
  }
}
