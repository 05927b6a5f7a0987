/*
 * Runs the shared connector tests with the Oracle connector on schema DBTF_ORA, using the data
 * setup and text reads of PostgresConnectorTests. This connector reports names in capitals, so N
 * upper-cases them and Schema is written in capitals. One extra test replaces a match at the very
 * start of a routine's code.
 */
using DBTFCommons.Data;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>The Oracle connector against its stand-in over PostgreSQL (stubs/oracle.sql).</summary>
    public class OracleConnectorTests : PostgresConnectorTests
    {
        public const string Invariant = "Oracle.DataAccess.Client";
        public const string Connection = "data source=localhost/dbtf_ora;password=dbtf_ora_pw;User Id=dbtf_ora";

        internal static void Reset()
        {
            Reset(Connection, "dbtf_ora");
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

        [Fact]
        public void ReplacesAMatchAtTheStart()
        {
            // Ignoring case, "create|world" is expected to match at index 0 and again at "world".
            // The first match is replaced by itself and the second by "earth".
            ProcResult proc = Db.Find<ProcResult>(SearchAll("create|world", true), "P_GREET");
            Assert.Equal(0, proc.Matches[0].Index);
            proc.Matches[0].Selected = true;
            proc.Matches[0].ReplaceEx = "create";
            proc.Matches[1].Selected = true;
            proc.Matches[1].ReplaceEx = "earth";
            connector.Replace(Data(), proc, "create|world", true);
            Assert.Contains("earth", RoutineText("p_greet"));
        }
    }
}
