namespace DBTextFinder.Tests
{
    /// <summary>The Oracle connector against its stand-in over PostgreSQL (stubs/oracle.sql).</summary>
    public class OracleConnectorTests : PostgresConnectorTests
    {
        public const string Invariant = "Oracle.DataAccess.Client";
        public const string Connection = "data source=localhost/dbtf_ora;password=dbtf_ora_pw;User Id=dbtf_ora";

        internal static void Reset()
        {
            Db.Run(Invariant, Connection,
                "drop schema if exists dbtf_ora cascade", "create schema dbtf_ora",
                "create table dbtf_ora.notes (id integer primary key, title varchar(100), body text, qty integer)",
                "insert into dbtf_ora.notes values (1,'Hello world','the quick fox',5),(2,'Another','nothing here',7),(3,'WORLD peace','fox again',9)",
                "create view dbtf_ora.v_notes as select id, title from dbtf_ora.notes where title like '%world%'",
                "create procedure dbtf_ora.p_greet(who text) language sql as $$\nselect 'hello ' || who\n  || ' world'\n$$",
                "create function dbtf_ora.f_twice(x integer) returns integer language sql as $$ select x * 2 $$");
        }

        public OracleConnectorTests()
        {
            Reset();
            Create(typeof(DBTFOracleConnector.DBTFOracleConnector));
        }

        protected override string Conn { get { return Connection; } }
        protected override string User { get { return "dbtf_ora"; } }
        protected override string Schema { get { return "DBTF_ORA"; } }
        protected override string Description { get { return "Oracle connector"; } }
        protected override string N(string name) { return name.ToUpper(); }
        protected override string Database { get { return Connection; } }
    }
}
