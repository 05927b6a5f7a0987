/*
 * Implements a SQL Server back end for a search-and-replace service over the IDBTFConnection
 * contract. It lists schemas, tables, views and routines, searches text columns and object
 * definitions with a regular expression, and then rewrites or drops what was found. Each schema,
 * search, replace and delete method first runs ValidateUser. ValidateUser decrypts the credentials
 * in the client's connection string, checks them against the configuration entry named by its
 * catalog, and connects with that stored configuration string. Search and SearchAsync fill the
 * per-session _Results list; SearchAsync also pushes each hit to Callback, stops when the callback
 * returns false, and ends with a null result when no exception escapes. Replace and Delete take a
 * search result and build UPDATE, DELETE, ALTER or DROP statements from its schema, name, key
 * values and match positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using DBTFCommons.Interfaces;
using DBTFCommons.Data;
using System.ServiceModel;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Data.SqlClient;
using DBTFWinServiceSqlServer.Properties;

namespace DBTFWinServiceSqlServer
{
    /// <summary>
    /// PerSession gives each client session its own instance, so _Results and Callback belong to
    /// one client. Reentrant lets the instance accept calls while an outgoing call is pending,
    /// which SearchAsync needs when it invokes Callback.SearchResult during a search.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode=InstanceContextMode.PerSession)]
    public class SqlServerService : IDBTFConnection
    {
        #region Funções base

        /// <summary>
        /// Receiver for search hits. SearchAsync sets it from the WCF duplex channel when an
        /// operation context exists; otherwise the value assigned through the property is used, and
        /// null simply means no notifications are sent.
        /// </summary>
        IDBTFSearchCallback _Callback = null;
        public IDBTFSearchCallback Callback { get { return _Callback; } set { _Callback = value; } }
        /// <summary>
        /// Hits of the latest Search or SearchAsync on this instance. Both clear it first and the
        /// Search helpers append to it. Search returns it as an array, and calls that overlap on
        /// one instance share this list.
        /// </summary>
        List<ObjectResult> _Results = new List<ObjectResult>();

        /// <summary>
        /// Wraps an identifier in square brackets and doubles every closing bracket so it can be
        /// spliced into dynamic SQL as one name: "a]b" gives "[a]]b]", and null gives "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Produces deterministic Base64 ciphertext: the same four inputs always give the same
        /// output, which is what lets ValidateUser compare encrypted values directly.
        /// </summary>
        private string Encrypt(string plainText, string PasswordHash, string SaltKey, string VIKey)
        {
            byte[] PlainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // The salt is padded to at least 8 characters because Rfc2898DeriveBytes rejects
            // shorter salts. With its default iteration count it derives a 32-byte key, so
            // Rijndael runs as AES-256 with its default 128-bit block. ASCII encoding turns
            // non-ASCII characters into '?'.
            Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey.PadRight(8)));
            byte[] keyBytes = password.GetBytes(32);
            RijndaelManaged SymmetricKey = new RijndaelManaged();
            SymmetricKey.Mode = CipherMode.CBC;
            // Zero padding fills the last block with 0 bytes and adds no padding marker; Decrypt
            // reads with no padding and trims trailing NULs to undo it. A 5-byte password, for
            // instance, becomes one 16-byte block, which is 24 Base64 characters.
            SymmetricKey.Padding = PaddingMode.Zeros;
            // The IV text is padded with spaces and cut to exactly 16 characters, the block size.
            // "bob" becomes "bob" plus 13 spaces, and a 20-character value keeps only its first
            // 16.
            ICryptoTransform Encryptor = SymmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey.PadRight(16).Substring(0, 16)));
            byte[] encryptedBytes;
            using (MemoryStream MemStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(MemStream, Encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(PlainTextBytes, 0, PlainTextBytes.Length);
                    // FlushFinalBlock writes the last padded block; reading the MemoryStream
                    // before this would miss it.
                    cryptoStream.FlushFinalBlock();
                    encryptedBytes = MemStream.ToArray();
                    cryptoStream.Close();
                }
                MemStream.Close();
            }
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Reverses Encrypt with the same key derivation and IV rules, so all three key strings
        /// must equal those used to encrypt. Because no padding is checked, wrong keys yield
        /// unreadable text rather than an error. Invalid Base64 throws FormatException, and a
        /// decoded length that is not a multiple of 16 fails in the crypto stream.
        /// </summary>
        public static string Decrypt(string encryptedText, string PasswordHash, string SaltKey, string VIKey)
        {
            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
            Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey.PadRight(8)));
            byte[] keyBytes = password.GetBytes(32);
            RijndaelManaged SymmetricKey = new RijndaelManaged();
            SymmetricKey.Mode = CipherMode.CBC;
            SymmetricKey.Padding = PaddingMode.None;
            ICryptoTransform Decryptor = SymmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey.PadRight(16).Substring(0, 16)));
            MemoryStream memoryStream = new MemoryStream(encryptedBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);
            // Plaintext is never longer than the ciphertext, so a buffer of the ciphertext length
            // is enough; only the count returned by the single Read call is decoded.
            byte[] plainTextBytes = new byte[encryptedBytes.Length];
            int decryptedCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            // Trimming NUL characters strips the zero padding Encrypt added; a plaintext that
            // itself ended in NUL characters would lose them as well.
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedCount).TrimEnd("\0".ToCharArray());
        }

        /// <summary>
        /// Checks the credentials inside the client's connection string, then returns the
        /// connection string stored in configuration under the client's Initial Catalog. The
        /// database actually opened and the login used therefore come from configuration; the
        /// client's Data Source is not used here.
        /// </summary>
        private string ValidateUser(ConnectionData cdata)
        {
            // ParseConnectionString decrypts the user and password fields, which hold ciphertext
            // built by ValidateConnectionOptions.
            ConnectionOptions conopt = ParseConnectionString(cdata.StringConnection);
            // Both sides are re-encrypted with the same inputs before comparing; since Encrypt is
            // deterministic, equal ciphertexts mean equal plaintexts. The password uses the user
            // name as IV text, and the user name uses the ERR_NOTALLOWED resource string.
            string encpassword = Encrypt(conopt.Password, Resources.DESCRIPTION, conopt.InitialCatalog, conopt.UserName);
            string encuser = Encrypt(conopt.UserName, Resources.DESCRIPTION, conopt.InitialCatalog, Resources.ERR_NOTALLOWED);
            // The configuration entry is looked up by catalog name. With no such entry the indexer
            // returns null and the call fails with NullReferenceException before any comparison.
            SqlConnectionStringBuilder stored = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings[conopt.InitialCatalog].ConnectionString);
            // The stored values are encrypted with the client's catalog and user name as salt and
            // IV, so the comparison succeeds only when both user and password match. Either
            // mismatch rejects the call with the ERR_NOTALLOWED message.
            if (string.Compare(encuser, Encrypt(stored.UserID, Resources.DESCRIPTION, conopt.InitialCatalog, Resources.ERR_NOTALLOWED)) != 0 || string.Compare(encpassword, Encrypt(stored.Password, Resources.DESCRIPTION, conopt.InitialCatalog, conopt.UserName)) != 0)
            {
                throw new Exception(Resources.ERR_NOTALLOWED);
            }
            return System.Configuration.ConfigurationManager.ConnectionStrings[conopt.InitialCatalog].ConnectionString;
        }

        /// <summary>
        /// This is the same DESCRIPTION resource that GetConnectionOptions reports and that Encrypt
        /// and Decrypt receive as the key-derivation password.
        /// </summary>
        public override string ToString()
        {
            return Resources.DESCRIPTION;
        }

        #endregion

        #region Funções de Conexão

        /// <summary>
        /// Returns a blank template of the connection fields this back end uses: catalog shown,
        /// Windows authentication hidden and off, text fields empty, and the description taken from
        /// resources. ParseConnectionString starts from this template.
        /// </summary>
        public ConnectionOptions GetConnectionOptions()
        {
            return new ConnectionOptions()
            {
                SwowInitialCatalog = true,
                ShowWindowsAuthentication = false,
                DataSource = "",
                Password = "",
                UserName = "",
                Error = "",
                StringConnection = "",
                InitialCatalog = "",
                WindowsAuthentication = false,
                Description = Resources.DESCRIPTION
            };
        }

        /// <summary>
        /// Runs GetConnectionOptions on a thread-pool task; the other non-search Async methods
        /// below wrap their synchronous versions the same way.
        /// </summary>
        public Task<ConnectionOptions> GetConnectionOptionsAsync()
        {
            return Task<ConnectionOptions>.Factory.StartNew(() => GetConnectionOptions());
        }

        /// <summary>
        /// Inverse of the string built by ValidateConnectionOptions. Data Source and Initial
        /// Catalog are copied as they are, while User ID and Password hold Base64 ciphertext and
        /// are decrypted here.
        /// </summary>
        public ConnectionOptions ParseConnectionString(string strconn)
        {
            SqlConnectionStringBuilder ssb = new SqlConnectionStringBuilder(strconn);
            ConnectionOptions copt = GetConnectionOptions();
            copt.DataSource = ssb.DataSource;
            copt.InitialCatalog = ssb.InitialCatalog;
            // The user name must be decrypted first because its plaintext is the IV text for the
            // password. For example, a user ciphertext that decrypts to "sa" means the password is
            // decrypted with "sa" padded to 16 characters.
            copt.UserName = Decrypt(ssb.UserID, Resources.DESCRIPTION, copt.InitialCatalog, Resources.ERR_NOTALLOWED);
            copt.Password = Decrypt(ssb.Password, Resources.DESCRIPTION, copt.InitialCatalog, copt.UserName);
            return copt;
        }

        public Task<ConnectionOptions> ParseConnectionStringAsync(string strconn)
        {
            return Task<ConnectionOptions>.Factory.StartNew(() => ParseConnectionString(strconn));
        }

        /// <summary>
        /// Does not throw for a failed check: any exception, including a catalog missing from
        /// configuration, ends up as its message in conntest.Error. StringConnection is set only
        /// when the credentials match configuration and the stored connection opens.
        /// </summary>
        public ConnectionOptions ValidateConnectionOptions(ConnectionOptions conntest)
        {
            // Built before the try so it is ready for the success path. Its User ID and Password
            // hold Encrypt output that ParseConnectionString can decrypt with the same catalog and
            // user name.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = conntest.DataSource;
            sb.IntegratedSecurity = conntest.WindowsAuthentication;
            sb.Password = Encrypt(conntest.Password, Resources.DESCRIPTION, conntest.InitialCatalog, conntest.UserName);
            sb.UserID = Encrypt(conntest.UserName, Resources.DESCRIPTION, conntest.InitialCatalog, Resources.ERR_NOTALLOWED);
            sb.InitialCatalog = conntest.InitialCatalog;
            try
            {
                string strcon = System.Configuration.ConfigurationManager.ConnectionStrings[conntest.InitialCatalog].ConnectionString;
                SqlConnectionStringBuilder stored = new SqlConnectionStringBuilder(strcon);
                // Here the plain values entered by the user are compared with the plain values in
                // configuration, unlike ValidateUser, which compares re-encrypted forms.
                if (string.Compare(conntest.UserName, stored.UserID) != 0 || string.Compare(conntest.Password, stored.Password) != 0)
                {
                    throw new Exception(Resources.ERR_NOTALLOWED);
                }
                // The test connection uses the stored configuration string, not the one built in
                // sb, so it shows that the configured server and database can be reached with the
                // configured login.
                using (SqlConnection cntest = new SqlConnection(strcon))
                {
                    cntest.Open();
                    // ConnectionState is a flags enum, so the mask tests the Open bit rather than
                    // comparing for equality.
                    if ((cntest.State & ConnectionState.Open) != ConnectionState.Open)
                    {
                        throw new Exception(Resources.ERR_OPENCON);
                    }
                    cntest.Close();
                }
                // Reached only after the credential check and a successful open; on any failure,
                // StringConnection keeps whatever value the caller passed in.
                conntest.StringConnection = sb.ConnectionString;
            }
            catch (Exception exp)
            {
                conntest.Error = exp.Message;
            }
            return conntest;
        }

        public Task<ConnectionOptions> ValidateConnectionOptionsAsync(ConnectionOptions conntest)
        {
            return Task<ConnectionOptions>.Factory.StartNew(() => ValidateConnectionOptions(conntest));
        }

        #endregion

        #region Funções Sync e Async de busca de objetos

        /// <summary>
        /// Lists distinct schema names for the current scope, sorted by the query's ORDER BY.
        /// ValidateUser runs outside the try, so a credential failure reaches the caller, while
        /// errors opening or querying are swallowed and give an empty or partial array.
        /// </summary>
        public string[] GetSchemas(ConnectionData connection)
        {
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                List<string> lsch = new List<string>();
                try
                {
                    dcon.Open();
                    string strsql = "";
                    // A Scope value matching none of the three cases leaves strsql empty.
                    // Executing an empty command throws, the empty catch absorbs it, and the
                    // method returns an empty array.
                    switch (connection.Scope)
                    {
                        case SearchScope.Tables:
                            // UNION, unlike UNION ALL, removes duplicates, so a schema holding
                            // both tables and views appears once; ORDER BY 1 sorts on the single
                            // sch column.
                            strsql = "select distinct table_schema as sch from [INFORMATION_SCHEMA].[TABLES] union select distinct table_schema as sch from [INFORMATION_SCHEMA].[VIEWS] order by 1";
                            break;
                        case SearchScope.Procedures:
                            strsql = "select distinct routine_schema as sch from [INFORMATION_SCHEMA].[ROUTINES] order by 1";
                            break;
                        case SearchScope.TablesAndProcedures:
                            // The third SELECT's column takes the name sch from the first SELECT,
                            // which is the column dr["sch"] reads.
                            strsql = "select distinct table_schema as sch from [INFORMATION_SCHEMA].[TABLES] union select distinct table_schema as sch from [INFORMATION_SCHEMA].[VIEWS] union select distinct routine_schema from [INFORMATION_SCHEMA].[ROUTINES] order by 1";
                            break;
                    }
                    using (SqlCommand cmd = new SqlCommand(strsql, dcon))
                    {
                        // SequentialAccess requires columns to be read in order; each row here
                        // reads only its one column, so that holds.
                        SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (dr.Read())
                        {
                            lsch.Add(dr["sch"].ToString());
                        }
                        dr.Close();
                    }
                }
                catch { }
                finally
                {
                    // Closes the connection even after a swallowed error; the using block would
                    // dispose it in any case.
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
                return lsch.ToArray();
            }
        }

        public Task<string[]> GetSchemasAsync(ConnectionData connection)
        {
            return Task<string[]>.Factory.StartNew(() => GetSchemas(connection));
        }

        /// <summary>
        /// Returns only tables of the schema that have at least one character or text column, since
        /// only those can be searched. '%char%' covers char, varchar, nchar and nvarchar, and
        /// '%text' covers text and ntext. INFORMATION_SCHEMA.COLUMNS also lists view columns, so
        /// views with such columns appear here too.
        /// </summary>
        public string[] GetTables(ConnectionData connection, string schema)
        {
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                List<string> ltabs = new List<string>();
                try
                {
                    dcon.Open();
                    using (SqlCommand cmd = new SqlCommand("select distinct table_name from [INFORMATION_SCHEMA].[COLUMNS] WHERE table_schema = @Schema and (data_type like '%char%' or data_type like '%text') order by 1", dcon))
                    {
                        // The schema travels as a parameter, so a name containing quotes needs no
                        // escaping. A null schema fails at execution, and the empty catch turns
                        // that into an empty array.
                        cmd.Parameters.AddWithValue("@Schema", schema);
                        SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (dr.Read())
                        {
                            ltabs.Add(dr["table_name"].ToString());
                        }
                        dr.Close();
                    }
                }
                catch { /*Erros caso não existam objetos - deve prosseguir o código*/ }
                finally
                {
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
                return ltabs.ToArray();
            }
        }

        public Task<string[]> GetTablesAsync(ConnectionData connection, string schema)
        {
            return Task<string[]>.Factory.StartNew(() => GetTables(connection, schema));
        }

        /// <summary>
        /// Same flow as GetTables, but lists every view of the schema from INFORMATION_SCHEMA.VIEWS
        /// without any column-type filter.
        /// </summary>
        public string[] GetViews(ConnectionData connection, string schema)
        {
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                List<string> ltabs = new List<string>();
                try
                {
                    dcon.Open();
                    using (SqlCommand cmd = new SqlCommand("select distinct table_name from [INFORMATION_SCHEMA].[VIEWS] WHERE table_schema = @Schema order by 1", dcon))
                    {
                        cmd.Parameters.AddWithValue("@Schema", schema);
                        SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (dr.Read())
                        {
                            ltabs.Add(dr["table_name"].ToString());
                        }
                        dr.Close();
                    }
                }
                catch { /*Erros caso não existam objetos - deve prosseguir o código*/ }
                finally
                {
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
                return ltabs.ToArray();
            }
        }

        public Task<string[]> GetViewsAsync(ConnectionData connection, string schema)
        {
            return Task<string[]>.Factory.StartNew(() => GetViews(connection, schema));
        }

        /// <summary>
        /// Lists routine names of the schema from INFORMATION_SCHEMA.ROUTINES, which holds both
        /// stored procedures and functions; the later search tags every one of them as
        /// CodeType.StoredProcedure.
        /// </summary>
        public string[] GetProcedures(ConnectionData connection, string schema)
        {
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                List<string> lproc = new List<string>();
                try
                {
                    dcon.Open();
                    using (SqlCommand cmd = new SqlCommand("select routine_name from [INFORMATION_SCHEMA].[ROUTINES] WHERE routine_schema = @Schema order by 1", dcon))
                    {
                        cmd.Parameters.AddWithValue("@Schema", schema);
                        SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
                        while (dr.Read())
                        {
                            lproc.Add(dr["routine_name"].ToString());
                        }
                        dr.Close();
                    }
                }
                catch { }
                finally
                {
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
                return lproc.ToArray();
            }
        }

        public Task<string[]> GetProceduresAsync(ConnectionData connection, string schema)
        {
            return Task<string[]>.Factory.StartNew(() => GetProcedures(connection, schema));
        }
        #endregion

        #region Funções de localizar


        #region Busca em tabelas

        /// <summary>
        /// Scans each listed table row by row and adds a TableResult for every row where at least
        /// one text column matches the pattern. tables is a comma-separated list of schema.table
        /// pairs such as "dbo.Person,sales.Order". An entry without a dot makes ssp[1] throw, and a
        /// name containing a dot splits in the wrong place.
        /// </summary>
        private void SearchTables(SqlConnection con, string tables, string searchexpr, bool ignorecase)
        {
            // An invalid pattern throws ArgumentException here, before any query runs, and Search
            // lets it reach the caller.
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tabs = tables.Split(',');
            // Metadata query run once per table. Rows with keys=0 are the table's char and text
            // columns, rows with keys=1 are its primary-key columns, and ordering by
            // ordinal_position keeps the SELECT list in table column order. A text column that is
            // also in the key comes back twice, once with each flag.
            using (SqlCommand cmd = new SqlCommand("select 0 as keys, column_name, ordinal_position from [INFORMATION_SCHEMA].[COLUMNS] where table_schema = @Schema and table_name = @Table and (data_type like '%char%' or data_type like '%text') union all select 1 as keys, k.column_name, k.ordinal_position from [INFORMATION_SCHEMA].[KEY_COLUMN_USAGE] k join [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS] c on k.constraint_name = c.constraint_name where k.table_schema = @Schema and k.table_name = @Table and c.constraint_type = 'PRIMARY KEY' order by 3", con))
            {
                // The parameters are created once and only their values change per table, so the
                // same command is re-executed for each entry.
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter table = cmd.Parameters.Add("@Table", SqlDbType.NVarChar);
                foreach (string tab in tabs)
                {
                    string[] ssp = tab.Split('.');
                    schema.Value = ssp[0];
                    table.Value = ssp[1];
                    List<FieldData> textfields = new List<FieldData>();
                    List<FieldData> keyfields = new List<FieldData>();
                    List<FieldData> otherfields = new List<FieldData>();
                    List<string> colnames = new List<string>();
                    // strtemp collects the projection, for example "select [Id],[Name],[Note]" for
                    // a table with key Id and text columns Name and Note. strcom is empty before
                    // the first column and a comma after it.
                    string strtemp = "select ";
                    string strcom = "";

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string colname = dr["column_name"].ToString();
                            // colnames keeps a key column that is also text from being listed
                            // twice in the SELECT.
                            if (!colnames.Contains(colname))
                            {
                                colnames.Add(colname);
                                strtemp += strcom + QuoteName(colname);
                                strcom = ",";
                            }
                            FieldData dtFldCol = new FieldData()
                            {
                                Name = colname
                            };
                            // Key rows go to keyfields and remove an equal field from textfields;
                            // text rows go to textfields only when keyfields holds no equal field.
                            // This keeps the values used to locate the row out of the fields
                            // offered for replacement.
                            int keys = Convert.ToInt32(dr["keys"]);
                            if (keys == 1)
                            {
                                keyfields.Add(dtFldCol);
                                int index = textfields.IndexOf(dtFldCol);
                                if (index >= 0)
                                {
                                    textfields.RemoveAt(index);
                                }
                            }
                            else if (keys == 0)
                            {
                                if (!keyfields.Contains(dtFldCol))
                                {
                                    textfields.Add(dtFldCol);
                                }
                            }
                            else
                            {
                                otherfields.Add(dtFldCol);
                            }
                        }//no caso de colunas com chave e não text, não adiciona                
                        dr.Close();//deve fechar o reader para poder executar o command resultante
                    }
                    // Replace and Delete later find a row only through KeyFields, so a table
                    // without a primary key is skipped, as is one with no text columns left once
                    // key columns are set aside.
                    if (textfields.Count > 0 && keyfields.Count > 0)//sem chave crasha
                    {
                        // Schema and table come from the caller's list, so both are
                        // bracket-quoted; only columns reported by the metadata query are
                        // selected.
                        strtemp += " from " + QuoteName(ssp[0]) + "." + QuoteName(ssp[1]);
                        using (SqlCommand cselect = new SqlCommand(strtemp, con))
                        {
                            // Every row of the table is read, and the pattern is applied on the
                            // client, not in SQL.
                            using (SqlDataReader dr = cselect.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    bool match = false;
                                    // Selected is reset for every row so that each flag reflects
                                    // only the current row. A NULL column reads as DBNull, whose
                                    // ToString is empty, so a pattern that matches the empty
                                    // string, like ^$, also hits NULLs.
                                    foreach (FieldData dtFld in textfields)
                                    {
                                        dtFld.Selected = false;
                                        string text = dr[dtFld.Name].ToString();
                                        if (regsearch.IsMatch(text))
                                        {
                                            dtFld.Selected = true;
                                            dtFld.Value = text;
                                            match = true;
                                        }
                                    }

                                    // Key and other values are read for every row, matching or
                                    // not, so that a hit carries the key needed to find its row
                                    // again.
                                    foreach (FieldData dtFldkeys in keyfields)
                                    {
                                        dtFldkeys.Value = dr[dtFldkeys.Name].ToString();
                                    }

                                    foreach (FieldData dtFldOther in otherfields)
                                    {
                                        dtFldOther.Value = dr[dtFldOther.Name].ToString();
                                    }

                                    // The same FieldData instances are reused and rewritten on
                                    // each following row, and these lists are what each
                                    // TableResult is built from.
                                    if (match)
                                    {
                                        TableResult res = new TableResult(textfields, keyfields, otherfields)
                                        {
                                            Name = ssp[1],
                                            Schema = ssp[0]
                                        };
                                        _Results.Add(res);
                                    }
                                }
                                dr.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as SearchTables using the asynchronous reader calls, with one addition: each
        /// hit is also sent to Callback. A false reply stops all remaining tables and returns
        /// false, so SearchAsync skips the later phases.
        /// </summary>
        private async Task<bool> SearchTablesAsync(SqlConnection con, string tables, string searchexpr, bool ignorecase)
        {
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] tabs = tables.Split(',');
            using (SqlCommand cmd = new SqlCommand("select 0 as keys, column_name, ordinal_position from [INFORMATION_SCHEMA].[COLUMNS] where table_schema = @Schema and table_name = @Table and (data_type like '%char%' or data_type like '%text') union all select 1 as keys, k.column_name, k.ordinal_position from [INFORMATION_SCHEMA].[KEY_COLUMN_USAGE] k join [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS] c on k.constraint_name = c.constraint_name where k.table_schema = @Schema and k.table_name = @Table and c.constraint_type = 'PRIMARY KEY' order by 3", con))
            {
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter table = cmd.Parameters.Add("@Table", SqlDbType.NVarChar);
                foreach (string tab in tabs)
                {
                    string[] ssp = tab.Split('.');
                    schema.Value = ssp[0];
                    table.Value = ssp[1];
                    List<FieldData> textfields = new List<FieldData>();
                    List<FieldData> keyfields = new List<FieldData>();
                    List<FieldData> otherfields = new List<FieldData>();
                    List<string> colnames = new List<string>();
                    string strtemp = "select ";
                    string strcom = "";

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            string colname = dr["column_name"].ToString();
                            if (!colnames.Contains(colname))
                            {
                                colnames.Add(colname);
                                strtemp += strcom + QuoteName(colname);
                                strcom = ",";
                            }
                            FieldData dtFldCol = new FieldData()
                            {
                                Name = colname
                            };
                            int keys = Convert.ToInt32(dr["keys"]);
                            if (keys == 1)
                            {
                                keyfields.Add(dtFldCol);
                                int index = textfields.IndexOf(dtFldCol);
                                if (index >= 0)
                                {
                                    textfields.RemoveAt(index);
                                }
                            }
                            else if (keys == 0)
                            {
                                if (!keyfields.Contains(dtFldCol))
                                {
                                    textfields.Add(dtFldCol);
                                }
                            }
                            else
                            {
                                otherfields.Add(dtFldCol);
                            }
                        }//no caso de colunas com chave e não text, não adiciona                
                        dr.Close();//deve fechar o reader para poder executar o command resultante
                    }
                    if (textfields.Count > 0 && keyfields.Count > 0)//sem chave crasha
                    {
                        strtemp += " from " + QuoteName(ssp[0]) + "." + QuoteName(ssp[1]);
                        using (SqlCommand cselect = new SqlCommand(strtemp, con))
                        {
                            using (SqlDataReader dr = await cselect.ExecuteReaderAsync())
                            {
                                while (await dr.ReadAsync())
                                {
                                    bool match = false;
                                    foreach (FieldData dtFld in textfields)
                                    {
                                        dtFld.Selected = false;
                                        string text = dr[dtFld.Name].ToString();
                                        if (regsearch.IsMatch(text))
                                        {
                                            dtFld.Selected = true;
                                            dtFld.Value = text;
                                            match = true;
                                        }
                                    }

                                    foreach (FieldData dtFldkeys in keyfields)
                                    {
                                        dtFldkeys.Value = dr[dtFldkeys.Name].ToString();
                                    }

                                    foreach (FieldData dtFldOther in otherfields)
                                    {
                                        dtFldOther.Value = dr[dtFldOther.Name].ToString();
                                    }

                                    if (match)
                                    {
                                        TableResult res = new TableResult(textfields, keyfields, otherfields)
                                        {
                                            Name = ssp[1],
                                            Schema = ssp[0]
                                        };
                                        _Results.Add(res);
                                        // A hit is stored in _Results before the callback sees it,
                                        // so a stopped search still keeps the hit that was
                                        // refused.
                                        if (Callback != null)
                                        {
                                            if (!Callback.SearchResult(res))
                                            {
                                                // Returning from inside the using blocks disposes
                                                // both readers and the metadata command on the way
                                                // out.
                                                return false;
                                            }
                                        }
                                    }
                                }
                                dr.Close();
                            }
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region Busca em procedures

        /// <summary>
        /// For each schema.name entry, loads the routine's full definition and adds a ProcResult
        /// holding the position and length of every match in it. OBJECT_DEFINITION is used because
        /// ROUTINE_DEFINITION in INFORMATION_SCHEMA.ROUTINES holds only the first 4000 characters.
        /// </summary>
        private void SearchProcs(SqlConnection con, string procs, string searchexpr, bool ignorecase)
        {
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] vps = procs.Split(',');
            // QUOTENAME on the server builds the two-part name OBJECT_ID needs, so the values stay
            // parameters. If the definition is not visible to the login, OBJECT_DEFINITION returns
            // NULL, which reads as an empty string and yields no match.
            using (SqlCommand cmd = new SqlCommand("select routine_name, object_definition(object_id(quotename(@Schema) + '.' + quotename(@Proc))) as routine_definition from [INFORMATION_SCHEMA].[ROUTINES] p where p.routine_schema = @Schema and p.routine_name = @Proc order by 1", con))
            {
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter proc = cmd.Parameters.Add("@Proc", SqlDbType.NVarChar);
                foreach (string vp in vps)
                {
                    string[] ssp = vp.Split('.');
                    schema.Value = ssp[0];
                    proc.Value = ssp[1];
                    // SingleRow is enough because schema and name identify one routine; an entry
                    // naming no routine reads no row and is skipped.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.Read())
                        {
                            ProcResult result = new ProcResult()
                            {
                                Name = ssp[1],
                                Schema = ssp[0],
                                ProcedureCode = dr["routine_definition"].ToString(),
                                Selected = false,
                                CodeType = CodeType.StoredProcedure
                            };
                            // Matches are non-overlapping and in ascending order. For the pattern
                            // "Foo" in "select Foo from Foo", they are Index 7 and Index 16, each
                            // with Length 3; ReplaceInProc later relies on these positions.
                            foreach (Match match in regsearch.Matches(result.ProcedureCode))
                            {
                                ProcMatch procmatch = new ProcMatch()
                                {
                                    Index = match.Index,
                                    Length = match.Value.Length,
                                    Selected = false
                                };
                                result.AddMatch(procmatch);
                            }
                            // Only routines where at least one match was recorded are kept.
                            if (result.MatchCount > 0)
                            {
                                _Results.Add(result);
                            }
                        }
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Async counterpart of SearchProcs; each kept result is also passed to Callback, and a
        /// false reply ends the search with false.
        /// </summary>
        private async Task<bool> SearchProcsAsync(SqlConnection con, string procs, string searchexpr, bool ignorecase)
        {
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] vps = procs.Split(',');
            using (SqlCommand cmd = new SqlCommand("select routine_name, object_definition(object_id(quotename(@Schema) + '.' + quotename(@Proc))) as routine_definition from [INFORMATION_SCHEMA].[ROUTINES] p where p.routine_schema = @Schema and p.routine_name = @Proc order by 1", con))
            {
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter proc = cmd.Parameters.Add("@Proc", SqlDbType.NVarChar);
                foreach (string vp in vps)
                {
                    string[] ssp = vp.Split('.');
                    schema.Value = ssp[0];
                    proc.Value = ssp[1];
                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync(CommandBehavior.SingleRow))
                    {
                        if (await dr.ReadAsync())
                        {
                            ProcResult result = new ProcResult()
                            {
                                Name = ssp[1],
                                Schema = ssp[0],
                                ProcedureCode = dr["routine_definition"].ToString(),
                                Selected = false,
                                CodeType = CodeType.StoredProcedure
                            };
                            foreach (Match match in regsearch.Matches(result.ProcedureCode))
                            {
                                ProcMatch procmatch = new ProcMatch()
                                {
                                    Index = match.Index,
                                    Length = match.Value.Length,
                                    Selected = false
                                };
                                result.AddMatch(procmatch);
                            }
                            if (result.MatchCount > 0)
                            {
                                _Results.Add(result);
                                if (Callback != null)
                                {
                                    if (!Callback.SearchResult(result))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        dr.Close();
                    }
                }
            }
            return true;
        }

        #endregion

        #region Busca em views

        /// <summary>
        /// Same flow as SearchProcs for views. It reads view_definition from
        /// INFORMATION_SCHEMA.VIEWS and tags results as CodeType.View, so Replace and Delete choose
        /// the view paths.
        /// </summary>
        private void SearchViews(SqlConnection con, string views, string searchexpr, bool ignorecase)
        {
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] vps = views.Split(',');
            using (SqlCommand cmd = new SqlCommand("select table_name, view_definition from [INFORMATION_SCHEMA].[VIEWS] v where v.table_schema = @Schema and v.table_name = @Vw order by 1", con))
            {
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter view = cmd.Parameters.Add("@Vw", SqlDbType.NVarChar);
                foreach (string vp in vps)
                {
                    string[] ssp = vp.Split('.');
                    schema.Value = ssp[0];
                    view.Value = ssp[1];
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.Read())
                        {
                            ProcResult result = new ProcResult()
                            {
                                Name = ssp[1],
                                Schema = ssp[0],
                                ProcedureCode = dr["view_definition"].ToString(),
                                Selected = false,
                                CodeType = CodeType.View
                            };
                            foreach (Match match in regsearch.Matches(result.ProcedureCode))
                            {
                                ProcMatch procmatch = new ProcMatch()
                                {
                                    Index = match.Index,
                                    Length = match.Value.Length,
                                    Selected = false
                                };
                                result.AddMatch(procmatch);
                            }
                            if (result.MatchCount > 0)
                            {
                                _Results.Add(result);
                            }
                        }
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Async counterpart of SearchViews, with the same callback and stop rule as the other
        /// async searches.
        /// </summary>
        private async Task<bool> SearchViewsAsync(SqlConnection con, string views, string searchexpr, bool ignorecase)
        {
            Regex regsearch = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
            string[] vps = views.Split(',');
            using (SqlCommand cmd = new SqlCommand("select table_name, view_definition from [INFORMATION_SCHEMA].[VIEWS] v where v.table_schema = @Schema and v.table_name = @Vw order by 1", con))
            {
                SqlParameter schema = cmd.Parameters.Add("@Schema", SqlDbType.NVarChar);
                SqlParameter view = cmd.Parameters.Add("@Vw", SqlDbType.NVarChar);
                foreach (string vp in vps)
                {
                    string[] ssp = vp.Split('.');
                    schema.Value = ssp[0];
                    view.Value = ssp[1];
                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync(CommandBehavior.SingleRow))
                    {
                        if (await dr.ReadAsync())
                        {
                            ProcResult result = new ProcResult()
                            {
                                Name = ssp[1],
                                Schema = ssp[0],
                                ProcedureCode = dr["view_definition"].ToString(),
                                Selected = false,
                                CodeType = CodeType.View
                            };
                            foreach (Match match in regsearch.Matches(result.ProcedureCode))
                            {
                                ProcMatch procmatch = new ProcMatch()
                                {
                                    Index = match.Index,
                                    Length = match.Value.Length,
                                    Selected = false
                                };
                                result.AddMatch(procmatch);
                            }
                            if (result.MatchCount > 0)
                            {
                                _Results.Add(result);
                                if (Callback != null)
                                {
                                    if (!Callback.SearchResult(result))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        dr.Close();
                    }
                }
            }
            return true;
        }

        #endregion

        #region gerenciamento das buscas

        /// <summary>
        /// Runs the table, procedure and view searches in that order over one connection and
        /// returns every hit. Any exception, such as an invalid pattern or a malformed list entry,
        /// propagates after the connection is closed, and _Results then holds the hits found before
        /// it.
        /// </summary>
        public ObjectResult[] Search(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            // Clearing first keeps hits from an earlier search on this session out of the result.
            _Results.Clear();
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    dcon.Open();
                    // Scope is tested as bit flags, and a null or empty list skips its phase; hits
                    // accumulate in _Results in phase order.
                    if ((connection.Scope & SearchScope.Tables) == SearchScope.Tables && !string.IsNullOrEmpty(tables))
                    {
                        SearchTables(dcon, tables, searchexpr, ignorecase);
                    }
                    if ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(procedures))
                    {
                        SearchProcs(dcon, procedures, searchexpr, ignorecase);
                    }
                    if ((connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(views))
                    {
                        SearchViews(dcon, views, searchexpr, ignorecase);
                    }
                }
                catch { /* Erros não esperados: chegam a quem chamou. */ throw; }
                finally
                {
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
            }
            return _Results.ToArray();
        }

        /// <summary>
        /// Streams hits instead of returning them. Each phase runs only while no earlier phase was
        /// stopped by the callback, and a null SearchResult marks the end. The returned Task
        /// completes after that final notification.
        /// </summary>
        public async Task SearchAsync(ConnectionData connection, string tables, string views, string procedures, string searchexpr, bool ignorecase)
        {
            // Over WCF the hits go back through the duplex channel of the calling client.
            if (OperationContext.Current != null)
                Callback = OperationContext.Current.GetCallbackChannel<IDBTFSearchCallback>();
            _Results.Clear();
            // ValidateUser runs before the try, so a credential failure reaches the caller without
            // any end marker being sent.
            using (SqlConnection dcon = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    await dcon.OpenAsync();
                    // sucs becomes false when the callback refuses a hit, and the later phases are
                    // then skipped.
                    bool sucs = true;
                    if ((connection.Scope & SearchScope.Tables) == SearchScope.Tables && !string.IsNullOrEmpty(tables))
                    {
                        sucs = await SearchTablesAsync(dcon, tables, searchexpr, ignorecase);
                    }
                    if (sucs && (connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(procedures))
                    {
                        sucs = await SearchProcsAsync(dcon, procedures, searchexpr, ignorecase);
                    }
                    if (sucs && (connection.Scope & SearchScope.Procedures) == SearchScope.Procedures && !string.IsNullOrEmpty(views))
                    {
                        sucs = await SearchViewsAsync(dcon, views, searchexpr, ignorecase);
                    }
                }
                catch /* Erros não esperados: chegam a quem chamou, sem o fim da busca. */
                {
                    throw;
                }
                finally
                {
                    if ((dcon.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        dcon.Close();
                    }
                }
            }
            // The end marker is sent after the connection closes, also when the callback stopped
            // the search early; its return value is ignored.
            if (Callback != null)
            {
                Callback.SearchResult(null);
            }
        }

        #endregion

        #endregion

        #region Funções de Substituição

        private void ReplaceInTable(ConnectionData connection, TableResult result, string searchexpr, bool ignorecase)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                SqlTransaction trans = null;
                try
                {
                    con.Open();
                    trans = con.BeginTransaction();
                    // The command must be enlisted in the transaction, because SqlClient refuses
                    // to run a command without it while the connection has a pending local
                    // transaction.
                    SqlCommand cmd = new SqlCommand("", con, trans);
                    string strupd = "update " + QuoteName(result.Schema) + "." + QuoteName(result.Name) + " set ";
                    string strcom = "";
                    // pindex numbers the parameters across both loops, so SET and WHERE parameter
                    // names never collide.
                    int pindex = 0;
                    Regex regreplace = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    foreach (FieldData fd in result.TextFields)
                    {
                        if (fd.Selected)
                        {
                            strupd += strcom + QuoteName(fd.Name) + "=@p" + pindex;
                            strcom = ",";
                            // Replace without a count changes every match in the stored value, so
                            // "Smith Smith" becomes "Jones Jones". ReplaceEx is a replacement
                            // pattern, so $1 and similar tokens refer to the pattern's groups.
                            cmd.Parameters.AddWithValue("@p" + pindex, regreplace.Replace(fd.Value, fd.ReplaceEx));
                            pindex++;
                        }
                    }
                    // With no Selected field the statement reads "set  where", which the server
                    // rejects; that error is rolled back and rethrown like any other.
                    strupd += " where ";
                    strcom = "";
                    foreach (FieldData fd in result.KeyFields)
                    {
                        strupd += strcom + QuoteName(fd.Name) + "=@p" + pindex;
                        strcom = " and ";
                        // Key values were read as strings, and the server converts them to the
                        // column types when comparing.
                        cmd.Parameters.AddWithValue("@p" + pindex, fd.Value);
                        pindex++;
                    }
                    cmd.CommandText = strupd;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch
                {
                    // Rollback runs only when BeginTransaction succeeded, and the original
                    // exception is then rethrown unchanged.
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
        /// Rewrites a routine by turning its stored definition into an ALTER statement,
        /// substituting the selected matches, and executing the whole text as one batch without a
        /// transaction. The edited text is written back into result.ProcedureCode.
        /// </summary>
        private void ReplaceInProc(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    con.Open();
                    Regex regreplace = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    Regex regproc = new Regex(@"CREATE\s+(PROCEDURE|FUNCTION|TRIGGER)\s+", RegexOptions.IgnoreCase);
                    // Only the first CREATE PROCEDURE, FUNCTION or TRIGGER is changed, keeping the
                    // keyword as written and collapsing the following whitespace to one space.
                    // Running the text therefore alters the existing object rather than failing
                    // because it already exists.
                    result.ProcedureCode = regproc.Replace(result.ProcedureCode, @"ALTER $1 ", 1);
                    // Working from the last match to the first leaves the text before each
                    // position untouched, so earlier recorded indexes still point into unchanged
                    // text.
                    foreach (ProcMatch match in result.Matches.OrderByDescending(m => m.Index))
                    {
                        if (match.Selected)
                        {
                            // Each selected match is replaced once, with its own ReplaceEx, at the
                            // first pattern match found starting one character before its recorded
                            // index. Index 16 starts the scan at 15, and Index 0 starts it at 0.
                            result.ProcedureCode = regreplace.Replace(result.ProcedureCode, match.ReplaceEx, 1, Math.Max(0, match.Index - 1));
                        }
                    }
                    // Any server error, such as a syntax error in the edited text, reaches the
                    // caller after the finally closes the connection.
                    SqlCommand cmd = new SqlCommand(result.ProcedureCode, con);
                    cmd.ExecuteNonQuery();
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
        /// Same steps as ReplaceInProc for a view: the first CREATE VIEW becomes ALTER VIEW,
        /// selected matches are replaced from last to first, and the batch runs without a
        /// transaction.
        /// </summary>
        private void ReplaceInView(ConnectionData connection, ProcResult result, string searchexpr, bool ignorecase)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    con.Open();
                    Regex regreplace = ignorecase ? new Regex(searchexpr, RegexOptions.IgnoreCase) : new Regex(searchexpr);
                    Regex regproc = new Regex(@"CREATE\s+VIEW\s+", RegexOptions.IgnoreCase);
                    result.ProcedureCode = regproc.Replace(result.ProcedureCode, @"ALTER VIEW ", 1);
                    foreach (ProcMatch match in result.Matches.OrderByDescending(m => m.Index))
                    {
                        if (match.Selected)
                        {
                            result.ProcedureCode = regreplace.Replace(result.ProcedureCode, match.ReplaceEx, 1, Math.Max(0, match.Index - 1));
                        }
                    }
                    SqlCommand cmd = new SqlCommand(result.ProcedureCode, con);
                    cmd.ExecuteNonQuery();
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
        /// Dispatches on the result's runtime type and CodeType. A null result, another
        /// ObjectResult type, or a CodeType other than these two does nothing.
        /// </summary>
        public void Replace(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {
            if (result is TableResult)
            {
                ReplaceInTable(connection, result as TableResult, searchexpr, ignorecase);
            }
            else if (result is ProcResult)
            {
                ProcResult res = result as ProcResult;
                switch (res.CodeType)
                {
                    case CodeType.StoredProcedure:
                        ReplaceInProc(connection, res, searchexpr, ignorecase);
                        break;
                    case CodeType.View:
                        ReplaceInView(connection, res, searchexpr, ignorecase);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs Replace on a thread-pool task; its exceptions surface when the task is awaited.
        /// </summary>
        public Task ReplaceAsync(ConnectionData connection, ObjectResult result, string searchexpr, bool ignorecase)
        {
            return Task.Factory.StartNew(() => Replace(connection, result, searchexpr, ignorecase));
        }
        #endregion

        #region Funções de delete

        private void DeleteTable(ConnectionData connection, TableResult result)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                SqlTransaction trans = null;
                try
                {
                    con.Open();
                    trans = con.BeginTransaction();
                    SqlCommand cmd = new SqlCommand("", con, trans);
                    // Schema and table names are bracket-quoted, and the key values go in as
                    // parameters @p0, @p1 and so on.
                    string strdel = "delete " + QuoteName(result.Schema) + "." + QuoteName(result.Name) + " where ";
                    string strcom = "";
                    int pindex = 0;
                    foreach (FieldData fd in result.KeyFields)
                    {
                        strdel += strcom + QuoteName(fd.Name) + "=@p" + pindex;
                        strcom = " and ";
                        cmd.Parameters.AddWithValue("@p" + pindex, fd.Value);
                        pindex++;
                    }
                    cmd.CommandText = strdel;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch
                {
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
        /// Drops a routine, taking the DROP keyword from its definition, since procedures,
        /// functions and triggers each need their own DROP statement.
        /// </summary>
        private void DeleteProcedure(ConnectionData connection, ProcResult result)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    con.Open();
                    // Finds CREATE or ALTER followed by PROCEDURE, FUNCTION or TRIGGER and the
                    // object's name, optionally bracketed and optionally schema-qualified. Schema
                    // and name are regex-escaped so dots or brackets in them match literally, and
                    // group 1 captures the object kind.
                    Regex regproc = new Regex("(?:create|alter)\\s+(procedure|function|trigger)\\s+(?:\\[?" + Regex.Escape(result.Schema ?? "") + "\\]?\\.)?\\[?" + Regex.Escape(result.Name ?? "") + "\\]?", RegexOptions.IgnoreCase);
                    Match m = regproc.Match(result.ProcedureCode);
                    // Result expands $1 into the drop keyword; for example, "CREATE FUNCTION
                    // dbo.fnTotal" gives "drop FUNCTION ". When the definition does not match,
                    // Result throws NotSupportedException and nothing is dropped.
                    string strtemp = m.Result(@"drop $1 ");
                    // The object name comes from the result's fields, bracket-quoted, not from the
                    // matched text.
                    SqlCommand cmd = new SqlCommand(strtemp + QuoteName(result.Schema) + "." + QuoteName(result.Name), con);
                    cmd.ExecuteNonQuery();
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
        /// Drops the view by its bracket-quoted schema and name, with no transaction and no check
        /// of its definition.
        /// </summary>
        private void DeleteView(ConnectionData connection, ProcResult result)
        {
            using (SqlConnection con = new SqlConnection(ValidateUser(connection)))
            {
                try
                {
                    con.Open();
                    string strdel = "drop view ";
                    SqlCommand cmd = new SqlCommand(strdel + QuoteName(result.Schema) + "." + QuoteName(result.Name), con);
                    cmd.ExecuteNonQuery();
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
        /// Same dispatch as Replace: table rows are deleted, routines and views are dropped, and
        /// any other input does nothing.
        /// </summary>
        public void Delete(ConnectionData connection, ObjectResult result)
        {
            if (result is TableResult)
            {
                DeleteTable(connection, result as TableResult);
            }
            else if (result is ProcResult)
            {
                ProcResult res = result as ProcResult;
                switch (res.CodeType)
                {
                    case CodeType.StoredProcedure:
                        DeleteProcedure(connection, res);
                        break;
                    case CodeType.View:
                        DeleteView(connection, res);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs Delete on a thread-pool task; its exceptions surface when the task is awaited.
        /// </summary>
        public Task DeleteAsync(ConnectionData connection, ObjectResult result)
        {
            return Task.Factory.StartNew(() => Delete(connection, result));
        }
        #endregion
    }
}
