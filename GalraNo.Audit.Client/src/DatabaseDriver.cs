namespace GalraNo.Audit.Client
{
    /// <summary>ADO.NET provider invariant names, as <see cref="AuditLog.LoadAuditSettings"/> takes them.</summary>
    public static class DatabaseDriver
    {
        public const string Odbc = "System.Data.Odbc";
    }
}
