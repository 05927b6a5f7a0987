using System;
using System.Threading;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using DBTFCommons.WCFClient;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>
    /// The "Generic WCF connector" against DBTFWinServiceSqlServer as mono-service runs it on
    /// loopback (.ci/run starts it): the synchronous operations, since Mono's WCF carries no
    /// Task-returning ones.
    /// </summary>
    public class WcfClientTests : IDisposable
    {
        private readonly IDBTFConnection client;

        public WcfClientTests()
        {
            // A client opened under xunit's synchronization context waits for replies that
            // would be posted to it.
            SynchronizationContext.SetSynchronizationContext(null);
            client = ClientManager.Create(typeof(WCFGenericClient), new Collector(), "SqlServerService");
            SqlServerServiceTests.Reset();
            ClientManager.Open(client);
        }

        public void Dispose()
        {
            ClientManager.Close(client);
            // Mono's WCF client leaves an ambient transaction on the calling thread, which the
            // database tests that run next on it would enlist in.
            System.Transactions.Transaction.Current = null;
        }

        [Fact]
        public void OptionsValidateParseAndLists()
        {
            Assert.Equal("SQL Server connector", client.GetConnectionOptions().Description);
            ConnectionOptions valid = client.ValidateConnectionOptions(SqlServerServiceTests.Typed(client));
            Assert.True(string.IsNullOrEmpty(valid.Error), valid.Error);
            Assert.Equal(typeof(WCFGenericClient).ToString(), valid.ProviderName);
            ConnectionOptions parsed = client.ParseConnectionString(valid.StringConnection);
            Assert.Equal(SqlServerServiceTests.UserName, parsed.UserName);
            Assert.Equal("dbtf_sql", parsed.InitialCatalog);

            ConnectionData data = new ConnectionData() { StringConnection = valid.StringConnection, Scope = SearchScope.TablesAndProcedures };
            Assert.Contains("dbo", client.GetSchemas(data));
            Assert.Contains("notes", client.GetTables(data, "dbo"));
            Assert.Equal(new[] { "v_notes" }, client.GetViews(data, "dbo"));
            Assert.Equal(new[] { "f_twice", "p_greet" }, client.GetProcedures(data, "dbo"));
        }
    }
}
