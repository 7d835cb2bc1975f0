/*
 * A typed list of Identification built on CollectionBase. The empty constructor adds nothing, and
 * every member forwards to the base List.
 */
using System.Collections;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for IdentificationCollection.
    /// </summary>
    public class IdentificationCollection : System.Collections.CollectionBase
    {
        public IdentificationCollection()
        {

        }
        /// <summary>
        /// CollectionBase rejects a null item with ArgumentNullException. Remove throws
        /// ArgumentException when the item is absent, and it matches by Equals, which
        /// Identification does not override, so the match is by reference.
        /// </summary>
        public  void Add(Identification id)
        {
            List.Add(id);
        }

        public  void Remove(Identification id)
        {
            List.Remove(id);
        }

        public Identification this[int index]
        {
            get
            {
                return ((Identification) (List[index]));
            } 
        }

        public void AddRange(ArrayList Identifications)
        {
            foreach (Identification id in Identifications)
                Add(id);
        }

    }
}
