/*
 * Tests the base-data control ClsGy_Base_Ctl against a T_Base table that each test recreates. They
 * cover audit and de-audit stamps, stop flags, close stamps, deletes, and duplicate-number and
 * child checks. They also cover the checked operations that refuse invalid transitions and write
 * System_Log. Each test inserts rows through Add and reads results back through Row, so every
 * assert checks the database rather than the control's state.
 */
using System;
using System.Data;
using Xunit;

namespace DBUtility.Tests
{
    public class BaseDataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh control and an
        /// empty sReturn.
        /// </summary>
        private readonly ClsGy_Base_Ctl oBase = new ClsGy_Base_Ctl();
        private string sReturn = "";

        public BaseDataTests()
        {
            // Dropping and recreating T_Base resets the identity, so the first Add in a test gets
            // HItemID 1 and ids such as 999 are free.
            Db.Run("drop table if exists T_Base; create table T_Base (HItemID int identity(1,1) not null primary key, HNumber nvarchar(50) not null, HName nvarchar(100) not null," +
                " HParentID bigint not null default 0, HStopflag bit not null default 0, HStopEmp nvarchar(50) not null default '', HStopTime datetime null," +
                " HCheckEmp nvarchar(50) not null default '', HCheckDate datetime null, HCheckTime datetime null," +
                " HCloseEmp nvarchar(50) not null default '', HCloseDate datetime null, HCloseTime datetime null)");
            // Emptied so that the log counts asserted later start from zero.
            Db.Run("delete from System_Log");
            // The control works on whatever table MvarItemKey names. The title set next appears in
            // the log text, as the CheckByHItemID assert shows.
            oBase.MvarItemKey = "T_Base";
            oBase.MvarReportTitle = "测试资料";
        }

        private static long Add(string sNumber, long lngParentID = 0)
        {
            Db.Run("insert into T_Base (HNumber, HName, HParentID) values (@p0, @p1, @p2)", sNumber, "名称" + sNumber, lngParentID);
            // Reads the new row's key as the highest identity, which holds as long as nothing else
            // inserts into T_Base at the same time.
            return Convert.ToInt64(Db.Scalar("select max(HItemID) from T_Base"));
        }

        private static DataRow Row(long lngItemID)
        {
            // Rows[0] throws if the id has no row, so this is only called for rows known to exist.
            return Db.Query("select * from T_Base where HItemID=@p0", lngItemID).Rows[0];
        }

        // job 1
        [Fact]
        public void AuditAndDeAudit_StampTheAuditorAndItsDateOrTime()
        {
            long lngID = Add("001");

            // "tester" is the user these tests expect the methods without a user argument to
            // stamp. De-audit sets HCheckEmp back to "" and the date to NULL.
            Assert.True(oBase.AuditByID(lngID, ref sReturn));
            Assert.Equal("tester", Row(lngID)["HCheckEmp"]);
            Assert.IsType<DateTime>(Row(lngID)["HCheckDate"]);
            Assert.True(oBase.DeAuditByID(lngID, ref sReturn));
            Assert.Equal("", Row(lngID)["HCheckEmp"]);
            Assert.Equal(DBNull.Value, Row(lngID)["HCheckDate"]);

            // The variants ending in 2 stamp HCheckTime instead of HCheckDate.
            Assert.True(oBase.AuditByID2(lngID, ref sReturn));
            Assert.IsType<DateTime>(Row(lngID)["HCheckTime"]);
            Assert.True(oBase.DeAuditByID2(lngID, ref sReturn));
            Assert.Equal(DBNull.Value, Row(lngID)["HCheckTime"]);
        }

        [Fact]
        public void AuditByID_OnAMissingTable_ThrowsWithTheMessageInSReturn()
        {
            oBase.MvarItemKey = "T_Missing";

            // AuditByID both throws and keeps the error text, which names the missing table, in
            // sReturn.
            Assert.ThrowsAny<Exception>(() => oBase.AuditByID(1, ref sReturn));

            Assert.Contains("T_Missing", sReturn);
        }

        // job 2
        [Fact]
        public void StopAndUnStop_SetTheStopFlag()
        {
            long lngID = Add("001");

            // HStopflag is a bit column, so it reads back as a bool.
            Assert.True(oBase.StopByID(lngID));
            Assert.Equal(true, Row(lngID)["HStopflag"]);
            Assert.True(oBase.UnStopByID(lngID));
            Assert.Equal(false, Row(lngID)["HStopflag"]);
        }

        // job 3
        [Fact]
        public void CloseAndDeClose_StampTheCloserAndItsDateOrTime()
        {
            long lngID = Add("001");

            Assert.True(oBase.CloseByID(lngID, ref sReturn));
            Assert.Equal("tester", Row(lngID)["HCloseEmp"]);
            Assert.IsType<DateTime>(Row(lngID)["HCloseDate"]);
            Assert.True(oBase.DeCloseByID(lngID, ref sReturn));
            Assert.Equal("", Row(lngID)["HCloseEmp"]);

            // CloseByID2 stamps HCloseTime rather than HCloseDate.
            Assert.True(oBase.CloseByID2(lngID, ref sReturn));
            Assert.IsType<DateTime>(Row(lngID)["HCloseTime"]);
            Assert.True(oBase.DeCloseByID2(lngID, ref sReturn));
            Assert.Equal(DBNull.Value, Row(lngID)["HCloseTime"]);
        }

        // job 4
        [Fact]
        public void DeleteByID_AndDeleteByNumber_RemoveTheirRows()
        {
            long lngID = Add("001");
            Add("002");
            Add("002");
            Add("003");

            // DeleteByNumber removes every row with that number, here both "002" rows, leaving
            // only "003".
            Assert.True(oBase.DeleteByID(lngID));
            Assert.True(oBase.DeleteByNumber("002"));

            DataTable oRest = Db.Query("select HNumber from T_Base");
            Assert.Single(oRest.Rows);
            Assert.Equal("003", oRest.Rows[0]["HNumber"]);
        }

        // job 5
        [Fact]
        public void HavSameNumber_LeavesOutTheOwnID_HavChildCodes_SeesAnyChild()
        {
            long lngParent = Add("01");
            long lngChild = Add("0101", lngParent);
            oBase.StopByID(lngChild);

            // The first argument is the row being edited, and it is left out of the search. The
            // parent's own "01" is therefore no duplicate, but it is one for the child and for a
            // new row with id 0. HavChildCodes still counts the child although it is stopped.
            Assert.False(oBase.HavSameNumber(lngParent, "01"));
            Assert.True(oBase.HavSameNumber(lngChild, "01"));
            Assert.True(oBase.HavSameNumber(0, "01"));
            Assert.False(oBase.HavSameNumber(0, "09"));
            Assert.True(oBase.HavChildCodes(lngParent));
            Assert.False(oBase.HavChildCodes(lngChild));
        }

        // job 6
        [Fact]
        public void CheckByHItemID_AndAbandon_FollowTheAuditRulesAndLog()
        {
            long lngID = Add("001");

            // Stamps the given user and HCheckTime, and logs the report title with the row's code
            // and name.
            Assert.True(oBase.CheckByHItemID(lngID, "u1", ref sReturn));
            Assert.Equal("u1", Row(lngID)["HCheckEmp"]);
            Assert.IsType<DateTime>(Row(lngID)["HCheckTime"]);
            Assert.Equal("测试资料审核，代码：001,名称：名称001", Db.Scalar("select WorkList from System_Log where userid='u1'"));

            // A second check is refused with a message and writes no log, so after the de-audit
            // there are exactly two log rows.
            Assert.False(oBase.CheckByHItemID(lngID, "u1", ref sReturn));
            Assert.Equal("单据已审核，不允许重复审核！", sReturn);

            Assert.True(oBase.AbandonCheckByHItemID(lngID, "u1", ref sReturn));
            Assert.Equal("", Row(lngID)["HCheckEmp"]);
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("select count(*) from System_Log")));
            // Refused again once the row is no longer audited.
            Assert.False(oBase.AbandonCheckByHItemID(lngID, "u1", ref sReturn));
            Assert.Equal("单据未审核，不允许反审核！", sReturn);

            // An id with no row is refused before anything is updated.
            Assert.False(oBase.CheckByHItemID(999, "u1", ref sReturn));
            Assert.Equal("未查询到任何数据，请刷新数据后重新选择！", sReturn);
        }

        // job 7
        [Fact]
        public void StopByHItemID_AndAbandon_FollowTheHierarchyAndLog()
        {
            long lngParent = Add("01");
            long lngChild = Add("0101", lngParent);

            // A parent cannot be stopped while any child is still active. Stopping the child first
            // lets the parent follow, and each stop stamps HStopEmp.
            Assert.False(oBase.StopByHItemID(lngParent, "u1", ref sReturn));
            Assert.Equal("所选单据存在未禁用的子项目,不允许禁用！", sReturn);

            Assert.True(oBase.StopByHItemID(lngChild, "u1", ref sReturn));
            Assert.True(oBase.StopByHItemID(lngParent, "u1", ref sReturn));
            Assert.Equal(true, Row(lngParent)["HStopflag"]);
            Assert.Equal("u1", Row(lngParent)["HStopEmp"]);

            // Unstopping runs the other way: a child cannot be unstopped while its parent is
            // stopped. The four successful operations give four log rows, and the two refusals add
            // none.
            Assert.False(oBase.AbandonStopByHItemID(lngChild, "u1", ref sReturn));
            Assert.Equal("所选单据上级项目已禁用,不允许反禁用！", sReturn);
            Assert.True(oBase.AbandonStopByHItemID(lngParent, "u1", ref sReturn));
            Assert.True(oBase.AbandonStopByHItemID(lngChild, "u1", ref sReturn));
            Assert.Equal(false, Row(lngChild)["HStopflag"]);
            Assert.Equal("", Row(lngChild)["HStopEmp"]);
            Assert.Equal(4L, Convert.ToInt64(Db.Scalar("select count(*) from System_Log")));
        }
    }
}
