using System;

namespace GalraNo.iFX.Data.Entity
{
    /// <summary>
    /// Names the result-set column a property is filled from (see EntityHelper).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        /// <summary>The column name in the result set.</summary>
        public string Name { get; private set; }

        /// <summary>True when the value is converted by the entity itself rather than by a plain type change.</summary>
        public bool CustomConverter { get; set; }
    }
}
