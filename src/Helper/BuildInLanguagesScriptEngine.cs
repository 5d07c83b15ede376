/*
 * Seeds and aligns the [Translation] and [Language] tables on one connection and transaction
 * supplied by the caller. For each built-in language, DoWork first makes sure a [Language] row
 * exists that is its own default. It then parses the embedded CSV text, replaces that language's
 * locked rows with the parsed ones, and adds unlocked rows for reference-table entries that still
 * lack a translation key. If [Language] has a DefaultLanguage column, each language whose default
 * is another language is aligned with it: missing Key/Property pairs are copied in and surplus
 * ones deleted. Rows pass between steps as DataTables with Key, Property, Wert and optionally
 * Locked.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using BriraFen.Lbw.Database.Resources;

namespace BriraFen.Lbw.Database.Helper
{
    internal class BuildInLanguagesScriptEngine
    {
        /// <summary>
        /// Connection every command in this class runs on. Nothing here opens, closes or disposes
        /// it, so it must already be open when DoWork is called.
        /// </summary>
        private SqlConnection conn;
        /// <summary>
        /// Transaction assigned to every command, so all deletes and inserts made here commit or
        /// roll back together under the caller's control.
        /// </summary>
        private SqlTransaction tran;

        internal BuildInLanguagesScriptEngine(SqlConnection conn, SqlTransaction tran)
        {
            this.conn = conn;
            this.tran = tran;
        }

        #region Properties

        private SqlConnection Connection
        {
            get
            {
                return this.conn;
            }
        }

        private SqlTransaction Transaction
        {
            get
            {
                return this.tran;
            }
        }

        #endregion

        /// <summary>
        /// Processes the three built-in languages in list order, then runs the optional alignment.
        /// Any SQL or parsing failure propagates to the caller while the statements already run are
        /// still inside the uncommitted transaction, so rollback is the caller's decision.
        /// </summary>
        internal void DoWork()
        {
            string sprache_id = string.Empty;
            string sprache_bez = string.Empty;
            string sprache_text = string.Empty;
            DataTable dt = null;

            List<string[]> lines = null;
            try
            {
                // Each entry is {Id, display name, CSV text}. The Id must fit the two-character
                // NVarChar parameters used throughout, and the CSV text is what
                // GetLockedTranslation parses.
                lines = new List<string[]>();
                lines.Add(new string[] { "de", "Deutsch", Languages.Liegenschaftsbewertung_de });
                lines.Add(new string[] { "en", "Englisch", Languages.Liegenschaftsbewertung_en });
                lines.Add(new string[] { "sl", "Slowenisch", Languages.Liegenschaftsbewertung_sl });

                foreach (string[] row in lines)
                {
                    sprache_id = row[0];
                    sprache_bez = row[1];
                    sprache_text = row[2];

                    #region standard-Übersetzung
                    // Runs first so that the [Language] row exists, and points to itself as
                    // default, before any translation for that language is written.
                    this.CheckDefaultLanguage(sprache_id, sprache_bez);
                    // gesperrte Sprachdateien löschen
                    dt = this.GetLockedTranslation(sprache_text);
                    // Only Locked = 1 rows are removed, so unlocked rows, such as those generated
                    // from reference tables below, survive repeated runs.
                    this.ClearLockedTranslationByLanguage(sprache_id);
                    // Übersetzung auftragen
                    this.InsertTranslationsByLanguage(sprache_id, dt);
                    #endregion

                    #region Übersetzung für generierte Einträge
                    // Must come after the CSV insert. The query skips keys that already have a
                    // translation in this language, so a key supplied by the resource is not
                    // generated a second time.
                    dt = this.GetReferenzTabellenTranslation(sprache_id);
                    this.InsertTranslationsByLanguage(sprache_id, dt);
                    #endregion
                }

                // Sprachen abgleichen
                if (this.CanCleanLanguage)
                {
                    // Only reached when [Language] has a DefaultLanguage column; without it there
                    // is no source language to align against.
                    this.CleanLanguages();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Aligns every language whose DefaultLanguage names a different language with that
        /// default. After CheckDefaultLanguage the built-in languages are their own default, so
        /// GetLanguages skips them as targets and they act only as sources.
        /// </summary>
        private void CleanLanguages()
        {
            string default_lang = string.Empty;
            List<string> langs = null;

            // welche Sprachen sind in Tabelle [Language] vorhanden?
            langs = this.GetLanguages();
            foreach (string lang in langs)
            {
                // The default is looked up again for each language. For example, a row with Id
                // 'at' and DefaultLanguage 'de' makes 'de' the source and 'at' the target.
                default_lang = this.GetDefaultLanguage(lang);
                this.Sprachenabgleich(default_lang, lang);
            }
        }

        /// <summary>
        /// Makes the target's set of Key/Property pairs equal to the source's. Pairs found only in
        /// the source are inserted with the source's Wert and Locked value, and pairs found only in
        /// the target are deleted. Wert of pairs present in both is left as it is.
        /// </summary>
        private void Sprachenabgleich(string quellsprache, string zielsprache)
        {
            DataTable dt = null;

            // füge fehlende Übersetzung auf zielsprache hinzu
            dt = this.GetLanguageDifferences(quellsprache, zielsprache);
            // The difference table has four columns, so InsertTranslationsByLanguage keeps the
            // source row's Locked value instead of forcing 1.
            this.InsertTranslationsByLanguage(zielsprache, dt);
            // lösche nicht vorhandene Übersetzung auf zielsprache
            dt = this.GetLanguageDifferences(zielsprache, quellsprache);
            // The arguments are swapped here to get the target rows that are missing from the
            // source. Only their Key and Property columns are used by the delete.
            this.DeleteTranslationByLanguage(zielsprache, dt);
        }

        #region gesperrte Übersetzungen

        /// <summary>
        /// Deletes every locked translation of one language with a single parameterized statement.
        /// </summary>
        private void ClearLockedTranslationByLanguage(string language)
        {
            SqlCommand sCmd = null;

            try
            {
                sCmd = new SqlCommand("DELETE FROM [Translation] " +
                                      "WHERE [Sprache] = @Sprache AND [Locked] = 1");
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                // Allows 90 seconds beyond the connection timeout; for example, a 15 second
                // connection timeout gives this delete 105 seconds.
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout + 90;
                sCmd.Parameters.Add("@Sprache",
                                        SqlDbType.NVarChar,
                                        2).Value = language;
                sCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts each row of dt as a [Translation] row for the given language by concatenating
        /// literal INSERT statements and sending them in batches. dt needs Key, Property and Wert
        /// columns. A null dt throws as soon as its rows are read, and an empty dt sends nothing.
        /// </summary>
        private void InsertTranslationsByLanguage(string language, DataTable dt)
        {
            DataRow dr = null;
            SqlCommand sCmd = null;
            StringBuilder sb = null;
            string key = string.Empty;
            string property = string.Empty;
            string wert = string.Empty;
            int locked = 1;
            // Values are embedded as N'...' literals, so every single quote is doubled to keep the
            // statement well formed; for example, l'eau becomes l''eau.
            string sprache = (language ?? string.Empty).Replace("'", "''");

            sb = new StringBuilder();

            try
            {
                // Inhalt Tabelle [Translation] importieren
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];

                    key = dr["Key"].ToString().Replace("'", "''");
                    property = dr["Property"].ToString().Replace("'", "''");
                    wert = dr["Wert"].ToString().Replace("'", "''");
                    // A table with a fourth column supplies its own Locked value: 0 for
                    // reference-table rows, the source value during alignment. The three-column
                    // CSV table gets 1. The value must parse as an integer.
                    if (dt.Columns.Count > 3)
                    { locked = int.Parse(dr["Locked"].ToString()); }
                    else
                    { locked = 1; }

                    sb.AppendLine(string.Format(
                                "INSERT INTO [Translation] ([Key], [Property], [Sprache], [Wert], [Locked]) " +
                                "VALUES (N'{0}', N'{1}', N'{2}', N'{3}', {4})",
                                key, property, sprache, wert, locked));

                    // Flushes when i is 0, 1000, 2000 and so on, so the first batch holds one
                    // statement and later ones hold 1000. For example, 2500 rows go out as 1, 1000
                    // and 1000, and the remaining 499 are sent after the loop.
                    if (i % 1000 == 0)
                    {
                        sCmd = new SqlCommand(sb.ToString());
                        sCmd.Connection = this.Connection;
                        sCmd.Transaction = this.Transaction;
                        sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                        sCmd.ExecuteNonQuery();
                        // A fresh builder starts the next batch, so no statement is sent twice.
                        sb = new StringBuilder();
                    }
                }

                // Sends what was collected since the last flush. It is empty when dt had no rows
                // or the last row fell on a flush.
                if (sb.ToString() != string.Empty)
                {
                    sCmd = new SqlCommand(sb.ToString());
                    sCmd.Connection = this.Connection;
                    sCmd.Transaction = this.Transaction;
                    sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                    sCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes, for the given language, the [Translation] rows matching each Key/Property pair
        /// in dt. It uses the same quoting and batching as InsertTranslationsByLanguage, and
        /// columns other than Key and Property are ignored.
        /// </summary>
        private void DeleteTranslationByLanguage(string language, DataTable dt)
        {
            DataRow dr = null;
            SqlCommand sCmd = null;
            StringBuilder sb = null;
            string key = string.Empty;
            string property = string.Empty;
            string sprache = (language ?? string.Empty).Replace("'", "''");

            sb = new StringBuilder();

            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];

                    key = dr["Key"].ToString().Replace("'", "''");
                    property = dr["Property"].ToString().Replace("'", "''");

                    sb.AppendLine(string.Format(
                                "DELETE FROM [Translation] " +
                                "WHERE [Key]=N'{0}' AND [Property]=N'{1}' AND [Sprache]=N'{2}'",
                        key, property, sprache));

                    // Same flush rule as the insert: at i = 0, 1000, 2000, with the rest sent
                    // after the loop.
                    if (i % 1000 == 0)
                    {
                        sCmd = new SqlCommand(sb.ToString());
                        sCmd.Connection = this.Connection;
                        sCmd.Transaction = this.Transaction;
                        sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                        sCmd.ExecuteNonQuery();
                        sb = new StringBuilder();
                    }
                }

                if (sb.ToString() != string.Empty)
                {
                    sCmd = new SqlCommand(sb.ToString());
                    sCmd.Connection = this.Connection;
                    sCmd.Transaction = this.Transaction;
                    sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                    sCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reports whether [Language] has a DefaultLanguage column by querying the syscolumns
        /// catalog view. It queries the database on every read, and its reader is closed in finally
        /// so the connection is free for the next command.
        /// </summary>
        private bool CanCleanLanguage
        {
            get
            {
                bool res = false;
                string sql = string.Empty;
                SqlCommand sCmd = null;
                SqlDataReader sDr = null;

                try
                {
                    // OBJECT_ID returns NULL when there is no such table, so no row matches and
                    // the result is false.
                    sql = "SELECT * FROM syscolumns WHERE [ID]=OBJECT_ID('Language') AND [Name] = 'DefaultLanguage'";

                    sCmd = new SqlCommand(sql);
                    sCmd.Connection = this.Connection;
                    sCmd.Transaction = this.Transaction;
                    sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                    sDr = sCmd.ExecuteReader(CommandBehavior.SingleResult);
                    if (sDr.HasRows)
                    {
                        res = true;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (sDr != null && !sDr.IsClosed)
                    { sDr.Close(); }
                }
                return res;
            }
        }

        /// <summary>
        /// Makes sure a row for the language exists in [Language] and that it is its own default:
        /// an existing row gets DefaultLanguage reset to its Id, and a new row is appended with
        /// Ordinal equal to the current row count. Without a DefaultLanguage column only the row
        /// is ensured.
        /// </summary>
        private void CheckDefaultLanguage(string id, string bezeichnung)
        {
            SqlCommand sCmd = null;
            SqlDataReader sDr = null;
            string default_language = string.Empty;
            int new_ordinal = -1;
            // Read before the reader below is opened, because CanCleanLanguage runs its own query
            // on the same connection.
            bool mit_default = this.CanCleanLanguage;

            try
            {
                // Language schon vorhanden?
                sCmd = new SqlCommand("SELECT * FROM [Language] WHERE [ID]=@Id");
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sCmd.Parameters.Add("@Id",
                                        SqlDbType.NVarChar,
                                        2).Value = id;
                sDr = sCmd.ExecuteReader(CommandBehavior.SingleResult);

                if (sDr.HasRows)
                {
                    sDr.Read();
                    // Without a DefaultLanguage column the Id itself is used, so the update below
                    // is skipped. A NULL column value becomes an empty string and does trigger the
                    // update.
                    default_language = mit_default ? sDr["DefaultLanguage"].ToString() : id;
                    if (id != default_language)
                    {
                        // The reader has to be closed before the UPDATE runs on the same
                        // connection.
                        if (!sDr.IsClosed)
                        { sDr.Close(); }

                        sCmd = new SqlCommand("UPDATE [Language] SET [DefaultLanguage] = @DefaultLanguage WHERE [Id] = @Id");
                        sCmd.Connection = this.Connection;
                        sCmd.Transaction = this.Transaction;
                        sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                        sCmd.Parameters.Add("@Id",
                                                SqlDbType.NVarChar,
                                                2).Value = id;
                        sCmd.Parameters.Add("@DefaultLanguage",
                                                SqlDbType.NVarChar,
                                                2).Value = id;
                        sCmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    if (!sDr.IsClosed)
                    { sDr.Close(); }

                    sCmd = new SqlCommand("SELECT Count(*) FROM [Language]");
                    sCmd.Connection = this.Connection;
                    sCmd.Transaction = this.Transaction;
                    sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                    new_ordinal = Convert.ToInt32(sCmd.ExecuteScalar());

                    sCmd = new SqlCommand("INSERT INTO [Language] ([Id], [Bezeichnung], [DefaultLanguage], [Ordinal]) " +
                                          "VALUES (@Id, @Bezeichnung, @DefaultLanguage, @Ordinal)");
                    // When the column is absent, the insert text leaves DefaultLanguage out.
                    if (!mit_default)
                    { sCmd.CommandText = "INSERT INTO [Language] ([Id], [Bezeichnung], [Ordinal]) VALUES (@Id, @Bezeichnung, @Ordinal)"; }
                    sCmd.Connection = this.Connection;
                    sCmd.Transaction = this.Transaction;
                    sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                    sCmd.Parameters.Add("@Id",
                                            SqlDbType.NVarChar,
                                            2).Value = id;
                    sCmd.Parameters.Add("@Bezeichnung",
                                            SqlDbType.NVarChar,
                                            25).Value = bezeichnung;
                    sCmd.Parameters.Add("@DefaultLanguage",
                                            SqlDbType.NVarChar,
                                            2).Value = id;
                    sCmd.Parameters.Add("@Ordinal",
                                            SqlDbType.Int).Value = new_ordinal;
                    sCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the reader when an exception left it open, or when the existing row
                // already named itself as default and no branch closed it.
                if (sDr != null && !sDr.IsClosed)
                { sDr.Close(); }
            }
        }

        #endregion

        #region Referenzierte Tabellen

        /// <summary>
        /// Returns the Ids of languages whose DefaultLanguage differs from their own Id. Rows with
        /// a NULL DefaultLanguage are excluded as well, because a comparison with NULL is not true
        /// in SQL.
        /// </summary>
        private List<string> GetLanguages()
        {
            SqlDataReader sDr = null;
            SqlCommand sCmd = null;
            List<string> languages = null;

            languages = new List<string>();

            try
            {
                sCmd = new SqlCommand("SELECT [Id] FROM [Language] WHERE [Id] != [DefaultLanguage]");
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    languages.Add(sDr.GetString(0));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sDr != null && !sDr.IsClosed)
                { sDr.Close(); }
            }
            return languages;
        }

        /// <summary>
        /// Returns the DefaultLanguage of the given Id, or an empty string when no row matches.
        /// </summary>
        private string GetDefaultLanguage(string sprache)
        {
            SqlCommand sCmd = null;
            SqlDataReader sDr = null;
            string language = "";

            try
            {
                sCmd = new SqlCommand("SELECT [DefaultLanguage] FROM [Language] WHERE [Id]=@Id");
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sCmd.Parameters.Add("@Id", SqlDbType.NVarChar, 255);
                sCmd.Parameters["@Id"].Value = sprache;
                sDr = sCmd.ExecuteReader(CommandBehavior.SingleResult);
                if (sDr.HasRows)
                {
                    while (sDr.Read())
                    {
                        // The break after one Read keeps only the first row. GetString throws if
                        // that value is NULL.
                        language = sDr.GetString(0);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sDr != null && !sDr.IsClosed)
                { sDr.Close(); }
            }
            return language;
        }

        #endregion

        /// <summary>
        /// Parses CSV text into a DataTable. The first line fixes the separator and is not stored
        /// as data, and every following line becomes one row. If the first line splits into three
        /// fields on ';', the separator stays ';'. Otherwise ',' is tried, and anything else throws
        /// ArgumentException; for example, 'Key,Property,Wert' switches the separator to ','.
        /// </summary>
        private DataTable GetLockedTranslation(string file_content)
        {
            DataTable dt = new DataTable();

            string line = string.Empty;
            StringReader sr = null;
            string[] row_values = null;
            char separator = ';';
            DataRow dr = null;
            bool first_line = true;

            // Null text makes the StringReader constructor throw. Empty text reads no lines and
            // returns a table with no columns and no rows.
            using (sr = new StringReader(file_content))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    // Later lines are split with the separator chosen from the first line. A value
                    // that contains it yields extra fields, and a line with more fields than
                    // columns makes the ItemArray assignment throw.
                    row_values = line.Split(separator);
                    if (first_line)
                    {
                        // Kopfzeile prüfen
                        first_line = false;
                        if (row_values.Length != 3) // Tabelle sieht anders aus
                        {
                            separator = ',';
                            row_values = line.Split(separator);
                            if (row_values.Length != 3)
                            { throw new ArgumentException("Übersetzungsdatei ist nicht gültig"); }
                        }

                        // When this comparison holds, the three fixed columns Key, Property and
                        // Wert are created, which are the names InsertTranslationsByLanguage
                        // reads.
                        if (row_values[0].ToLower() != "Key")
                        {
                            dt.Columns.Add("Key");
                            dt.Columns.Add("Property");
                            dt.Columns.Add("Wert");
                        }
                        else
                        {
                            foreach (string column in row_values)
                            {
                                dt.Columns.Add(column.Trim());
                            }
                        }
                    }
                    else
                    {
                        // A line with fewer fields leaves the remaining columns DBNull, which
                        // later insert as empty strings. An empty line gives a row with an empty
                        // Key.
                        dr = dt.NewRow();
                        dr.ItemArray = row_values;
                        dt.Rows.Add(dr);
                    }

                }
            }
            return dt;
        }

        /// <summary>
        /// Builds unlocked (Locked 0) translation rows for non-internal entries of several
        /// reference tables. Each row is keyed as a prefix, " - ", and the entry's Guid, with the
        /// entry's display text as Wert. Entries whose key already has a translation in this
        /// language are skipped by the NOT IN subquery. The tables are queried in turn on the same
        /// connection, and each reader is closed before the next command opens one.
        /// </summary>
        private DataTable GetReferenzTabellenTranslation(string sprache)
        {
            SqlCommand sCmd = null;
            SqlDataReader sDr = null;
            DataTable dt = null;
            DataRow dr = null;
            string id = string.Empty;
            string bez = string.Empty;
            string sql = string.Empty;

            dt = new DataTable("lbwsc_translation");
            dt.Columns.Add("Key");
            dt.Columns.Add("Property");
            dt.Columns.Add("Wert");
            dt.Columns.Add("Locked");

            try
            {
                #region LiegenschaftTyp
                sql = "SELECT typ.[Id], typ.[Bezeichnung] FROM [LiegenschaftTyp] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('LiegenschaftTyp - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    // Id must be a uniqueidentifier column, since GetGuid throws on any other
                    // type.
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "LiegenschaftTyp - " + id,
                                                  "Text",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                #endregion
                #region GebaeudeTyp
                sql = "SELECT typ.[Id], typ.[Bezeichnung] FROM [GebaeudeTyp] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('GebaeudeTyp - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "GebaeudeTyp - " + id,
                                                  "Text",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                #endregion
                #region KundeTyp
                sql = "SELECT typ.[Id], typ.[Bezeichnung] FROM [KundeTyp] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('KundeTyp - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "KundeTyp - " + id,
                                                  "Text",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                #endregion
                #region Einheit
                sql = "SELECT typ.[Id], typ.[Singular] FROM [Einheit] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('Einheit - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "Einheit - " + id,
                                                  "Singular",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                // Einheit yields two rows per entry, with Property Singular and Plural, under the
                // same key. Both queries test only the key, so once either row exists for the
                // language, neither is generated again.
                sql = "SELECT typ.[Id], typ.[Plural] FROM [Einheit] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('Einheit - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "Einheit - " + id,
                                                  "Plural",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                #endregion
                #region HeaderFooterTemplate
                sql = "SELECT typ.[Id], typ.[Name] FROM [HeaderFooterTemplate] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                sql += "('HeaderFooterTemplate - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "HeaderFooterTemplate - " + id,
                                                  "Text",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                if (!sDr.IsClosed)
                { sDr.Close(); }
                #endregion
                #region Formatvorlagen
                sql = "SELECT typ.[Id], typ.[Name] FROM [Formatvorlage] typ ";
                sql += "WHERE  typ.[Intern] = 0 AND ";
                // The key prefix here is 'Formatvorlagen', not the table name Formatvorlage; the
                // row built below uses the same prefix.
                sql += "('Formatvorlagen - '+  convert(nvarchar(255), typ.[Id])) NOT IN ";
                sql += "(SELECT tr.[Key] FROM [Translation] tr WHERE tr.[Sprache] =@Sprache) ";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache"].Value = sprache;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    id = sDr.GetGuid(0).ToString();
                    bez = sDr.GetString(1);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { "Formatvorlagen - " + id,
                                                  "Text",
                                                  bez,
                                                  0};
                    dt.Rows.Add(dr);
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Also closes the last reader, which the Formatvorlage block leaves open.
                if (sDr != null && !sDr.IsClosed)
                { sDr.Close(); }
            }
            return dt;
        }

        /// <summary>
        /// Returns the [Translation] rows of sprache1 whose Key/Property pair has no row in
        /// sprache2, as a four-column table that keeps each row's Locked value. The subquery
        /// matches on both Key and Property, so a key present in sprache2 under another Property
        /// still counts as missing.
        /// </summary>
        private DataTable GetLanguageDifferences(string sprache1, string sprache2)
        {
            SqlCommand sCmd = null;
            SqlDataReader sDr = null;
            DataTable dt = null;
            DataRow dr = null;
            string key = string.Empty;
            string property = string.Empty;
            string wert = string.Empty;
            int locked = 0;
            string sql = string.Empty;

            dt = new DataTable("lbwsc_translation");
            dt.Columns.Add("Key");
            dt.Columns.Add("Property");
            dt.Columns.Add("Wert");
            dt.Columns.Add("Locked");

            try
            {
                // SELECT * is read by position below (0 Key, 1 Property, 3 Wert, 4 Locked,
                // skipping 2 Sprache), so these reads depend on that column order in
                // [Translation].
                sql = "SELECT * FROM [Translation] t1 ";
                sql += "WHERE t1.[Sprache]=@Sprache1 AND [Key] NOT IN ";
                sql += "( SELECT t2.[Key] FROM [Translation] t2 ";
                sql += "WHERE t2.[Sprache]=@Sprache2 AND t1.[Key]=t2.[Key] AND t1.[Property]=t2.[Property] )";

                sCmd = new SqlCommand(sql);
                sCmd.Connection = this.Connection;
                sCmd.Transaction = this.Transaction;
                sCmd.Parameters.Add("@Sprache1", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache1"].Value = sprache1;
                sCmd.Parameters.Add("@Sprache2", SqlDbType.NVarChar, 2);
                sCmd.Parameters["@Sprache2"].Value = sprache2;
                sCmd.CommandTimeout = this.Connection.ConnectionTimeout;
                sDr = sCmd.ExecuteReader();
                while (sDr.Read())
                {
                    key = sDr.GetString(0);
                    property = sDr.GetString(1);
                    wert = sDr.GetString(3);
                    // GetInt16 requires Locked to be a smallint column. The value is stored in a
                    // string column and parsed back with int.Parse on insert.
                    locked = sDr.GetInt16(4);
                    dr = dt.NewRow();
                    dr.ItemArray = new object[] { key, property, wert, locked };
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sDr != null && !sDr.IsClosed)
                { sDr.Close(); }
            }
            return dt;
        }
    }
}
