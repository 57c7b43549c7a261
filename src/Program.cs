/*
 * Runs one of two log queries chosen by the options and prints the QUERY table as tab-separated
 * text, with the column names first. With -job it lists that run's lines, filtered by -level;
 * otherwise it lists the runs, filtered by -last, -days and -status. Any exception prints only its
 * message to standard error and returns 1.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace FuzibleLOG
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                SQL sql = new SQL("FuzibleLOG.ini", CultureInfo.CurrentUICulture.Name);
                DataSet ds;

                // A -days value that is not a number, such as "x", makes int.Parse throw, which
                // ends in exit code 1.
                if (args.Contains("-job"))
                {
                    // Lignes d'une exécution
                    ds = sql.GetLogDetail(GetArg(args, "-job"), sql.GetLevelFilter(GetArg(args, "-level").Split(',')));
                }
                else
                {
                    // Liste des exécutions
                    ds = sql.GetLog(
                        args.Contains("-last"),
                        args.Contains("-days") ? sql.GetDateFilter(int.Parse(GetArg(args, "-days"))) : "",
                        sql.GetStatusFilter(GetArg(args, "-status").Split(',')));
                }

                DataTable dt = ds.Tables["QUERY"];
                Console.WriteLine(string.Join("\t", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow dr in dt.Rows)
                    Console.WriteLine(string.Join("\t", dr.ItemArray));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        // Value given after the option, "" when the option is absent
        private static string GetArg(
            string[] args,
            string sOption)
        {
            int i = Array.IndexOf(args, sOption);
            // An option given as the last argument makes args[i + 1] throw, so Main also returns
            // 1.
            return i > -1 ? args[i + 1] : "";
        }
    }
}
