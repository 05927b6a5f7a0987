/*
 * Shared xUnit tests that drive an IDBTFConnection through parsing and validating options, listing
 * schemas and objects, searching with and without a callback, replacing and deleting. A derived
 * class supplies the connection string, the schema, the casing of names (N) and raw SQL reads
 * (Scalar, RoutineText, ViewText). Its constructor rebuilds the data and calls Create before every
 * test, because xUnit builds a new instance for each test. Each test searches first and hands the
 * hits it got to Replace or Delete, then reads the database to check what changed.
 */
using System.Linq;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using DBTFCommons.WCFClient;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>
    /// The jobs of a connector, called as the program calls it, over the same data in each
    /// database: a table notes (id key, title, body, qty) with rows 1 "Hello world", 2 "Another"
    /// and 3 "WORLD peace", a view v_notes of the titles like '%world%', a routine p_greet whose
    /// code holds "world" past its first line and a routine f_twice without it.
    /// </summary>
    public abstract class ConnectorTests
    {
        /// <summary>
        /// Receives what SearchAsync sends. The tests expect each hit followed by one null, and no
        /// more hits once StopAfter is reached.
        /// </summary>
        protected readonly Collector callback = new Collector();
        /// <summary>
        /// Set only by Create, which every test assumes the derived constructor has already called.
        /// </summary>
        protected IDBTFConnection connector;

        protected abstract string Conn { get; }
        protected abstract string Schema { get; }
        protected abstract string Description { get; }

        /// <summary>An object's name as the database reports it.</summary>
        protected abstract string N(string name);

        protected abstract object Scalar(string sql);
        protected abstract string RoutineText(string name);
        protected abstract string ViewText(string name);

        protected void Create(System.Type type)
        {
            connector = ClientManager.Create(type, callback, "");
        }

        /// <summary>
        /// Tables and procedures by default; a test narrows the scope to check that only those
        /// objects are listed or searched.
        /// </summary>
        protected ConnectionData Data(SearchScope scope = SearchScope.TablesAndProcedures)
        {
            return new ConnectionData { StringConnection = Conn, Scope = scope };
        }

        /// <summary>
        /// Schema-qualified name, e.g. "dbtf_my.notes" for MySQL, or "DBTF_ORA.NOTES" for Oracle,
        /// where N upper-cases.
        /// </summary>
        private string Q(string name)
        {
            return Schema + "." + N(name);
        }

        /// <summary>
        /// Searches the notes table, the v_notes view and both routines. The routines go in one
        /// comma-joined argument, e.g. "dbtf_my.p_greet,dbtf_my.f_twice", so f_twice is searched,
        /// and its absence from the hits means it had no match.
        /// </summary>
        protected ObjectResult[] SearchAll(string text, bool ignorecase, SearchScope scope = SearchScope.TablesAndProcedures)
        {
            return connector.Search(Data(scope), Q("notes"), Q("v_notes"), Q("p_greet") + "," + Q("f_twice"), text, ignorecase);
        }

        protected abstract string User { get; }

        /// <summary>What ValidateConnectionOptions gives as ProviderName.</summary>
        protected virtual string ProviderName
        {
            // Defaults to the connector's full type name, e.g.
            // "DBTFMySqlConnector.DBTFMySqlConnector".
            get { return connector.GetType().ToString(); }
        }

        /// <summary>Makes valid options fail: a wrong password.</summary>
        protected virtual void Spoil(ConnectionOptions options)
        {
            options.Password = "wrong";
        }

        [Fact]
        public void OptionsParseAndValidate()
        {
            Assert.Equal(Description, connector.GetConnectionOptions().Description);
            ConnectionOptions parsed = connector.ParseConnectionString(Conn);
            Assert.Equal(User, parsed.UserName);
            ConnectionOptions good = connector.ValidateConnectionOptions(parsed);
            Assert.True(string.IsNullOrEmpty(good.Error), good.Error);
            Assert.Equal(ProviderName, good.ProviderName);

            // Parsed again so that spoiling this copy cannot change the options already validated.
            ConnectionOptions bad = connector.ParseConnectionString(Conn);
            Spoil(bad);
            bad = connector.ValidateConnectionOptions(bad);
            Assert.False(string.IsNullOrEmpty(bad.Error));
            // A failed validation must leave ProviderName null.
            Assert.Null(bad.ProviderName);
        }

        [Fact]
        public void ListsSchemasTablesViewsAndRoutines()
        {
            Assert.Contains(Schema, connector.GetSchemas(Data(SearchScope.Tables)));
            Assert.Contains(Schema, connector.GetSchemas(Data(SearchScope.Procedures)));
            Assert.Contains(N("notes"), connector.GetTables(Data(), Schema));
            // Exact lists: only one view, and the routines in alphabetical order, f_twice before
            // p_greet.
            Assert.Equal(new[] { N("v_notes") }, connector.GetViews(Data(), Schema));
            Assert.Equal(new[] { N("f_twice"), N("p_greet") }, connector.GetProcedures(Data(), Schema));
        }

        [Fact]
        public void SearchFindsRowsRoutinesAndViews()
        {
            // Ignoring case, "world" matches row 1 ("Hello world") and row 3 ("WORLD peace") in
            // that order, the code of p_greet and the like-pattern of v_notes, but not f_twice.
            ObjectResult[] hits = SearchAll("world", true);
            Assert.Equal(new[] { "1", "3" }, hits.OfType<TableResult>().Select(t => t.GetField(N("id")).Value));
            Assert.Equal("WORLD peace", hits.OfType<TableResult>().Last().GetField(N("title")).Value);
            ProcResult proc = Db.Find<ProcResult>(hits, N("p_greet"));
            Assert.Equal(CodeType.StoredProcedure, proc.CodeType);
            // The match's Index and Length must point into ProcedureCode itself, so cutting them
            // out gives back the searched word.
            Assert.Equal("world", proc.ProcedureCode.Substring(proc.Matches[0].Index, proc.Matches[0].Length));
            Assert.Equal(CodeType.View, Db.Find<ProcResult>(hits, N("v_notes")).CodeType);
            Assert.Null(Db.Find<ProcResult>(hits, N("f_twice")));

            // Case kept and tables only: row 1 matches, row 3's capitals do not, and no routine or
            // view comes back.
            hits = SearchAll("world", false, SearchScope.Tables);
            Assert.Equal("1", ((TableResult)Assert.Single(hits)).GetField(N("id")).Value);
        }

        [Fact]
        public void SearchAsyncSendsHitsThenNull()
        {
            connector.SearchAsync(Data(), Q("notes"), Q("v_notes"), Q("p_greet"), "world", true).Wait();
            // Rows 1 and 3, v_notes and p_greet, then the closing null: 5 entries. f_twice is not
            // passed here.
            Assert.Equal(5, callback.Results.Count);
            Assert.Null(callback.Results.Last());

            callback.Results.Clear();
            // With StopAfter = 1, the first hit, which must be a row, is followed directly by the
            // closing null: 2 entries.
            callback.StopAfter = 1;
            connector.SearchAsync(Data(), Q("notes"), Q("v_notes"), Q("p_greet"), "world", true).Wait();
            Assert.Equal(2, callback.Results.Count);
            Assert.IsType<TableResult>(callback.Results[0]);
            Assert.Null(callback.Results[1]);
        }

        [Fact]
        public void SearchErrorsReachTheCaller()
        {
            // "(" is not a valid regular expression, so the ArgumentException thrown by the regex
            // parser must reach the caller.
            Assert.Throws<System.ArgumentException>(() => connector.Search(Data(), Q("notes"), "", "", "(", true));
            // GetAwaiter().GetResult() rethrows the task's own exception, whereas Wait() would
            // wrap it in an AggregateException.
            Assert.Throws<System.ArgumentException>(() => connector.SearchAsync(Data(), Q("notes"), "", "", "(", true).GetAwaiter().GetResult());
            // A failed search sends nothing to the callback, not even the closing null.
            Assert.Empty(callback.Results);
        }

        [Fact]
        public void ReplaceRewritesRowProcedureAndView()
        {
            ObjectResult[] hits = SearchAll("world", true);
            // The first row hit is row 1. Only its title field is selected, so its other fields
            // and row 3 stay unchanged.
            TableResult row = hits.OfType<TableResult>().First();
            row.GetField(N("title")).Selected = true;
            row.GetField(N("title")).ReplaceEx = "there";
            connector.Replace(Data(), row, "world", true);
            Assert.Equal("Hello there", Scalar("select title from " + Q("notes") + " where id = 1"));
            Assert.Equal("WORLD peace", Scalar("select title from " + Q("notes") + " where id = 3"));

            ProcResult proc = Db.Find<ProcResult>(hits, N("p_greet"));
            // Requires the first match to lie past the routine's first line, so the replace must
            // handle offsets beyond a line break.
            Assert.Contains("\n", proc.ProcedureCode.Substring(0, proc.Matches[0].Index));
            proc.Matches[0].Selected = true;
            proc.Matches[0].ReplaceEx = "earth";
            connector.Replace(Data(), proc, "world", true);
            Assert.Contains("earth", RoutineText("p_greet"));
            Assert.DoesNotContain("world", RoutineText("p_greet"));

            ProcResult view = Db.Find<ProcResult>(hits, N("v_notes"));
            view.Matches[0].Selected = true;
            view.Matches[0].ReplaceEx = "peace";
            connector.Replace(Data(), view, "world", true);
            // The view's like-pattern '%world%' must become '%peace%'.
            Assert.Contains("%peace%", ViewText("v_notes"));
        }

        [Fact]
        public void DeleteRemovesRowProcedureAndView()
        {
            ObjectResult[] hits = SearchAll("world", true);
            // The last row hit is row 3; deleting it leaves 2 rows.
            connector.Delete(Data(), hits.OfType<TableResult>().Last());
            // Convert.ToInt64 lets count(*) compare as a long, whatever numeric type the provider
            // returns.
            Assert.Equal(2L, System.Convert.ToInt64(Scalar("select count(*) from " + Q("notes"))));
            // The deleted row must read back as null.
            Assert.Null(Scalar("select id from " + Q("notes") + " where id = 3"));

            connector.Delete(Data(), Db.Find<ProcResult>(hits, N("p_greet")));
            // After p_greet is dropped, only f_twice remains.
            Assert.Equal(new[] { N("f_twice") }, connector.GetProcedures(Data(), Schema));
            connector.Delete(Data(), Db.Find<ProcResult>(hits, N("v_notes")));
            Assert.Empty(connector.GetViews(Data(), Schema));
        }
    }
}
