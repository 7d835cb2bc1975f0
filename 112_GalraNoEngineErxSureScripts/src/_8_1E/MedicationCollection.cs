/*
 * Typed list of Medication objects. Because DispensedMedication derives from Medication, both
 * kinds can be stored, and the indexer returns them typed as Medication.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class MedicationCollection : System.Collections.CollectionBase
    {
        public void Add(Medication med)
        {
            this.List.Add(med);
        }

        public void Remove(Medication med)
        {
            this.List.Remove(med);
        }

        public Medication this[int index]
        {
            get { return (Medication)this.List[index]; }
        }

        public void AddRange(System.Collections.ArrayList Medications)
        {
            foreach (Medication med in Medications)
            {
                this.Add(med);
            }
        }
    }

}
