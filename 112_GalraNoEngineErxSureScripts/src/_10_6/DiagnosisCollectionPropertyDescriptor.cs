/*
 * Exposes one item of a DiagnosisCollection as a property, found by its position, for
 * component-model tools. Each call looks the item up again through the collection's indexer, so
 * values follow the current list and an index past its end throws.
 */
using System;
using System.ComponentModel;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class DiagnosisCollectionPropertyDescriptor : PropertyDescriptor
	{
		#region Private Variables
		private DiagnosisCollection collection = null;
		private int index = -1;
		#endregion

		#region Constructor
		/// <summary>
		/// The base name and Name are both "#" plus the index, so index 2 gives "#2"; no attributes
		/// are passed.
		/// </summary>
		public DiagnosisCollectionPropertyDescriptor(DiagnosisCollection coll, int idx) : base ("#" + idx.ToString(), null)
		{
			this.collection = coll;
			index = idx;
		}
		#endregion

		#region PropertyDescriptor

		public override AttributeCollection Attributes
		{
			get
			{
				return new AttributeCollection(null);
			}
		}

		public override bool CanResetValue(object component) 
		{
			return true; 
		}

		public override Type ComponentType 
		{
			get 
			{
				return this.collection.GetType();
			}
		}

		/// <summary>
		/// The label comes from the item's ClinicalInformationQualifier, so two items both marked
		/// PrescriberSupplied show the same label and differ only by Name.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				Diagnosis diag = this.collection[index];
				return diag.ClinicalInformationQualifier.ToString();
			}
		}

		public override string Description
		{
			get
			{
				Diagnosis diag = collection[index];
				return diag.ClinicalInformationQualifier.ToString();
			}
		}

		/// <summary>
		/// The component argument is ignored; the value always comes from the collection given to
		/// the constructor.
		/// </summary>
		public override object GetValue(object component) 
		{
			return collection[index];
		}

		public override bool IsReadOnly
		{
			get{return false;}
		}

		public override string Name 
		{ 
			get 
			{
				return "#" + index.ToString();
			}
		}

		public override Type PropertyType 
		{
			get 
			{
				return collection[index].GetType(); 
			}
		}
		public override void ResetValue(object component) 
		{

		}

		public override bool ShouldSerializeValue(object component) 
		{
			return true;
		}

		public override void SetValue(object component, object value) 
		{
		}
		#endregion

	}
}
