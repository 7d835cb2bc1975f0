/*
 * Contract for strategies that return the SQL text that Builder passes to callers.
 */
namespace GalraNo.DataAccess.Mobile.FavoriteMedicationSearch
{
    public interface Istrategy
    {
        string BuidSQL();
    }
}
