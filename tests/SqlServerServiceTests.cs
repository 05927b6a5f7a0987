/*
 * Runs the shared PostgresConnectorTests checks against SqlServerService by overriding the base
 * class's hooks for connection, user, schema dbo and description. The constructor resets the
 * database, creates the connector and validates the typed options, and it keeps the resulting
 * connection string for Conn. Two more tests check that a changed password is refused, both at
 * validation and inside an encrypted connection string, and that a routine with a long body is
 * rewritten and dropped whole.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using DBTFCommons.Data;
using DBTFWinServiceSqlServer;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>SqlServerService called directly, on its SQL Server stand-in over PostgreSQL (stubs/sqlserver.sql).</summary>
    public class SqlServerServiceTests : PostgresConnectorTests
    {
        /// <summary>The user of the catalog's connection in the service's config; its password follows.</summary>
        public const string UserName = "dbtf_sql";
        /// <summary>
        /// UserName and Password are also used by Typed and by the WCF connection argument in
        /// ProgramTests.
        /// </summary>
        public const string Password = "dbtf_sql_pw";

        /// <summary>The stand-in's PostgreSQL database, as the Oracle stand-in takes it.</summary>
        private const string PgDatabase = "data source=localhost/dbtf_sql;password=dbtf_sql_pw;User Id=dbtf_sql";

        internal static void Reset()
        {
            // Passes this database and the schema dbo to the inherited two-argument Reset.
            Reset(PgDatabase, "dbo");
        }

        /// <summary>Options as a client types them.</summary>
        internal static ConnectionOptions Typed(DBTFCommons.Interfaces.IDBTFConnection connector)
        {
            // Starting from the connector's own options keeps its defaults for every field not set
            // here.
            ConnectionOptions options = connector.GetConnectionOptions();
            options.DataSource = "localhost";
            options.InitialCatalog = "dbtf_sql";
            options.UserName = UserName;
            options.Password = Password;
            return options;
        }

        private readonly string conn;

        public SqlServerServiceTests()
        {
            // Reset comes before Create, and the constructor asserts that validation returned no
            // error, so a test never starts with a bad connection.
            Reset();
            Create(typeof(SqlServerService));
            ConnectionOptions valid = connector.ValidateConnectionOptions(Typed(connector));
            Assert.True(string.IsNullOrEmpty(valid.Error), valid.Error);
            conn = valid.StringConnection;
        }

        protected override string Conn { get { return conn; } }
        protected override string User { get { return UserName; } }
        protected override string Schema { get { return "dbo"; } }
        protected override string Description { get { return "SQL Server connector"; } }
        protected override string ProviderName { get { return null; } }
        protected override string N(string name) { return name; }

        /// <summary>The service's config has a connection for each catalog it serves, and no other.</summary>
        protected override void Spoil(ConnectionOptions options)
        {
            // Only the catalog is changed, so validation can only fail on it.
            options.InitialCatalog = "no_such_catalog";
        }

        protected override string Database { get { return PgDatabase; } }

        [Fact]
        public void OtherCredentialsAreRefused()
        {
            ConnectionOptions typed = Typed(connector);
            // Only the password differs from valid options, and validation refuses it with "Not
            // allowed user".
            typed.Password = "wrong";
            Assert.Equal("Not allowed user", connector.ValidateConnectionOptions(typed).Error);

            // A connection string for the catalog with a password of the caller's own.
            MethodInfo encrypt = typeof(SqlServerService).GetMethod("Encrypt", BindingFlags.Instance | BindingFlags.NonPublic);
            SqlConnectionStringBuilder forged = new SqlConnectionStringBuilder(conn);
            forged.Password = (string)encrypt.Invoke(connector, new object[] { "wrong", Description, "dbtf_sql", UserName });
            ConnectionData data = new ConnectionData() { StringConnection = forged.ConnectionString, Scope = SearchScope.Tables };
            Assert.Equal("Not allowed user", Assert.Throws<Exception>(() => connector.GetSchemas(data)).Message);
        }

        [Fact]
        public void LongRoutineIsRewrittenWholeAndDropped()
        {
            // The 4100-character filler after the matches lets the assertion check that the whole
            // body was kept, tail included.
            string filler = new string('x', 4100);
            Scalar("create procedure dbo.p_long(who text) language sql as $$ select 'hello world world world ' || who || '" + filler + "' $$");
            // "world" occurs three times in the body, hence MatchCount 3.
            ProcResult proc = Db.Find<ProcResult>(connector.Search(Data(), "", "", "dbo.p_long", "world", false), "p_long");
            Assert.Equal(3, proc.MatchCount);
            // Replacing the first two matches with "x" turns 'hello world world world ' into
            // 'hello x x world '.
            foreach (ProcMatch m in proc.Matches.Take(2))
            {
                m.Selected = true;
                m.ReplaceEx = "x";
            }
            connector.Replace(Data(), proc, "world", false);
            Assert.Contains("'hello x x world ' || who || '" + filler + "'", RoutineText("p_long"));

            // As SQL Server keeps it when the routine was created without its schema.
            proc.ProcedureCode = "CREATE PROCEDURE p_long(who text) LANGUAGE sql AS $$ select 1 $$";
            connector.Delete(Data(), proc);
            Assert.DoesNotContain("p_long", connector.GetProcedures(Data(), Schema));
        }
    }
}
