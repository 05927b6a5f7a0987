/*
 * Runs the shared connector tests with the MySQL connector against a MariaDB database, dbtf_my.
 * The constructor rebuilds that database from scratch before each test and then creates the
 * connector. Names are used as they were created, and routine and view texts are read from
 * information_schema. One extra test covers replacing several matches in a view, and a replace
 * that would leave a routine invalid.
 */
using DBTFCommons.Data;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>The MySQL connector against MariaDB.</summary>
    public class MySqlConnectorTests : ConnectorTests
    {
        public const string Invariant = "MySql.Data.MySqlClient";
        public const string Connection = "database=dbtf_my;password=dbtf_pw;server=localhost;User Id=dbtf";

        internal static void Reset()
        {
            // Connects without a database, because the script drops and recreates dbtf_my; "use
            // dbtf_my" puts the statements that follow into it.
            Db.Run(Invariant, "server=localhost;User Id=dbtf;password=dbtf_pw",
                "drop database if exists dbtf_my", "create database dbtf_my", "use dbtf_my",
                "create table notes (id int primary key, title varchar(100), body text, qty int)",
                "insert into notes values (1,'Hello world','the quick fox',5),(2,'Another','nothing here',7),(3,'WORLD peace','fox again',9)",
                "create view v_notes as select id, title from notes where title like '%world%'",
                "create procedure p_greet(in who varchar(20)) reads sql data select concat('hello world ', who)",
                "create function f_twice(x int) returns int deterministic return x * 2");
        }

        public MySqlConnectorTests()
        {
            Reset();
            Create(typeof(DBTFMySqlConnector.DBTFMySqlConnector));
        }

        protected override string Conn { get { return Connection; } }
        protected override string User { get { return "dbtf"; } }
        protected override string Schema { get { return "dbtf_my"; } }
        protected override string Description { get { return "MySQL connector"; } }
        protected override string N(string name) { return name; }
        protected override object Scalar(string sql) { return Db.Run(Invariant, Conn, sql); }

        protected override string RoutineText(string name)
        {
            return (string)Scalar("select routine_definition from information_schema.routines where routine_schema = 'dbtf_my' and routine_name = '" + name + "'");
        }

        [Fact]
        public void ReplacesSeveralMatchesAndKeepsARoutineThatFails()
        {
            // Case-sensitive "%\w*" matches "%world" and then the lone trailing "%" of '%world%'
            // in the view, so blanking both leaves like ''.
            ObjectResult[] hits = SearchAll("%\\w*", false);
            ProcResult view = Db.Find<ProcResult>(hits, "v_notes");
            foreach (ProcMatch m in view.Matches)
            {
                m.Selected = true;
                m.ReplaceEx = "";
            }
            connector.Replace(Data(), view, "%\\w*", false);
            Assert.Contains("like ''", ViewText("v_notes"));

            ProcResult proc = Db.Find<ProcResult>(SearchAll("world", false), "p_greet");
            proc.Matches[0].Selected = true;
            // A single quote as the replacement unbalances the routine's string literal, so the
            // replace must fail and the routine must keep its old body.
            proc.Matches[0].ReplaceEx = "'";
            Assert.ThrowsAny<System.Exception>(() => connector.Replace(Data(), proc, "world", false));
            Assert.Contains("hello world", RoutineText("p_greet"));
        }

        protected override string ViewText(string name)
        {
            return (string)Scalar("select view_definition from information_schema.views where table_schema = 'dbtf_my' and table_name = '" + name + "'");
        }
    }
}
