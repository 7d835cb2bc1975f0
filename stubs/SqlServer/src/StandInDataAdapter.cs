// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): the data
// adapter and command builder that write a filled DataTable's changes back.
using System;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>Fills tables and writes their changed rows back.</summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
        /// <summary>Raised before each row is written; the command builder fills in its command here.</summary>
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            var handler = RowUpdating;
            if (handler != null) handler(this, value);
        }
    }

    /// <summary>Derives INSERT, UPDATE and DELETE commands from the adapter's SELECT.</summary>
    public sealed class StandInCommandBuilder : DbCommandBuilder
    {
        public StandInCommandBuilder()
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var standIn = (StandInDataAdapter)adapter;
            if (adapter == DataAdapter) standIn.RowUpdating -= OnRowUpdating;
            else standIn.RowUpdating += OnRowUpdating;
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
    }
}
