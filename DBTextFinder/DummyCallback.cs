/*
 * A search callback that ignores every result; SearchResult always returns false.
 */
using DBTFCommons.Data;
using DBTFCommons.Interfaces;

namespace DBTextFinder
{
    public class DummyCallback : IDBTFSearchCallback
    {
        public void SearchResultNC (ObjectResult result) 
        {
            
        }

        public bool SearchResult (ObjectResult result)
        {
            
            return false;
        }
    }
}
