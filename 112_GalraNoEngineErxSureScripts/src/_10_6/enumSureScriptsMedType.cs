/*
 * Medication kinds: 0 prescribed, 1 requested, 2 dispensed.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public enum enumSureScriptsMedType
    {
          ePRESCRIBED,
 
                eREQUESTED,
 
         eDISPENSED

    }
}
