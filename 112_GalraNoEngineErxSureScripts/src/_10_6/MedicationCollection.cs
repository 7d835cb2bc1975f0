/*
 * Keeps an ordered list of Medication objects on top of CollectionBase; AddRange casts each
 * element and adds it in order.
 */
using System.Collections;
namespace GalraNo.Engine.Erx.SureScripts._10_6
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
			get
			{
				return ((Medication)this.List[index]);
			}
		}

		public void AddRange(System.Collections.ArrayList Medications)
		{
			foreach (Medication med in Medications)
			{
				Add(med);
			}
		}

	}
}
