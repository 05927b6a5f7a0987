/*
 * Implements IDBTFConnection for Oracle through the ADO.NET provider factory registered as
 * "Oracle.DataAccess.Client". It builds and checks connection strings, lists a schema's tables,
 * views and stored code, searches text columns, stored source and view text with a regular
 * expression, and applies replacements or drops to what a search found. Each public method that
 * touches the database opens a connection of its own from the given string and closes it before
 * returning. Search and SearchAsync clear and refill the shared _Results list. The results they
 * yield carry the key values, column names and match offsets that Replace and Delete later use to
 * build their statements, so a result should come back to those methods as the search left it. The
 * async search reports each hit to Callback, which can stop it, and sends null at the end; the
 * other async methods run their sync counterparts on a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Data;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;

namespace DBTFOracleConnector
{
    /// <summary>
    /// Keeps the callback and the latest search's results between calls, so one instance holds the
    /// results of one search at a time.
    /// </summary>
    public class DBTFOracleConnector : IDBTFConnection
    {
        /// <summary>
        /// Receives hits from the async search; while it is null the async search reports nothing
        /// and sends no end signal.
        /// </summary>
        private IDBTFSearchCallback _Callback;
        /// <summary>
        /// Filled by the private search helpers in the order objects are found, and cleared at the
        /// start of every Search and SearchAsync on this instance.
        /// </summary>
        private List<ObjectResult> _Results = new List<ObjectResult>();
        public DBTFOracleConnector()
        {
        }

        /// <summary>
        /// Read by the async search helpers before each report and by SearchAsync for its final
        /// null; the sync Search never reads it.
        /// </summary>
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
        /// Returns the same resource text that GetConnectionOptions puts in Description.
        /// </summary>
        public override string ToString()
        {
            return Properties.Resources.DESCRIPTION;
        }

        /// <summary>
        /// Starts from blank defaults: every text value is empty, WindowsAuthentication is off, and
        /// SwowInitialCatalog and ShowWindowsAuthentication are both false. ParseConnectionString
        /// starts from a fresh copy made here.
        /// </summary>
        public ConnectionOptions GetConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.SwowInitialCatalog = false;
            options.ShowWindowsAuthentication = false;
            options.DataSource = "";
            options.Password = "";
            options.UserName = "";
            options.Error = "";
            options.StringConnection = "";
            options.InitialCatalog = "";
            options.WindowsAuthentication = false;
            options.Description = Properties.Resources.DESCRIPTION;
            return options;
        }

        /// <summary>
        /// Runs GetConnectionOptions on a thread-pool task and awaits it; the other async wrappers
        /// below follow the same pattern.
        /// </summary>
        public async Task<ConnectionOptions> GetConnectionOptionsAsync()
        {
            return await Task<ConnectionOptions>.Factory.StartNew(()=> {
                return GetConnectionOptions();
            });
        }

        /// <summary>
        /// Splits the string on ';' and each part on '='. The key is lower-cased, so "Data Source"
        /// and "DATA SOURCE" both match, but spaces around a key are not trimmed. Only password,
        /// data source and user id are taken, and other keys are ignored. StringConnection is then
        /// rebuilt from those three alone, so "User Id=app;Data
        /// Source=ORCL;Pooling=true;Password=pw" gives "data source=ORCL;password=pw;User Id=app".
        /// </summary>
        public ConnectionOptions ParseConnectionString(string strconn)
        {
            ConnectionOptions options = GetConnectionOptions();

            // A trailing ';' leaves an empty part, which matches no case and is skipped.
            string[] keys = strconn.Split(new char[] { ';' });
            foreach (string k in keys)
            {
                string[] val = k.Split(new char[] { '=' });
                switch(val[0].ToLower())
                {
                    case "password":
                        // Only the text between the first and second '=' is kept, so
                        // "Password=a=b" yields "a".
                        options.Password = val[1];
                        break;

                    case "data source":
                        options.DataSource = val[1];
                        break;

                    case "user id":
                        options.UserName = val[1];
                        break;
                }
            }
            // An empty input leaves all three values blank and gives "data source=;password=;User
            // Id=".
            options.StringConnection = String.Format("data source={0};password={1};User Id={2}", options.DataSource, options.Password, options.UserName);
            return options;
        }

        public async Task<ConnectionOptions> ParseConnectionStringAsync(string strconn)
        {
            return await Task<ConnectionOptions>.Factory.StartNew(() => {
                return ParseConnectionString(strconn);
            });
        }

        /// <summary>
        /// Opens and closes a test connection built from DataSource, Password and UserName; no
        /// other option goes into the string. On success it sets ProviderName and stores the built
        /// string. On any failure, including a missing provider factory, it puts the exception
        /// message in Error and leaves ProviderName and StringConnection as they were. The same
        /// object is returned, not a new one.
        /// </summary>
        public ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest)
        {
            string providername = "Oracle.DataAccess.Client";
            string strconn = String.Format("data source={0};password={1};User Id={2}", conntest.DataSource, conntest.Password, conntest.UserName);
            try
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
                // The using block disposes the connection even when Open or the state check
                // throws.
                using (DbConnection con = factory.CreateConnection())
                {
                    con.ConnectionString = strconn;
                    con.Open();
                    // Open throws when it fails, so this check only catches a connection left
                    // closed without an exception, turning it into the resource error text.
                    if ((con.State & ConnectionState.Open) != ConnectionState.Open)
                    {
                        throw new Exception(Properties.Resources.ERR_OPENCON);
                    }
                    con.Close();
                }

                // ProviderName records this connector's type name, namespace and class, not the
                // ADO.NET provider name used for the factory.
                conntest.ProviderName = this.GetType().ToString();
                conntest.StringConnection = strconn;
            }
            catch (Exception e)
            {
                conntest.Error = e.Message;
            }

            // The caller tells success from failure by Error, since the method itself never
            // throws.
            return conntest;
        }

        public async Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest)
        {
            return await Task<ConnectionOptions>.Factory.StartNew(() => {
                return ValidateConnectionOptions(conntest);
            });
        }

        /// <summary>
        /// Returns one schema, the user name in upper case, because Oracle stores unquoted names in
        /// upper case; no query is run. An empty user id gives a single empty string.
        /// </summary>
        public string[] GetSchemas(ConnectionData connection)
        {
            ConnectionOptions options = ParseConnectionString(connection.StringConnection);
            return new string[] { options.UserName.ToUpper() };
        }

        public async Task<string[]> GetSchemasAsync(ConnectionData connection)
        {
            return await Task<string[]>.Factory.StartNew(() => {
                return GetSchemas(connection);
            });
        }

        /// <summary>
        /// Lists each table in the schema with at least one column whose type contains CHAR or is
        /// CLOB, since only such columns are searched later. Any database error is swallowed, and
        /// whatever names were read up to that point are returned, possibly none. The owner is
        /// compared exactly, so the schema must be in the case the dictionary stores, as GetSchemas
        /// returns it.
        /// </summary>
        public string[] GetTables(ConnectionData connection, string schema)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try
                {
                    con.Open();
                    // DISTINCT collapses the one row per matching column into one row per table;
                    // order by 1 sorts by table name.
                    string query = "select distinct table_name from ALL_TAB_COLUMNS WHERE owner = :Schema and (data_type like '%CHAR%' or data_type = 'CLOB') order by 1";
                    using (DbCommand comm = con.CreateCommand())
                    {
                        comm.CommandText = query;
                        DbParameter prm = comm.CreateParameter();
                        prm.DbType = DbType.String;
                        prm.Value = schema;
                        prm.ParameterName = "Schema";
                        comm.Parameters.Add(prm);

                        // SequentialAccess fits here because each row's single column is read
                        // once, in order.
                        DbDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess);
                        while (reader.Read())
                        {
                            result.Add(reader["table_name"].ToString());
                        }
                        reader.Close();
                    }
                }
                catch { }
                finally
                {
                    // Closes only a connection that actually opened; a failed Open leaves it
                    // closed already.
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
                // Reached after the empty catch as well, so an error yields the partial or empty
                // list instead of an exception.
                return result.ToArray();
            }
        }

        public async Task<string[]> GetTablesAsync(ConnectionData connection, string schema)
        {
            return await Task<string[]>.Factory.StartNew(() => {
                return GetTables(connection, schema);
            });
        }

        /// <summary>
        /// Same pattern as GetTables over all_views: every view owned by the schema, sorted by
        /// name, with errors swallowed.
        /// </summary>
        public string[] GetViews(ConnectionData connection, string schema)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try
                {
                    con.Open();

                    using (DbCommand comm = con.CreateCommand())
                    {
                        comm.CommandText = "select distinct view_name from all_views WHERE owner = :Schema order by 1";
                        DbParameter prm = comm.CreateParameter();
                        prm.DbType = DbType.String;
                        prm.Value = schema;
                        prm.ParameterName = "Schema";
                        comm.Parameters.Add(prm);

                        DbDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess);
                        while (reader.Read())
                        {
                            result.Add(reader["view_name"].ToString());
                        }
                        reader.Close();
                    }
                }
                catch { }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
                return result.ToArray();
            }
        }

        public async Task<string[]> GetViewsAsync(ConnectionData connection, string schema)
        {
            return await Task<string[]>.Factory.StartNew(() => {
                return GetViews(connection, schema);
            });
        }

        /// <summary>
        /// Same pattern over ALL_PROCEDURES, leaving out rows whose object type is TYPE. DISTINCT
        /// keeps one name per object even when the view lists several subprograms of one package.
        /// </summary>
        public string[] GetProcedures(ConnectionData connection, string schema)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try
                {
                    con.Open();
                    string query = "select distinct object_name from ALL_PROCEDURES WHERE owner = :Schema and object_type <> 'TYPE' order by 1";
                    using (DbCommand comm = con.CreateCommand())
                    {
                        comm.CommandText = query;
                        DbParameter prm = comm.CreateParameter();
                        prm.DbType = DbType.String;
                        prm.Value = schema;
                        prm.ParameterName = "Schema";
                        comm.Parameters.Add(prm);

                        DbDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess);
                        while (reader.Read())
                        {
                            result.Add(reader["object_name"].ToString());
                        }
                        reader.Close();
                    }
                }
                catch { }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
                return result.ToArray();
            }
        }

        public async Task<string[]> GetProceduresAsync(ConnectionData connection, string schema)
        {
            return await Task<string[]>.Factory.StartNew(() => {
                return GetProcedures(connection, schema);
            });
        }

        /// <summary>
        /// tables is a comma list of "schema.table" names. For each one it reads the column layout
        /// and skips the table unless it has both a searchable text column and a primary key. It
        /// then reads every row and adds a TableResult for each row in which at least one text
        /// column matches. A part without a '.' throws when tbl[1] is read.
        /// </summary>
        private void SearchTables(DbConnection con, string tables, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tablelist = tables.Split(new char[] { ',' });
            // query2 returns one row per role of a column: 0 for each CHAR-like or CLOB column, 2
            // for every column, and 1 for each primary-key column, ordered by column_id or key
            // position. A column can therefore come back two or three times; a VARCHAR2 key column
            // ID gives rows 0, 2 and 1.
            string query2 = "select 0 as \"keys\", column_name, column_id from ALL_TAB_COLUMNS where owner = :Schema and table_name = :Tbl and (data_type like '%CHAR%' or data_type = 'CLOB') union all select 2 , column_name, column_id from ALL_TAB_COLUMNS where owner = :Schema and table_name = :Tbl union all select 1, k.column_name, k.position from ALL_CONS_COLUMNS k join ALL_CONSTRAINTS c on k.constraint_name = c.constraint_name and c.owner=:Schema where k.owner = :Schema and k.table_name = :Tbl and c.constraint_type = 'P' order by 3";

            // One command and its two parameters serve every table in the list; only their values
            // change per loop.
            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = query2;
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Tbl";
                comm.Parameters.Add(prmt);

                foreach (string t in tablelist)
                {
                    string[] tbl = t.Split(new char[] { '.' });
                    prm.Value = tbl[0];
                    prmt.Value = tbl[1];

                    // fields holds the text columns to test, keyfields the primary key later used
                    // in the WHERE of update and delete, and sysfields every column. These lists
                    // and their FieldData objects are built once per table and reused for every
                    // row of it.
                    List<FieldData> fields = new List<FieldData>();
                    List<FieldData> keyfields = new List<FieldData>();
                    List<FieldData> sysfields = new List<FieldData>();
                    List<string> columns = new List<string>();

                    // query collects each column name once, so the SELECT reads every column any
                    // of the three lists will ask for.
                    string query = "select ";
                    string coma = "";

                    // This reader is closed before the second command runs, so one open connection
                    // serves both.
                    DbDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        string col = reader["column_name"].ToString();
                        // The same name can come back up to three times from query2; columns keeps
                        // the SELECT list free of repeats.
                        if (!columns.Contains(col))
                        {
                            columns.Add(col);
                            query += coma + col;
                            coma = ",";
                        }
                        FieldData newfield = new FieldData() { Name = col };
                        int k = Convert.ToInt32(reader["keys"]);
                        // A key column goes to keyfields and is taken out of fields if its text
                        // row came first. A text row for a column already in keyfields is skipped.
                        // Either row order thus leaves key columns out of fields. Contains and
                        // IndexOf use whatever equality FieldData defines.
                        if (k == 1)
                        {
                            keyfields.Add(newfield);
                            int idx = fields.IndexOf(newfield);
                            if (idx >= 0)
                            {
                                fields.RemoveAt(idx);
                            }
                        }
                        else if (k == 0)
                        {
                            if (!keyfields.Contains(newfield))
                            {
                                fields.Add(newfield);
                            }
                        }
                        else
                        {
                            // Type 2 rows cover every column, so sysfields ends up listing the
                            // whole row, key and text columns included.
                            sysfields.Add(newfield);
                        }
                    }
                    reader.Close();
                    // With no text column there is nothing to search, and without a primary key
                    // ReplaceInTable and DeleteTable could not address a single row, so such
                    // tables yield no results.
                    if ((fields.Count > 0) && (keyfields.Count > 0))
                    {
                        // Schema and table come from the caller's list and are placed in the
                        // SELECT as given. For ID, NAME and NOTE in S.T the text becomes "select
                        // ID,NAME,NOTE from S.T".
                        query += " from " + tbl[0] + "." + tbl[1];
                        using (DbCommand comm2 = con.CreateCommand())
                        {
                            comm2.CommandText = query;
                            reader = comm2.ExecuteReader();

                            while (reader.Read())
                            {
                                bool match = false;

                                // Selected is cleared on every row and set again only for columns
                                // that match there; Value is written only on a match.
                                foreach (FieldData f in fields)
                                {
                                    f.Selected = false;
                                    // A database null gives an empty string through ToString, so
                                    // it matches only a pattern that can match empty text.
                                    string v = reader[f.Name].ToString();
                                    if (rexpr.IsMatch(v))
                                    {
                                        f.Selected = true;
                                        f.Value = v;
                                        match = true;
                                    }
                                }
                                // Key and full-row values are read for every row, matched or not,
                                // so a result always carries the current row's key.
                                foreach (FieldData f in keyfields)
                                {
                                    f.Value = reader[f.Name].ToString();
                                }
                                foreach (FieldData f in sysfields)
                                {
                                    f.Value = reader[f.Name].ToString();
                                }

                                if (match)
                                {
                                    // The result is built from the three lists as they stand after
                                    // this row.
                                    TableResult newtable = new TableResult(fields, keyfields, sysfields);
                                    newtable.Name = tbl[1];
                                    newtable.Schema = tbl[0];
                                    _Results.Add(newtable);
                                }
                            }
                            reader.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// procs is a comma list of "schema.name". For each name it reads the object's source lines
        /// in line order and joins them with CRLF after a "CREATE OR REPLACE " prefix. It keeps the
        /// object as a result when the pattern matches anywhere in that text.
        /// </summary>
        private void SearchProcs(DbConnection con, string procs, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] proclist = procs.Split(new char[] { ',' });
            // Only PACKAGE BODY, PROCEDURE, FUNCTION and TRIGGER source is read, so a package
            // specification is not part of the searched text.
            string query2 = "select text,type,line from all_source where owner = :Schema and name = :Proc and type in ('PACKAGE BODY','PROCEDURE','FUNCTION','TRIGGER') order by line";

            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = query2;
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Proc";
                comm.Parameters.Add(prmt);

                foreach (string t in proclist)
                {
                    string[] p = t.Split(new char[] { '.' });
                    prm.Value = p[0];
                    prmt.Value = p[1];

                    DbDataReader reader = comm.ExecuteReader();

                    // The prefix makes the text a complete DDL statement that ReplaceInProc can
                    // run as it stands. Match offsets count from the start of this text, prefix
                    // included, so a match in the first source line starts at index 18 or later,
                    // the prefix length.
                    string code = "CREATE OR REPLACE ";
                    string pfx = "";
                    while (reader.Read())
                    {
                        // pfx puts CRLF between lines but not before the first one.
                        code += pfx + reader["TEXT"].ToString();
                        pfx = "\r\n";
                    }
                    // Every kind of code read here is tagged StoredProcedure, so Replace and
                    // Delete send it to ReplaceInProc and DeleteProcedure.
                    ProcResult newproc = new ProcResult()
                    {
                        Name = p[1],
                        Schema = p[0],
                        ProcedureCode = code,
                        Selected = false,
                        CodeType = CodeType.StoredProcedure
                    };

                    // Each match records its start and length within ProcedureCode. Selected
                    // starts false, so nothing is replaced until the caller marks matches.
                    foreach (Match m in rexpr.Matches(newproc.ProcedureCode))
                    {
                        ProcMatch match = new ProcMatch()
                        {
                            Index = m.Index,
                            Length = m.Value.Length,
                            Selected = false
                        };
                        newproc.AddMatch(match);
                    }
                    // An object with no source rows still has the prefix text, and it is kept only
                    // if the pattern matches that.
                    if (newproc.MatchCount > 0)
                    {
                        _Results.Add(newproc);
                    }
                    // The reader is closed before the next name, since the command is executed
                    // again with new parameter values.
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// views is a comma list of "schema.view". For each view it reads text_vc, wraps it in a
        /// CREATE OR REPLACE VIEW statement and keeps it as a View result when the pattern matches.
        /// </summary>
        private void SearchViews(DbConnection con, string views, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] viewlist = views.Split(new char[] { ',' });

            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = "select view_name, text_vc from all_views v where v.owner = :Schema and v.view_name = :Vw order by 1";
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Vw";
                comm.Parameters.Add(prmt);

                foreach (string t in viewlist)
                {
                    string[] p = t.Split(new char[] { '.' });
                    prm.Value = p[0];
                    prmt.Value = p[1];

                    // A schema and view name identify at most one row, so SingleRow suffices; a
                    // missing view gives no row and no result.
                    DbDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow);

                    if (reader.Read())
                    {
                        // t is used exactly as written in the list, so "S.V" gives the header
                        // "CREATE OR REPLACE VIEW S.V AS" followed by CRLF.
                        string textcode = "CREATE OR REPLACE VIEW " + t + " AS\r\n";

                        ProcResult newproc = new ProcResult()
                        {
                            Name = p[1],
                            Schema = p[0],
                            ProcedureCode = textcode + reader.GetString(1).Replace("\n\n", "\r\n"),
                            Selected = false,
                            CodeType = CodeType.View
                        };

                        foreach (Match m in rexpr.Matches(newproc.ProcedureCode))
                        {
                            ProcMatch match = new ProcMatch()
                            {
                                Index = m.Index,
                                Length = m.Value.Length,
                                Selected = false
                            };
                            newproc.AddMatch(match);
                        }
                        if (newproc.MatchCount > 0)
                        {
                            _Results.Add(newproc);
                        }
                    }
                    // Closed on both branches, so the command can run again for the next view.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as SearchTables with async reads. After each result is added, it
        /// is passed to Callback, and a false reply returns false at once, leaving the rest of the
        /// table and any remaining tables unread. Returns true once all tables were read.
        /// </summary>
        private async Task<bool> SearchTablesAsync(DbConnection con, string tables, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tablelist = tables.Split(new char[] { ',' });
            string query2 = "select 0 as \"keys\", column_name, column_id from ALL_TAB_COLUMNS where owner = :Schema and table_name = :Tbl and (data_type like '%CHAR%' or data_type = 'CLOB') union all select 2, column_name, column_id from ALL_TAB_COLUMNS where owner = :Schema and table_name = :Tbl union all select 1, k.column_name, k.position from ALL_CONS_COLUMNS k join ALL_CONSTRAINTS c on k.constraint_name = c.constraint_name and c.owner=:Schema where k.owner = :Schema and k.table_name = :Tbl and c.constraint_type = 'P' order by 3";

            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = query2;
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Tbl";
                comm.Parameters.Add(prmt);

                foreach (string t in tablelist)
                {
                    string[] tbl = t.Split(new char[] { '.' });
                    prm.Value = tbl[0];
                    prmt.Value = tbl[1];

                    List<FieldData> fields = new List<FieldData>();
                    List<FieldData> keyfields = new List<FieldData>();
                    List<FieldData> sysfields = new List<FieldData>();
                    List<string> columns = new List<string>();

                    string query = "select ";
                    string coma = "";

                    // Async execution and reads let the caller's thread go on while the dictionary
                    // and table rows are fetched.
                    DbDataReader reader = await comm.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        string col = reader["column_name"].ToString();
                        if (!columns.Contains(col))
                        {
                            columns.Add(col);
                            query += coma + col;
                            coma = ",";
                        }
                        FieldData newfield = new FieldData() { Name = col };
                        int k = Convert.ToInt32(reader["keys"]);
                        if (k == 1)
                        {
                            keyfields.Add(newfield);
                            int idx = fields.IndexOf(newfield);
                            if (idx >= 0)
                            {
                                fields.RemoveAt(idx);
                            }
                        }
                        else if (k == 0)
                        {
                            if (!keyfields.Contains(newfield))
                            {
                                fields.Add(newfield);
                            }
                        }
                        else
                        {
                            sysfields.Add(newfield);
                        }
                    }
                    reader.Close();
                    if ((fields.Count > 0) && (keyfields.Count > 0))
                    {
                        query += " from " + tbl[0] + "." + tbl[1];
                        using (DbCommand comm2 = con.CreateCommand())
                        {
                            comm2.CommandText = query;
                            reader = await comm2.ExecuteReaderAsync();

                            while (await reader.ReadAsync())
                            {
                                bool match = false;

                                foreach (FieldData f in fields)
                                {
                                    f.Selected = false;
                                    string v = reader[f.Name].ToString();
                                    if (rexpr.IsMatch(v))
                                    {
                                        f.Selected = true;
                                        f.Value = v;
                                        match = true;
                                    }
                                }
                                foreach (FieldData f in keyfields)
                                {
                                    f.Value = reader[f.Name].ToString();
                                }
                                foreach (FieldData f in sysfields)
                                {
                                    f.Value = reader[f.Name].ToString();
                                }

                                if (match)
                                {
                                    TableResult newtable = new TableResult(fields, keyfields, sysfields);
                                    newtable.Name = tbl[1];
                                    newtable.Schema = tbl[0];
                                    _Results.Add(newtable);

                                    // With no callback nothing is reported and the search runs to
                                    // the end.
                                    if (this.Callback != null)
                                    {
                                        if (this.Callback.SearchResult(newtable) == false)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            reader.Close();
                        }
                    }
                }
            }
            // Reaching here means no callback asked to stop, so SearchAsync goes on with the next
            // kind of object.
            return true;
        }
        /// <summary>
        /// Follows the same steps as SearchProcs with async reads. Each kept object is passed to
        /// Callback, and a false reply returns false before the remaining names are read.
        /// </summary>
        private async Task<bool> SearchProcsAsync(DbConnection con, string procs, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] proclist = procs.Split(new char[] { ',' });
            string query2 = "select text,type,line from all_source where owner = :Schema and name = :Proc and type in ('PACKAGE BODY','PROCEDURE','FUNCTION','TRIGGER') order by line";

            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = query2;
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Proc";
                comm.Parameters.Add(prmt);

                foreach (string t in proclist)
                {
                    string[] p = t.Split(new char[] { '.' });
                    prm.Value = p[0];
                    prmt.Value = p[1];

                    // Same prefix and joining as in SearchProcs, so the offsets recorded here
                    // match what ReplaceInProc edits.
                    string code = "CREATE OR REPLACE ";
                    string pfx = "";

                    DbDataReader reader = await comm.ExecuteReaderAsync();

                    while (await reader.ReadAsync())
                    {
                        code += pfx + reader["TEXT"].ToString();
                        pfx = "\r\n";
                    }
                    ProcResult newproc = new ProcResult()
                    {
                        Name = p[1],
                        Schema = p[0],
                        ProcedureCode = code,
                        Selected = false,
                        CodeType = CodeType.StoredProcedure
                    };

                    foreach (Match m in rexpr.Matches(newproc.ProcedureCode))
                    {
                        ProcMatch match = new ProcMatch()
                        {
                            Index = m.Index,
                            Length = m.Value.Length,
                            Selected = false
                        };
                        newproc.AddMatch(match);
                    }
                    if (newproc.MatchCount > 0)
                    {
                        _Results.Add(newproc);

                        if (this.Callback != null)
                        {
                            if (this.Callback.SearchResult(newproc) == false)
                            {
                                return false;
                            }
                        }
                    }
                    reader.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// Follows the same steps as SearchViews with async reads. Each kept view is passed to
        /// Callback, and a false reply ends the loop with false.
        /// </summary>
        private async Task<bool> SearchViewsAsync(DbConnection con, string views, string searchexpr, bool ignorecase)
        {
            Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] viewlist = views.Split(new char[] { ',' });

            using (DbCommand comm = con.CreateCommand())
            {
                comm.CommandText = "select view_name, text_vc from all_views v where v.owner = :Schema and v.view_name = :Vw order by 1";
                DbParameter prm = comm.CreateParameter();
                prm.DbType = DbType.String;
                prm.ParameterName = "Schema";
                comm.Parameters.Add(prm);

                DbParameter prmt = comm.CreateParameter();
                prmt.DbType = DbType.String;
                prmt.ParameterName = "Vw";
                comm.Parameters.Add(prmt);

                foreach (string t in viewlist)
                {
                    string[] p = t.Split(new char[] { '.' });
                    prm.Value = p[0];
                    prmt.Value = p[1];

                    DbDataReader reader = await comm.ExecuteReaderAsync(CommandBehavior.SingleRow);

                    if (await reader.ReadAsync())
                    {
                        string textcode, code;
                        textcode = "CREATE OR REPLACE VIEW " + t + " AS\r\n";

                        // Same CRLF conversion as in SearchViews, applied before the header is
                        // joined on.
                        code = reader.GetString(1).Replace("\n\n", "\r\n");

                        ProcResult newproc = new ProcResult()
                        {
                            Name = p[1],
                            Schema = p[0],
                            ProcedureCode = textcode + code,
                            Selected = false,
                            CodeType = CodeType.View
                        };

                        foreach (Match m in rexpr.Matches(newproc.ProcedureCode))
                        {
                            ProcMatch match = new ProcMatch()
                            {
                                Index = m.Index,
                                Length = m.Value.Length,
                                Selected = false
                            };
                            newproc.AddMatch(match);
                        }
                        if (newproc.MatchCount > 0)
                        {
                            _Results.Add(newproc);

                            if (this.Callback != null)
                            {
                                if (this.Callback.SearchResult(newproc) == false)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    reader.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// Runs the chosen searches on one shared connection and returns an array copied from
        /// _Results. Each step needs its scope flag and a non-empty list: tables under Tables, then
        /// procedures and views under Procedures. Unlike SearchAsync it never calls Callback, so
        /// the returned array is the only output.
        /// </summary>
        public ObjectResult[] Search(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            // Results of any earlier search are dropped first.
            _Results.Clear();

            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    con.Open();
                    // A flag set with an empty list skips the step, as does a list whose flag is
                    // clear.
                    if (((connection.Scope & SearchScope.Tables) == SearchScope.Tables) && !String.IsNullOrEmpty(tables))
                    {
                        SearchTables(con, tables, searchexpr, ignorecase);
                    }
                    if (((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures) && !String.IsNullOrEmpty(procedures))
                    {
                        SearchProcs(con, procedures, searchexpr, ignorecase);
                    }
                    // Views are searched under the Procedures flag, as views and stored code share
                    // one scope.
                    if (((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures) && !String.IsNullOrEmpty(views))
                    {
                        SearchViews(con, views, searchexpr, ignorecase);
                    }
                }
                // A failed search reaches the caller instead of partial results.
                catch { throw; }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
            // ToArray copies the list, so a later search does not change the array handed back
            // here.
            return _Results.ToArray();

        }
        /// <summary>
        /// Makes the same choices as Search, but each helper can stop the run: false from the
        /// tables step skips procedures and views, and false from procedures skips views. Nothing
        /// is returned, so results reach the caller through Callback and _Results.
        /// </summary>
        public async Task SearchAsync(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            _Results.Clear();

            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    // cont stays true when a step is skipped by scope, so a later step still runs.
                    bool cont = true;
                    await con.OpenAsync();
                    if (((connection.Scope & SearchScope.Tables) == SearchScope.Tables) && !String.IsNullOrEmpty(tables))
                    {
                        cont = await SearchTablesAsync(con, tables, searchexpr, ignorecase);
                    }
                    if (cont && ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures) && !String.IsNullOrEmpty(procedures))
                    {
                        cont = await SearchProcsAsync(con, procedures, searchexpr, ignorecase);
                    }
                    if (cont && ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures) && !String.IsNullOrEmpty(views))
                    {
                        // The views step's reply is not kept, as no step follows it.
                        await SearchViewsAsync(con, views, searchexpr, ignorecase);
                    }
                }
                // A failed search reaches the caller, without the end signal below.
                catch { throw; }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
                // A null result is sent to the callback after the connection has been closed,
                // marking the end of the search, whether it finished or stopped.
                if (this.Callback != null)
                {
                    this.Callback.SearchResult(null);
                }
            }
        }

        /// <summary>
        /// Updates the one row named by result's key values. Each selected text field is set to its
        /// stored Value with every pattern match replaced by that field's ReplaceEx. A selected
        /// NAME and key ID give "update S.T set NAME=:NAME where ID=:ID". The update runs in a
        /// transaction that is committed, or rolled back with the error rethrown.
        /// </summary>
        private void ReplaceInTable(ConnectionData connection, TableResult result, string searchexpr, bool ignorecase)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                DbTransaction trans = null;
                try
                {
                    con.Open();
                    trans = con.BeginTransaction();
                    
                    DbCommand comm = con.CreateCommand();
                    comm.Transaction = trans;

                    string updtxt = "update " + result.Schema + "." + result.Name + " set ";
                    string coma = "";
                    // The pattern is applied to the Value stored at search time, not to a fresh
                    // read of the row.
                    Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);

                    foreach (FieldData f in result.TextFields)
                    {
                        if (f.Selected)
                        {
                            // Each parameter is named after its column, and the SQL binds it as a
                            // colon followed by that name.
                            updtxt += String.Format("{0}{1}=:{2}", coma, f.Name, f.Name);
                            coma = ",";
                            DbParameter p = comm.CreateParameter();
                            p.ParameterName = f.Name;
                            // Regex.Replace without a count replaces every match in the value, not
                            // just the first.
                            p.Value = rexpr.Replace(f.Value, f.ReplaceEx);
                            comm.Parameters.Add(p);
                        }
                    }
                    updtxt += " where ";
                    coma = "";
                    foreach (FieldData f in result.KeyFields)
                    {
                        // Key columns are joined with " and ", so a composite key such as ID and
                        // LINE gives "where ID=:ID and LINE=:LINE".
                        updtxt += String.Format("{0}{1}=:{2}", coma, f.Name, f.Name);
                        coma = " and ";
                        DbParameter p = comm.CreateParameter();
                        p.ParameterName = f.Name;
                        p.Value = f.Value;
                        comm.Parameters.Add(p);
                    }
                    comm.CommandText = updtxt;
                    comm.ExecuteNonQuery();
                    trans.Commit();
                }
                catch
                {
                    if (trans != null)
                    {
                        // The rollback runs only when a transaction was started; a failure in Open
                        // leaves trans null.
                        trans.Rollback();
                    }
                    throw;
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Applies each selected match's replacement to ProcedureCode, changing result in place,
        /// then runs the whole text as one statement. Because the text starts with CREATE OR
        /// REPLACE, this re-creates the object with the new code. No transaction is used. Errors
        /// propagate after the finally block closes the connection.
        /// </summary>
        private void ReplaceInProc(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    con.Open();
                    
                    DbCommand comm = con.CreateCommand();

                    Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    
                    // The last match comes first, so a replacement of another length does not move
                    // the ones before it.
                    foreach(ProcMatch m in result.Matches.OrderByDescending(x => x.Index))
                    {
                        if (m.Selected)
                        {
                            // The text keeps its line breaks, so each stored offset still points
                            // at its match; the scan starts just before it, or at 0.
                            result.ProcedureCode = rexpr.Replace(result.ProcedureCode, m.ReplaceEx, 1, Math.Max(0, m.Index - 1));
                        }
                    }
                    comm.CommandText = result.ProcedureCode;
                    // No parameters are bound, so the code is sent as it stands.
                    comm.Parameters.Clear();
                    comm.ExecuteNonQuery();
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Works like ReplaceInProc on view text that starts with the CREATE OR REPLACE VIEW header
        /// built by the search, so running it re-creates the view. Errors propagate after the
        /// connection closes.
        /// </summary>
        private void ReplaceInView(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    con.Open();

                    Regex rexpr = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);

                    foreach (ProcMatch m in result.Matches.OrderByDescending(x => x.Index))
                    {
                        if (m.Selected)
                        {
                            // As in procedure code, the last match comes first; each replacement
                            // is limited to one match found from just before the stored offset.
                            result.ProcedureCode = rexpr.Replace(result.ProcedureCode, m.ReplaceEx, 1, Math.Max(0, m.Index - 1));
                        }
                    }
                    DbCommand comm = con.CreateCommand();
                    comm.CommandText = result.ProcedureCode;
                    comm.ExecuteNonQuery();
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Dispatches on the result's runtime type; a result that is neither TableResult nor
        /// ProcResult is ignored.
        /// </summary>
        public void Replace(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {
            if (result is TableResult)
            {
                ReplaceInTable(connection, result as TableResult, searchexpr, ignorecase);
            }
            else if (result is ProcResult)
            {
                ProcResult presult = result as ProcResult;
                // Code types other than StoredProcedure and View are left untouched.
                switch(presult.CodeType)
                {
                    case CodeType.StoredProcedure:
                        ReplaceInProc(connection, presult, searchexpr, ignorecase);
                        break;
                    case CodeType.View:
                        ReplaceInView(connection, presult, searchexpr, ignorecase);
                        break;
                }
            }
        }
        /// <summary>
        /// Runs Replace on a thread-pool task; an exception from Replace surfaces when the returned
        /// task is awaited.
        /// </summary>
        public async Task ReplaceAsync(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {
             await Task.Factory.StartNew(() =>
            {
               Replace(connection, result, searchexpr, ignorecase);
            });
        }

        /// <summary>
        /// Deletes the single row named by result's key values. A key of ID and LINE gives "delete
        /// S.T where ID=:ID and LINE=:LINE". The delete runs in a transaction that is committed on
        /// success, or rolled back before the error is rethrown.
        /// </summary>
        private void DeleteTable(ConnectionData connection, TableResult result)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                DbTransaction trans = null;
                try
                {
                    con.Open();
                    trans = con.BeginTransaction();
                    
                    DbCommand comm = con.CreateCommand();
                    comm.Transaction = trans;

                    string deltxt = "delete " + result.Schema + "." + result.Name + " where ";
                    string coma = "";

                    foreach (FieldData f in result.KeyFields)
                    {
                        deltxt += String.Format("{0}{1}=:{2}", coma, f.Name, f.Name);
                        coma = " and ";
                        DbParameter p = comm.CreateParameter();
                        p.ParameterName = f.Name;
                        p.Value = f.Value;
                        comm.Parameters.Add(p);
                    }
                    comm.CommandText = deltxt;
                    comm.ExecuteNonQuery();
                    trans.Commit();
                }
                catch
                {
                    // The same rule as in ReplaceInTable: roll back only when BeginTransaction was
                    // reached.
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    throw;
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the object's type in all_source, then drops the object by that type and its
        /// schema-qualified name. No transaction is used, and errors propagate after the connection
        /// closes.
        /// </summary>
        private void DeleteProcedure(ConnectionData connection, ProcResult result)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    con.Open();

                    string query = "select distinct type from all_source where owner = :Schema and name=:Proc order by type";

                    DbCommand comm = con.CreateCommand();
                    comm.CommandText = query;

                    DbParameter prm = comm.CreateParameter();
                    prm.DbType = DbType.String;
                    prm.ParameterName = "Schema";
                    prm.Value = result.Schema;
                    comm.Parameters.Add(prm);

                    DbParameter prmt = comm.CreateParameter();
                    prmt.DbType = DbType.String;
                    prmt.ParameterName = "Proc";
                    prmt.Value = result.Name;
                    comm.Parameters.Add(prmt);

                    // all_source can hold several types for one name, such as a package and its
                    // body; ExecuteScalar keeps the first in order, the package before its body,
                    // and that type is used for the DROP, so a package goes whole. If no row comes
                    // back, ToString on null throws.
                    query = comm.ExecuteScalar().ToString();
                    // The DROP statement takes no parameters, so the two bound for the lookup are
                    // removed.
                    comm.Parameters.Clear();

                    // A type of PROCEDURE for S.P gives "drop PROCEDURE S.P".
                    comm.CommandText = "drop " + query + " " + result.Schema + "." + result.Name;
                    comm.ExecuteNonQuery();
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Drops the view directly with "drop view S.V" built from the result's schema and name; no
        /// type lookup is needed.
        /// </summary>
        private void DeleteView(ConnectionData connection, ProcResult result)
        {
            string providername = "Oracle.DataAccess.Client";

            DbProviderFactory factory = DbProviderFactories.GetFactory(providername);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connection.StringConnection;
                try
                {
                    con.Open();
                    
                    DbCommand comm = con.CreateCommand();
                    comm.CommandText = "drop view " + result.Schema + "." + result.Name;
                    comm.ExecuteNonQuery();
                }
                finally
                {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Table results lose one row, while stored code and views are dropped whole; other result
        /// types do nothing.
        /// </summary>
        public void Delete(ConnectionData connection, ObjectResult result)
        {
            if (result is TableResult)
            {
                DeleteTable(connection, result as TableResult);
            }
            else if (result is ProcResult)
            {
                ProcResult presult = result as ProcResult;
                // The same CodeType dispatch as Replace uses.
                switch (presult.CodeType)
                {
                    case CodeType.StoredProcedure:
                        DeleteProcedure(connection, presult);
                        break;
                    case CodeType.View:
                        DeleteView(connection, presult);
                        break;
                }
            }

        }
        /// <summary>
        /// Runs Delete on a thread-pool task; errors surface when the task is awaited.
        /// </summary>
        public async Task DeleteAsync(ConnectionData connection, ObjectResult result)
        {
            await Task.Factory.StartNew(() =>
            {
               Delete(connection, result);
            });
        }
    }
}
