/*
 * Holds the login the tests use and gives them plain SQL access. Each call first copies the
 * server, database names and credentials into SysParams. It then runs the statement through
 * SQLHelper's connection classes, with values bound as positional parameters. The assembly
 * attribute runs test classes one at a time, since they share these static settings and the same
 * tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Pub_Class;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBUtility.Tests
{
    /// <summary>
    /// The connection that the program sets at login (the stand-in that tests/run.sh starts), and
    /// plain SQL for a test's own tables.
    /// </summary>
    public static class Db
    {
        public const string Server = "localhost";
        public const string User = "sa";
        public const string Password = "DBUtility#1";

        /// <summary>
        /// Login overwrites the static settings on every call, so the order of calls does not
        /// matter.
        /// </summary>
        public static void Login()
        {
            SysParams.SERVER = Server;
            SysParams.DATABASE = "DBUtility";
            SysParams.DATABASEK3 = "DBUtilityK3";
            SysParams.USERID = User;
            SysParams.PASSWORD = Password;
            ClsPub.CurUserName = "tester";
        }

        /// <summary>
        /// Runs sql on the DBUtility database (or ClsCNK3's), values bound to @p0, @p1, ...
        /// </summary>
        public static void Run(string sql, params object[] values)
        {
            Login();
            new SQLHelper.ClsCN().RunProcReturn(sql, null, Params(values));
        }

        public static void RunK3(string sql, params object[] values)
        {
            Login();
            new SQLHelper.ClsCNK3().RunProcReturn(sql, null, Params(values));
        }

        public static DataTable Query(string sql, params object[] values)
        {
            Login();
            return new SQLHelper.ClsCN().RunProcReturn(sql, "t", Params(values)).Tables[0];
        }

        public static object Scalar(string sql, params object[] values)
        {
            DataTable t = Query(sql, values);
            // Returns null for an empty result, otherwise the first column of the first row.
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        private static SqlParameter[] Params(object[] values)
        {
            SqlParameter[] oParams = new SqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // values[0] binds to @p0, values[1] to @p1, and so on.
                oParams[i] = new SqlParameter("@p" + i, values[i]);
            }
            return oParams;
        }
    }
}
