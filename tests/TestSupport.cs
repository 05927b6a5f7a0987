/*
 * Gives the tests a search callback that collects results and can stop a search, plus helpers that
 * run SQL through a provider factory and pick a result by type and name. The assembly attribute
 * turns off parallel runs: tests in different classes reset and edit the same databases.
 */
using System.Collections.Generic;
using System.Data.Common;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBTextFinder.Tests
{
    /// <summary>Collects what a search hands to its callback; answers false after StopAfter hits.</summary>
    public class Collector : IDBTFSearchCallback
    {
        public List<ObjectResult> Results = new List<ObjectResult>();
        /// <summary>
        /// At int.MaxValue the callback never asks the search to stop.
        /// </summary>
        public int StopAfter = int.MaxValue;

        public bool SearchResult(ObjectResult result)
        {
            lock (Results)
                Results.Add(result);
            // Returns false once Count reaches StopAfter, e.g. with StopAfter 2 the second result
            // gives Count 2 and false.
            return Results.Count < StopAfter;
        }
    }

    public static class Db
    {
        /// <summary>Runs each statement on its own, or returns the first column of the first row of the last.</summary>
        public static object Run(string invariant, string connection, params string[] statements)
        {
            object last = null;
            using (DbConnection con = DbProviderFactories.GetFactory(invariant).CreateConnection())
            {
                con.ConnectionString = connection;
                con.Open();
                foreach (string sql in statements)
                    using (DbCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        // Only the last statement's value is kept; with no statements, or no rows,
                        // the result is null.
                        last = cmd.ExecuteScalar();
                    }
            }
            return last;
        }

        public static T Find<T>(IEnumerable<ObjectResult> results, string name) where T : ObjectResult
        {
            // Returns the first result of type T with exactly this name, or null if none matches.
            foreach (ObjectResult r in results)
                if (r is T && r.Name == name)
                    return (T)r;
            return null;
        }
    }
}
