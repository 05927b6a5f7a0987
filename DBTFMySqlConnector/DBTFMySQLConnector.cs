/*
 * Connects a text search-and-replace tool to MySQL through the ADO.NET provider factory registered
 * as MySql.Data.MySqlClient, opening a new connection for each public operation and closing it in
 * a finally block. Connection settings are parsed and tested first. GetSchemas, GetTables,
 * GetViews and GetProcedures then list what can be searched, reading INFORMATION_SCHEMA. Search
 * and SearchAsync take comma-separated schema.name lists, match a regular expression against text
 * columns, routine bodies and view definitions, and collect hits in the shared _Results list; the
 * async path also streams each hit to Callback. Replace and Delete take those result objects back
 * and use the key values and match positions recorded during the search to rewrite or remove rows,
 * routines or views.
 */
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
namespace DBTFMySqlConnector
{
    /// <summary>
    /// Implements IDBTFConnection for MySQL. An instance keeps state between calls: the callback
    /// used by SearchAsync and the result list the search helpers fill, so a search's hits stay in
    /// the instance until the next search clears them.
    /// </summary>
    public class DBTFMySqlConnector : IDBTFConnection
    {
        /// <summary>
        /// Receiver for SearchAsync hits; when null, hits are only collected. Its SearchResult
        /// answer decides whether the async search goes on, and SearchAsync sends it a final null
        /// once it completes.
        /// </summary>
        private IDBTFSearchCallback _Callback;
        /// <summary>
        /// Hits of the current search in the order found: table rows first, then routines, then
        /// views. Search and SearchAsync clear it on entry, and Search returns a copy of it as an
        /// array.
        /// </summary>
        private List<ObjectResult> _Results = new List<ObjectResult>();

        /// <summary>
        /// Needs no setup; each operation takes its connection string from its arguments.
        /// </summary>
        public DBTFMySqlConnector()
        {
        }

        /// <summary>
        /// Set before SearchAsync to get hits as they are found; Search never calls it.
        /// </summary>
        public IDBTFSearchCallback Callback
        {
            get { return _Callback; }
            set { _Callback = value; }
        }

        /// <summary>
        /// Returns the resource description, the same text GetConnectionOptions puts into
        /// Description, so a list of connectors shows a readable name.
        /// </summary>
        public override string ToString()
        {
            return Properties.Resources.DESCRIPTION;
        }

        /// <summary>
        /// Wraps a MySQL identifier in backticks and doubles any backtick inside it, so schema,
        /// table and column names can be spliced into SQL text. Example: my`tbl becomes `my``tbl`,
        /// and null becomes an empty pair of backticks.
        /// </summary>
        private static string QuoteIdentifier(string name) {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// Blank options for a new MySQL connection: the catalog field is shown, Windows
        /// authentication is hidden and off, and every text field starts empty.
        /// ParseConnectionString starts from this same object.
        /// </summary>
        public ConnectionOptions GetConnectionOptions() {
            return new ConnectionOptions() {
                SwowInitialCatalog = true,
                ShowWindowsAuthentication = false,
                DataSource = "",
                Password = "",
                UserName = "",
                Error="",
                StringConnection = "",
                InitialCatalog = "",
                WindowsAuthentication=false,
                Description = Properties.Resources.DESCRIPTION
            };
        }

        public async Task<ConnectionOptions> GetConnectionOptionsAsync() {
            // Runs GetConnectionOptions on a thread-pool task; the result is the same as the
            // blocking call.
            return await Task.Factory.StartNew<ConnectionOptions>(()=>GetConnectionOptions  ());
        }

        /// <summary>
        /// Takes the four keys this connector uses out of a semicolon-separated string and rebuilds
        /// StringConnection from them alone, so any other key, such as a port, is dropped. Keys
        /// match without regard to case but are not trimmed, so ' Server' is ignored. Example:
        /// 'Server=db;Database=shop;User Id=app;Password=a=b' gives DataSource db, InitialCatalog
        /// shop, UserName app, Password a=b and StringConnection
        /// 'database=shop;password=a=b;server=db;User Id=app'.
        /// </summary>
        public ConnectionOptions ParseConnectionString(string strconn) {
            ConnectionOptions opt = GetConnectionOptions  ();
            // A trailing ';' yields an empty last piece; it matches no case below, so parts[1] is
            // never read for it.
            string[] pairs = strconn.Split(';');
            string[] parts;
            foreach (string pair in pairs) {
                // Only the first '=' separates, so a password may hold '='.
                parts = pair.Split(new[] { '=' }, 2);
                
                // Only database, password, server and user id are taken; a key given twice keeps
                // its later value. A recognized key written without '=' has no parts[1], and
                // reading it throws IndexOutOfRangeException.
                switch (parts[0].ToLower ()) {
                    case "database":
                        opt.InitialCatalog = parts[1];
                        break;
                    case "password":
                        opt.Password = parts[1];
                        break;
                    case "server":
                        opt.DataSource = parts[1];
                        break;
                    case "user id":
                        opt.UserName = parts[1];
                        break;
                }
            }
            // Fixed key order and spelling, the same form that ValidateConnectionOptions builds.
            opt.StringConnection = string.Format("database={0};password={1};server={2};User Id={3}", opt.InitialCatalog, opt.Password, opt.DataSource, opt.UserName);
            return opt;
        }

        public async Task<ConnectionOptions> ParseConnectionStringAsync(string strconn) {
            // Runs ParseConnectionString on a thread-pool task; a parse exception comes back when
            // the task is awaited.
            return await Task<ConnectionOptions>.Factory.StartNew(() => ParseConnectionString(strconn));
        }

        /// <summary>
        /// Tests the options by opening a real connection with a string built from the four fields.
        /// On success it records this class's full type name as ProviderName and the built string
        /// as StringConnection. On any failure, including a provider that is not registered, it
        /// stores the exception message in Error and leaves those two fields as they were. The same
        /// object is returned, changed in place, and Error is not reset on success.
        /// </summary>
        public ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest) {
            string s = string.Format("database={0};password={1};server={2};User Id={3}", conntest.InitialCatalog, conntest.Password, conntest.DataSource, conntest.UserName);
            try {
                // GetFactory looks the provider up by its invariant name among the registered
                // ADO.NET providers; an unregistered name throws, which lands in the catch below.
                DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
                using (DbConnection con = factory.CreateConnection()) {
                    con.ConnectionString = s;
                    con.Open();
                    // ConnectionState is a flags enum, so the Open bit is tested with a mask
                    // rather than by equality.
                    if ((con.State & System.Data.ConnectionState.Open) != System.Data.ConnectionState.Open)
                        throw new Exception(Properties.Resources.ERR_OPENCON);
                    con.Close();
                }
                // Reached only after Open succeeded, so a failed test never marks the options as
                // usable.
                conntest.ProviderName = GetType().ToString();
                conntest.StringConnection = s;
            } catch (Exception ex) {
                conntest.Error = ex.Message;
            }
            return conntest;
        }

        public async Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest) {
            // Runs the test on a thread-pool task; conntest is changed on that thread and returned
            // as the task's result.
            return await Task<ConnectionOptions>.Factory.StartNew(() => ValidateConnectionOptions(conntest));
        }

        /// <summary>
        /// Lists schema names that hold objects of the kinds in connection.Scope, sorted by the
        /// server. Tables covers base tables and views, Procedures covers routines, and
        /// TablesAndProcedures unions all three sources; UNION drops duplicates, so a schema with
        /// both tables and routines appears once. Errors from opening or querying are swallowed and
        /// give an empty or partial array.
        /// </summary>
        public string[] GetSchemas(ConnectionData connection) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try {
                    con.Open();
                    // Any Scope value other than the three cases below leaves sql empty.
                    string sql = "";
                    switch (connection.Scope) {
                        case SearchScope.Tables: sql = "select distinct table_schema as sch from INFORMATION_SCHEMA.TABLES union select distinct table_schema as sch from INFORMATION_SCHEMA.VIEWS order by 1"; break;
                        case SearchScope.Procedures: sql = "select distinct routine_schema as sch from INFORMATION_SCHEMA.ROUTINES order by 1"; break;
                        case SearchScope.TablesAndProcedures: sql = "select distinct table_schema as sch from INFORMATION_SCHEMA.TABLES union select distinct table_schema as sch from INFORMATION_SCHEMA.VIEWS union select distinct routine_schema from INFORMATION_SCHEMA.ROUTINES order by 1"; break;
                    }
                    using (DbCommand command = con.CreateCommand()) {
                        command.CommandText = sql;
                        // SequentialAccess requires columns to be read in order; only the single
                        // column sch is read per row.
                        DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (reader.Read()) {
                            result.Add(reader["sch"].ToString());
                        }
                        reader.Close();
                    }
                } catch { } finally {
                    // Closes only when open, since Open itself may have failed; the using block
                    // then disposes the connection.
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
                // Names read before an error are kept, so a failure mid-read gives a partial list.
                return result.ToArray();
            }
        }

        public async Task<string[]> GetSchemasAsync(ConnectionData connection) {
            // Runs GetSchemas on a thread-pool task and yields its array.
            return await Task<string[]>.Factory.StartNew(() => GetSchemas(connection));
        }

        /// <summary>
        /// Lists tables of one schema that have at least one char or text column, the only kinds
        /// the table search examines. data_type like '%char%' takes char and varchar; like '%text'
        /// takes text, tinytext, mediumtext and longtext. The schema is passed as a parameter, and
        /// query errors give an empty or partial array as in GetSchemas.
        /// </summary>
        public string[] GetTables(ConnectionData connection, string schema) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try {
                    con.Open();
                    string sql = "select distinct table_name from INFORMATION_SCHEMA.COLUMNS WHERE table_schema = @Schema and (data_type like '%char%' or data_type like '%text') order by 1";
                    using (DbCommand command = con.CreateCommand()) {
                        command.CommandText = sql;
                        DbParameter parameter = command.CreateParameter();
                        parameter.DbType = System.Data.DbType.String;
                        parameter.Value = schema;
                        parameter.ParameterName = "@Schema";
                        command.Parameters.Add(parameter);
                        DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (reader.Read()) {
                            result.Add(reader["table_name"].ToString());
                        }
                        reader.Close();
                    }
                } catch {
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
                return result.ToArray();
            }
        }

        public async Task<string[]> GetTablesAsync(ConnectionData connection, string schema) {
            // Runs GetTables on a thread-pool task.
            return await Task<string[]>.Factory.StartNew(() => GetTables(connection, schema));
        }

        /// <summary>
        /// Lists views of one schema by name, sorted. Views are not filtered by column type,
        /// because SearchViews matches their definition text rather than their data. Query errors
        /// give an empty or partial array.
        /// </summary>
        public string[] GetViews(ConnectionData connection, string schema) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try {
                    con.Open();
                    using (DbCommand command = con.CreateCommand()) {
                        command.CommandText = "select distinct table_name from INFORMATION_SCHEMA.VIEWS WHERE table_schema = @Schema order by 1";
                        DbParameter parameter = command.CreateParameter();
                        parameter.DbType = System.Data.DbType.String;
                        parameter.Value = schema;
                        parameter.ParameterName = "@Schema";
                        command.Parameters.Add(parameter);
                        DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (reader.Read()) {
                            result.Add(reader["table_name"].ToString());
                        }
                        reader.Close();
                    }
                } catch {
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
                return result.ToArray();
            }
        }

        public async Task<string[]> GetViewsAsync(ConnectionData connection, string schema) {
            // Runs GetViews on a thread-pool task.
            return await Task.Factory.StartNew(() => GetViews(connection, schema));
        }

        /// <summary>
        /// Lists routine names of one schema from INFORMATION_SCHEMA.ROUTINES, which holds both
        /// procedures and functions; SearchProcs searches both kinds. No DISTINCT is used, so each
        /// routine row gives one entry.
        /// </summary>
        public string[] GetProcedures(ConnectionData connection, string schema) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                List<string> result = new List<string>();
                try {
                    con.Open();
                    string sql = "select routine_name from INFORMATION_SCHEMA.ROUTINES WHERE routine_schema = @Schema order by 1";
                    using (DbCommand command = con.CreateCommand()) {
                        command.CommandText = sql;
                        DbParameter parameter = command.CreateParameter();
                        parameter.DbType = System.Data.DbType.String;
                        parameter.Value = schema;
                        parameter.ParameterName = "@schema";
                        command.Parameters.Add(parameter);
                        DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (reader.Read()) {
                            result.Add(reader["routine_name"].ToString());
                        }
                        reader.Close();
                    }
                } catch {
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
                return result.ToArray();
            }
        }

        public async Task<string[]> GetProceduresAsync(ConnectionData connection, string schema) {
            // Runs GetProcedures on a thread-pool task.
            return await Task.Factory.StartNew(() => GetProcedures(connection, schema));
        }

        /// <summary>
        /// Searches table rows for each entry of a comma-separated list of schema.table names, such
        /// as 'shop.customers,shop.orders'. For each table one metadata query sorts the columns
        /// into text, primary key and all-columns lists; then every row of the table is read, and
        /// rows where at least one non-key text column matches are kept. Each entry must contain a
        /// dot: without one, sch[1] throws IndexOutOfRangeException and the search ends.
        /// </summary>
        private void SearchTables(DbConnection con, string tables, string searchexpr, bool ignorecase) {
            // An invalid pattern throws ArgumentException here, before any query runs.
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = tables.Split(',');
            // One query labels each column: 0 for char or text columns, 2 for every column, 1 for
            // primary key columns. A column can appear up to three times, and rows are ordered
            // only by ordinal_position, so the labels for one column may arrive in any order.
            // Example: a varchar primary key id at position 1 gives rows (0,id,1), (2,id,1) and
            // (1,id,1).
            string keysql = "select 0 as \"keys\", column_name, ordinal_position from INFORMATION_SCHEMA.COLUMNS where table_schema = @Schema and table_name = @Table and (data_type like '%char%' or data_type like '%text') union all "
                          + "select 2, column_name, ordinal_position from INFORMATION_SCHEMA.COLUMNS where table_schema = @Schema and table_name = @Table union all "
                          + "select distinct 1, k.column_name, k.ordinal_position from INFORMATION_SCHEMA.KEY_COLUMN_USAGE k join INFORMATION_SCHEMA.TABLE_CONSTRAINTS c on k.constraint_name = c.constraint_name "
                          + "where k.table_schema = @Schema and k.table_name = @Table and c.constraint_type = 'PRIMARY KEY' order by 3";
            // The command and its two parameters are built once and reused for every table; only
            // the parameter values change per entry.
            using (DbCommand command = con.CreateCommand()) {
                command.CommandText = keysql;
                DbParameter p0 = command.CreateParameter();
                p0.DbType = System.Data.DbType.String;
                p0.ParameterName = "@schema";
                command.Parameters.Add(p0);
                DbParameter p1 = command.CreateParameter();
                p1.DbType = System.Data.DbType.String;
                p1.ParameterName = "@Table";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    // Fresh lists for each table: cols_txt for searchable text columns, cols_key
                    // for the key columns that later locate the row, cols_oth for all columns, and
                    // flds_unq to put each column once in the select list.
                    List<FieldData> cols_txt = new List<FieldData>();
                    List<FieldData> cols_key = new List<FieldData>();
                    List<FieldData> cols_oth = new List<FieldData>();
                    List<string> flds_unq = new List<string>();
                    string selsql = "select ";
                    string b = "";
                    DbDataReader r = command.ExecuteReader();
                    while (r.Read()) {
                        string nm = r["column_name"].ToString();
                        // The same column comes back under several labels; this keeps it once in
                        // the SELECT list. Example: columns id and name give 'select `id`,`name`'.
                        if (!flds_unq.Contains(nm)) {
                            flds_unq.Add(nm);
                            selsql += (b + QuoteIdentifier(nm));
                            b = ",";
                        }
                        // A new FieldData for each label row, so the three lists hold separate
                        // objects even for the same column.
                        FieldData fld = new FieldData() { Name = nm };
                        int keytyp = Convert.ToInt32(r["keys"]);
                        // A key label takes the column out of the text list if its text label came
                        // first, and a text label is ignored if the key label came first, so
                        // either arrival order ends with key columns outside the searched set.
                        // Both checks rely on FieldData's equality to find the other entry for the
                        // same column.
                        if (keytyp == 1) {
                            cols_key.Add(fld);
                            int idx = cols_txt.IndexOf(fld);
                            if (idx >= 0) {
                                cols_txt.RemoveAt(idx);
                            }
                        } else if (keytyp == 0) {
                            if (!cols_key.Contains(fld)) {
                                cols_txt.Add(fld);
                            }
                        } else {
                            // Label 2 covers every column, so cols_oth ends up holding all
                            // columns, key and text ones included.
                            cols_oth.Add(fld);
                        }
                    }
                    // Closed before the next command runs, since a MySQL connection allows one
                    // open reader at a time.
                    r.Close();
                    // Tables with no non-key text column or with no primary key are skipped;
                    // without key columns, ReplaceInTable and DeleteTable would have no WHERE
                    // condition to find the row.
                    if (cols_txt.Count > 0 && cols_key.Count > 0) {
                        // Example: entry shop.customers gives 'select `id`,`name` from
                        // `shop`.`customers`'; the whole table is read.
                        selsql = selsql + " from " + QuoteIdentifier(sch[0]) + "." + QuoteIdentifier(sch[1]);
                        using (DbCommand c = con.CreateCommand()) {
                            c.CommandText = selsql;
                            r = c.ExecuteReader();
                            while (r.Read()) {
                                // Selected is reset for each row so it marks only the columns that
                                // matched in this row; Value is written only for matching text
                                // columns.
                                bool foundmatch = false;
                                foreach (FieldData cl in cols_txt) {
                                    cl.Selected = false;
                                    // Values go through ToString, so a NULL column becomes an
                                    // empty string and can still match a pattern such as ^$.
                                    string vl = r[cl.Name].ToString();
                                    if (rx.IsMatch(vl)) {
                                        cl.Selected = true;
                                        cl.Value = vl;
                                        foundmatch = true;
                                    }
                                }

                                // Key and other columns take this row's values, so the hit can
                                // identify and show its row.
                                foreach(FieldData cl in cols_key) {
                                    cl.Value = r[cl.Name].ToString();
                                }
                                foreach (FieldData cl in cols_oth) {
                                    cl.Value = r[cl.Name].ToString();
                                }
                                if (foundmatch) {
                                    // TableResult copies the fields, so the next row does not
                                    // change this result.
                                    TableResult res = new TableResult(cols_txt, cols_key, cols_oth) { Name = sch[1], Schema = sch[0] };
                                    _Results.Add(res);
                                }
                            }
                            r.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches routine source for each schema.name entry of a comma-separated list. For each
        /// routine it reads the body and metadata, rebuilds a CREATE header with the parameters,
        /// and runs the pattern over header plus body, recording every match position. Only
        /// routines with at least one match are added, and a name missing from
        /// INFORMATION_SCHEMA.ROUTINES gives no result and no error.
        /// </summary>
        private void SearchProcs(DbConnection con, string procs, string searchexpr, bool ignorecase) {
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = procs.Split(',');
            string procsql = "select routine_definition,routine_type,sql_data_access,definer,dtd_identifier from information_schema.routines where routine_schema = @Schema and routine_name = @Proc";
            DbParameter p0, p1;
            using (DbCommand command = con.CreateCommand()) {
                p0 = command.CreateParameter();
                p0.DbType = DbType.String;
                p0.ParameterName = "@Schema";
                command.Parameters.Add(p0);
                p1 = command.CreateParameter();
                p1.DbType = DbType.String;
                p1.ParameterName = "@Proc";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    // Set at the top of each pass because the parameter query below replaces the
                    // text on the same command; both queries share the two parameters.
                    command.CommandText = procsql;
                    DbDataReader reader = command.ExecuteReader();
                    if (reader.Read()) {
                        string pfetch = "select parameter_mode,parameter_name,dtd_identifier from information_schema.parameters where specific_schema = @Schema and specific_name = @Proc order by ordinal_position";
                        string sql = reader["routine_definition"].ToString();
                        // A body stored with bare \n gets \r\n; a body that already holds any \r
                        // is left alone, so its existing \r\n pairs are not doubled.
                        if (!sql.Contains("\r")) {
                            sql = sql.Replace("\n", "\r\n");
                        }
                        string type = reader["routine_type"].ToString();
                        string access = reader["sql_data_access"].ToString();
                        string definer = reader["definer"].ToString();
                        string dtdid = reader["dtd_identifier"].ToString();
                        // The routine reader must be closed before the same command runs the
                        // parameter query.
                        reader.Close();
                        command.CommandText = pfetch;
                        reader = command.ExecuteReader();
                        // This header plus the body is what ReplaceInProc runs again after
                        // dropping the routine. Example: procedure shop.addItem with parameters IN
                        // qty INT and OUT total DECIMAL(10,2), definer root@localhost and access
                        // MODIFIES SQL DATA gives 'CREATE DEFINER=root@localhost PROCEDURE
                        // shop.addItem(IN qty INT,OUT total DECIMAL(10,2)) MODIFIES SQL DATA'
                        // followed by a line break.
                        string signature = "CREATE DEFINER=" + definer + " " + type + " " + sch[0] + "." + sch[1] + "(";
                        string pb = "";
                        while (reader.Read()) {
                            // Rows with an empty name are skipped; for a function,
                            // INFORMATION_SCHEMA.PARAMETERS stores the return type as a row with
                            // no name.
                            if (!string.IsNullOrEmpty(reader["parameter_name"].ToString())) {
                                // Function parameters are always IN in MySQL and take no mode in
                                // the header; procedure parameters list IN, OUT or INOUT.
                                if (string.Compare(type, "function", true) == 0) {
                                    signature += pb + reader["parameter_name"].ToString() + " " + reader["dtd_identifier"].ToString();
                                } else {
                                    signature += pb + reader["parameter_mode"].ToString() + " " + reader["parameter_name"].ToString() + " " + reader["dtd_identifier"].ToString();
                                }
                                pb = ",";
                            }
                        }
                        // A function also gets RETURNS with its declared type, taken from the
                        // routine row's dtd_identifier.
                        if (string.Compare(type, "function", true) == 0) {
                            signature += ") RETURNS " + dtdid + " " + access + "\r\n";
                        } else {
                            signature += ") " + access + "\r\n";
                        }
                        ProcResult res = new ProcResult() { Name = sch[1], Schema = sch[0], ProcedureCode = signature + sql, Selected = false, CodeType = DBTFCommons.Data.CodeType.StoredProcedure };
                        // Match positions count from the start of the full ProcedureCode, header
                        // included, which is the same text ReplaceInProc edits.
                        foreach (Match m in rx.Matches(res.ProcedureCode)) {
                            ProcMatch mt = new ProcMatch() { Index = m.Index, Length = m.Value.Length, Selected = false };
                            res.AddMatch(mt);
                        }
                        if (res.MatchCount > 0) {
                            _Results.Add(res);
                        }
                    }
                    // Closes whichever reader is current: the parameter reader if the routine was
                    // found, otherwise the routine reader.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Searches view definitions for each schema.view entry of a comma-separated list. Each
        /// definition gets a CREATE VIEW header built from the entry text as written. A missing
        /// view gives nothing, and a view whose text matches is added with every match position.
        /// </summary>
        private void SearchViews(DbConnection con, string views, string searchexpr, bool ignorecase) {
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = views.Split(',');
            string viewsql = "select table_name, view_definition from INFORMATION_SCHEMA.VIEWS v where v.table_schema = @Schema and v.table_name = @Vw order by 1";
            DbParameter p0, p1;
            using (DbCommand command = con.CreateCommand()) {
                command.CommandText = viewsql;
                p0 = command.CreateParameter();
                p0.DbType = DbType.String;
                p0.ParameterName = "@schema";
                command.Parameters.Add(p0);
                p1 = command.CreateParameter();
                p1.DbType = DbType.String;
                p1.ParameterName = "@Vw";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    // SingleRow is enough because a schema and a name identify at most one view.
                    DbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow);
                    if (reader.Read()) {
                        // The header uses the entry unquoted. Example: entry shop.v_sales gives
                        // 'CREATE VIEW shop.v_sales AS' and a line break; ReplaceInView relies on
                        // this exact start.
                        string sql = "CREATE VIEW " + t + " AS\r\n";
                        ProcResult res = new ProcResult() { Name = sch[1], Schema = sch[0], ProcedureCode = sql + reader["view_definition"].ToString().Replace("\n", "\r\n"), Selected = false, CodeType = DBTFCommons.Data.CodeType.View };
                        foreach (Match m in rx.Matches(res.ProcedureCode)) {
                            ProcMatch mt = new ProcMatch() { Index = m.Index, Length = m.Value.Length, Selected = false };
                            res.AddMatch(mt);
                        }
                        if (res.MatchCount > 0) {
                            _Results.Add(res);
                        }
                    }
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Runs a blocking search over tables, routines and views, in that order, on one connection
        /// and returns every hit. A kind is searched only when its Scope flag is set and its list
        /// is non-empty. An error propagates after the connection closes, and hits gathered before
        /// it stay in _Results but are not returned.
        /// </summary>
        public ObjectResult[] Search(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase) {
            _Results.Clear();
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    con.Open();
                    // The flag is tested with a mask, so a Scope value holding several flags runs
                    // several searches.
                    if ((connection.Scope & SearchScope.Tables) == SearchScope.Tables && !string.IsNullOrEmpty(tables)) {
                        SearchTables(con, tables, searchexpr, ignorecase);
                    }
                    if ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(procedures)) {
                        SearchProcs(con, procedures, searchexpr, ignorecase);
                    }
                    if ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(views)) {
                        SearchViews(con, views, searchexpr, ignorecase);
                    }
                } catch {
                    // A failed search reaches the caller instead of partial results.
                    throw;
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
            // ToArray copies the list, so a later search clearing _Results leaves this array
            // unchanged.
            return _Results.ToArray();
        }

        /// <summary>
        /// Async twin of SearchTables with the same column sorting and matching, awaiting each
        /// query and read. After a hit is added it is passed to Callback, and a false answer
        /// returns false at once without examining further rows or tables.
        /// </summary>
        private async Task<bool> SearchTablesAsync(DbConnection con, string tables, string searchexpr, bool ignorecase) {
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = tables.Split(',');
            // Same labeled metadata query as in SearchTables: 0 for text, 2 for every column, 1
            // for primary key, ordered by position.
            string keysql = "select 0 as \"keys\", column_name, ordinal_position from INFORMATION_SCHEMA.COLUMNS where table_schema = @Schema and table_name = @Table and (data_type like '%char%' or data_type like '%text') union all "
                          + "select 2, column_name, ordinal_position from INFORMATION_SCHEMA.COLUMNS where table_schema = @Schema and table_name = @Table union all "
                          + "select distinct 1, k.column_name, k.ordinal_position from INFORMATION_SCHEMA.KEY_COLUMN_USAGE k join INFORMATION_SCHEMA.TABLE_CONSTRAINTS c on k.constraint_name = c.constraint_name "
                          + "where k.table_schema = @Schema and k.table_name = @Table and c.constraint_type = 'PRIMARY KEY' order by 3";
            using (DbCommand command = con.CreateCommand()) {
                command.CommandText = keysql;
                DbParameter p0 = command.CreateParameter();
                p0.DbType = System.Data.DbType.String;
                p0.ParameterName = "@schema";
                command.Parameters.Add(p0);
                DbParameter p1 = command.CreateParameter();
                p1.DbType = System.Data.DbType.String;
                p1.ParameterName = "@Table";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    List<FieldData> cols_txt = new List<FieldData>();
                    List<FieldData> cols_key = new List<FieldData>();
                    List<FieldData> cols_oth = new List<FieldData>();
                    List<string> flds_unq = new List<string>();
                    string selsql = "select ";
                    string b = "";
                    DbDataReader r = await command.ExecuteReaderAsync();
                    while (await r.ReadAsync()) {
                        string nm = r["column_name"].ToString();
                        if (!flds_unq.Contains(nm)) {
                            flds_unq.Add(nm);
                            selsql += (b + QuoteIdentifier(nm));
                            b = ",";
                        }
                        FieldData fld = new FieldData() { Name = nm };
                        int keytyp = Convert.ToInt32(r["keys"]);
                        // As in SearchTables, the two checks cover both arrival orders of the text
                        // and key labels for one column.
                        if (keytyp == 1) {
                            cols_key.Add(fld);
                            int idx = cols_txt.IndexOf(fld);
                            if (idx >= 0) {
                                cols_txt.RemoveAt(idx);
                            }
                        } else if (keytyp == 0) {
                            if (!cols_key.Contains(fld)) {
                                cols_txt.Add(fld);
                            }
                        } else {
                            cols_oth.Add(fld);
                        }
                    }
                    r.Close();
                    // Tables lacking a non-key text column or a primary key are passed over.
                    if (cols_txt.Count > 0 && cols_key.Count > 0) {
                        selsql = selsql + " from " + QuoteIdentifier(sch[0]) + "." + QuoteIdentifier(sch[1]);
                        using (DbCommand c = con.CreateCommand()) {
                            c.CommandText = selsql;
                            r = await c.ExecuteReaderAsync();
                            while (await r.ReadAsync()) {
                                bool foundmatch = false;
                                foreach (FieldData cl in cols_txt) {
                                    cl.Selected = false;
                                    string vl = r[cl.Name].ToString();
                                    if (rx.IsMatch(vl)) {
                                        cl.Selected = true;
                                        cl.Value = vl;
                                        foundmatch = true;
                                    }
                                }

                                foreach (FieldData cl in cols_key) {
                                    cl.Value = r[cl.Name].ToString();
                                }
                                foreach (FieldData cl in cols_oth) {
                                    cl.Value = r[cl.Name].ToString();
                                }
                                if (foundmatch) {
                                    TableResult res = new TableResult(cols_txt, cols_key, cols_oth) { Name = sch[1], Schema = sch[0] };
                                    _Results.Add(res);
                                    // The hit is stored before the callback sees it, so a stop
                                    // request still leaves it in _Results.
                                    if (Callback != null) {
                                        if (!Callback.SearchResult(res))
                                            return false;
                                    }
                                }
                            }
                            r.Close();
                        }
                    }
                }
            }
            // True means every entry was examined without a stop request.
            return true;
        }

        /// <summary>
        /// Async twin of SearchProcs. It builds the same header and match list, then hands each
        /// routine that has matches to Callback, which can stop the search by answering false.
        /// </summary>
        private async Task<bool> SearchProcsAsync(DbConnection con, string procs, string searchexpr, bool ignorecase) {
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = procs.Split(',');
            string procsql = "select routine_definition,routine_type,sql_data_access,definer,dtd_identifier from information_schema.routines where routine_schema = @Schema and routine_name = @Proc";
            DbParameter p0, p1;
            using (DbCommand command = con.CreateCommand()) {
                p0 = command.CreateParameter();
                p0.DbType = DbType.String;
                p0.ParameterName = "@Schema";
                command.Parameters.Add(p0);
                p1 = command.CreateParameter();
                p1.DbType = DbType.String;
                p1.ParameterName = "@Proc";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    // Reset on every pass, since the parameter query below takes over the command
                    // text.
                    command.CommandText = procsql;
                    DbDataReader reader = await command.ExecuteReaderAsync();
                    if (await reader.ReadAsync()) {
                        string pfetch = "select parameter_mode,parameter_name,dtd_identifier from information_schema.parameters where specific_schema = @Schema and specific_name = @Proc order by ordinal_position";
                        string sql = reader["routine_definition"].ToString();
                        if (!sql.Contains("\r")) {
                            sql = sql.Replace("\n", "\r\n");
                        }
                        string type = reader["routine_type"].ToString();
                        string access = reader["sql_data_access"].ToString();
                        string definer = reader["definer"].ToString();
                        string dtdid = reader["dtd_identifier"].ToString();
                        reader.Close();
                        command.CommandText = pfetch;
                        reader = await command.ExecuteReaderAsync();
                        // Same header form as SearchProcs, so ReplaceInProc gets the same text
                        // whichever search produced the result.
                        string signature = "CREATE DEFINER=" + definer + " " + type + " " + sch[0] + "." + sch[1] + "(";
                        string pb = "";
                        while (await reader.ReadAsync()) {
                            if (!string.IsNullOrEmpty(reader["parameter_name"].ToString())) {
                                if (string.Compare(type, "function", true) == 0) {
                                    signature += pb + reader["parameter_name"].ToString() + " " + reader["dtd_identifier"].ToString();
                                } else {
                                    signature += pb + reader["parameter_mode"].ToString() + " " + reader["parameter_name"].ToString() + " " + reader["dtd_identifier"].ToString();
                                }
                                pb = ",";
                            }
                        }
                        if (string.Compare(type, "function", true) == 0) {
                            signature += ") RETURNS " + dtdid + " " + access + "\r\n";
                        } else {
                            signature += ") " + access + "\r\n";
                        }
                        ProcResult res = new ProcResult() { Name = sch[1], Schema = sch[0], ProcedureCode = signature + sql, Selected = false, CodeType = DBTFCommons.Data.CodeType.StoredProcedure };
                        foreach (Match m in rx.Matches(res.ProcedureCode)) {
                            ProcMatch mt = new ProcMatch() { Index = m.Index, Length = m.Value.Length, Selected = false };
                            res.AddMatch(mt);
                        }
                        if (res.MatchCount > 0) {
                            _Results.Add(res);
                            // A false answer stops before later routines are read, and SearchAsync
                            // then skips views.
                            if (Callback != null) {
                                if (!Callback.SearchResult(res))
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
        /// Async twin of SearchViews. The definition is appended as the server returns it, and each
        /// view that has matches goes to Callback.
        /// </summary>
        private async Task<bool> SearchViewsAsync(DbConnection con, string views, string searchexpr, bool ignorecase) {
            Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tb = views.Split(',');
            string viewsql = "select table_name, view_definition from INFORMATION_SCHEMA.VIEWS v where v.table_schema = @Schema and v.table_name = @Vw order by 1";
            DbParameter p0, p1;
            using (DbCommand command = con.CreateCommand()) {
                command.CommandText = viewsql;
                p0 = command.CreateParameter();
                p0.DbType = DbType.String;
                p0.ParameterName = "@schema";
                command.Parameters.Add(p0);
                p1 = command.CreateParameter();
                p1.DbType = DbType.String;
                p1.ParameterName = "@Vw";
                command.Parameters.Add(p1);
                foreach (string t in tb) {
                    string[] sch = t.Split('.');
                    p0.Value = sch[0];
                    p1.Value = sch[1];
                    DbDataReader reader = await command.ExecuteReaderAsync(CommandBehavior.SingleRow);
                    if (await reader.ReadAsync()) {
                        string sql = "CREATE VIEW " + t + " AS\r\n";
                        ProcResult res = new ProcResult() { Name = sch[1], Schema = sch[0], ProcedureCode = sql + reader["view_definition"].ToString(), Selected = false, CodeType = DBTFCommons.Data.CodeType.View };
                        foreach (Match m in rx.Matches(res.ProcedureCode)) {
                            ProcMatch mt = new ProcMatch() { Index = m.Index, Length = m.Value.Length, Selected = false };
                            res.AddMatch(mt);
                        }
                        if (res.MatchCount > 0) {
                            _Results.Add(res);
                            if (Callback != null) {
                                // A false answer ends the loop over the remaining views.
                                if (!Callback.SearchResult(res))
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
        /// Async search over the same three kinds as Search, in the same order, reporting hits
        /// through Callback instead of a return value. cont carries a stop request from one step to
        /// the next, so a false answer from the callback ends the whole search. Example: with
        /// tables and procedures both listed, a stop during the table search skips routines and
        /// views.
        /// </summary>
        public async Task SearchAsync(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase) {
            _Results.Clear();
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    bool cont = true;
                    // Awaiting OpenAsync keeps connecting from blocking the caller's thread.
                    await con.OpenAsync();
                    if ((connection.Scope & SearchScope.Tables) == SearchScope.Tables && !string.IsNullOrEmpty(tables)) {
                        cont = await SearchTablesAsync(con, tables, searchexpr, ignorecase);
                    }
                    if (cont && (connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(procedures)) {
                        cont = await SearchProcsAsync(con, procedures, searchexpr, ignorecase);
                    }
                    if (cont && (connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(views)) {
                        await SearchViewsAsync(con, views, searchexpr, ignorecase);
                    }
                } catch {
                    // A failed search reaches the caller, and the callback gets no end signal.
                    throw;
                } finally {
                    if ((con.State & ConnectionState.Open) == ConnectionState.Open)
                        con.Close();
                }
                // A null result tells the callback the search is over. It is sent after early
                // stops as well.
                if (Callback != null) {
                    Callback.SearchResult(null);
                }
            }
        }

        private void ReplaceInTable(ConnectionData connection, TableResult result, string searchexpr, bool ignorecase) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                // Declared outside the try so the catch rolls back only when a transaction was
                // actually begun.
                DbTransaction trs = null;
                try {
                    con.Open();
                    trs = con.BeginTransaction();
                    DbCommand command = con.CreateCommand();
                    command.Transaction = trs;
                    string sql = "update " + QuoteIdentifier(result.Schema) + "." + QuoteIdentifier(result.Name) + " set ";
                    string bff = "";
                    Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    foreach (FieldData fld in result.TextFields) {
                        // Only fields marked Selected are written; fields that did not match, or
                        // that were unmarked, keep their current values.
                        if (fld.Selected) {
                            sql = sql + bff + QuoteIdentifier(fld.Name) + "=@" + fld.Name;
                            bff = ",";
                            DbParameter pr = command.CreateParameter();
                            pr.ParameterName = "@" + fld.Name;
                            // Replace changes every match in the value, each time with the field's
                            // own ReplaceEx, where substitutions such as $1 take effect. Example:
                            // pattern colou?r, value 'red colour' and ReplaceEx 'shade' give 'red
                            // shade'.
                            pr.Value = rx.Replace(fld.Value, fld.ReplaceEx);
                            command.Parameters.Add(pr);
                        }
                    }
                    sql = sql + " where ";
                    bff = "";
                    // Key values are the ones read at search time, so the update reaches the row
                    // whose key still holds those values.
                    foreach (FieldData fld in result.KeyFields) {
                        sql = sql + bff + QuoteIdentifier(fld.Name) + "=@" + fld.Name;
                        bff = " and ";
                        DbParameter pr = command.CreateParameter();
                        pr.ParameterName = "@" + fld.Name;
                        pr.Value = fld.Value;
                        command.Parameters.Add(pr);
                    }
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    // Commit makes the update visible; any exception before it reaches the catch.
                    trs.Commit();
               } catch {
                    if (trs != null) {
                        // Rollback undoes the update if it had run, and then the original
                        // exception is rethrown.
                        trs.Rollback();
                    }
                    throw;
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Edits a stored procedure or function by dropping it and running the edited
        /// ProcedureCode, which holds a full CREATE statement.
        /// </summary>
        private void ReplaceInProc(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase) {
            // The routine is dropped on its own connection before the new text runs. If the
            // replacement or the new text fails, the old text creates it again.
            string code = result.ProcedureCode;
            // If DeleteProcedure throws, nothing has been edited yet and the error reaches the
            // caller with the routine unchanged.
            DeleteProcedure(connection, result);
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    con.Open();
                    DbCommand command = con.CreateCommand();
                    Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    // Each selected match is replaced once, with the search starting at its recorded
                    // position; the last comes first, as a replacement of a different length moves
                    // the text that comes after it.
                    foreach (ProcMatch m in result.Matches.OrderByDescending(x => x.Index)) {
                        if (m.Selected) {
                            // Count 1 limits each call to one replacement, and the search starts
                            // one position before the recorded index, floored at zero. Example:
                            // matches at 40 and 90, with abc replaced by abcdef, are done at 90
                            // first, searching from 89, then at 40, searching from 39; the text
                            // before 40 has not moved.
                            result.ProcedureCode = rx.Replace(result.ProcedureCode, m.ReplaceEx, 1, Math.Max(0, m.Index - 1));
                        }
                    }
                    command.CommandText = result.ProcedureCode;
                    command.Parameters.Clear();
                    command.ExecuteNonQuery();
                } catch {
                    // ProcedureCode is set back too, so the caller's result again shows the text
                    // now on the server. If the restore command itself fails, its exception
                    // reaches the caller instead of the first one.
                    result.ProcedureCode = code;
                    DbCommand restore = con.CreateCommand();
                    restore.CommandText = code;
                    restore.ExecuteNonQuery();
                    throw;
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Edits a view in place with ALTER VIEW at the match positions from the search, using no
        /// transaction and no restore step. On failure the exception propagates after the
        /// connection closes, and result.ProcedureCode keeps the edited text.
        /// </summary>
        private void ReplaceInView(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    con.Open();
                    Regex rx = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    Regex txrx = new Regex("CREATE\\s+VIEW\\s+", RegexOptions.IgnoreCase);
                    // Only the first CREATE VIEW is swapped. In text built by SearchViews, 'CREATE
                    // VIEW ' (12 characters) becomes 'ALTER VIEW ' (11), so everything after it
                    // sits one position earlier than when the matches were recorded, and starting
                    // each search at Index - 1 lands on the recorded match. Example: a match
                    // recorded at 30 now begins at 29, where its search starts.
                    result.ProcedureCode = txrx.Replace(result.ProcedureCode, "ALTER VIEW ", 1);
                    // The last match first, so the stored positions of the others still hold.
                    foreach (ProcMatch m in result.Matches.OrderByDescending(x => x.Index)) {
                        if (m.Selected) {
                            result.ProcedureCode = rx.Replace(result.ProcedureCode, m.ReplaceEx, 1, Math.Max(0, m.Index - 1));
                        }
                    }
                    DbCommand cmd = con.CreateCommand();
                    cmd.CommandText = result.ProcedureCode;
                    cmd.ExecuteNonQuery();
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a search result to the replace step for its runtime type and, for code, its
        /// CodeType. Results of any other type or code type are left untouched. For code results,
        /// ProcedureCode is rewritten in place.
        /// </summary>
        public void Replace(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase) {
            if (result is TableResult) {
                ReplaceInTable(connection, result as TableResult, searchexpr, ignorecase);
            } else if(result is ProcResult) {
                ProcResult pr = result as ProcResult;
                switch (pr.CodeType) {
                    case CodeType.StoredProcedure:
                        ReplaceInProc(connection, pr, searchexpr, ignorecase);
                        break;
                    case CodeType.View:
                        ReplaceInView(connection, pr, searchexpr, ignorecase);
                        break;
                }
            }
        }

        public async Task ReplaceAsync(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase) {
            // Runs Replace on a thread-pool task; an exception from Replace is rethrown when the
            // task is awaited.
            await Task.Factory.StartNew(() => Replace(connection, result, searchexpr, ignorecase));
        }

        private void DeleteTable(ConnectionData connection, TableResult result) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                DbTransaction trs = null;
                try {
                    con.Open();
                    trs = con.BeginTransaction();
                    DbCommand command = con.CreateCommand();
                    command.Transaction = trs;
                    string sql = "delete from " + QuoteIdentifier(result.Schema) + "." + QuoteIdentifier(result.Name) + " where ";
                    string b = "";
                    foreach (FieldData fld in result.KeyFields) {
                        sql = sql + b + QuoteIdentifier(fld.Name) + "=@" + fld.Name;
                        b = " and ";
                        DbParameter pr = command.CreateParameter();
                        pr.ParameterName = "@" + fld.Name;
                        pr.Value = fld.Value;
                        command.Parameters.Add(pr);
                    }
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    trs.Commit();
                } catch {
                    if (trs != null) {
                        trs.Rollback();
                    }
                    throw;
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Drops a stored routine. Its type is read first, because MySQL needs DROP PROCEDURE or
        /// DROP FUNCTION; for example, a function shop.total gives 'drop FUNCTION `shop`.`total`'.
        /// When no routine matches, ExecuteScalar returns null and the ToString call throws, so
        /// nothing is dropped. ReplaceInProc calls this before it creates the routine again.
        /// </summary>
        private void DeleteProcedure(ConnectionData connection, ProcResult result) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    con.Open();
                    string sql = "select routine_type from information_schema.routines where routine_schema = @Schema and routine_name=@Proc";
                    DbCommand command = con.CreateCommand();
                    command.CommandText = sql;
                    DbParameter sch = command.CreateParameter();
                    sch.DbType = DbType.String;
                    sch.ParameterName = "@schema";
                    sch.Value = result.Schema;
                    command.Parameters.Add(sch);
                    DbParameter pr = command.CreateParameter();
                    pr.DbType = DbType.String;
                    pr.ParameterName = "@Proc";
                    pr.Value = result.Name;
                    command.Parameters.Add(pr);
                    sql = command.ExecuteScalar().ToString();
                    // Cleared because the drop statement takes no parameters.
                    command.Parameters.Clear();
                    command.CommandText = "drop " + sql + " " + QuoteIdentifier(result.Schema) + "." + QuoteIdentifier(result.Name);
                    command.ExecuteNonQuery();
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the view named by the result, with schema and name quoted. No existence check is
        /// made, so a missing view makes the server report an error, which propagates after the
        /// connection closes.
        /// </summary>
        private void DeleteView(ConnectionData connection, ProcResult result) {
            DbProviderFactory factory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            using (DbConnection con = factory.CreateConnection()) {
                con.ConnectionString = connection.StringConnection;
                try {
                    con.Open();
                    DbCommand cmd = con.CreateCommand();
                    cmd.CommandText = "drop view " + QuoteIdentifier(result.Schema) + "." + QuoteIdentifier(result.Name);
                    cmd.ExecuteNonQuery();
                } finally {
                    if ((con.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a result to the delete step for its kind, as Replace does: table results delete
        /// the row, procedures and functions are dropped as routines, and views are dropped as
        /// views. Other kinds do nothing.
        /// </summary>
        public void Delete(ConnectionData connection, ObjectResult result) {
            if (result is TableResult) {
                DeleteTable(connection, result as TableResult);
            } else if (result is ProcResult) {
                ProcResult pr = result as ProcResult;
                switch (pr.CodeType) {
                    case CodeType.StoredProcedure:
                        DeleteProcedure(connection, pr);
                        break;
                    case CodeType.View:
                        DeleteView(connection, pr);
                        break;
                }
            }
        }

        public async Task DeleteAsync(ConnectionData connection, ObjectResult result) {
            // Runs Delete on a thread-pool task; its exception is rethrown when the task is
            // awaited.
            await Task.Factory.StartNew(() => Delete(connection, result));
        }
    }
}
