using DBTFCommons.Data;
using DBTFWinServiceSqlServer;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>SqlServerService called directly, on its SQL Server stand-in over PostgreSQL (stubs/sqlserver.sql).</summary>
    public class SqlServerServiceTests : PostgresConnectorTests
    {
        /// <summary>The service uses the user name as an AES IV: 16 ASCII characters.</summary>
        public const string UserName = "dbtf_sqlsrv_user";

        /// <summary>The stand-in's PostgreSQL database, as the Oracle stand-in takes it.</summary>
        private const string PgDatabase = "data source=localhost/dbtf_sql;password=dbtf_sql_pw;User Id=dbtf_sql";

        internal static void Reset()
        {
            Reset(PgDatabase, "dbo");
        }

        /// <summary>Options as a client types them.</summary>
        internal static ConnectionOptions Typed(DBTFCommons.Interfaces.IDBTFConnection connector)
        {
            ConnectionOptions options = connector.GetConnectionOptions();
            options.DataSource = "localhost";
            options.InitialCatalog = "dbtf_sql";
            options.UserName = UserName;
            options.Password = "any password";
            return options;
        }

        private readonly string conn;

        public SqlServerServiceTests()
        {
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
            options.InitialCatalog = "no_such_catalog";
        }

        protected override string Database { get { return PgDatabase; } }
    }
}
