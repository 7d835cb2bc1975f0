/*
 * A typed list of ContactNumber built on CollectionBase. Add, Remove, the get-only indexer and
 * AddRange all go through the base List, which casts items back on read.
 */
using System.Collections;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for erx.ContactNumberCollection.
    /// </summary>
    public class ContactNumberCollection :  System.Collections.CollectionBase
    {
        public  void Add(ContactNumber cn)
        {
            List.Add(cn);
        }

        public void Remove(ContactNumber cn)
        {
            List.Remove(cn);
        }

        public ContactNumber this[int index]
        {
            get
            {
                return ((ContactNumber)(List[index]));
            }
        }

        /// <summary>
        /// Each element is cast to ContactNumber as it is enumerated, so an element of the wrong
        /// type throws partway through and leaves the earlier items added.
        /// </summary>
        public void AddRange(ArrayList ContactNumbers)
        {
            foreach (ContactNumber cn in ContactNumbers)
                Add(cn);
        }
    }
}
