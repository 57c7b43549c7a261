/*
 * Reads job-execution logs from a database whose driver name and connection string come from an
 * INI file. The constructor picks French or English column aliases from the language, then LoadINI
 * loads both settings, decrypting them or, when they are still plain text, encrypting them and
 * rewriting the file. ExecQuery opens a provider-specific connection chosen by the driver name,
 * fills a DataSet and closes the connection. GetLog and GetLogDetail build SELECT statements over
 * app_log_ent and app_log_lig with driver-specific SQL, appending condition strings from
 * GetDateFilter, GetStatusFilter and GetLevelFilter after their WHERE clause. The driver name is
 * the shared state every query builder switches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Npgsql;
using MySql;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Data.Odbc;

namespace FuzibleLOG
{
    class SQL
    {
        /// <summary>
        /// Aliases for the eleven columns GetLog can select, used by index 0 to 10 in select order;
        /// French names by default, replaced by English ones in the constructor.
        /// </summary>
        private List<string> sColTraduction;
        /// <summary>
        /// Aliases for the six columns of GetLogDetail, indexed 0 to 5 in select order.
        /// </summary>
        private List<string> sColTraductionDetail;
        /// <summary>
        /// Passed as is to the provider; starts as a SQLite file under the local application data
        /// folder and is replaced when the INI holds CONNECTION_STRING_SQLLOG.
        /// </summary>
        private string sConnexionString;
        /// <summary>
        /// Compared case-sensitively in every switch: "SQLITE", "POSTGRES", "MYSQL", "MARIADB",
        /// "SQLSERVER" and "ORACLE" pick a provider, and any other value runs through ODBC in
        /// ExecQuery.
        /// </summary>
        private string sConnexionDriver;

        /// <summary>
        /// Read-only view of the driver as loaded, so callers can shape their own SQL the same way.
        /// </summary>
        public string ConnDriver
        {
            get { return sConnexionDriver; }
        }

        /// <summary>
        /// sINI is a file name resolved against the current directory; sLang must not be null since
        /// IndexOf is called on it. Throws if the file cannot be read or if either setting ends up
        /// empty.
        /// </summary>
        public SQL(
            string sINI, 
            string sLang)
        {
            // Valeur par défaut
            sColTraduction = new List<string>()
            {
                "NUMERO_JOB",
                "TYPE_JOB",
                "NOM_DU_JOB",
                "STATUT",
                "DATE_EXECUTION",
                "DATE_FIN_EXECUTION",
                "TEMPS_EXECUTION",
                "UTILISATEUR_EXECUTION",
                "DATE_EVENEMENT",
                "FONCTION",
                "MESSAGE"
            };
            // Valeur par défaut
            sColTraductionDetail = new List<string>()
            {
                "DATE_EVENEMENT",
                "ORIGINE",
                "NIVEAU",
                "CLASSE",
                "FONCTION",
                "MESSAGE"
            };

            // Tentative de connexion à la base de données par défaut, SQLite
            sConnexionString = "Data Source=" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Fuzible\Fuzible.db;Version=3;foreign keys=true";
            // Both defaults are set before LoadINI, so an INI that exists but lacks a key keeps
            // the SQLite value; a missing INI file still throws from LoadINI.
            sConnexionDriver = "SQLITE";

            // Substring match ignoring case: "en-US" or "EN" selects English aliases, any other
            // value keeps the French ones.
            if (sLang.IndexOf("EN", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                sColTraduction = new List<string>()
                {
                    "JOB_NUMBER",
                    "JOB_TYPE",
                    "JOB_NAME",
                    "STATUS",
                    "EXECUTION_START",
                    "EXECUTION_END",
                    "EXECUTION_TIME",
                    "USER",
                    "EVENT_DATE",
                    "FUNCTION",
                    "MESSAGE"
                };
                sColTraductionDetail = new List<string>()
                {
                    "EVENT_DATE",
                    "ORIGIN",
                    "LEVEL",
                    "CLASS",
                    "FUNCTION",
                    "MESSAGE"
                };
            }

            try
            {
                LoadINI(sINI);
            }
            catch (Exception)
            {
                throw;
            }

            // Reached only after the INI was read; an empty value after "=" leaves the field
            // empty. The message shows both values as loaded (decrypted) and follows the same "EN"
            // test for its language.
            if (sConnexionDriver.Length == 0 || sConnexionString.Length == 0)
            {
                if (sLang.IndexOf("EN", StringComparison.InvariantCultureIgnoreCase) > -1)
                    throw new Exception("Connection Driver and/or Connection String not configured : " + Environment.NewLine + 
                        "DRIVER : " + sConnexionDriver + Environment.NewLine + 
                        "CONN. STRING : " + sConnexionString + Environment.NewLine +
                        Environment.NewLine +
                        "Please edit the '" + sINI + "' file with the required informations.");
                else
                    throw new Exception("La chaîne de connexion et/ou le pilote ne sont pas configurés : " + Environment.NewLine + 
                        "PILOTE : " + sConnexionDriver + Environment.NewLine + 
                        "CHAINE DE CONNEXION : " + sConnexionString + Environment.NewLine +
                        Environment.NewLine +
                        "Veuillez éditer le fichier '" + sINI + "' en ajoutant ces informations.");
            }
        }

        /// <summary>
        /// Keeps every line in content so the file can be rewritten whole. Keys must start the line
        /// exactly; the value is everything after the first "=", so an "=" inside the value
        /// survives. If a key appears twice, the later line wins.
        /// </summary>
        private void LoadINI(string sFile)
        {
            List<string> content = new List<string>();
            try
            {
                // The path is joined with a backslash onto the current working directory, which
                // need not be the executable's folder.
                using (StreamReader reader = new StreamReader(Directory.GetCurrentDirectory() + @"\" + sFile, Encoding.UTF8))
                {
                    string sLastLine = "";
                    bool bChange = false;
                    string sEncryptedConnString = "";
                    string sEncryptedDriver = "";
                    // Peek returns -1 at end of stream, ending the loop after the last line.
                    while (reader.Peek() >= 0)
                    {
                        sLastLine = reader.ReadLine();
                        content.Add(sLastLine);

                        if (sLastLine.StartsWith("CONNECTION_STRING_SQLLOG="))
                        {
                            string sTempConnString = sLastLine.Substring(sLastLine.IndexOf("=") + 1);
                            try
                            {
                                // Each key has its own pass string, so a value only decrypts with
                                // the pass it was encrypted with. AES_Decrypt throwing is how a
                                // plain-text value is recognised.
                                sConnexionString = AES_Decrypt(sTempConnString, "iddad");
                            }
                            catch
                            {
                                // Plain value: used as read for this run, then encrypted for
                                // storage.
                                sConnexionString = sTempConnString;
                                sEncryptedConnString = AES_Encrypt(sTempConnString, "iddad");
                                // The line just added is the last item, so replacing it keeps
                                // every other line and the original order for the rewrite.
                                content[content.Count - 1] = "CONNECTION_STRING_SQLLOG=" + sEncryptedConnString;
                                bChange = true;
                            }
                        }
                        else if (sLastLine.StartsWith("CONNECTION_DRIVER="))
                        {
                            string sTemp = sLastLine.Substring(sLastLine.IndexOf("=") + 1);
                            try
                            {
                                sConnexionDriver = AES_Decrypt(sTemp, "idkfq");
                            }
                            catch
                            {
                                sConnexionDriver = sTemp;
                                sEncryptedDriver = AES_Encrypt(sTemp, "idkfq");
                                // Same replacement as for the connection string, keeping the key
                                // prefix so the next read matches it again.
                                content[content.Count - 1] = "CONNECTION_DRIVER=" + sEncryptedDriver;
                                bChange = true;
                            }
                        }
                    }
                    // Closes the read handle before WriteAllLines opens the same file for writing;
                    // the enclosing using would only close it after the write.
                    reader.Close();
                    // Only written when a plain value was just encrypted, so an INI whose values
                    // already decrypt is left untouched; after one run both values are stored
                    // encrypted.
                    if (bChange)
                    {
                        try
                        {
                            File.WriteAllLines(Directory.GetCurrentDirectory() + @"\" + sFile, content.ToArray(), Encoding.UTF8);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the Base64 text of the AES-CBC ciphertext of the input's ASCII bytes. An empty
        /// input, or any exception inside the try, yields an empty string, the exception's message
        /// going to the console.
        /// </summary>
        public static string AES_Encrypt(
            string input, 
            string pass)
        {
            string sResult = "";
            // A null input throws here, before the try.
            if (input.Length > 0)
            {
                try
                {
                    // AES Encryption
                    RijndaelManaged aes = new RijndaelManaged(); 
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    // 32-byte key, so AES-256, filled from the 16-byte MD5 hash of the pass.
                    byte[] key = new byte[256 / 8];
                    byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(pass));
                    Array.Copy(hash, 0, key, 0, 128 / 8);
                    // The second copy starts at offset 15, not 16: key[0..14] = hash[0..14], then
                    // key[15..30] = hash[0..15], so key[15] holds hash[0] and key[31] keeps its
                    // initial value. AES_Decrypt builds the same bytes; both must change together
                    // or stored values stop decrypting.
                    Array.Copy(hash, 0, key, (128 / 8) - 1, 128 / 8);
                    aes.Key = key;
                    // A fixed IV, shared with AES_Decrypt, so a value written back decrypts on the
                    // next read.
                    aes.IV = new byte[16];
                    aes.Mode = CipherMode.CBC;
                    ICryptoTransform encryptor = aes.CreateEncryptor();
                    // Default PKCS7 padding rounds up to whole 16-byte blocks: a 20-character
                    // input gives 32 cipher bytes, which is 44 Base64 characters.
                    byte[] buffer = Encoding.ASCII.GetBytes(input);
                    sResult = Convert.ToBase64String(encryptor.TransformFinalBlock(buffer, 0, buffer.Length));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return sResult;
        }

        /// <summary>
        /// Inverse of AES_Encrypt with the same key layout and IV. Unlike AES_Encrypt, failures
        /// propagate, which LoadINI relies on.
        /// </summary>
        private static string AES_Decrypt(
            string input,
            string pass)
        {
            RijndaelManaged aes = new RijndaelManaged();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string sResult = "";
            try
            {
                // AES Decryption
                byte[] key = new byte[256 / 8];
                byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(pass));
                Array.Copy(hash, 0, key, 0, 128 / 8);
                Array.Copy(hash, 0, key, (128 / 8) - 1, 128 / 8);
                aes.Key = key;
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                ICryptoTransform decryptor = aes.CreateDecryptor();
                // Throws FormatException for text that is not Base64; TransformFinalBlock then
                // throws CryptographicException when the length is not a multiple of 16 or the
                // padding is invalid, as a wrong pass usually gives.
                byte[] buffer = Convert.FromBase64String(input);
                sResult = Encoding.ASCII.GetString(decryptor.TransformFinalBlock(buffer, 0, buffer.Length));
            }
            catch (Exception)
            {
                throw;
            }
            return sResult;
        }

        // Exécution de la requête
        public DataSet ExecQuery(
            string sQuery)
        {
            // Creation du  DataSet
            DataSet ds = new DataSet();

            // Each branch opens a new connection, runs the text as one command and fills a table
            // named "QUERY"; the using blocks close the connection before returning, so the
            // DataSet is detached. Errors from Open occur outside the try and propagate all the
            // same.
            switch (sConnexionDriver)
            {
                case "SQLITE":
                    using (SQLiteConnection cn = new SQLiteConnection(sConnexionString))
                    {
                        cn.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(sQuery, cn))
                        {
                            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (SQLiteException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                case "POSTGRES":
                    using (NpgsqlConnection cn = new NpgsqlConnection(sConnexionString))
                    {
                        cn.Open();
                        using (NpgsqlCommand cmd = new NpgsqlCommand(sQuery, cn))
                        {
                            NpgsqlDataAdapter da = new NpgsqlDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (NpgsqlException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                case "MYSQL":
                    using (MySqlConnection cn = new MySqlConnection(sConnexionString))
                    {
                        cn.Open();
                        using (MySqlCommand cmd = new MySqlCommand(sQuery, cn))
                        {
                            MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (MySqlException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                // MariaDB goes through the same MySQL client classes as MYSQL.
                case "MARIADB":
                    using (MySqlConnection cn = new MySqlConnection(sConnexionString))
                    {
                        cn.Open();
                        using (MySqlCommand cmd = new MySqlCommand(sQuery, cn))
                        {
                            MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (MySqlException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                case "SQLSERVER":
                    using (SqlConnection cn = new SqlConnection(sConnexionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = new SqlCommand(sQuery, cn))
                        {
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (SqlException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                case "ORACLE":
                    using (OracleConnection cn = new OracleConnection(sConnexionString))
                    {
                        cn.Open();
                        using (OracleCommand cmd = new OracleCommand(sQuery, cn))
                        {
                            OracleDataAdapter da = new OracleDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (OracleException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
                // Any unlisted name, including a lower-case spelling of a listed one, lands here
                // and the connection string is read as an ODBC string.
                default: // Autre
                    using (OdbcConnection cn = new OdbcConnection(sConnexionString))
                    {
                        cn.Open();
                        using (OdbcCommand cmd = new OdbcCommand(sQuery, cn))
                        {
                            OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                            try
                            {
                                da.Fill(ds, "QUERY");
                            }
                            catch (OdbcException)
                            {
                                throw;
                            }
                        }
                    }
                    break;
            }

            return ds;
        }

        // For massive check
        public DataSet GetLog(
            bool bLastDetail,
            string sDateCondition, 
            string sStatusCondition)
        {
            
            // Conditions are pasted after "WHERE 1=1", so each must be empty or start with " AND",
            // as the filter builders below produce. Rows come back sorted by duration, longest
            // first.
            DataSet ds = new DataSet();
            
            // On affiche uniquement le dernier message de chaque exécution
            string sDiffDate = @"dt_end_job - dt_job";
            // These defaults, plain subtraction and '+' concatenation, apply only to the ODBC
            // fallback.
            string sLevelOriginClassFunction = @"(lig.li_level + '-' + lig.li_origin + '-' + lig.li_classe + '-' + lig.li_function)";
            switch (sConnexionDriver)
            {
                case "SQLITE":
                    // julianday gives days, times 86400 gives seconds, formatted by time(): start
                    // 10:00:00 and end 10:01:30 differ by about 0.0010417 days, so 90 seconds,
                    // shown as 00:01:30.
                    sDiffDate = @"time((julianday(dt_end_job) - julianday(dt_job)) * 86400, 'unixepoch')";
                    sLevelOriginClassFunction = @"(lig.li_level || '-' || lig.li_origin || '-' || lig.li_classe || '-' || lig.li_function)";
                    break;
                case "POSTGRES":
                    sDiffDate = @"dt_end_job - dt_job";
                    sLevelOriginClassFunction = @"CONCAT(lig.li_level, '-', lig.li_origin, '-', lig.li_classe, '-', lig.li_function)";
                    break;
                case "MYSQL":
                    sDiffDate = @"TIMEDIFF(dt_end_job, dt_job)";
                    sLevelOriginClassFunction = @"CONCAT(lig.li_level, '-', lig.li_origin, '-', lig.li_classe, '-', lig.li_function)";
                    break;
                case "MARIADB":
                    sDiffDate = @"TIMEDIFF(dt_end_job, dt_job)";
                    sLevelOriginClassFunction = @"CONCAT(lig.li_level, '-', lig.li_origin, '-', lig.li_classe, '-', lig.li_function)";
                    break;
                case "SQLSERVER":
                    // Subtracting two datetimes yields a datetime; style 108 renders its hh:mi:ss
                    // part, e.g. a 90-second run becomes 00:01:30.
                    sDiffDate = @"convert(varchar(10),dt_end_job - dt_job, 108)";
                    sLevelOriginClassFunction = @"CONCAT(lig.li_level, '-', lig.li_origin, '-', lig.li_classe, '-', lig.li_function)";
                    break;
                case "ORACLE":
                    sDiffDate = @"TIMEDIFF(dt_end_job, dt_job)";
                    sLevelOriginClassFunction = @"(lig.li_level || '-' || lig.li_origin || '-' || lig.li_classe || '-' || lig.li_function)";
                    break;
                default:
                    break;
            }

            // Wrapped so the expression can stand both as a selected column and as the ORDER BY
            // key without binding to neighbouring text.
            sDiffDate = "(" + sDiffDate + ")";

            // True adds each job's latest log line; false returns job headers only.
            if (bLastDetail)
            {
                try
                {
                    // The derived table takes the highest id_ligne per id_job and the second LEFT
                    // JOIN fetches that line, so each job appears once with its latest line; jobs
                    // without lines still appear with null detail columns. 'Fuzible' fills the
                    // job-type column as a constant.
                    ds = this.ExecQuery(@"SELECT ent.id_job AS " + sColTraduction[0] + @",
                                        'Fuzible' AS " + sColTraduction[1] + @",
                                        ent.li_job AS " + sColTraduction[2] + @",
                                        ent.li_status AS " + sColTraduction[3] + @",
                                        ent.dt_job AS " + sColTraduction[4] + @",
                                        ent.dt_end_job AS " + sColTraduction[5] + @",
                                        " + sDiffDate + @" AS " + sColTraduction[6] + @",
                                        ent.li_userlaunch AS " + sColTraduction[7] + @",
                                        lig.dt_event AS " + sColTraduction[8] + @",
                                        " + sLevelOriginClassFunction + " AS " + sColTraduction[9] + @",
                                        lig.li_message AS " + sColTraduction[10] + @"
                                        FROM app_log_ent ent
                                        LEFT JOIN (SELECT MAX(id_ligne) as id_ligne, id_job FROM app_log_lig GROUP BY id_job) as maxid ON maxid.id_job = ent.id_job
                                        LEFT JOIN app_log_lig lig ON lig.id_job = maxid.id_job AND lig.id_ligne = maxid.id_ligne
                                        WHERE 1=1 " + sDateCondition + sStatusCondition + @"
                                        ORDER BY " + sDiffDate + @" DESC;");
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                try
                {
                    // Header-only variant: eight columns using aliases 0 to 7, no join.
                    ds = this.ExecQuery(@"SELECT id_job AS " + sColTraduction[0] + @", 
                                        'Fuzible' AS " + sColTraduction[1] + @",
                                        li_job AS " + sColTraduction[2] + @", 
                                        li_status AS " + sColTraduction[3] + @",
                                        dt_job AS " + sColTraduction[4] + @", 
                                        dt_end_job AS " + sColTraduction[5] + @", 
                                        " + sDiffDate + @" AS " + sColTraduction[6] + @",
                                        li_userlaunch AS " + sColTraduction[7] + @"
                                        FROM app_log_ent 
                                        WHERE 1=1 " + sDateCondition + sStatusCondition + @" 
                                        ORDER BY " + sDiffDate + @" DESC;");
                }
                catch
                {
                    throw;
                }
            }

            return ds;
        }

        // For detailled check
        internal DataSet GetLogDetail(
            string sIdJob,
            string sLevelCondition)
        {
            // Returns one job's lines, newest first. sIdJob becomes a quoted literal with single
            // quotes doubled, null giving ''; e.g. "12" gives id_job = '12'. sLevelCondition is
            // pasted after that test, so it must be empty or start with " AND", as GetLevelFilter
            // returns.
            DataSet ds = new DataSet();

            try
            {
                ds = this.ExecQuery(@"SELECT dt_event AS " + sColTraductionDetail[0] + @",
                                    li_origin AS " + sColTraductionDetail[1] + @",
                                    li_level AS " + sColTraductionDetail[2] + @",
                                    li_classe AS " + sColTraductionDetail[3] + @",
                                    li_function AS " + sColTraductionDetail[4] + @",
                                    li_message AS " + sColTraductionDetail[5] + @"
                                    FROM app_log_lig
                                    WHERE id_job = '" + (sIdJob ?? "").Replace("'", "''") + "'" + sLevelCondition + @"
                                    ORDER BY dt_event DESC;");
            }
            catch
            {
                throw;
            }

            return ds;
        }

        /// <summary>
        /// Condition on dt_job reaching iDays back, with spaces on both sides so it can be
        /// concatenated directly. E.g. 7 on POSTGRES gives " AND dt_job &gt;= CURRENT_DATE -
        /// INTERVAL '7 day' ".
        /// </summary>
        public string GetDateFilter(
            int iDays)
        {
            string sDateFilter = "";

            switch (sConnexionDriver)
            {
                case "SQLITE":
                    sDateFilter = " AND dt_job >= date('now', '-" + iDays.ToString() + " day') ";
                    break;
                case "POSTGRES":
                    sDateFilter = @" AND dt_job >= CURRENT_DATE - INTERVAL '" + iDays.ToString() + " day' ";
                    break;
                case "MYSQL":
                    sDateFilter = @" AND dt_job >= DATE_SUB(CURRENT_DATE(), INTERVAL " + iDays.ToString() + " DAY) ";
                    break;
                case "MARIADB":
                    sDateFilter = @" AND dt_job >= DATE_SUB(CURRENT_DATE(), INTERVAL " + iDays.ToString() + " DAY) ";
                    break;
                case "SQLSERVER":
                    // GETDATE() here and sysdate for ORACLE include the time of day, while the
                    // other drivers count from the start of today, so the window edge differs by
                    // the current time.
                    sDateFilter = @" AND dt_job >= (GETDATE() - " + iDays.ToString() + ") ";
                    break;
                case "ORACLE":
                    sDateFilter = @" AND dt_job >= (sysdate -" + iDays.ToString() + ") ";
                    break;
                default:
                    // ODBC gets a blank string, leaving the query without a date limit.
                    sDateFilter = " ";
                    break;
            }

            return sDateFilter;
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal. A value already wrapped in quotes is unwrapped
        /// first, with its doubled quotes undone, so "'OK'" and "OK" both give 'OK'; "O'K" gives
        /// 'O''K'; null gives ''.
        /// </summary>
        private static string ToSqlLiteral(string sValue)
        {
            string sText = sValue ?? "";
            if (sText.Length >= 2 && sText.StartsWith("'") && sText.EndsWith("'"))
                sText = sText.Substring(1, sText.Length - 2).Replace("''", "'");
            return "'" + sText.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Null or empty entries are dropped: {"OK", "", null} gives " AND li_status IN ('OK')".
        /// With nothing left the result is an empty string, so no condition is added. A null array
        /// throws from Where.
        /// </summary>
        public string GetStatusFilter(string[] sListStatus)
        {
            string sFilter = string.Join(",", sListStatus.Where(s => !string.IsNullOrEmpty(s)).Select(ToSqlLiteral));

            return string.IsNullOrEmpty(sFilter) ? sFilter : string.Format(" AND li_status IN ({0})", sFilter);
        }

        /// <summary>
        /// Same rules as GetStatusFilter, applied to li_level for GetLogDetail.
        /// </summary>
        public string GetLevelFilter(string[] sListLevel)
        {
            string sFilter = string.Join(",", sListLevel.Where(s => !string.IsNullOrEmpty(s)).Select(ToSqlLiteral));

            return string.IsNullOrEmpty(sFilter) ? sFilter : string.Format(" AND li_level IN ({0})", sFilter);
        }
    }
}
