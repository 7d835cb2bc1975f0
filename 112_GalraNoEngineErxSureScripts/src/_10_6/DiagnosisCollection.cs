/*
 * Keeps an ordered list of Diagnosis objects and presents each one to component-model tools, such
 * as a property grid, as its own property. Add, Remove and the indexer work on the inner
 * CollectionBase list and cast each item on read. GetProperties builds one
 * DiagnosisCollectionPropertyDescriptor per index, named "#0", "#1" and so on. Every other
 * type-description query falls back to the default reflection-based answers.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;

	public class DiagnosisCollection : System.Collections.CollectionBase, ICustomTypeDescriptor
	{
		public void Add(Diagnosis diag)
		{
			this.List.Add(diag);
		}

		public void Remove(Diagnosis diag)
		{
			this.List.Remove(diag);
		}

		public Diagnosis this[int index]
		{
			get
			{
				return ((Diagnosis)this.List[index]);
			}
		}

		public void AddRange(System.Collections.ArrayList Diagnosiss)
		{
			foreach (Diagnosis md in Diagnosiss)
			{
				Add(md);
			}
		}

		#region Type Descriptor Members
		/// <summary>
		/// Passing true tells TypeDescriptor to skip this object's custom descriptor, which keeps
		/// these calls from coming back into this class and recursing.
		/// </summary>
		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		/// <summary>
		/// The descriptors read items from the collection they hold, so this object owns every
		/// property.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		/// <summary>
		/// The attribute filter is ignored, so every item is returned whatever attributes are asked
		/// for.
		/// </summary>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return GetProperties();
		}

		/// <summary>
		/// The descriptors hold positions, not items, so the result goes stale once the list
		/// changes. With three items, after Remove of item 0 the old "#1" descriptor points at what
		/// was item 2, and "#2" is out of range.
		/// </summary>
		public PropertyDescriptorCollection GetProperties()
		{
			// Create a collection object to hold property descriptors
			PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

			// Iterate the list of diagnoses
			for (int i = 0; i < this.List.Count; i++)
			{
				// Create a property descriptor for the diagnosis item and add to the property descriptor collection
				DiagnosisCollectionPropertyDescriptor pd = new DiagnosisCollectionPropertyDescriptor(this, i);
				pds.Add(pd);
			}

			// return the property descriptor collection
			return pds;
		}
		#endregion

	}
}
