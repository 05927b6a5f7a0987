/*
 * Runs the program's jobs through ProgramDriver in a fresh folder that each test instance gets and
 * Dispose deletes, then reads back what the program saved. The checks cover the config file (the
 * Language setting, the Modules entries, connectionStrings) and, for the editing jobs, the rows
 * and routines left in the database. Tests that need data reset their database and write a
 * connection into the config with AddConnection before Run starts the program, so the program
 * finds it on start. Config is reloaded from disk on each read, and any edits a test makes are
 * saved back before Run.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>The program's jobs, run as a user runs them, under Xvfb.</summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = ProgramDriver.NewFolder();

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still held open does not fail the test;
            // other exceptions still propagate.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private string ConfigFile
        {
            get { return Path.Combine(folder, "DBTextFinder.exe.config"); }
        }

        private XDocument Config
        {
            // Loaded on each access, so a read after Run sees the file as the program left it;
            // changes must be saved to ConfigFile to reach the program.
            get { return XDocument.Load(ConfigFile); }
        }

        private XElement Module(XDocument config, string dll)
        {
            // Returns the parent of the one assembly element named dll; Single throws when there
            // is none or more than one, so it also asserts the connector is registered exactly
            // once.
            return config.Descendants("assembly").Single(a => (string)a.Attribute("name") == dll).Parent;
        }

        private void Run(string job, string arg = null)
        {
            string error = ProgramDriver.Start(folder, job, arg);
            // Start returns null on success, otherwise an error text that becomes the assertion
            // message.
            Assert.True(error == null, error);
        }

        /// <summary>Saves a connection as the connections dialog does.</summary>
        internal static void AddConnection(string configFile, string name, string connection, string provider)
        {
            // The connectionStrings element must already exist, or Element returns null and Add
            // throws a NullReferenceException.
            XDocument config = XDocument.Load(configFile);
            config.Root.Element("connectionStrings").Add(new XElement("add", new XAttribute("name", name),
                new XAttribute("connectionString", connection), new XAttribute("providerName", provider)));
            config.Save(configFile);
        }

        [Fact]
        public void StartLoadsTheActiveConnectors()
        {
            Run("Start");
        }

        [Fact]
        public void LanguageIsSavedAndRelabelsTheWindows()
        {
            Run("Spanish");
            // Single requires exactly one add element keyed Language, so a duplicate entry fails
            // the test as well.
            Assert.Equal("es", (string)Config.Descendants("add").Single(a => (string)a.Attribute("key") == "Language").Attribute("value"));
            Run("English");
            Assert.Equal("en", (string)Config.Descendants("add").Single(a => (string)a.Attribute("key") == "Language").Attribute("value"));
        }

        [Fact]
        public void InstallCopiesRegistersAndLoadsAConnector()
        {
            string source = Path.Combine(folder, "source");
            Directory.CreateDirectory(source);
            // Moving the dll and removing its module entry leaves the program without the
            // connector, so Install has to copy and register it; the hash dll is copied rather
            // than moved, so both folders have it.
            File.Move(Path.Combine(folder, "DBTFOracleConnector.dll"), Path.Combine(source, "DBTFOracleConnector.dll"));
            File.Copy(Path.Combine(folder, "K4os.Hash.xxHash.dll"), Path.Combine(source, "K4os.Hash.xxHash.dll"));
            XDocument config = Config;
            Module(config, "DBTFOracleConnector.dll").Remove();
            config.Save(ConfigFile);

            Run("Install", source);
            Assert.True(File.Exists(Path.Combine(folder, "DBTFOracleConnector.dll")));
            XElement module = Module(Config, "DBTFOracleConnector.dll");
            // ToLower lets both "True" and "true" pass.
            Assert.Equal("true", ((string)module.Element("assembly").Attribute("active")).ToLower());
            Assert.Equal("Oracle connector", (string)module.Element("description").Element("add").Attribute("name"));
        }

        [Fact]
        public void InstallIntoAConfigWithoutModules()
        {
            string source = Path.Combine(folder, "source");
            Directory.CreateDirectory(source);
            File.Move(Path.Combine(folder, "DBTFOracleConnector.dll"), Path.Combine(source, "DBTFOracleConnector.dll"));
            XDocument config = Config;
            // Without configSections and Modules, Install has to create both before the new module
            // can be found.
            config.Root.Element("configSections").Remove();
            config.Root.Element("Modules").Remove();
            config.Save(ConfigFile);

            Run("InstallWithoutModules", source);
            Assert.Equal("true", ((string)Module(Config, "DBTFOracleConnector.dll").Element("assembly").Attribute("active")).ToLower());
        }

        [Fact]
        public void ManagedConnectorStaysUnloaded()
        {
            Run("ManageConnectors");
            // The Oracle module is saved as inactive, and the next start must then run with MySQL
            // alone.
            Assert.Equal("false", ((string)Module(Config, "DBTFOracleConnector.dll").Element("assembly").Attribute("active")).ToLower());
            Run("StartWithMySqlOnly");
        }

        [Theory]
        [InlineData("MySQL connector|mydb|localhost|dbtf_my|dbtf|dbtf_pw", "DBTFMySqlConnector.DBTFMySqlConnector|localhost")]
        [InlineData("Oracle connector|oradb|localhost/dbtf_ora||dbtf_ora|dbtf_ora_pw", "DBTFOracleConnector.DBTFOracleConnector|localhost/dbtf_ora")]
        [InlineData("Generic WCF connector|wcfdb|SqlServerService|dbtf_sql|" + SqlServerServiceTests.UserName + "|" + SqlServerServiceTests.Password, "DBTFCommons.WCFClient.WCFGenericClient|SqlServerService")]
        public void ConnectionIsTestedSavedAndLoaded(string arg, string provider)
        {
            // Only the MySQL case resets its database here.
            if (provider.StartsWith("DBTFMySqlConnector."))
                MySqlConnectorTests.Reset();
            Run("Connections", arg);
            // Mono's RefreshSection does nothing: the saved connection is listed from the next start.
            Run("LoadConnection", arg);
            // Single asserts exactly one saved connection; its name is the second field of arg,
            // e.g. "mydb" from "MySQL connector|mydb|localhost|...".
            XElement saved = Config.Root.Element("connectionStrings").Elements("add").Single();
            Assert.Equal(arg.Split('|')[1], (string)saved.Attribute("name"));
            // providerName is the connector type, a bar and the data source, e.g.
            // "DBTFMySqlConnector.DBTFMySqlConnector|localhost".
            Assert.Equal(provider, (string)saved.Attribute("providerName"));
        }

        [Fact]
        public void EditedConnectionKeepsItsNewDataSource()
        {
            MySqlConnection();
            AddConnection(ConfigFile, "broken", "server", "DBTFMySqlConnector.DBTFMySqlConnector|localhost");
            Run("EditConnection");
            XElement saved = Config.Root.Element("connectionStrings").Elements("add").Single(a => (string)a.Attribute("name") == "mydb");
            Assert.Equal("DBTFMySqlConnector.DBTFMySqlConnector|127.0.0.1", (string)saved.Attribute("providerName"));
        }

        private void MySqlConnection()
        {
            MySqlConnectorTests.Reset();
            AddConnection(ConfigFile, "mydb", MySqlConnectorTests.Connection, "DBTFMySqlConnector.DBTFMySqlConnector|localhost");
        }

        [Fact]
        public void SearchWindowListsHitsAndCancels()
        {
            MySqlConnection();
            Run("SearchWindow", "mydb|title");
        }

        [Fact]
        public void SearchWindowOnAnOracleConnection()
        {
            OracleConnectorTests.Reset();
            AddConnection(ConfigFile, "oradb", OracleConnectorTests.Connection, "DBTFOracleConnector.DBTFOracleConnector|localhost/dbtf_ora");
            // The search text is upper case here, unlike the MySQL searches.
            Run("SearchWindow", "oradb|TITLE");
        }

        [Fact]
        public void SearchWindowRecoversFromSwitchesAndErrors()
        {
            MySqlConnection();
            // A second name for the same database gives the window a connection to switch to.
            AddConnection(ConfigFile, "mydb2", MySqlConnectorTests.Connection, "DBTFMySqlConnector.DBTFMySqlConnector|localhost");
            Run("SearchWindowRecovers", "mydb|title");
        }

        [Fact]
        public void SearchTreeOnAWcfConnection()
        {
            SqlServerServiceTests.Reset();
            DBTFWinServiceSqlServer.SqlServerService service = new DBTFWinServiceSqlServer.SqlServerService();
            // The connection string comes from validating typed options on the service directly,
            // the same string a WCF connection keeps.
            string connection = service.ValidateConnectionOptions(SqlServerServiceTests.Typed(service)).StringConnection;
            AddConnection(ConfigFile, "wcfdb", connection, "DBTFCommons.WCFClient.WCFGenericClient|SqlServerService");
            Run("SearchTree", "wcfdb|title");
        }

        [Fact]
        public void EditorsRewriteARowAndAProcedure()
        {
            MySqlConnection();
            Run("Editors", "mydb|title");
            // Db.Run returns the first column of the first row, so this reads the rewritten title
            // of row 1.
            Assert.Equal("Hello there", Db.Run(MySqlConnectorTests.Invariant, MySqlConnectorTests.Connection, "select title from notes where id = 1"));
            Assert.Contains("hello earth", (string)Db.Run(MySqlConnectorTests.Invariant, MySqlConnectorTests.Connection,
                "select routine_definition from information_schema.routines where routine_schema = 'dbtf_my' and routine_name = 'p_greet'"));
        }

        [Fact]
        public void DeleteRemovesARowAndDropsAView()
        {
            MySqlConnection();
            Run("Deletes", "mydb|title");
            // Db.Run returns null when the query has no rows, so null means the row and the view
            // are gone.
            Assert.Null(Db.Run(MySqlConnectorTests.Invariant, MySqlConnectorTests.Connection, "select id from notes where id = 3"));
            Assert.Null(Db.Run(MySqlConnectorTests.Invariant, MySqlConnectorTests.Connection, "select table_name from information_schema.views where table_schema = 'dbtf_my'"));
        }

        [Fact]
        public void HelpShowsItsErrorBox()
        {
            Run("Help");
        }

        [Fact]
        public void ExitClosesTheProgram()
        {
            Run("Exit");
        }
    }
}
