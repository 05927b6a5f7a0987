/*
 * Callback contract the WCF service calls on the client, passing a TableResult or ProcResult as
 * ObjectResult and getting a bool back.
 */
using DBTFCommons.Data;
using System.ServiceModel;

namespace DBTFCommons.Interfaces
{
    public interface IDBTFSearchCallback
    {
        [ServiceKnownType(typeof(TableResult))]
        [ServiceKnownType(typeof(ProcResult))]
        [OperationContract(Name = "SearchResult", Action = "http://tempuri.org/IDBTFConnection/SearchResult",
            ReplyAction = "http://tempuri.org/IDBTFConnection/SearchResultResponse")]
        bool SearchResult(ObjectResult result);
    }
}
