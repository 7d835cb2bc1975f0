/*
 * Keeps Diagnosis objects in an indexed list and shows each one to the component model as a
 * property of its own, so TypeDescriptor users such as property grids see entries "#0", "#1" and
 * so on instead of the collection's own members. GetProperties builds one
 * DiagnosisCollectionPropertyDescriptor per index on every call. Each descriptor holds the
 * collection and a fixed index and reads the item live from the collection. The other
 * ICustomTypeDescriptor members pass noCustomTypeDesc as true to TypeDescriptor, so the lookup
 * uses the class's plain metadata instead of calling back into these methods.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Summary description for DiagnosisCollection.
    /// </summary>
    public class DiagnosisCollection : CollectionBase, ICustomTypeDescriptor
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
            get { return (Diagnosis)this.List[index]; }
        }

        /// <summary>
        /// Each ArrayList element is cast to Diagnosis. An element of another type throws
        /// InvalidCastException, and the items before it stay added.
        /// </summary>
        public void AddRange(ArrayList Diagnosiss)
        {
            foreach (Diagnosis diag in Diagnosiss)
            {
                this.Add(diag);
            }
        }

        #region ICustomTypeDescriptor Members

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
        /// Returns the collection for every descriptor, because each descriptor reads its value
        /// through the collection.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// The attribute filter is ignored, and every index is returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// For a list of three items this yields "#0", "#1" and "#2". An empty list yields an empty
        /// collection.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);
            for (int i = 0; i < this.List.Count; i++)
            {
                DiagnosisCollectionPropertyDescriptor pd = new DiagnosisCollectionPropertyDescriptor(this, i);
                pds.Add(pd);
            }
            return pds;
        }

        #endregion
    }

    public class DiagnosisCollectionPropertyDescriptor : PropertyDescriptor
    {
        private DiagnosisCollection collection = null;
        private int index = -1;

        /// <summary>
        /// The index is fixed at creation. If the collection shrinks afterwards, every member that
        /// reads the item throws ArgumentOutOfRangeException.
        /// </summary>
        public DiagnosisCollectionPropertyDescriptor(DiagnosisCollection coll, int idx)
            : base("#" + idx.ToString(), null)
        {
            this.collection = coll;
            this.index = idx;
        }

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
        /// Shows the qualifier's enum name, for example "PrescriberSupplied". Items with the same
        /// qualifier therefore share a display name, while Name keeps them distinct.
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
                Diagnosis diag = this.collection[index];
                return diag.ClinicalInformationQualifier.ToString();
            }
        }

        /// <summary>
        /// Ignores the component it is given and returns the item at the stored index from the held
        /// collection.
        /// </summary>
        public override object GetValue(object component)
        {
            return this.collection[index];
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override string Name
        {
            get { return "#" + index.ToString(); }
        }

        /// <summary>
        /// Reports the runtime type of the stored item, which is read fresh each time.
        /// </summary>
        public override Type PropertyType
        {
            get { return this.collection[index].GetType(); }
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
            // Setting the Diagnosis at a collection index is not supported.
        }

    }
}
