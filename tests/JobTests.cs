/*
 * Tests SQL's queries against each supported driver. Open makes a fresh temporary folder the
 * current directory, fills both log tables through the matching provider, and writes a settings
 * file from which SQL is then built. Each test checks one query's rows by column position, the
 * settings handling, or Main's output and exit codes. Tests that redirect the console or change
 * the current directory affect the whole process, so they depend on running one at a time.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MySql.Data.MySqlClient;
using Npgsql;
using Xunit;

// LoadINI reads the settings file from the current directory, which each test sets
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FuzibleLOG.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The path comes from the base directory, not the current one, because Open changes the
        /// current directory before Fill reads the schema.
        /// </summary>
        private static readonly string sSchema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql");

        // A new folder as current directory, holding the log tables and a settings file for them
        private static SQL Open(
            string sDriver,
            string sLang = "en-US")
        {
            // A new GUID folder gives every call its own SQLite file and settings file, even when
            // one test opens twice.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            Directory.SetCurrentDirectory(sFolder);
            // Servers as .ci/run sets them up; ODBC goes through PostgreSQL's driver
            string sPg = Environment.GetEnvironmentVariable("FUZIBLE_PG") ?? "Host=127.0.0.1;Username=fuzible;Password=fuzible;Database=fuzible";
            string sConn;
            switch (sDriver)
            {
                case "SQLITE":
                    sConn = "Data Source=" + Path.Combine(sFolder, "log.db") + ";Version=3;";
                    Fill(new SQLiteConnection(sConn));
                    break;
                case "POSTGRES":
                    sConn = sPg;
                    Fill(new NpgsqlConnection(sConn));
                    break;
                case "ODBC":
                    // The settings get this ODBC string while the rows go in through Npgsql with
                    // sPg, so both must reach the same database for the ODBC runs to see data.
                    sConn = Environment.GetEnvironmentVariable("FUZIBLE_ODBC") ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Database=fuzible;Uid=fuzible;Pwd=fuzible";
                    Fill(new NpgsqlConnection(sPg));
                    break;
                // MYSQL and MARIADB both land here and use the same server, but each writes its
                // own driver name into the settings.
                default:
                    sConn = Environment.GetEnvironmentVariable("FUZIBLE_MYSQL") ?? "Server=127.0.0.1;User Id=fuzible;Password=fuzible;Database=fuzible";
                    Fill(new MySqlConnection(sConn));
                    break;
            }
            // The Settings tests rely on this line order: driver first, the comment line second,
            // the connection string third.
            File.WriteAllLines("FuzibleLOG.ini", new[] { "CONNECTION_DRIVER=" + sDriver, "; log tables", "CONNECTION_STRING_SQLLOG=" + sConn });
            // Building SQL here already rewrites the file with encrypted values, as
            // Settings_WrittenBackEncrypted_ThenReadUnchanged checks.
            return new SQL("FuzibleLOG.ini", sLang);
        }

        // Tables from schema.sql: three runs of yesterday (OK, KO, RUNNING), an old one, and the
        // lines of the first two
        private static void Fill(DbConnection cn)
        {
            // Yesterday at 10:00 keeps runs 1, 2 and 4 inside a 7-day filter, while run 3, thirty
            // days earlier, falls outside it.
            DateTime d = DateTime.Today.AddDays(-1).AddHours(10);
            using (cn)
            {
                cn.Open();
                // Server databases are shared between runs, so the tables are dropped and
                // recreated to start empty.
                Exec(cn, "DROP TABLE IF EXISTS app_log_ent");
                Exec(cn, "DROP TABLE IF EXISTS app_log_lig");
                // Splitting on ';' requires that the schema holds no ';' inside a statement; the
                // empty piece after the last ';' is skipped.
                foreach (string sQuery in File.ReadAllText(sSchema).Split(';').Where(s => s.Trim().Length > 0))
                    Exec(cn, sQuery);
                // Values go in schema column order, since the INSERT has no column list. Durations
                // are 90, 5 and 1 minutes for runs 1 to 3; run 4 is RUNNING, so the OK/KO status
                // filter drops it.
                Exec(cn, "app_log_ent", 1, "Import", "OK", d, d.AddMinutes(90), "bob");
                Exec(cn, "app_log_ent", 2, "Export", "KO", d, d.AddMinutes(5), "ann");
                Exec(cn, "app_log_ent", 3, "Old", "OK", d.AddDays(-30), d.AddDays(-30).AddMinutes(1), "bob");
                Exec(cn, "app_log_ent", 4, "Purge", "RUNNING", d, d.AddHours(3), "bob");
                // Run 1 has INFO, DEBUG and ERROR lines at 0, 10 and 90 minutes, so its newest
                // line is the ERROR "failed"; run 2 has one INFO line.
                Exec(cn, "app_log_lig", 1, 1, d, "srv", "INFO", "Imp", "Main", "start");
                Exec(cn, "app_log_lig", 2, 1, d.AddMinutes(10), "srv", "DEBUG", "Imp", "Read", "reading");
                Exec(cn, "app_log_lig", 3, 1, d.AddMinutes(90), "srv", "ERROR", "Imp", "Main", "failed");
                Exec(cn, "app_log_lig", 4, 2, d.AddMinutes(5), "srv", "INFO", "Exp", "Main", "done");
            }
        }

        // A statement, or with values an INSERT into the table it names
        private static void Exec(
            DbConnection cn,
            string sQuery,
            params object[] oValues)
        {
            using (DbCommand cmd = cn.CreateCommand())
            {
                // Example: Exec(cn, "t", a, b) builds "INSERT INTO t VALUES (@p0, @p1)", and the
                // loop below adds parameters with matching names.
                cmd.CommandText = oValues.Length == 0 ? sQuery
                    : "INSERT INTO " + sQuery + " VALUES (" + string.Join(", ", oValues.Select((o, i) => "@p" + i)) + ")";
                for (int i = 0; i < oValues.Length; i++)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = oValues[i];
                    cmd.Parameters.Add(p);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Columns are taken by position, not by name, so the checks hold whatever language the
        /// headings are in.
        /// </summary>
        private static string[] Column(
            DataSet ds,
            int iColumn)
        {
            // Each value becomes text with ToString, so durations are compared as strings such as
            // "01:30:00".
            return ds.Tables["QUERY"].Rows.Cast<DataRow>().Select(r => r[iColumn].ToString()).ToArray();
        }

        [Theory]
        [InlineData("SQLITE")]
        [InlineData("POSTGRES")]
        [InlineData("MYSQL")]
        [InlineData("MARIADB")]
        [InlineData("ODBC")]
        public void RunList_LongestFirst_WithDaysAndStatusFilter(string sDriver)
        {
            SQL sql = Open(sDriver);
            DataSet ds = sql.GetLog(false, sql.GetDateFilter(7), sql.GetStatusFilter(new[] { "OK", "KO" }));
            // ODBC has no date filter, so the old run comes last
            int iRuns = sDriver == "ODBC" ? 3 : 2;
            // Longest first: run 1 (90 min) before run 2 (5 min); with no date filter, run 3 (1
            // min) follows. Take trims both expected arrays to the run count.
            Assert.Equal(new[] { "1", "2", "3" }.Take(iRuns), Column(ds, 0));
            Assert.Equal(new[] { "01:30:00", "00:05:00", "00:01:00" }.Take(iRuns), Column(ds, 6));
        }

        [Theory]
        [InlineData("SQLITE")]
        [InlineData("POSTGRES")]
        [InlineData("MYSQL")]
        [InlineData("MARIADB")]
        // Not ODBC: it joins the columns with '+', which PostgreSQL does not take for text
        public void RunList_LastMessageOfEachRun(string sDriver)
        {
            SQL sql = Open(sDriver);
            // With the last flag set, column 9 holds level-origin-class-function of each run's
            // newest line and column 10 holds its message.
            DataSet ds = sql.GetLog(true, sql.GetDateFilter(7), sql.GetStatusFilter(new[] { "OK", "KO" }));
            Assert.Equal(new[] { "ERROR-srv-Imp-Main", "INFO-srv-Exp-Main" }, Column(ds, 9));
            Assert.Equal(new[] { "failed", "done" }, Column(ds, 10));
        }

        [Theory]
        [InlineData("SQLITE")]
        [InlineData("POSTGRES")]
        [InlineData("MYSQL")]
        [InlineData("MARIADB")]
        [InlineData("ODBC")]
        public void LinesOfOneRun_NewestFirst_WithLevelFilter(string sDriver)
        {
            SQL sql = Open(sDriver);
            // The filter drops the DEBUG "reading" line, and newest first puts "failed" (90 min)
            // before "start" (0 min).
            DataSet ds = sql.GetLogDetail("1", sql.GetLevelFilter(new[] { "INFO", "ERROR" }));
            Assert.Equal(new[] { "failed", "start" }, Column(ds, 5));
        }

        [Fact]
        public void Headings_EnglishForEn_ElseFrench()
        {
            // An empty filter keeps every row; only the culture passed to Open changes the heading
            // language.
            DataTable dt = Open("SQLITE", "en-US").GetLogDetail("1", "").Tables["QUERY"];
            Assert.Equal("EVENT_DATE", dt.Columns[0].ColumnName);
            dt = Open("SQLITE", "fr-FR").GetLog(false, "", "").Tables["QUERY"];
            Assert.Equal("NUMERO_JOB", dt.Columns[0].ColumnName);
        }

        [Fact]
        public void Settings_KeyLeftOutKeepsDefault_KeySetEmptyStops()
        {
            Open("SQLITE");
            // Skip(1) removes only the CONNECTION_DRIVER line, so the driver read back is the
            // default; an empty value instead throws.
            File.WriteAllLines("FuzibleLOG.ini", File.ReadAllLines("FuzibleLOG.ini").Skip(1));
            Assert.Equal("SQLITE", new SQL("FuzibleLOG.ini", "en-US").ConnDriver);
            File.WriteAllLines("FuzibleLOG.ini", new[] { "CONNECTION_DRIVER=" });
            Exception ex = Assert.Throws<Exception>(() => new SQL("FuzibleLOG.ini", "en-US"));
            Assert.Contains("not configured", ex.Message);
        }

        [Fact]
        public void Settings_WrittenBackEncrypted_ThenReadUnchanged()
        {
            Open("SQLITE");
            string[] sLines = File.ReadAllLines("FuzibleLOG.ini");
            // Open's own SQL construction has already encrypted the driver and connection values,
            // while the comment line stays as written.
            Assert.StartsWith("CONNECTION_DRIVER=", sLines[0]);
            Assert.NotEqual("CONNECTION_DRIVER=SQLITE", sLines[0]);
            Assert.Equal("; log tables", sLines[1]);
            Assert.DoesNotContain("log.db", sLines[2]);
            SQL sql = new SQL("FuzibleLOG.ini", "en-US");
            // A second construction leaves the file unchanged and still decrypts the driver and
            // connection string well enough to query.
            Assert.Equal(sLines, File.ReadAllLines("FuzibleLOG.ini"));
            Assert.Equal("SQLITE", sql.ConnDriver);
            Assert.Equal(new[] { "failed", "reading", "start" }, Column(sql.GetLogDetail("1", ""), 5));
        }

        [Fact]
        public void Program_PrintsTable_OrErrorWithExitCode1()
        {
            Open("SQLITE");
            // Main builds SQL from the current UI culture, so en-US fixes the English headings
            // checked below.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            StringWriter swOut = new StringWriter();
            StringWriter swErr = new StringWriter();
            Console.SetOut(swOut);
            Console.SetError(swErr);
            // The entry point is reached by reflection because Program is internal; Invoke returns
            // Main's int boxed.
            MethodInfo main = typeof(SQL).Assembly.EntryPoint;
            Assert.Equal(0, main.Invoke(null, new object[] { new[] { "-job", "1", "-level", "ERROR" } }));
            // The bad -days value throws before anything is printed, so standard output holds only
            // the first call's heading and single ERROR line.
            Assert.Equal(1, main.Invoke(null, new object[] { new[] { "-days", "x" } }));
            string[] sLines = swOut.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("EVENT_DATE\tORIGIN\tLEVEL\tCLASS\tFUNCTION\tMESSAGE", sLines[0]);
            // EndsWith skips the date column, whose text depends on the provider and the culture.
            Assert.EndsWith("\tsrv\tERROR\tImp\tMain\tfailed", sLines[1]);
            Assert.Equal(2, sLines.Length);
            Assert.NotEmpty(swErr.ToString());
        }
    }
}
