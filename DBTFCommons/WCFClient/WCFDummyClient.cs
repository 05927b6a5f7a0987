/*
 * Satisfies IDBTFConnection with inert members: GetConnectionOptions and ToString return fixed
 * descriptive data, the Callback property stores whatever is assigned, and every other method
 * returns null or, when void, does nothing. Because the Task-returning members return null rather
 * than a completed Task, awaiting any of them throws a NullReferenceException.
 */
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using System.Threading.Tasks;

namespace DBTFCommons.WCFClient
{
    /// <summary>
    /// Generic class that does nothing but inherits IDBTFConnection interface.
    /// </summary>

    public class WCFDummyClient : IDBTFConnection
    {
        /// <summary>
        /// Returns the same text GetConnectionOptions puts in Description.
        /// </summary>
        public override string ToString()
        {
            return "Generic WCF connector";
        }

        /// <summary>
        /// Backing field for Callback; it stays null until a caller assigns it.
        /// </summary>
        IDBTFSearchCallback _Callback;

        public IDBTFSearchCallback Callback
        {
            get
            {
                return _Callback;
            }

            set
            {
                _Callback = value;
            }
        }

        /// <summary>
        /// Builds a new ConnectionOptions on every call, so callers may change the returned object
        /// without affecting later calls.
        /// </summary>
        public ConnectionOptions GetConnectionOptions()
        {
            ConnectionOptions op = new ConnectionOptions();
            // SwowInitialCatalog and ShowWindowsAuthentication are set true while
            // WindowsAuthentication itself is false.
            op.SwowInitialCatalog = true;
            op.ShowWindowsAuthentication = true;
            // Text fields get empty strings instead of null, so callers can read them without null
            // checks.
            op.DataSource = "";
            op.Password = "";
            op.UserName = "";
            op.Error = "";
            op.StringConnection = "";
            op.InitialCatalog = "";
            op.WindowsAuthentication = false;
            op.Description = "Generic WCF connector";
            return op;
        }

        public Task<ConnectionOptions> GetConnectionOptionsAsync()
        {
            return null;
        }

        /// <summary>
        /// Returns null for any input, including a null or empty strconn.
        /// </summary>
        public ConnectionOptions ParseConnectionString(string strconn)
        {
            return null;
        }

        public Task<ConnectionOptions> ParseConnectionStringAsync(string strconn)
        {
            return null;
        }

        public ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest)
        {
            return null;
        }

        public Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest)
        {
            return null;
        }

        public string[] GetSchemas(ConnectionData connection)
        {
            return null;
        }

        public Task<string[]> GetSchemasAsync(ConnectionData connection)
        {
            return null;
        }

        public string[] GetTables(ConnectionData connection, string schema)
        {
            return null;
        }

        public Task<string[]> GetTablesAsync(ConnectionData connection, string schema)
        {
            return null;
        }

        public string[] GetViews(ConnectionData connection, string schema)
        {
            return null;
        }

        public Task<string[]> GetViewsAsync(ConnectionData connection, string schema)
        {
            return null;
        }

        public string[] GetProcedures(ConnectionData connection, string schema)
        {
            return null;
        }

        public Task<string[]> GetProceduresAsync(ConnectionData connection, string schema)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty array, so a caller iterating the result needs a null
        /// check.
        /// </summary>
        public ObjectResult[] Search(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            return null;
        }

        public Task SearchAsync(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            return null;
        }

        /// <summary>
        /// Does nothing and throws nothing, whatever result is passed.
        /// </summary>
        public void Replace(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {

        }

        public Task ReplaceAsync(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {
            return null;
        }

        /// <summary>
        /// Likewise a no-op; result is never inspected.
        /// </summary>
        public void Delete(ConnectionData connection, ObjectResult result)
        {

        }

        public Task DeleteAsync(ConnectionData connection, ObjectResult result)
        {
            return null;
        }
    }
}
