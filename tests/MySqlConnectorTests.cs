using System.Linq;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using DBTFCommons.WCFClient;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>The MySQL connector against MariaDB, called as the program calls it.</summary>
    public class MySqlConnectorTests
    {
        public const string Invariant = "MySql.Data.MySqlClient";
        public const string Conn = "database=dbtf_my;password=dbtf_pw;server=localhost;User Id=dbtf";

        internal static void Reset()
        {
            Db.Run(Invariant, "server=localhost;User Id=dbtf;password=dbtf_pw",
                "drop database if exists dbtf_my", "create database dbtf_my", "use dbtf_my",
                "create table notes (id int primary key, title varchar(100), body text, qty int)",
                "insert into notes values (1,'Hello world','the quick fox',5),(2,'Another','nothing here',7),(3,'WORLD peace','fox again',9)",
                "create view v_notes as select id, title from notes where title like '%world%'",
                "create procedure p_greet(in who varchar(20)) reads sql data select concat('hello world ', who)",
                "create function f_twice(x int) returns int deterministic return x * 2");
        }

        private readonly Collector callback = new Collector();
        private readonly IDBTFConnection connector;

        public MySqlConnectorTests()
        {
            Reset();
            connector = ClientManager.Create(typeof(DBTFMySqlConnector.DBTFMySqlConnector), callback, "");
        }

        private ConnectionData Data(SearchScope scope = SearchScope.TablesAndProcedures)
        {
            return new ConnectionData { StringConnection = Conn, Scope = scope };
        }

        private static object Scalar(string sql)
        {
            return Db.Run(Invariant, Conn, sql);
        }

        [Fact]
        public void OptionsParseAndValidate()
        {
            Assert.Equal("MySQL connector", connector.GetConnectionOptions().Description);
            ConnectionOptions parsed = connector.ParseConnectionString("server=localhost;User Id=dbtf;password=dbtf_pw;database=dbtf_my");
            Assert.Equal(Conn, parsed.StringConnection);
            Assert.Equal("localhost", parsed.DataSource);

            ConnectionOptions good = connector.ValidateConnectionOptions(parsed);
            Assert.True(string.IsNullOrEmpty(good.Error), good.Error);
            Assert.Equal("DBTFMySqlConnector.DBTFMySqlConnector", good.ProviderName);

            parsed = connector.ParseConnectionString(Conn.Replace("dbtf_pw", "wrong"));
            ConnectionOptions bad = connector.ValidateConnectionOptions(parsed);
            Assert.False(string.IsNullOrEmpty(bad.Error));
            Assert.Null(bad.ProviderName);
        }

        [Fact]
        public void ListsSchemasTablesViewsAndRoutines()
        {
            Assert.Contains("dbtf_my", connector.GetSchemas(Data(SearchScope.Tables)));
            Assert.Contains("dbtf_my", connector.GetSchemas(Data(SearchScope.Procedures)));
            Assert.Contains("notes", connector.GetTables(Data(), "dbtf_my"));
            Assert.Equal(new[] { "v_notes" }, connector.GetViews(Data(), "dbtf_my"));
            Assert.Equal(new[] { "f_twice", "p_greet" }, connector.GetProcedures(Data(), "dbtf_my"));
        }

        [Fact]
        public void SearchFindsRowsRoutinesAndViews()
        {
            ObjectResult[] hits = connector.Search(Data(), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet,dbtf_my.f_twice", "world", true);
            Assert.Equal(new[] { "1", "3" }, hits.OfType<TableResult>().Select(t => t.GetField("id").Value));
            Assert.Equal("WORLD peace", hits.OfType<TableResult>().Last().GetField("title").Value);
            ProcResult proc = Db.Find<ProcResult>(hits, "p_greet");
            Assert.Equal(CodeType.StoredProcedure, proc.CodeType);
            Assert.Equal("world", proc.ProcedureCode.Substring(proc.Matches[0].Index, proc.Matches[0].Length));
            Assert.Equal(CodeType.View, Db.Find<ProcResult>(hits, "v_notes").CodeType);
            Assert.Null(Db.Find<ProcResult>(hits, "f_twice"));

            hits = connector.Search(Data(SearchScope.Tables), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet", "world", false);
            Assert.Equal("1", ((TableResult)Assert.Single(hits)).GetField("id").Value);
        }

        [Fact]
        public void SearchAsyncSendsHitsThenNull()
        {
            connector.SearchAsync(Data(), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet", "world", true).Wait();
            Assert.Equal(5, callback.Results.Count);
            Assert.Null(callback.Results.Last());

            callback.Results.Clear();
            callback.StopAfter = 1;
            connector.SearchAsync(Data(), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet", "world", true).Wait();
            Assert.Equal(2, callback.Results.Count);
            Assert.IsType<TableResult>(callback.Results[0]);
            Assert.Null(callback.Results[1]);
        }

        [Fact]
        public void ReplaceRewritesRowProcedureAndView()
        {
            ObjectResult[] hits = connector.Search(Data(), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet", "world", true);
            TableResult row = hits.OfType<TableResult>().First();
            row.GetField("title").Selected = true;
            row.GetField("title").ReplaceEx = "there";
            connector.Replace(Data(), row, "world", true);
            Assert.Equal("Hello there", Scalar("select title from notes where id = 1"));
            Assert.Equal("WORLD peace", Scalar("select title from notes where id = 3"));

            ProcResult proc = Db.Find<ProcResult>(hits, "p_greet");
            proc.Matches[0].Selected = true;
            proc.Matches[0].ReplaceEx = "earth";
            connector.Replace(Data(), proc, "world", true);
            Assert.Contains("hello earth", (string)Scalar("select routine_definition from information_schema.routines where routine_schema = 'dbtf_my' and routine_name = 'p_greet'"));

            ProcResult view = Db.Find<ProcResult>(hits, "v_notes");
            view.Matches[0].Selected = true;
            view.Matches[0].ReplaceEx = "peace";
            connector.Replace(Data(), view, "world", true);
            Assert.Contains("%peace%", (string)Scalar("select view_definition from information_schema.views where table_schema = 'dbtf_my' and table_name = 'v_notes'"));
        }

        [Fact]
        public void DeleteRemovesRowProcedureAndView()
        {
            ObjectResult[] hits = connector.Search(Data(), "dbtf_my.notes", "dbtf_my.v_notes", "dbtf_my.p_greet", "world", true);
            connector.Delete(Data(), hits.OfType<TableResult>().Last());
            Assert.Equal(2L, System.Convert.ToInt64(Scalar("select count(*) from notes")));
            Assert.Null(Scalar("select id from notes where id = 3"));

            connector.Delete(Data(), Db.Find<ProcResult>(hits, "p_greet"));
            Assert.Equal(new[] { "f_twice" }, connector.GetProcedures(Data(), "dbtf_my"));
            connector.Delete(Data(), Db.Find<ProcResult>(hits, "v_notes"));
            Assert.Empty(connector.GetViews(Data(), "dbtf_my"));
        }
    }
}
