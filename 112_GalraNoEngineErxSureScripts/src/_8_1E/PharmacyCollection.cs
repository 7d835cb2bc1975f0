/*
 * A typed list of Pharmacy objects built on CollectionBase, with add, remove, a read-only indexer
 * and a bulk add.
 */
using System.Collections;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
  public class PharmacyCollection:CollectionBase  {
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
      get {return (Pharmacy)List[index];}
    }
    /// <summary>
    /// Every element must be a Pharmacy, or the foreach cast throws. Items added before the bad one
    /// stay in the list.
    /// </summary>
    public void AddRange(ArrayList Pharmacies)
    {
      foreach (Pharmacy pharm in Pharmacies)
        Add(pharm);
    }
  }
}
