/*
 * Runs SQL for the data classes on SQL Server. Without a transaction, each call opens a fresh
 * connection from SysParams and closes it when done. Between BeginTran and Commit or RollBack,
 * every call runs on that transaction's one connection, which stays open until then. The overloads
 * differ on failure: RunProc and the parameter overload throw, the two- and three-argument
 * RunProcReturn return null with the message, and RunProc with sReturn records the message and
 * rethrows.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SQLHelper
{
    /// <summary>
    /// 数据库连接类：连接 SysParams 中的服务器和数据库，事务打开时所有语句都在该事务中执行
    /// </summary>
    public class ClsCN
    {
        /// <summary>
        /// Non-null only between BeginTran and Commit or RollBack; its Connection is the one every
        /// call uses in the meantime.
        /// </summary>
        private SqlTransaction oTran;

        public ClsCN()
        {
        }

        /// <summary>
        /// 数据库名称
        /// </summary>
        protected virtual string DataBase
        {
            // Read on each Open, so a change to SysParams takes effect at the next call; ClsCNK3
            // overrides it to reach the K3 database.
            get { return SysParams.DATABASE; }
        }

        private SqlConnection Open()
        {
            // The connection string is built by joining the SysParams values.
            SqlConnection oConn = new SqlConnection("server=" + SysParams.SERVER + ";database=" + DataBase + ";user id=" + SysParams.USERID + ";password=" + SysParams.PASSWORD + ";");
            oConn.Open();
            return oConn;
        }

        /// <summary>
        /// 执行SQL，出错时抛出异常
        /// </summary>
        public void RunProc(string sql)
        {
            RunProcReturn(sql, null, new SqlParameter[0]);
        }

        public void RunProc(string sql, ref string sReturn)
        {
            try
            {
                RunProc(sql);
                sReturn = "";
            }
            catch (Exception e)
            {
                sReturn = e.Message;
                // Rethrows after recording, so the caller gets both the exception and the message
                // in sReturn.
                throw;
            }
        }

        /// <summary>
        /// 返回结果集，首表名为 tableName；出错时返回 null
        /// </summary>
        public DataSet RunProcReturn(string sql, string tableName)
        {
            string sReturn = "";
            return RunProcReturn(sql, tableName, ref sReturn);
        }

        public DataSet RunProcReturn(string sql, string tableName, ref string sReturn)
        {
            try
            {
                DataSet ds = RunProcReturn(sql, tableName, new SqlParameter[0]);
                sReturn = "";
                return ds;
            }
            catch (Exception e)
            {
                // The exception is swallowed here: a null return is the only sign of failure, and
                // the text is left in sReturn.
                sReturn = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 带参数执行SQL并返回结果集（tableName 为 null 时不取结果集），出错时抛出异常
        /// </summary>
        public DataSet RunProcReturn(string sql, string tableName, params SqlParameter[] oParams)
        {
            // Inside a transaction, the command reuses that connection and must be given oTran,
            // since SqlCommand refuses a connection with a pending transaction unless its
            // Transaction is set.
            SqlConnection oConn = oTran == null ? Open() : oTran.Connection;
            try
            {
                SqlCommand cmd = new SqlCommand(sql, oConn, oTran);
                // A SqlParameter can belong to only one command's collection, so parameter objects
                // cannot be reused across calls.
                cmd.Parameters.AddRange(oParams);
                // A null table name means no result set is wanted: the statement runs and null is
                // returned.
                if (tableName == null)
                {
                    cmd.ExecuteNonQuery();
                    return null;
                }
                DataSet ds = new DataSet();
                // The first result set is named tableName and any later ones tableName1,
                // tableName2 and so on; statements that return no rows add no table.
                new SqlDataAdapter(cmd).Fill(ds, tableName);
                return ds;
            }
            finally
            {
                // Closes only a connection this call opened; the transaction's connection stays
                // open for the next call.
                if (oTran == null)
                {
                    oConn.Close();
                }
            }
        }

        public void BeginTran()
        {
            // Opens a connection that stays open until Commit or RollBack.
            oTran = Open().BeginTransaction();
        }

        public void Commit()
        {
            // Requires an open transaction from BeginTran. The connection is kept in a local
            // before committing because oTran is cleared next.
            SqlConnection oConn = oTran.Connection;
            oTran.Commit();
            oTran = null;
            oConn.Close();
        }

        /// <summary>
        /// 回滚事务，没有打开的事务时不做任何事
        /// </summary>
        public void RollBack()
        {
            if (oTran == null)
            {
                return;
            }
            SqlConnection oConn = oTran.Connection;
            try
            {
                // The finally block clears oTran and closes the connection even if the rollback
                // throws, so the object goes back to one connection per call.
                oTran.Rollback();
            }
            finally
            {
                oTran = null;
                oConn.Close();
            }
        }
    }
}
