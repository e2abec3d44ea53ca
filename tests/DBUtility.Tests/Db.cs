using System;
using System.Data;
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

        public static void Login()
        {
            SysParams.SERVER = Server;
            SysParams.DATABASE = "DBUtility";
            SysParams.DATABASEK3 = "DBUtilityK3";
            SysParams.USERID = User;
            SysParams.PASSWORD = Password;
            ClsPub.CurUserName = "tester";
        }

        public static void Run(string sql)
        {
            Login();
            new SQLHelper.ClsCN().RunProc(sql);
        }

        public static DataTable Query(string sql)
        {
            Login();
            return new SQLHelper.ClsCN().RunProcReturn(sql, "t").Tables[0];
        }

        public static object Scalar(string sql)
        {
            DataTable t = Query(sql);
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }
    }
}
