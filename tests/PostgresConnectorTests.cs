namespace DBTextFinder.Tests
{
    /// <summary>A connector whose stand-in hands on to PostgreSQL: the database is read through the Oracle stand-in.</summary>
    public abstract class PostgresConnectorTests : ConnectorTests
    {
        /// <summary>The database, as the Oracle stand-in takes it.</summary>
        protected abstract string Database { get; }

        protected override object Scalar(string sql)
        {
            return Db.Run(OracleConnectorTests.Invariant, Database, sql);
        }

        protected override string RoutineText(string name)
        {
            return (string)Scalar("select prosrc from pg_proc where proname = '" + name + "'");
        }

        protected override string ViewText(string name)
        {
            return (string)Scalar("select definition from pg_views where viewname = '" + name + "'");
        }
    }
}
