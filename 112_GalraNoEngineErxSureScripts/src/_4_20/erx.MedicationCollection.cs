/*
 * A typed list of Medication built on CollectionBase. Adds, removes and indexed reads go through
 * the base List, which casts each stored item back to Medication.
 */
using System.Collections;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for MedicationCollection.
    /// </summary>
    public class MedicationCollection : System.Collections.CollectionBase
    {
        public void Add(Medication med)
        {
            List.Add(med);
        }

        public void Remove(Medication med)
        {
            List.Remove(med);
        }

        public Medication this[int index]
        {
            get
            {
                return ((Medication) (List[index]));
            }
        }

        /// <summary>
        /// A null ArrayList throws before anything is added. A failure on a later item leaves the
        /// earlier ones in the list.
        /// </summary>
        public void AddRange(ArrayList Medications)
        {
            foreach (Medication med in Medications)
                Add(med);
        }
    }
}
