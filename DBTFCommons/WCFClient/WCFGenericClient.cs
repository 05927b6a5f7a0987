using System;
using DBTFCommons.Interfaces;
using DBTFCommons.Data;
using System.Threading.Tasks;
using System.ServiceModel;

namespace DBTFCommons.WCFClient
{
    /// <summary>
    /// Provider per la creazione di connessioni generiche WCF
    /// </summary>
    public static class ClientManager
    {
        /// <summary>
        /// Restituisce un connsesso non ancora aperto
        /// </summary>
        /// <param name="type"></param>
        /// <param name="callback"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        public static IDBTFConnection Create(Type type, IDBTFSearchCallback callback, string server)
        {
            // The WCF client needs its callback wrapped in an InstanceContext, and server is
            // passed as the endpoint configuration name, not as an address. The channel is not
            // opened here; call Open.
            if (type == typeof(WCFGenericClient))
            {
                InstanceContext site = new InstanceContext(callback);
                return new WCFGenericClient(site, server);
            }
            else
            {
                // Any other connector type must have a public parameterless constructor and
                // implement IDBTFConnection. If it does not, the call fails with a
                // NullReferenceException or an InvalidCastException. The callback is assigned
                // afterwards through the property.
                IDBTFConnection connection = (IDBTFConnection)type.GetConstructor(Type.EmptyTypes).Invoke(null);
                connection.Callback = callback;
                return connection;
            }
        }

        /// <summary>
        /// Apre la connessione WCF
        /// </summary>
        /// <param name="connector"></param>
        public static void Open(IDBTFConnection connector)
        {
            // Only WCF clients need to be opened. Other connectors are left as they are, and so is
            // a null connector.
            WCFGenericClient connection = connector as WCFGenericClient;
            if (connection!= null)
                connection.Open();
        }

        /// <summary>
        /// Chiude la connessione WCF
        /// </summary>
        /// <param name="connector"></param>
        public static void Close(IDBTFConnection connector)
        {
            // Only WCF clients are closed. For other connectors, or null, nothing happens.
            WCFGenericClient connection = connector as WCFGenericClient;
            if (connection!= null)
            {
                // Mono's net.tcp client waits out the close timeout for the end of the session,
                // then throws, so the binding's closeTimeout is used and the channel is then
                // dropped; so is a faulted one, which cannot close.
                try { ((ICommunicationObject)connection).Close(connection.Endpoint.Binding.CloseTimeout); }
                catch (Exception e) when (e is TimeoutException || e is CommunicationException) { connection.Abort(); }
            }
        }

    }

    /// <summary>
    /// Provider generico per la gestione di ricerche e modifiche nel database
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class WCFGenericClient : DuplexClientBase<IDBTFConnection>, IDBTFConnection
    {
        /// <summary>
        /// Callback is kept here for the IDBTFConnection contract. Duplex callbacks from the
        /// service go to the InstanceContext given to the constructor, not to this field.
        /// </summary>
        private IDBTFSearchCallback _Callback;

        #region Utilities

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="callbackInstance"></param>
        public WCFGenericClient(InstanceContext callbackInstance) :
            base(callbackInstance)
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="endpointConfigurationName"></param>
        public WCFGenericClient(InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="endpointConfigurationName"></param>
        /// <param name="remoteAddress"></param>
        public WCFGenericClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="endpointConfigurationName"></param>
        /// <param name="remoteAddress"></param>
        public WCFGenericClient(InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="binding"></param>
        /// <param name="remoteAddress"></param>
        public WCFGenericClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Descrizione del provider
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Generic WCF connector";
        }

        #endregion

        /// <summary>
        /// Callback
        /// </summary>
        public IDBTFSearchCallback Callback
        {
            get { return _Callback; }
            set { _Callback = value; }
        }

        /// <summary>
        /// Restituisce le opzioni di connessione
        /// </summary>
        /// <returns></returns>
        public ConnectionOptions GetConnectionOptions()
        {
            try
            {
                // Any failure, such as an unreachable service or a faulted channel, is replaced by
                // default options that show both the database field and Windows authentication,
                // with every string empty. The caller gets no error for this case.
                return Channel.GetConnectionOptions();
            }
            catch
            {
                return new ConnectionOptions
                {
                    SwowInitialCatalog = true,
                    ShowWindowsAuthentication = true,
                    DataSource = "",
                    Password = "",
                    UserName = "",
                    Error = "",
                    StringConnection = "",
                    InitialCatalog = "",
                    WindowsAuthentication = false,
                    Description = "Generic WCF connector"
                };
            }
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <returns></returns>
        public Task<ConnectionOptions> GetConnectionOptionsAsync()
        {
            try
            {
                // Only exceptions raised while starting the call are caught here. A task that
                // faults later is returned as it is, so the caller still sees that fault. The
                // fallback task runs the synchronous version on the thread pool.
                return Channel.GetConnectionOptionsAsync();
            }
            catch
            {
                return Task<ConnectionOptions>.Factory.StartNew(() =>
                    {
                        return GetConnectionOptions();
                    });
            }
        }
        
        /// <summary>
        /// Restituisce le opzioni di connessione a patitre da una stringa di connessione
        /// </summary>
        /// <param name="strconn"></param>
        /// <returns></returns>
        public ConnectionOptions ParseConnectionString(string strconn)
        {
            return Channel.ParseConnectionString(strconn);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="strconn"></param>
        /// <returns></returns>
        public Task<ConnectionOptions> ParseConnectionStringAsync(string strconn)
        {
            return Channel.ParseConnectionStringAsync(strconn);
        }

        /// <summary>
        /// Convalida le opzioni e stabilisce se ? possibile una connessione valida
        /// </summary>
        /// <param name="conntest"></param>
        /// <returns></returns>
        public ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest)
        {
            // ProviderName is overwritten with this client's type name, so the value sent back by
            // the service is discarded. If the service returns null, this throws a
            // NullReferenceException.
            ConnectionOptions retval = Channel.ValidateConnectionOptions(conntest);
            retval.ProviderName = GetType().ToString();
            return retval;
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="conntest"></param>
        /// <returns></returns>
        public async Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest)
        {
            // The reply is awaited, so the caller is not blocked, and a fault in the service
            // reaches it as itself.
            ConnectionOptions retval = await Channel.ValidateConnectionOptionsAsync(conntest);
            retval.ProviderName = GetType().ToString();
            return retval;
        }

        /// <summary>
        /// Restituisce l'elenco completo degli schemi
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public string[] GetSchemas(ConnectionData connection)
        {
            return Channel.GetSchemas(connection);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public Task<string[]> GetSchemasAsync(ConnectionData connection)
        {
            return Channel.GetSchemasAsync(connection);
        }

        /// <summary>
        /// Restituisce l'elenco completo delle tabelle per lo schema specificato
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public string[] GetTables(ConnectionData connection, string schema)
        {
            return Channel.GetTables(connection, schema);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public Task<string[]> GetTablesAsync(ConnectionData connection, string schema)
        {
            return Channel.GetTablesAsync(connection, schema);
        }

        /// <summary>
        /// Restituisce l'elenco completo delle viste per lo schema specificato
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public string[] GetViews(ConnectionData connection, string schema)
        {
            return Channel.GetViews(connection, schema);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public Task<string[]> GetViewsAsync(ConnectionData connection, string schema)
        {
            return Channel.GetViewsAsync(connection, schema);
        }

        /// <summary>
        /// Restituisce l'elenco completo delle procedure per lo schema specificato
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public string[] GetProcedures(ConnectionData connection, string schema)
        {
            return Channel.GetProcedures(connection, schema);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public Task<string[]> GetProceduresAsync(ConnectionData connection, string schema)
        {
            return Channel.GetProceduresAsync(connection, schema);
        }

        /// <summary>
        /// Restituisce l'elenco di tutti gli oggetti trovati in conformit? con i criteri di ricerca forniti
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tables"></param>
        /// <param name="views"></param>
        /// <param name="procedures"></param>
        /// <param name="searchexpr"></param>
        /// <param name="ignorecase"></param>
        /// <returns></returns>
        public ObjectResult[] Search(ConnectionData connection,
            string tables, string views, string procedures,
            string searchexpr, bool ignorecase)
        {
            // tables, views and procedures are passed to the service as plain strings, and this
            // client does not interpret them.
            return Channel.Search(connection, tables, views, procedures, searchexpr, ignorecase);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tables"></param>
        /// <param name="views"></param>
        /// <param name="procedures"></param>
        /// <param name="searchexpr"></param>
        /// <param name="ignorecase"></param>
        /// <returns></returns>
        public Task SearchAsync(ConnectionData connection,
            string tables, string views, string procedures,
            string searchexpr, bool ignorecase)
        {
            // The returned task carries no result. How matches reach the caller is not shown here,
            // and with a duplex contract they may arrive through the callback.
            return Channel.SearchAsync(connection, tables, views, procedures, searchexpr, ignorecase);
        }

        /// <summary>
        /// Effettua una sostituzione all'interno dell'oggetto in base ai parametri forniti
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="result"></param>
        /// <param name="searchexpr"></param>
        /// <param name="ignorecase"></param>
        public void Replace(ConnectionData connection,
            ObjectResult result,
            string searchexpr, bool ignorecase)
        {
            // This change is applied on the server, to the object described by result.
            Channel.Replace(connection, result, searchexpr, ignorecase);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="result"></param>
        /// <param name="searchexpr"></param>
        /// <param name="ignorecase"></param>
        /// <returns></returns>
        public Task ReplaceAsync(ConnectionData connection,
            ObjectResult result,
            string searchexpr, bool ignorecase)
        {
            return Channel.ReplaceAsync(connection, result, searchexpr, ignorecase);
        }

        /// <summary>
        /// Elimina l'oggetto specificato
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="result"></param>
        public void Delete(ConnectionData connection, ObjectResult result)
        {
            // Deletes the database object described by result. There is no confirmation step on
            // the client side.
            Channel.Delete(connection, result);
        }

        /// <summary>
        /// Asincrona
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public Task DeleteAsync(ConnectionData connection, ObjectResult result)
        {
            return Channel.DeleteAsync(connection, result);
        }
    }
}
