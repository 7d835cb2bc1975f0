/*
 * Checks that ListCache serves the lists it read from the database and does not see new rows until
 * Refresh is called. The cache is shared, so the test refreshes at the start to drop state left by
 * earlier tests, and closes it at the end.
 */
using System.Linq;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using Xunit;

namespace GalraNo.Tests.Framework
{
    /// <summary>Cached lists come from the main database and stay as read until a Refresh.</summary>
    [Collection("Database")]
    public class ListCacheTests
    {
        private const string InsertXref = "INSERT INTO user_group_xref (user_id, group_id) VALUES (@user, @group)";

        [Fact]
        public void ListIsReadOnFirstUseAndKeptUntilRefresh()
        {
            using (var db = new TestDatabase())
            {
                // Clears whatever an earlier test cached, so the next read reflects this empty
                // database.
                ListCache.Refresh();
                Assert.Empty(ListCache.Lists.UserGroupXrefs);

                db.Execute(InsertXref, "@user", 7, "@group", 3);
                db.Execute(InsertXref, "@user", 8, "@group", 3);
                // The two new rows are not visible yet because the list was cached while the table
                // was empty.
                Assert.Empty(ListCache.Lists.UserGroupXrefs);

                ListCache.Refresh();
                // Filters on group 3 and sorts the user ids, so neither other rows nor read order
                // affect the check.
                Assert.Equal(new[] { 7, 8 }, ListCache.Lists.UserGroupXrefs.Where(x => x.GroupId == 3).Select(x => x.UserId).OrderBy(id => id));
                ListCache.Close();
            }
        }
    }
}
