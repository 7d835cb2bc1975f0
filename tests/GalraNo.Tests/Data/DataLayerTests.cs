/*
 * Exercises the data layer on a fresh database per test. Rows go in through db.Execute and come
 * back through a DatabaseClient, a SmartDataTable or scalar calls. The tests cover mapping rows to
 * the private User entity, Update, two ways of rolling back a transaction, T-SQL forms used by the
 * data access code, stored procedures defined as table rows, the schema validator, and time-zone
 * localisation through tz_reference.
 */
using System;
using System.Linq;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using Xunit;

namespace GalraNo.Tests.Data
{
    /// <summary>The data layer over the SQL Server stand-in, on a database made from db/schema.sql.</summary>
    [Collection("Database")]
    public class DataLayerTests
    {
        /// <summary>
        /// A shared insert with five parameters, and tests pass null for the columns they leave
        /// empty.
        /// </summary>
        private const string InsertUser = "INSERT INTO user_mstr (user_id, login_id, password, delete_ind, date_pwd_expires) VALUES (@id, @login, @password, @deleted, @expires)";

        [Fact]
        public void RowsReadBackAsEntities()
        {
            using (var db = new TestDatabase())
            {
                // Deleted is passed as the char 'Y', which the User mapping reads back as true.
                db.Execute(InsertUser, "@id", 1, "@login", "ann", "@password", "x", "@deleted", 'Y', "@expires", new DateTime(2030, 5, 6));
                // The #name# marker form binds like @name.
                db.Execute("INSERT INTO user_mstr (user_id, login_id) VALUES (#id#, #login)", "#id#", 2, "#login", "bob");
                using (DatabaseClient client = db.Client())
                using (var table = new SmartDataTable("SELECT user_id, login_id, delete_ind, date_pwd_expires FROM user_mstr ORDER BY user_id", client))
                {
                    // EntityHelper fills each User from the columns named in its Column
                    // attributes.
                    var users = new EntityHelper<User>(table).ToList();
                    Assert.Equal(new[] { 1, 2 }, users.Select(u => u.UserId));
                    Assert.Equal("ann", users[0].LoginId);
                    Assert.True(users[0].Deleted);
                    Assert.Equal(new DateTime(2030, 5, 6), users[0].PasswordExpires);
                    Assert.False(users[1].Deleted);
                    // A NULL date maps to DateTime.MinValue.
                    Assert.Equal(DateTime.MinValue, users[1].PasswordExpires);
                }
            }
        }

        [Fact]
        public void UpdateWritesChangedAndAddedRows()
        {
            using (var db = new TestDatabase())
            using (DatabaseClient client = db.Client())
            {
                db.Execute(InsertUser, "@id", 3, "@login", "cy", "@password", "old", "@deleted", null, "@expires", null);
                // The row is selected by parameter, so the table holds one existing row before the
                // new one is added.
                using (var table = new SmartDataTable("SELECT user_id, login_id, password FROM user_mstr WHERE user_id = @userId", client, new SmartParam("@userId", 3)))
                {
                    // Assigning a new SmartValue to a cell marks that row as changed.
                    table[0]["password"] = new SmartValue("new");
                    SmartRow added = table.NewRow();
                    added["user_id"] = new SmartValue(4);
                    added["login_id"] = new SmartValue("dee");
                    // NewRow does not join the table until Add, and Update then writes both the
                    // changed row and the added row.
                    table.Add(added);
                    table.Update();
                }
                Assert.Equal("new", client.ExecuteSmartValue("SELECT password FROM user_mstr WHERE user_id = @id", new SmartParam("@id", 3)).GetString());
                Assert.Equal("dee", client.ExecuteSmartValue("SELECT login_id FROM user_mstr WHERE user_id = 4").GetString());
            }
        }

        [Fact]
        public void RolledBackTransactionsLeaveNoRow()
        {
            using (var db = new TestDatabase())
            {
                using (DatabaseClient client = db.Client())
                {
                    client.BeginSmartTransaction();
                    client.ExecuteNonQuery(InsertUser, new SmartParam("@id", 5), new SmartParam("@login", "eve"), new SmartParam("@password", "p"), new SmartParam("@deleted", "N"), new SmartParam("@expires", null));
                    // Rolling back on the client undoes the insert.
                    client.RollbackSmartTransaction();
                }
                // A manager's transaction disposed without Commit rolls back too.
                using (SmartTransaction transaction = SmartTransactionManager.Begin())
                {
                    // The manager's DbClients, indexed by the transaction id, gives the client
                    // bound to that transaction.
                    SmartTransactionManager.DbClients[transaction.Id].ExecuteNonQuery("INSERT INTO user_mstr (user_id, login_id) VALUES (@id, @login)", new SmartParam("@id", 6), new SmartParam("@login", "fay"));
                }
                using (DatabaseClient client = db.Client())
                {
                    // The count comes back as a decimal, so it is compared with 0m. A zero shows
                    // that both inserts were undone.
                    Assert.Equal(0m, client.ExecuteScalar("SELECT COUNT(*) FROM user_mstr"));
                }
            }
        }

        [Fact]
        public void TSqlOfTheDataAccessRunsOnTheStandIn()
        {
            using (var db = new TestDatabase())
            using (DatabaseClient client = db.Client())
            {
                // Three rows share login and password but have delete flags NULL, 'N' and 'Y'.
                db.Execute(InsertUser, "@id", 7, "@login", "gus", "@password", "pw", "@deleted", null, "@expires", null);
                db.Execute(InsertUser, "@id", 8, "@login", "gus", "@password", "pw", "@deleted", "N", "@expires", null);
                db.Execute(InsertUser, "@id", 9, "@login", "gus", "@password", "pw", "@deleted", "Y", "@expires", null);
                // UserSecurityDataAccess.AuthenticateUser: a NULL delete_ind counts as 'N'.
                using (var table = new SmartDataTable(
                    "SELECT DISTINCT user_id FROM user_mstr WHERE login_id = @LoginId AND password = @EncryptedPassword AND ISNULL(delete_ind, 'N') = 'N'", client,
                    new SmartParam("@LoginId", "gus"), new SmartParam("@EncryptedPassword", "pw")))
                {
                    // Rows 7 and 8 pass and 9 is excluded. The query has no ORDER BY, so the order
                    // is imposed in code.
                    Assert.Equal(new[] { 7, 8 }, table.Select(r => r["user_id"].GetInt32()).OrderBy(i => i));
                }
                // LicenseDataAccess: DATEDIFF against GETDATE(), (nolock) hints; TOP and string '+'.
                db.Execute("INSERT INTO active_stations (product_id, user_id, create_timestamp) VALUES ('EMR', 7, @now), ('EMR', 8, @old)", "@now", DateTime.Now, "@old", DateTime.Now.AddDays(-3));
                // The day difference of at most 1 keeps only user 7's recent row.
                Assert.Equal(7, client.ExecuteSmartValue("SELECT distinct user_id FROM active_stations (nolock) WHERE product_id = 'EMR' and datediff(day, create_timestamp, getdate()) <= 1").GetInt32());
                // TOP 1 by user_id picks user 7. The '+' operator joins the strings, and CONVERT
                // turns 7 + 0 into the text "7", giving "gus, pw7".
                Assert.Equal("gus, pw7", client.ExecuteSmartValue("SELECT TOP 1 u.login_id + ', ' + [password] + CONVERT(varchar, u.user_id + 0) FROM dbo.user_mstr u WITH (NOLOCK) ORDER BY user_id").GetString());
            }
        }

        [Fact]
        public void BareNameCallsStoredProcedureWithOutputParameter()
        {
            using (var db = new TestDatabase())
            using (DatabaseClient client = db.Client())
            {
                // The procedure is defined as a row giving its parameter list and body. It sets
                // the output count and also returns the matching user ids.
                db.Execute("INSERT INTO standin_procedure (name, params, body) VALUES ('test_count_logins', '@pi_login, @po_count OUTPUT', " +
                           "'SET @po_count = (SELECT COUNT(*) FROM user_mstr WHERE login_id = @pi_login); SELECT user_id FROM user_mstr WHERE login_id = @pi_login')");
                db.Execute(InsertUser, "@id", 10, "@login", "hal", "@password", "pw", "@deleted", "N", "@expires", null);
                // Parameter names are given without '@', and the count is an Int32 output.
                var count = new SmartParam("po_count", DBCommand.DbDataTypes.Int32, System.Data.ParameterDirection.Output);
                // A bare name runs as a stored procedure. One matching login gives a count of 1.
                client.ExecuteStoredProcedure("test_count_logins", new SmartParam("pi_login", "hal"), count);
                Assert.Equal(1, count.Value.GetInt32());
                // A SmartDataTable given the bare name runs the procedure and reads its SELECT.
                using (var table = new SmartDataTable("test_count_logins", client, new SmartParam("pi_login", "hal"), count))
                {
                    Assert.Equal(10, table[0]["user_id"].GetInt32());
                }
                // Omitting the input parameter makes the call fail with SmartDBException.
                Assert.Throws<SmartDBException>(() => client.ExecuteStoredProcedure("test_count_logins", count));
            }
        }

        [Fact]
        public void SchemaValidatorSeesColumnsAndProcedureParameters()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO standin_procedure (name, params, body) VALUES ('test_proc', '@pi_login, @po_count OUTPUT', 'SELECT 1')");
                var validator = new DatabaseSchemaValidator();
                // Column names match regardless of case, and every listed column must exist.
                Assert.True(validator.ValidateTableSchema("user_mstr", new[] { "LOGIN_ID", "pin_id" }));
                Assert.False(validator.ValidateTableSchema("user_mstr", new[] { "login_id", "no_such_column" }));
                Assert.False(validator.ValidateTableSchema("no_such_table", new[] { "login_id" }));
                // Names are matched without '@' or OUTPUT, so po_count is found and pi_practice_id
                // is not.
                Assert.True(validator.ValidateStoredProcSchema("test_proc", "po_count"));
                Assert.False(validator.ValidateStoredProcSchema("test_proc", "pi_practice_id"));
            }
        }

        [Fact]
        public void ServerTimesLocalizeToTheReferencedZone()
        {
            using (var db = new TestDatabase())
            using (DatabaseClient client = db.Client())
            {
                db.Execute("INSERT INTO tz_reference (tz_id, zone_name, std_abbr, dst_abbr) VALUES (12, 'America/New_York', 'EST', 'EDT')");
                TimeZoneDbHelper.Instance helper = client.TimeZoneDbHelper;
                var serverTime = new DateTime(2024, 7, 1, 12, 0, 0);
                DateTime local;
                string abbreviation;
                // Reference 12 converts server time minus ServerUtcOffset from UTC into New York
                // time. In July that zone is on daylight time, so the abbreviation is EDT.
                helper.GetLocalizedInfo(serverTime, 12, out local, out abbreviation);
                TimeZoneInfo newYork = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
                Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(serverTime - helper.ServerUtcOffset, DateTimeKind.Utc), newYork), local);
                Assert.Equal("EDT", abbreviation);
                // An unknown reference leaves the time unchanged and the abbreviation empty.
                helper.GetLocalizedInfo(serverTime, 99, out local, out abbreviation);
                Assert.Equal(serverTime, local);
                Assert.Equal(string.Empty, abbreviation);
                // The zone name is given with a space and is still resolved to reference 12. A
                // January wall time gets EST and an offset of −5 hours.
                ServerDateTime stamped = ServerDateTime.FromWallTime(helper, new DateTime(2024, 1, 15, 9, 30, 0), "America/New York");
                Assert.Equal(12, stamped.ReferenceId);
                Assert.Equal("EST", stamped.Abbreviation);
                Assert.Equal(TimeSpan.FromHours(-5), stamped.WallUtcOffset);
                // Localising the stamped server time gives back the original wall time.
                helper.GetLocalizedInfo(stamped.ServerTime, 12, out local, out abbreviation);
                Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 0), local);
            }
        }

        /// <summary>
        /// The entity that the mapping test fills. Each property names its column, and Deleted is
        /// marked for a custom converter.
        /// </summary>
        private class User
        {
            [Column("user_id")]
            public int UserId { get; set; }

            [Column("login_id")]
            public string LoginId { get; set; }

            [Column("date_pwd_expires")]
            public DateTime PasswordExpires { get; set; }

            [Column("delete_ind", CustomConverter = true)]
            public bool Deleted { get; set; }

            /// <summary>
            /// Returns true only for "Y", so both NULL and 'N' read as false, as the mapping test
            /// asserts.
            /// </summary>
            private static bool ToBoolean(NGValue value)
            {
                return value.GetString() == "Y";
            }
        }
    }
}
