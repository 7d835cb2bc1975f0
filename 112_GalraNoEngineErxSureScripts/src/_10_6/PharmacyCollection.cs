/*
 * Typed list of Pharmacy objects built on CollectionBase, with add, remove, indexed read and bulk
 * add.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System.Collections;
    
    public class PharmacyCollection : CollectionBase
    {
        public PharmacyCollection()
        {

        }
        public void Add(Pharmacy pharm)
        {
            this.List.Add(pharm);
        }
        public void Remove(Pharmacy pharm)
        {
            this.List.Remove(pharm);
        }
        public Pharmacy this[int index]
        {
            get { return (Pharmacy)this.List[index]; }
        }
        /// <summary>
        /// The foreach casts each element to Pharmacy. Any other element type throws
        /// InvalidCastException, and items added before it stay in the list.
        /// </summary>
        public void AddRange(ArrayList Pharmacies)
        {
            foreach (Pharmacy p in Pharmacies)
            {
                Add(p);
            }
        }
    }
}
