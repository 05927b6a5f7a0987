// Stand-in for Oracle's ADO.NET provider, registered under "Oracle.DataAccess.Client": no Oracle
// server can be had here, so it hands the connector's SQL on to PostgreSQL through Npgsql, over
// the dictionary views of stubs/oracle.sql.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace OracleStandIn
{
    public sealed class OracleFactory : DbProviderFactory
    {
        public static readonly OracleFactory Instance = new OracleFactory();

        public override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new OracleCommand(new NpgsqlCommand());
        }

        public override DbParameter CreateParameter()
        {
            // Oracle's provider factory gives an OracleParameter here; this stub gives an
            // NpgsqlParameter.
            return new NpgsqlParameter();
        }
    }

    public sealed class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection inner = new NpgsqlConnection();
        private string connectionString;

        /// <summary>"data source=host[:port]/database;password=...;User Id=..." as Npgsql's.</summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                DbConnectionStringBuilder oracle = new DbConnectionStringBuilder() { ConnectionString = value };
                NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
                // Only a data source of the form host[:port][/database] is read, so "db1:5433/app"
                // gives host db1, port 5433 and database app; a TNS alias, which Oracle's provider
                // resolves through its naming configuration, is taken whole as the host name, and
                // with no /part the database is the user name.
                Match source = Regex.Match(oracle.ContainsKey("data source") ? (string)oracle["data source"] : "", @"^([^:/]*)(?::(\d+))?(?:/(.*))?$");
                pg.Host = source.Groups[1].Value;
                if (source.Groups[2].Success)
                    pg.Port = int.Parse(source.Groups[2].Value);
                if (oracle.ContainsKey("user id"))
                    pg.Username = (string)oracle["user id"];
                if (oracle.ContainsKey("password"))
                    pg.Password = (string)oracle["password"];
                pg.Database = source.Groups[3].Success ? source.Groups[3].Value : pg.Username;
                inner.ConnectionString = pg.ConnectionString;
            }
        }

        public override string Database { get { return inner.Database; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }
        public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        public override void Open() { inner.Open(); }
        public override void Close() { inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(inner.CreateCommand()) { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }

        internal NpgsqlConnection Inner { get { return inner; } }
    }

    public sealed class OracleCommand : DbCommand
    {
        private static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\s)", RegexOptions.IgnoreCase);
        private readonly NpgsqlCommand inner;
        private OracleConnection connection;

        internal OracleCommand(NpgsqlCommand inner)
        {
            this.inner = inner;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (NpgsqlTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (OracleConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return new NpgsqlParameter(); }

        /// <summary>
        /// Oracle's "delete X where" gets the FROM that PostgreSQL needs, and string values go
        /// untyped, so that PostgreSQL compares them with columns of any type.
        /// </summary>
        private NpgsqlCommand Ready()
        {
            inner.CommandText = DeleteWithoutFrom.Replace(CommandText ?? "", "delete from ");
            foreach (NpgsqlParameter p in inner.Parameters)
                if (p.Value is string)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
            return inner;
        }

        public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Ready().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Ready().ExecuteReader(behavior); }
    }
}
