namespace DBTextFinder.Tests
{
    /// <summary>A connector whose stand-in hands on to PostgreSQL: the database is read through the Oracle stand-in.</summary>
    public abstract class PostgresConnectorTests : ConnectorTests
    {
        /// <summary>The database, as the Oracle stand-in takes it.</summary>
        protected abstract string Database { get; }

        /// <summary>Makes the schema anew, with the data that ConnectorTests describes.</summary>
        protected static void Reset(string database, string schema)
        {
            Db.Run(OracleConnectorTests.Invariant, database,
                "drop schema if exists " + schema + " cascade", "create schema " + schema,
                "create table " + schema + ".notes (id integer primary key, title varchar(100), body text, qty integer)",
                "insert into " + schema + ".notes values (1,'Hello world','the quick fox',5),(2,'Another','nothing here',7),(3,'WORLD peace','fox again',9)",
                "create view " + schema + ".v_notes as select id, title from " + schema + ".notes where title like '%world%'",
                "create procedure " + schema + ".p_greet(who text) language sql as $$\nselect 'hello ' || who\n  || ' world'\n$$",
                "create function " + schema + ".f_twice(x integer) returns integer language sql as $$ select x * 2 $$");
        }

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
