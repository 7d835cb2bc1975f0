/*
 * A typed list of Pharmacy built on CollectionBase. Indexed reads cast back from the base List.
 * AddRange adds items one at a time, so an item that fails the cast or the null check stops it,
 * and the earlier items stay in the list.
 */
using System.Collections;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for PharmacyCollection.
    /// </summary>
    public class PharmacyCollection :  System.Collections.CollectionBase
    {
        public void Add(Pharmacy pharm)
        {
            List.Add(pharm);
        }
        public void Remove(Pharmacy pharm)
        {
            List.Remove(pharm);
        }

        public Pharmacy this[int index]
        {
            get
            {
                return ((Pharmacy) (List[index]));
            }
        }

        public void AddRange(ArrayList Pharmacies)
        {
            foreach (Pharmacy pharm in Pharmacies)
                Add(pharm);
        }
    }
}
