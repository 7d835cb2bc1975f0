using GalraNo.Data;

namespace GalraNo.iFX.Data.DbSchema
{
    /// <summary>The current row of a reader: its columns by position or name.</summary>
    public interface IDbReaderRow
    {
        SmartValue this[int column] { get; }

        SmartValue this[string column] { get; }
    }
}
