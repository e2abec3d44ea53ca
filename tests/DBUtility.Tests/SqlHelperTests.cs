/*
 * Runs SqlHelper's static methods and DBBakManager2005 against the server, passing connection
 * arguments explicitly instead of using SysParams. Failures come back as false rather than as
 * exceptions. A wrong password, an insert into a missing table and a count on a missing table all
 * return false.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DBUtility.Tests
{
    public class SqlHelperTests
    {
        [Fact]
        public void IsConnectDB_TakesTheRightLoginAndRefusesAWrongPassword()
        {
            Assert.True(SqlHelper.IsConnectDB(Db.Server, "DBUtility", Db.User, Db.Password));
            Assert.False(SqlHelper.IsConnectDB(Db.Server, "DBUtility", Db.User, "wrong"));
        }

        [Fact]
        public void InsertInfoToDB_ExecuteReader_DBIsHaveUserIn_WorkOnOneTable()
        {
            // Dropping and then recreating T_User lets the test run again over a table left by an
            // earlier run.
            Assert.True(SqlHelper.InsertInfoToDB(Db.Server, "DBUtility", Db.User, Db.Password, "drop table if exists T_User"));
            Assert.True(SqlHelper.InsertInfoToDB(Db.Server, "DBUtility", Db.User, Db.Password, "create table T_User (HUserID nvarchar(20), HName nvarchar(50))"));
            Assert.True(SqlHelper.InsertInfoToDB(Db.Server, "DBUtility", Db.User, Db.Password, "insert into T_User values ('u1', N'张三')"));
            Assert.False(SqlHelper.InsertInfoToDB(Db.Server, "DBUtility", Db.User, Db.Password, "insert into T_Missing values ('u1')"));

            using (SqlDataReader rdr = SqlHelper.ExecuteReader(Db.Server, "DBUtility", Db.User, Db.Password, CommandType.Text,
                "select HName from T_User where HUserID=@HUserID", new SqlParameter("@HUserID", "u1")))
            {
                Assert.True(rdr.Read());
                Assert.Equal("张三", rdr.GetString(0));
                // Exactly one row matches the bound parameter.
                Assert.False(rdr.Read());
            }

            // Here DBIsHaveUserIn gives true for a count of one and false for a count of zero.
            Assert.True(SqlHelper.DBIsHaveUserIn(Db.Server, "DBUtility", Db.User, Db.Password, "select count(*) from T_User where HUserID='u1'"));
            Assert.False(SqlHelper.DBIsHaveUserIn(Db.Server, "DBUtility", Db.User, Db.Password, "select count(*) from T_User where HUserID='u2'"));
            Assert.False(SqlHelper.DBIsHaveUserIn(Db.Server, "DBUtility", Db.User, Db.Password, "select count(*) from T_Missing"));
        }

        [Fact]
        public void CreateDb_CopiesCcmsMdfIntoTheServersDataFolderAsANewDatabase()
        {
            // The message argument is the startup path, which is shown if ccms.mdf is absent.
            Assert.True(File.Exists(Path.Combine(Application.StartupPath, "ccms.mdf")), Application.StartupPath);

            // CreateDb under an unused name yields a database that can then be logged into.
            Assert.True(new DBBakManager2005(Db.Server, "Created1", Db.User, Db.Password).CreateDb());

            Assert.True(SqlHelper.IsConnectDB(Db.Server, "Created1", Db.User, Db.Password));

            // the name is taken: the copy under a dated name cannot be attached as Created1
            Assert.False(new DBBakManager2005(Db.Server, "Created1", Db.User, Db.Password).CreateDb());
        }
    }
}
