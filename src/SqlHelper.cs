/*
 * Static helpers that connect to a SQL Server "sqlexpress" instance. Each helper builds its
 * connection string from a server, database, user and password passed on every call. Each method
 * appends "\sqlexpress" to a server name that does not already contain it, ignoring case. Most
 * failures are caught and returned as false, or as null from ExecuteReader. ExecuteReader relies
 * on PrepareCommand to open the connection and fill the command. The reader it returns owns that
 * connection until the reader is closed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DBUtility
{
    /// <summary>
    /// 数据库基类
    /// </summary>
    public sealed class SqlHelper
    {

        public SqlHelper()
        {

        }

        /// <summary>
        /// 服务器是否能打开Dataset
        /// </summary>
        /// <param name="server">服务器名称</param>
        /// <param name="database">数据库名称</param>
        /// <param name="userid">用户ID</param>
        /// <param name="password">口令</param>
        /// <returns></returns>
        public static bool IsConnectDB(string server, string database, string userid, string password)
        {
            if (server.ToLower().IndexOf("sqlexpress") < 0)
            {
                server = server + "\\sqlexpress";
            }
            // "user id" and "password" are the same settings as the "uid" and "pwd" keywords used
            // by the other methods.
            string connectionString =
                    "server=" + server +
                    ";user id=" + userid +
                    ";password=" + password +
                    ";database=" + database + ";";
            try
            {
                // Only a successful open matters here. Any failure, whether server, database or
                // login, ends in the catch as false.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool InsertInfoToDB(string server, string database, string userid, string password,string sql)
        {
            if (server.ToLower().IndexOf("sqlexpress") < 0)
            {
                server = server + "\\sqlexpress";
            }
            string connectionString = "server=" + server + ";" + "uid=" + userid + ";pwd=" + password + ";" + "database=" + database + ";";
            bool flag = false;
            try
            {
                SqlConnection conn = new SqlConnection(connectionString);
                try
                {
                    // If the open fails, the method still goes on. The command below then fails on
                    // the closed connection and sets the result to false.
                    conn.Open();             
                }
                catch (Exception ex)
                {
                    flag = false;
                }
                SqlCommand cmd = new SqlCommand(sql, conn);
                try
                {
                    cmd.ExecuteNonQuery();
                    flag = true;
                }
                catch (Exception ex)
                {
                    flag = false;
                }
                // Every pool is cleared after each statement, so later connections in the process
                // are opened fresh.
                SqlConnection.ClearAllPools();
                conn.Close();
                return flag;
            }
            catch (Exception ex)
            {
                flag = false;
                return flag;
            }
        }

        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="server">服务器名称</param>
        /// <param name="database">数据库名称</param>
        /// <param name="userid">用户ID</param>
        /// <param name="password">口令</param>
        /// <param name="cmdText">SQL语句</param>
        /// <returns></returns>
        public static SqlDataReader ExecuteReader(string server, string database, string userid, string password, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            if (server.ToLower().IndexOf("sqlexpress") < 0)
            {
                server = server + "\\sqlexpress";
            }
            string connectionString = "server=" + server + ";" + "uid=" + userid + ";pwd=" + password + ";" + "database=" + database + ";";
            // The reader keeps the connection open after this method returns. The caller must
            // close the reader, and CloseConnection then closes the connection as well.
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn;
            try
            {
                conn = new SqlConnection(connectionString);
            }
            catch (Exception ex)
            {
                return null;
            }
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                // Parameters are removed from the command after execution, so the same
                // SqlParameter objects can be added to another command later.
                cmd.Parameters.Clear();

                return rdr;
            }
            catch (Exception ex)
            {
                conn.Close();
                // Null stands for any failure, including a failed open inside PrepareCommand,
                // which leaves the command with no connection.
                return null;
            }
        }
        /// <summary>
        /// （内部调用）
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            try
            {
                // An already open connection is reused. A failed open returns at once, before the
                // command is given a connection or text.
                if (conn.State != ConnectionState.Open)
                    conn.Open();
            }
            catch (Exception ex)
            {
                return;
            }

            cmd.Connection = conn;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            // Gives long statements up to 600 seconds before timing out.
            cmd.CommandTimeout = 600;
            if (trans != null)
                cmd.Transaction = trans;

            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
        /// <summary>
        /// 服务器上的表中是否包含某用户信息
        /// </summary>
        /// <param name="server">服务器名称</param>
        /// <param name="database">数据库名称</param>
        /// <param name="userid">用户ID</param>
        /// <param name="password">口令</param>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public static bool DBIsHaveUserIn(string server, string database, string userid, string password, string sql)
        {
            if (server.ToLower().IndexOf("sqlexpress") < 0)
            {
                server = server + "\\sqlexpress";
            }
            string connectionString = "server=" + server + ";" + "uid=" + userid + ";pwd=" + password + ";" + "database=" + database + ";";

            bool flag = false;

            try
            {
                SqlConnection conn = new SqlConnection(connectionString);
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    flag = false;
                }
                int count = 0;
                SqlCommand cmd = new SqlCommand(sql, conn);
                try
                {
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // Only the last row's first column is kept, parsed as an integer. For
                        // example, a COUNT query that returns 3 gives true, and no rows gives 0
                        // and false. A value that is not an integer makes the parse throw, which
                        // also gives false.
                        count = int.Parse(rdr[0].ToString());
                    }
                    rdr.Close();
                    if (count > 0)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    flag = false;                 
                }
                conn.Close();
                return flag;
            }
            catch (Exception ex)
            {
                flag = false;                
            }
            return flag;
        }

        /// <summary>
        /// No database is named, so this only checks that the login can reach the server instance,
        /// through an SMO connection that is closed right away.
        /// </summary>
        public static bool IsConnectServer(string server, string userid, string password)
        {
            if (server.ToLower().IndexOf("sqlexpress") < 0)
            {
                server = server + "\\sqlexpress";
            }
            try
            {
                Microsoft.SqlServer.Management.Common.ServerConnection connect = new Microsoft.SqlServer.Management.Common.ServerConnection(server, userid, password);
                connect.Connect();
                connect.Disconnect();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
