/*
 * Returns, through getSQL, the SQL text built by whichever Istrategy the Builder was constructed
 * with.
 */
namespace GalraNo.DataAccess.ClinicalChart
{
    public class Builder
    {
        private Istrategy strategy;

        public Builder(Istrategy strategy)
        {
            this.strategy = strategy;
        }

        public string getSQL()
        {
            return strategy.BuidSQL();
        }
    }
}
