/*
 * Defines the contract a DBTF driver offers, whether called in-process or served over WCF with a
 * sessionful duplex binding whose client implements IDBTFSearchCallback. Every operation comes as
 * a sync and Task-returning pair with the same parameters. Connection options can be fetched,
 * parsed from a string and validated, and the schema, search, replace and delete calls each take a
 * ConnectionData. Search yields ObjectResult values, the type Replace and Delete take back as
 * input.
 */
using DBTFCommons.Data;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DBTFCommons.Interfaces
{
    /// <summary>
    /// Application may use DBTF drivers as local library or client over
    ///     a WCF Service. Sice DBTF only depends on interface, additional
    ///     implementations can easily be plugged.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/IDBTFConnection", SessionMode = SessionMode.Required,
        CallbackContract = typeof(IDBTFSearchCallback))]
    public interface IDBTFConnection
    {
        /// <summary>
        /// Carries no OperationContract, so it is not part of the WCF contract; each implementation
        /// keeps it locally, typed as the interface named in CallbackContract.
        /// </summary>
        IDBTFSearchCallback Callback { get; set; }        

        /// <summary>
        /// Explicit Name, Action and ReplyAction fix the operation name and message URIs, which
        /// client and service must match exactly.
        /// </summary>
        [OperationContract(Name = "GetConnectionOptions", Action = "http://tempuri.org/IDBTFConnection/GetConnectionOptions",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetConnectionOptionsResponse")]
        ConnectionOptions GetConnectionOptions();

        /// <summary>
        /// Its Name and Action end in Async, so on the wire it is a separate operation from
        /// GetConnectionOptions.
        /// </summary>
        [OperationContract(Name = "GetConnectionOptionsAsync", Action = "http://tempuri.org/IDBTFConnection/GetConnectionOptionsAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetConnectionOptionsAsyncResponse")]
        System.Threading.Tasks.Task<ConnectionOptions> GetConnectionOptionsAsync();

        /// <summary>
        /// Turns a raw connection string into the same ConnectionOptions type the other option
        /// calls return.
        /// </summary>
        [OperationContract(Name = "ParseConnectionString", Action = "http://tempuri.org/IDBTFConnection/ParseConnectionString",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ParseConnectionStringResponse")]
        ConnectionOptions ParseConnectionString(string strconn);

        [OperationContract(Name = "ParseConnectionStringAsync", Action = "http://tempuri.org/IDBTFConnection/ParseConnectionStringAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ParseConnectionStringResponse")]
        Task<ConnectionOptions> ParseConnectionStringAsync(string strconn);

        /// <summary>
        /// Over WCF the argument travels one way only, so the outcome has to be read from the
        /// returned object.
        /// </summary>
        [OperationContract(Name = "ValidateConnectionOptions", Action = "http://tempuri.org/IDBTFConnection/ValidateConnectionOptions",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ValidateConnectionOptionsResponse")]
        ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest);

        [OperationContract(Name = "ValidateConnectionOptionsAsync", Action = "http://tempuri.org/IDBTFConnection/ValidateConnectionOptionsAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ValidateConnectionOptionsAsyncResponse")]
        Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest);

        /// <summary>
        /// Schema names come back as plain strings, the type the listing calls below take as
        /// schema.
        /// </summary>
        [OperationContract(Name = "GetSchemas", Action = "http://tempuri.org/IDBTFConnection/GetSchemas",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetSchemasResponse")]
        string[] GetSchemas(ConnectionData connection);

        [OperationContract(Name = "GetSchemasAsync", Action = "http://tempuri.org/IDBTFConnection/GetSchemasAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetSchemasAsyncResponse")]
        Task<string[]> GetSchemasAsync(ConnectionData connection);

        /// <summary>
        /// Tables, views and procedures are listed with the same (connection, schema) shape, each
        /// returning bare name strings.
        /// </summary>
        [OperationContract(Name = "GetTables", Action = "http://tempuri.org/IDBTFConnection/GetTables",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetTablesResponse")]
        string[] GetTables(ConnectionData connection, string schema);

        [OperationContract(Name = "GetTablesAsync", Action = "http://tempuri.org/IDBTFConnection/GetTablesAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetTablesAsyncResponse")]
        Task<string[]> GetTablesAsync(ConnectionData connection, string schema);

        [OperationContract(Name = "GetViews", Action = "http://tempuri.org/IDBTFConnection/GetViews",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetViewsResponse")]
        string[] GetViews(ConnectionData connection, string schema);

        [OperationContract(Name = "GetViewsAsync", Action = "http://tempuri.org/IDBTFConnection/GetViewsAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetViewsAsyncResponse")]
        Task<string[]> GetViewsAsync(ConnectionData connection, string schema);

        [OperationContract(Name = "GetProcedures", Action = "http://tempuri.org/IDBTFConnection/GetProcedures",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetProceduresResponse")]
        string[] GetProcedures(ConnectionData connection, string schema);

        [OperationContract(Name = "GetProceduresAsync", Action = "http://tempuri.org/IDBTFConnection/GetProceduresAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/GetProceduresAsyncResponse")]
        Task<string[]> GetProceduresAsync(ConnectionData connection, string schema);

        /// <summary>
        /// The sync form returns all matches in one array once the call completes.
        /// </summary>
        [OperationContract(Name = "Search", Action = "http://tempuri.org/IDBTFConnection/Search",
            ReplyAction = "http://tempuri.org/IDBTFConnection/SearchResponse")]
        ObjectResult[] Search(ConnectionData connection, string tables, string views, string procedures, 
            string searchexpr, bool ignorecase);

        /// <summary>
        /// Returns a plain Task with no ObjectResult array, so for this operation the SearchResult
        /// callback is the only path these contracts offer for matches to reach the caller.
        /// </summary>
        [OperationContract(Name = "SearchAsync", Action = "http://tempuri.org/IDBTFConnection/SearchAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/SearchAsyncResponse")]
        System.Threading.Tasks.Task SearchAsync(ConnectionData connection, string tables, string views, string procedures,
            string searchexpr, bool ignorecase);

        /// <summary>
        /// ServiceKnownType lets the serializer accept a TableResult or ProcResult where
        /// ObjectResult is declared; without it, sending either derived type over WCF fails.
        /// </summary>
        [ServiceKnownType(typeof(TableResult))]
        [ServiceKnownType(typeof(ProcResult))]
        [OperationContract(Name = "Replace", Action = "http://tempuri.org/IDBTFConnection/Replace",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ReplaceResponse")]
        void Replace(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase);

        /// <summary>
        /// The known types are repeated because ServiceKnownType on a method applies only to that
        /// operation.
        /// </summary>
        [ServiceKnownType(typeof(TableResult))]
        [ServiceKnownType(typeof(ProcResult))]
        [OperationContract(Name = "ReplaceAsync", Action = "http://tempuri.org/IDBTFConnection/ReplaceAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/ReplaceAsyncResponse")]
        Task ReplaceAsync(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase);

        /// <summary>
        /// Takes one ObjectResult per call, with the same two known types declared.
        /// </summary>
        [ServiceKnownType(typeof(TableResult))]
        [ServiceKnownType(typeof(ProcResult))]
        [OperationContract(Name = "Delete", Action = "http://tempuri.org/IDBTFConnection/Delete",
            ReplyAction = "http://tempuri.org/IDBTFConnection/DeleteResponse")]
        void Delete(ConnectionData connection, ObjectResult result);

        /// <summary>
        /// Async twin of Delete, repeating the known types for its own operation.
        /// </summary>
        [ServiceKnownType(typeof(TableResult))]
        [ServiceKnownType(typeof(ProcResult))]
        [OperationContract(Name = "DeleteAsync", Action = "http://tempuri.org/IDBTFConnection/DeleteAsync",
            ReplyAction = "http://tempuri.org/IDBTFConnection/DeleteAsyncResponse")]
        Task DeleteAsync(ConnectionData connection, ObjectResult result);

    }
}
