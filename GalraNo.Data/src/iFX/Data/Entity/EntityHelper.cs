using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using GalraNo.Data;

namespace GalraNo.iFX.Data.Entity
{
    /// <summary>
    /// The rows of a table as entities: one T per row, made when the helper is made (so the table
    /// may be disposed after), each [Column] property or field set from the column of that name.
    /// A column the rows lack, or a null value, leaves the member at its default. A member marked
    /// CustomConverter is set by T's static method To&lt;member type name&gt;(value), given the
    /// SmartValue (if it takes an NGValue) or the plain value.
    /// </summary>
    public class EntityHelper<T> : IEnumerable<T> where T : new()
    {
        private readonly List<T> entities;

        public EntityHelper(SmartDataTable table)
        {
            DataColumnCollection columns = table.DataTable.Columns;
            var members = typeof(T).GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m is PropertyInfo || m is FieldInfo)
                .Select(m => new { Member = m, Column = (ColumnAttribute)Attribute.GetCustomAttribute(m, typeof(ColumnAttribute), true) })
                .Where(m => m.Column != null && columns.Contains(m.Column.Name))
                .Select(m => new Binding(m.Member, m.Column))
                .ToList();
            entities = table.Select(row =>
            {
                var entity = new T();
                foreach (Binding binding in members)
                {
                    binding.Apply(entity, row[binding.Column.Name]);
                }
                return entity;
            }).ToList();
        }

        /// <summary>Applies a change to every entity (the helper keeps the same instances).</summary>
        public void Update(Action<T> change)
        {
            entities.ForEach(change);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class Binding
        {
            private readonly MemberInfo member;
            private readonly Type type;
            private readonly MethodInfo converter;

            public Binding(MemberInfo member, ColumnAttribute column)
            {
                this.member = member;
                Column = column;
                type = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
                if (column.CustomConverter)
                {
                    string name = "To" + (Nullable.GetUnderlyingType(type) ?? type).Name;
                    converter = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1);
                    if (converter == null)
                    {
                        throw new InvalidOperationException(typeof(T).Name + " has no static " + name + " for column '" + column.Name + "'.");
                    }
                }
            }

            public ColumnAttribute Column { get; private set; }

            public void Apply(T entity, SmartValue value)
            {
                object result;
                if (converter != null)
                {
                    Type parameter = converter.GetParameters()[0].ParameterType;
                    object argument = parameter != typeof(object) && parameter.IsAssignableFrom(typeof(SmartValue)) ? value : value.IsNull ? null : value.Value;
                    try
                    {
                        result = converter.Invoke(null, new[] { argument });
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
                else if (value.IsNull)
                {
                    return;
                }
                else
                {
                    result = value.ConvertTo(type);
                }
                var property = member as PropertyInfo;
                if (property != null)
                {
                    property.SetValue(entity, result, null);
                }
                else
                {
                    ((FieldInfo)member).SetValue(entity, result);
                }
            }
        }
    }
}
