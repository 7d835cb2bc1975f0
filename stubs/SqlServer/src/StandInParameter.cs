// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): command
// parameters, named "@name" as with SQL Server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>A command parameter.</summary>
    public sealed class StandInParameter : DbParameter
    {
        private DbType dbType = DbType.String;

        /// <summary>
        /// DbType stays String whatever Value holds until it is set, unlike SqlParameter, which
        /// infers it from Value.
        /// </summary>
        public override DbType DbType { get { return dbType; } set { dbType = value; } }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { dbType = DbType.String; }

        /// <summary>The name without '@' and surrounding blanks, as SQL Server matches it.</summary>
        internal string Key { get { return Normalize(ParameterName); } }

        internal static string Normalize(string name) { return (name ?? string.Empty).Trim().TrimStart('@').ToLowerInvariant(); }
    }

    /// <summary>The parameters of a command.</summary>
    public sealed class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<StandInParameter> items = new List<StandInParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }

        /// <summary>
        /// A null, or a parameter already in another collection, is added as it is;
        /// SqlParameterCollection throws for both.
        /// </summary>
        public override int Add(object value) { items.Add((StandInParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as StandInParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as StandInParameter); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.Key == StandInParameter.Normalize(parameterName)); }
        public override void Insert(int index, object value) { items.Insert(index, (StandInParameter)value); }
        public override void Remove(object value) { items.Remove(value as StandInParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        /// <summary>
        /// An unknown name indexes -1 here and so throws ArgumentOutOfRangeException, where
        /// SqlParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (StandInParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (StandInParameter)value; }

        internal StandInParameter Find(string name) { return items.FirstOrDefault(p => p.Key == StandInParameter.Normalize(name)); }
    }
}
