// Stand-in for SQL Server's client classes, compiled into DBTFWinServiceSqlServer in place of
// System.Data.SqlClient's (these internal types win over the framework's of the same names): no
// SQL Server can be had here, so they hand the service's SQL on to PostgreSQL through Npgsql,
// over the INFORMATION_SCHEMA views of stubs/sqlserver.sql. SqlConnectionStringBuilder stays the
// framework's.
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    internal sealed class SqlConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        /// <summary>"Data Source=host[,port];Initial Catalog=...;User ID=...;Password=..." as Npgsql's.</summary>
        public SqlConnection(string connectionString)
        {
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(connectionString);
            // Only host or host,port is handled; the framework also accepts forms such as
            // host\instance or a tcp: prefix, which here stay in the host name.
            string[] source = sql.DataSource.Split(',');
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder()
            {
                Host = source[0],
                Database = sql.InitialCatalog,
                Username = sql.UserID,
                Password = sql.Password,
                // Where stubs/sqlserver.sql puts OBJECT_DEFINITION and its kin.
                SearchPath = "\"$user\",public,\"INFORMATION_SCHEMA\""
            };
            if (source.Length > 1)
                pg.Port = int.Parse(source[1]);
            Inner = new NpgsqlConnection(pg.ConnectionString);
        }

        public ConnectionState State { get { return Inner.State; } }
        public void Open() { Inner.Open(); }
        public Task OpenAsync() { return Inner.OpenAsync(); }
        public void Close() { Inner.Close(); }
        public SqlTransaction BeginTransaction() { return new SqlTransaction(Inner.BeginTransaction()); }
        public void Dispose() { Inner.Dispose(); }
    }

    internal sealed class SqlTransaction
    {
        internal readonly NpgsqlTransaction Inner;

        internal SqlTransaction(NpgsqlTransaction inner)
        {
            Inner = inner;
        }

        public void Commit() { Inner.Commit(); }
        public void Rollback() { Inner.Rollback(); }
    }

    internal sealed class SqlCommand : IDisposable
    {
        private static readonly Regex Bracketed = new Regex(@"\[((?:[^\]]|\]\])*)\]");
        private static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\s)", RegexOptions.IgnoreCase);
        private static readonly Regex Alter = new Regex(@"^\s*ALTER\s+(PROCEDURE|FUNCTION|VIEW)\s", RegexOptions.IgnoreCase);
        private readonly NpgsqlCommand inner;

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction = null)
        {
            // A null connection throws NullReferenceException here, while the framework's
            // SqlCommand accepts one and fails only when the command runs.
            inner = new NpgsqlCommand() { Connection = connection.Inner, Transaction = transaction == null ? null : transaction.Inner };
            CommandText = commandText;
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public string CommandText { get; set; }
        public SqlParameterCollection Parameters { get; private set; }

        /// <summary>
        /// [name] becomes "name", DELETE gets its FROM, ALTER of a routine or view becomes CREATE
        /// OR REPLACE, and string values go untyped, so that PostgreSQL compares them with columns
        /// of any type.
        /// </summary>
        private NpgsqlCommand Ready()
        {
            string sql = Bracketed.Replace(CommandText, m => "\"" + m.Groups[1].Value.Replace("]]", "]").Replace("\"", "\"\"") + "\"");
            sql = DeleteWithoutFrom.Replace(sql, "delete from ");
            inner.CommandText = Alter.Replace(sql, "CREATE OR REPLACE $1 ");
            foreach (NpgsqlParameter p in inner.Parameters)
                if (p.Value is string)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
            return inner;
        }

        public int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public SqlDataReader ExecuteReader(CommandBehavior behavior = CommandBehavior.Default) { return new SqlDataReader(Ready().ExecuteReader(behavior)); }

        public async Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior = CommandBehavior.Default)
        {
            return new SqlDataReader(await Ready().ExecuteReaderAsync(behavior));
        }

        public void Dispose() { inner.Dispose(); }
    }

    internal sealed class SqlParameterCollection
    {
        private readonly NpgsqlParameterCollection inner;

        internal SqlParameterCollection(NpgsqlParameterCollection inner)
        {
            this.inner = inner;
        }

        public SqlParameter Add(string name, SqlDbType type)
        {
            // The SqlDbType argument is ignored, so the parameter's type is not set from it,
            // unlike the framework's Add, which gives the parameter that type.
            return new SqlParameter(inner.Add(new NpgsqlParameter() { ParameterName = name }));
        }

        public SqlParameter AddWithValue(string name, object value)
        {
            return new SqlParameter(inner.AddWithValue(name, value));
        }
    }

    internal sealed class SqlParameter
    {
        private readonly NpgsqlParameter inner;

        internal SqlParameter(NpgsqlParameter inner)
        {
            this.inner = inner;
        }

        public object Value { get { return inner.Value; } set { inner.Value = value; } }
    }

    internal sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader inner;

        internal SqlDataReader(NpgsqlDataReader inner)
        {
            this.inner = inner;
        }

        public object this[string name] { get { return inner[name]; } }
        public bool Read() { return inner.Read(); }
        public Task<bool> ReadAsync() { return inner.ReadAsync(); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }
}
