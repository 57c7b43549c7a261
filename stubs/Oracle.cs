// Stand-in for the Oracle client (Oracle.ManagedDataAccess), which is not served for .NET
// Framework here. Only what SQL.ExecQuery calls: each class holds its System.Data.Odbc
// counterpart and hands the call on, so CONNECTION_DRIVER=ORACLE runs its queries through the
// ODBC data source that the connection string names.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal OdbcConnection cn;

        public OracleConnection(string sConnectionString)
        {
            cn = new OdbcConnection(sConnectionString);
        }

        public void Open()
        {
            try
            {
                cn.Open();
            }
            catch (OdbcException ex)
            {
                throw new OracleException(ex);
            }
        }

        public void Dispose()
        {
            cn.Dispose();
        }
    }

    public class OracleCommand : IDisposable
    {
        internal OdbcCommand cmd;

        public OracleCommand(
            string sQuery,
            OracleConnection cn)
        {
            cmd = new OdbcCommand(sQuery, cn.cn);
        }

        public void Dispose()
        {
            cmd.Dispose();
        }
    }

    public class OracleDataAdapter
    {
        private OdbcDataAdapter da;

        public OracleDataAdapter(OracleCommand cmd)
        {
            da = new OdbcDataAdapter(cmd.cmd);
        }

        public int Fill(
            DataSet ds,
            string sTable)
        {
            try
            {
                return da.Fill(ds, sTable);
            }
            catch (OdbcException ex)
            {
                throw new OracleException(ex);
            }
        }
    }

    // An ODBC error, passed on under the Oracle client's exception type
    public class OracleException : DbException
    {
        public OracleException(OdbcException ex)
            : base(ex.Message, ex)
        {
        }
    }
}
