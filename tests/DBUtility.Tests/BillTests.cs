/*
 * Tests the bill base class ClsXt_BaseBill through TestBill, and the approval-flow class
 * ClsXt_CheckFlowMain. Each test recreates the T_Bill, T_BillSub and T_BillSub2 tables. Helpers
 * insert bills with two entries and optional checker, closer and void marks, then read rows,
 * counts and System_Log states back, so every assertion checks the database. The tests pin down
 * the status codes the bill methods write: 1 new, 2 checked, 3 closed, 4 voided, 6 in an approval
 * flow and 5 after a rejection. They also pin down the refusals, rollbacks and log rows each call
 * produces.
 */
using System;
using System.Data;
using Pub_Class;
using Xunit;

namespace DBUtility.Tests
{
    /// <summary>
    /// A bill class of the tests, as the program derives its own: tables T_Bill, T_BillSub, T_BillSub2.
    /// </summary>
    public class TestBill : ClsXt_BaseBill
    {
        /// <summary>
        /// Records the key that the browse methods pass to ShowBill, which is how the browse tests
        /// see which bill was reached.
        /// </summary>
        public long lngShown;

        public TestBill()
        {
            // Browsing and flow lookups work within this type: bill 4 of type 7702 is never
            // reached, and AddFlow saves its flows under 7701.
            BillType = "7701";
            MvarItemKey = "T_Bill";
            MvarItemKeySub = "T_BillSub";
            MvarItemKeySub2 = "T_BillSub2";
            MvarReportTitle = "测试单据";
            // The ForWeb names are what ShowBillMain and ShowBillSub read. Here they name the same
            // tables, and one test repoints the main one.
            MvarItemKeyForWeb = "T_Bill";
            MvarItemKeySubForWeb = "T_BillSub";
            MvarItemKeySubForWeb2 = "T_BillSub2";
        }

        /// <summary>
        /// Reports success without reading anything, so the key passed in is the only thing
        /// observed.
        /// </summary>
        public override bool ShowBill(long lngBillKey, ref string sReturn)
        {
            lngShown = lngBillKey;
            return true;
        }
    }

    public class BillTests
    {
        /// <summary>
        /// Shared column list for both entry tables. HQty is float, so it reads back as double,
        /// which is why the view test compares with 5.0 and 7.0.
        /// </summary>
        private const string Entry = "(HInterID bigint not null, HEntryID bigint not null, HCloseMan nvarchar(50) not null default '', HEntryCloseDate datetime null," +
            " HCloseType bit not null default 0, HRelationQty decimal(18,4) not null default 0, HQty float not null default 0)";

        private readonly TestBill oBill = new TestBill();
        private string sReturn = "";

        public BillTests()
        {
            // Drops and recreates the three bill tables so that each test starts empty.
            Db.Run("drop table if exists T_Bill; drop table if exists T_BillSub; drop table if exists T_BillSub2;" +
                "create table T_Bill (HInterID bigint not null primary key, HBillNo nvarchar(50) not null, HBillType nvarchar(20) not null," +
                " HBillStatus int not null default 1, HCheckFlowID bigint not null default 0, HCheckItemNowID bigint not null default 0, HCheckItemNextID bigint not null default 0," +
                " HChecker nvarchar(50) not null default '', HCheckDate datetime null, HCloseMan nvarchar(50) not null default '', HCloseDate datetime null," +
                " HCloseType bit not null default 0, HDeleteMan nvarchar(50) not null default '', HDeleteDate datetime null, HPrintQty int not null default 0);" +
                "create table T_BillSub " + Entry + "; create table T_BillSub2 " + Entry);
            // Clears the flow definitions, per-bill flow status, user rights and log rows that the
            // tests count.
            Db.Run("delete from Xt_CheckFlowMain; delete from Xt_CheckFlowSub; delete from Xt_BillCheckFlowStatus; delete from Xt_CheckUserRight; delete from System_Log");
            // Post-check procedures: HBack '0' lets the operation through, while '1' refuses it
            // and its HRemark becomes the message in sReturn.
            Db.Run("create procedure T_After_OK @HInterID bigint, @HBillNo nvarchar(50), @HUser nvarchar(50) as select '0' as HBack, '' as HRemark");
            Db.Run("create procedure T_After_No @HInterID bigint, @HBillNo nvarchar(50), @HUser nvarchar(50) as select '1' as HBack, N'不允许' as HRemark");
        }

        /// <summary>
        /// Every bill gets entries 1 and 2 with HQty 5 and 7. The checker, closer and void-man
        /// arguments let a test set up a bill that is already checked, closed or voided without
        /// calling the methods.
        /// </summary>
        private static long AddBill(long lngBillKey, string sBillNo, string sChecker = "", string sCloseMan = "", string sDeleteMan = "", string sBillType = "7701")
        {
            Db.Run("insert into T_Bill (HInterID, HBillNo, HBillType, HChecker, HCloseMan, HDeleteMan) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                lngBillKey, sBillNo, sBillType, sChecker, sCloseMan, sDeleteMan);
            Db.Run("insert into T_BillSub (HInterID, HEntryID, HQty) values (@p0, 1, 5); insert into T_BillSub (HInterID, HEntryID, HQty) values (@p0, 2, 7)", lngBillKey);
            return lngBillKey;
        }

        private static DataRow Bill(long lngBillKey)
        {
            return Db.Query("select * from T_Bill where HInterID=@p0", lngBillKey).Rows[0];
        }

        private static long Count(string sql, params object[] values)
        {
            return Convert.ToInt64(Db.Scalar(sql, values));
        }

        /// <summary>
        /// State holds the operation name that each bill method writes into its log row.
        /// </summary>
        private static long Logs(string sState)
        {
            return Count("select count(*) from System_Log where State=@p0", sState);
        }

        // job 8
        [Fact]
        public void CheckBill_AndAbandonCheck_WithPostProcedure_SetAndClearTheCheckerAndLog()
        {
            AddBill(1, "B001");

            // A passing post procedure gives checker u1, a check date, status 2 and one check log.
            Assert.True(oBill.CheckBill(1, "B001", "T_After_OK", "u1", ref sReturn));
            Assert.Equal("审核单据成功！", sReturn);
            DataRow oRow = Bill(1);
            Assert.Equal("u1", oRow["HChecker"]);
            Assert.IsType<DateTime>(oRow["HCheckDate"]);
            Assert.Equal(2, Convert.ToInt32(oRow["HBillStatus"]));
            Assert.Equal(1, Logs("审核"));

            // Undoing the check clears the checker and returns the bill to status 1.
            Assert.True(oBill.AbandonCheck(1, "B001", "T_After_OK", "u1", ref sReturn));
            Assert.Equal("", Bill(1)["HChecker"]);
            Assert.Equal(1, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(1, Logs("反审核"));
        }

        [Fact]
        public void CheckBill_RefusedByThePostProcedure_RollsBackAndReturnsItsRemark()
        {
            AddBill(1, "B001");

            // The refusal rolls back: checker, status and log count all stay as they were, and
            // sReturn carries the procedure's remark.
            Assert.False(oBill.CheckBill(1, "B001", "T_After_No", "u1", ref sReturn));

            Assert.Equal("不允许", sReturn);
            Assert.Equal("", Bill(1)["HChecker"]);
            Assert.Equal(1, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(0, Logs("审核"));
        }

        [Fact]
        public void CheckBill_ByTheCurrentUser_AnswersTheStockControlProcedure()
        {
            // For this bill of type 1201, the short CheckBill and AbandonCheck, which use the
            // current user, consult the stock-control procedure. Its HBack '1' refuses, with a
            // fixed prefix before HBackRemark, and nothing changes.
            AddBill(1, "B001", sBillType: "1201");
            try
            {
                Db.Run("create procedure h_p_KF_ICinventoryStockCtrl @HInterID nvarchar(20), @HBillType nvarchar(20) as select '1' as HBack, N'库存不足' as HBackRemark");
                Assert.False(oBill.CheckBill(1, ref sReturn));
                Assert.Equal("库存更新失败！库存不足", sReturn);
                Assert.Equal("", Bill(1)["HChecker"]);
                Assert.Equal(1, Convert.ToInt32(Bill(1)["HBillStatus"]));

                // Marks the bill checked directly so that AbandonCheck can be tried while the
                // procedure still refuses; it fails and keeps checker c and status 2.
                Db.Run("update T_Bill set HChecker='c', HBillStatus=2 where HInterID=1");
                Assert.False(oBill.AbandonCheck(1, ref sReturn));
                Assert.Equal("c", Bill(1)["HChecker"]);
                Assert.Equal(2, Convert.ToInt32(Bill(1)["HBillStatus"]));
            }
            finally
            {
                // Restores an accepting version even when an assert fails, so that the rest of
                // this test and later tests are not refused.
                Db.Run("create procedure h_p_KF_ICinventoryStockCtrl @HInterID nvarchar(20), @HBillType nvarchar(20) as select '0' as HBack, '' as HBackRemark");
            }

            // Once the procedure accepts, the check stamps "tester", the current user in these
            // tests.
            Assert.True(oBill.CheckBill(1, ref sReturn));
            Assert.Equal("tester", Bill(1)["HChecker"]);
            Assert.Equal(2, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.True(oBill.AbandonCheck(1, ref sReturn));
            Assert.Equal("", Bill(1)["HChecker"]);
        }

        [Fact]
        public void AbandonCheck_IsRefusedWhenAnEntryHasARelationQty()
        {
            AddBill(1, "B001", sChecker: "u1");
            // Any entry with a nonzero HRelationQty, here 3 on entry 2, blocks undoing the check.
            Db.Run("update T_BillSub set HRelationQty=3 where HInterID=1 and HEntryID=2");

            Assert.False(oBill.AbandonCheck(1, "B001", "T_After_OK", "u1", ref sReturn));

            Assert.Equal("单据已被关联,不能操作！", sReturn);
            Assert.Equal("u1", Bill(1)["HChecker"]);
        }

        [Fact]
        public void UndoingACheckCloseOrVoid_RestoresTheStatusThatTheOtherMarksGive()
        {
            // After one mark is undone, the status follows the highest mark that remains: void
            // gives 4, otherwise closed gives 3, otherwise checked gives 2, else 1.
            Assert.True(oBill.AbandonCheck(AddBill(1, "B001", "c", "", "d"), ref sReturn));
            Assert.True(oBill.AbandonCheck(AddBill(2, "B002", "c", "m"), ref sReturn));
            Assert.True(oBill.CancelClose(AddBill(3, "B003", "c", "m", "d"), ref sReturn));
            Assert.True(oBill.CancelClose(AddBill(4, "B004", "c", "m"), ref sReturn));
            Assert.True(oBill.CancelClose(AddBill(5, "B005", "", "m"), ref sReturn));
            Assert.True(oBill.AbandonCancelltion(AddBill(6, "B006", "c", "m", "d"), ref sReturn));
            Assert.True(oBill.AbandonCancelltion(AddBill(7, "B007", "c", "", "d"), ref sReturn));
            Assert.True(oBill.AbandonCancelltion(AddBill(8, "B008", "", "", "d"), ref sReturn));

            int[] statuses = new int[8];
            for (int i = 0; i < 8; i++)
            {
                statuses[i] = Convert.ToInt32(Bill(i + 1)["HBillStatus"]);
            }
            // Traced: bill 1 keeps its void mark after AbandonCheck, giving 4. Bill 2 keeps its
            // close mark, giving 3. Bill 4 loses its close mark but keeps checker c, giving 2.
            // Bill 8 loses its void mark and has no other, giving 1.
            Assert.Equal(new[] { 4, 3, 4, 2, 1, 3, 2, 1 }, statuses);
        }

        // job 9
        [Fact]
        public void CloseBill_AndCancelClose_SetAndClearTheCloseMarksAndLog()
        {
            AddBill(1, "B001", sChecker: "c");

            // Closing needs no post procedure: it stamps HCloseMan and sets HCloseType and status
            // 3. Cancelling returns the bill to 2 because checker c is still set.
            Assert.True(oBill.CloseBill(1, "B001", "u1", ref sReturn));
            Assert.Equal("u1", Bill(1)["HCloseMan"]);
            Assert.Equal(3, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(true, Bill(1)["HCloseType"]);

            Assert.True(oBill.CancelClose(1, "B001", "u1", ref sReturn));
            Assert.Equal("", Bill(1)["HCloseMan"]);
            Assert.Equal(2, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(false, Bill(1)["HCloseType"]);
            Assert.Equal(1, Logs("关闭"));
            Assert.Equal(1, Logs("反关闭"));
        }

        // job 10
        [Fact]
        public void CloseRow_AndCancelRow_MarkOnlyThatEntry()
        {
            AddBill(1, "B001");

            // Closes only entry 2: entry 1 keeps an empty HCloseMan, and the log row has the
            // row-close state.
            Assert.True(oBill.CloseRow(1, 2, "B001", "u1", ref sReturn));
            DataTable oRows = Db.Query("select HCloseMan, HCloseType from T_BillSub where HInterID=1 order by HEntryID");
            Assert.Equal("", oRows.Rows[0]["HCloseMan"]);
            Assert.Equal("u1", oRows.Rows[1]["HCloseMan"]);
            Assert.Equal(true, oRows.Rows[1]["HCloseType"]);
            Assert.Equal(1, Logs("行关闭"));

            Assert.True(oBill.CancelRow(1, 2, "B001", "u1", ref sReturn));
            Assert.Equal("", Db.Scalar("select HCloseMan from T_BillSub where HInterID=1 and HEntryID=2"));
            Assert.Equal(1, Logs("行反关闭"));

            // Entry 9 does not exist, so CancelRow fails with the row-missing message.
            Assert.False(oBill.CancelRow(1, 9, "B001", "u1", ref sReturn));
            Assert.Equal("行记录不存在！", sReturn);
        }

        // job 11
        [Fact]
        public void Cancelltion_AndAbandonCancelltion_SetAndClearTheVoidMarksAndLog()
        {
            AddBill(1, "B001");

            // Voiding stamps HDeleteMan and sets status 4. Undoing it returns to 1 because the
            // bill has no checker or close mark.
            Assert.True(oBill.Cancelltion(1, "B001", "u1", ref sReturn));
            Assert.Equal("u1", Bill(1)["HDeleteMan"]);
            Assert.Equal(4, Convert.ToInt32(Bill(1)["HBillStatus"]));

            Assert.True(oBill.AbandonCancelltion(1, "B001", "u1", ref sReturn));
            Assert.Equal("", Bill(1)["HDeleteMan"]);
            Assert.Equal(1, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(1, Logs("作废"));
            Assert.Equal(1, Logs("反作废"));
        }

        // job 12
        [Fact]
        public void DeleteBill_RemovesTheBillWithItsEntryTables()
        {
            AddBill(1, "B001");
            AddBill(2, "B002");
            // Gives bill 1 a row in the second entry table so that the delete must reach both
            // entry tables.
            Db.Run("insert into T_BillSub2 (HInterID, HEntryID) values (1, 1)");

            // Removes the header and bill 1's rows in both entry tables, leaving both entries of
            // bill 2.
            Assert.True(oBill.DeleteBill(1, ref sReturn));

            Assert.Equal(0, Count("select count(*) from T_Bill where HInterID=1"));
            Assert.Equal(0, Count("select count(*) from T_BillSub where HInterID=1"));
            Assert.Equal(0, Count("select count(*) from T_BillSub2 where HInterID=1"));
            Assert.Equal(2, Count("select count(*) from T_BillSub where HInterID=2"));
        }

        [Fact]
        public void DeleteBill_RemovesNothingWhenAnEntryTableFails()
        {
            AddBill(1, "B001");
            // Adds a third entry table name that does not exist, so one delete statement fails.
            oBill.MvarItemKeySub3 = "T_Missing";

            // The failure throws and puts a message naming the table in sReturn. Everything rolls
            // back, so the header and both entries of bill 1 remain.
            Assert.ThrowsAny<Exception>(() => oBill.DeleteBill(1, ref sReturn));

            Assert.Contains("T_Missing", sReturn);
            Assert.Equal(1, Count("select count(*) from T_Bill where HInterID=1"));
            Assert.Equal(2, Count("select count(*) from T_BillSub where HInterID=1"));
        }

        // job 13
        [Fact]
        public void Browse_FollowsTheBillNumbersWithinTheBillType()
        {
            AddBill(1, "A001");
            AddBill(2, "A002");
            AddBill(3, "A003");
            AddBill(4, "A004", sBillType: "7702");

            // Navigation follows HBillNo order within the type. First is A001 (key 1) and last is
            // A003 (key 3); the bill after A001 and the one before A003 are both A002.
            Assert.True(oBill.GetFirstBill(ref sReturn));
            Assert.Equal(1, oBill.lngShown);
            Assert.True(oBill.GetLastBill(ref sReturn));
            Assert.Equal(3, oBill.lngShown);
            Assert.True(oBill.GetNextBill(ref sReturn, "A001"));
            Assert.Equal(2, oBill.lngShown);
            Assert.True(oBill.GetPrevousBill(ref sReturn, "A003"));
            Assert.Equal(2, oBill.lngShown);
            // Nothing follows the last bill, so the call fails with its message and lngShown keeps
            // its previous value.
            Assert.False(oBill.GetNextBill(ref sReturn, "A003"));
            Assert.Equal("查询下张单据失败", sReturn);

            TestBill oEmpty = new TestBill();
            oEmpty.BillType = "7799";
            // A type with no bills makes even GetFirstBill fail.
            Assert.False(oEmpty.GetFirstBill(ref sReturn));
            Assert.Equal("查询首张单据失败", sReturn);
        }

        // job 14
        [Fact]
        public void K3Methods_ReadTheDatabaseOfClsCNK3()
        {
            // The same table is created in both databases with different rows, using the K3 column
            // names FInterID, FBillNo and FTranType. The results 11 and 12, and the failure to
            // find K000 (which exists only in the main database), show that the K3 methods read
            // through ClsCNK3.
            string sTable = "create table T_K3Bill (FInterID bigint, FBillNo nvarchar(50), FTranType nvarchar(20))";
            Db.RunK3("drop table if exists T_K3Bill; " + sTable + "; insert into T_K3Bill values (11, 'K001', '7701'); insert into T_K3Bill values (12, 'K002', '7701')");
            Db.Run("drop table if exists T_K3Bill; " + sTable + "; insert into T_K3Bill values (99, 'K000', '7701')");
            oBill.MvarItemKey = "T_K3Bill";

            Assert.True(oBill.GetFirstBillK3(ref sReturn));
            Assert.Equal(11, oBill.lngShown);
            Assert.True(oBill.GetLastBillK3(ref sReturn));
            Assert.Equal(12, oBill.lngShown);
            Assert.True(oBill.GetPrevousBillK3(ref sReturn, "K002"));
            Assert.Equal(11, oBill.lngShown);
            Assert.True(oBill.GetNextBillK3(ref sReturn, "K001"));
            Assert.Equal(12, oBill.lngShown);
            // New counts any row with the number, while Modify with key 11 leaves out the bill's
            // own row, so K001 is no duplicate of itself.
            Assert.True(oBill.IsExistBillNoK3(ref sReturn, "K001", ClsPub.Enum_BillStatus.BillStatus_New, 0));
            Assert.False(oBill.IsExistBillNoK3(ref sReturn, "K001", ClsPub.Enum_BillStatus.BillStatus_Modify, 11));
            Assert.False(oBill.IsExistBillNoK3(ref sReturn, "K000", ClsPub.Enum_BillStatus.BillStatus_New, 0));
        }

        // job 15
        [Fact]
        public void DuplicateAndUseChecks()
        {
            AddBill(1, "B001");
            AddBill(2, "B002");
            Db.Run("update T_BillSub set HRelationQty=1 where HInterID=2");

            // The same rule holds on the main tables: B001 is a duplicate for a new bill and for
            // bill 2, but not for bill 1 itself.
            Assert.True(oBill.IsExistBillNo(ref sReturn, "B001", ClsPub.Enum_BillStatus.BillStatus_New, 0));
            Assert.False(oBill.IsExistBillNo(ref sReturn, "B001", ClsPub.Enum_BillStatus.BillStatus_Modify, 1));
            Assert.True(oBill.IsExistBillNo(ref sReturn, "B001", ClsPub.Enum_BillStatus.BillStatus_Modify, 2));
            // IsExistMainID looks bills up by key: key 1 exists and key 3 does not.
            Assert.True(oBill.IsExistMainID(ref sReturn, 1, ClsPub.Enum_BillStatus.BillStatus_New));
            Assert.False(oBill.IsExistMainID(ref sReturn, 3, ClsPub.Enum_BillStatus.BillStatus_New));
            // isUse turns true once any entry of the bill has a nonzero HRelationQty, as bill 2's
            // entries have.
            Assert.False(oBill.isUse(1, ref sReturn));
            Assert.True(oBill.isUse(2, ref sReturn));
        }

        /// <summary>
        /// Saves a flow of bill type 7701 with one step per check item. HFlowNo counts down, so the
        /// last item listed becomes step 1: passing 20, 10 gives item 20 as step 2 and item 10 as
        /// step 1.
        /// </summary>
        private static long AddFlow(string sName, bool bStandard, params long[] checkItems)
        {
            string sReturn = "";
            ClsXt_CheckFlowMain oFlow = new ClsXt_CheckFlowMain();
            oFlow.HName = sName;
            oFlow.HBillTypeID = "7701";
            oFlow.HRemark = "";
            oFlow.HStandard = bStandard;
            for (int i = 0; i < checkItems.Length; i++)
            {
                oFlow.DetailColl.Add(new ClsXt_CheckFlowSub { HEntryID = i + 1, HFlowNo = checkItems.Length - i, HCheckItemID = checkItems[i] });
            }
            // The flow's key is only valid after AddBill succeeds, so a failure stops the test
            // here and shows its message.
            Assert.True(oFlow.AddBill(ref sReturn), sReturn);
            return oFlow.HInterID;
        }

        // job 16
        [Fact]
        public void StartCheckFlow_AndReject()
        {
            long lngFlow = AddFlow("标准", true, 20, 10);
            AddBill(1, "B001");

            // Starting makes the flow's step 1 (item 10) current and step 2 (item 20) next. It
            // sets status 6 and writes one status row per step, two here.
            Assert.True(oBill.startCheckFlow(1, ref sReturn), sReturn);
            DataRow oRow = Bill(1);
            Assert.Equal(lngFlow, Convert.ToInt64(oRow["HCheckFlowID"]));
            Assert.Equal(10, Convert.ToInt64(oRow["HCheckItemNowID"]));
            Assert.Equal(20, Convert.ToInt64(oRow["HCheckItemNextID"]));
            Assert.Equal(6, Convert.ToInt32(oRow["HBillStatus"]));
            Assert.Equal(2, Count("select count(*) from Xt_BillCheckFlowStatus where HBillInterID=1"));
            // A bill that is already in a flow cannot be started again.
            Assert.False(oBill.startCheckFlow(1, ref sReturn));
            Assert.Equal("单据已发起审批，不可重复审批！", sReturn);

            // Rejecting needs a row in Xt_CheckUserRight that gives the user the current step's
            // item, 10 here, within that flow.
            Assert.False(oBill.RejectCheckFlowProgress(1, "B001", "u1", ref sReturn));
            Assert.Equal("无权限！", sReturn);
            Db.Run("insert into Xt_CheckUserRight (HUserID, HCheckFlowInterID, HCheckItemID) values ('u1', @p0, 10)", lngFlow);
            // Rejecting deletes the bill's step status rows, sets status 5 and resets
            // HCheckItemNowID to 0.
            Assert.True(oBill.RejectCheckFlowProgress(1, "B001", "u1", ref sReturn));
            Assert.Equal(0, Count("select count(*) from Xt_BillCheckFlowStatus where HBillInterID=1"));
            Assert.Equal(5, Convert.ToInt32(Bill(1)["HBillStatus"]));
            Assert.Equal(0, Convert.ToInt64(Bill(1)["HCheckItemNowID"]));
        }

        [Fact]
        public void StartCheckFlow_UsesTheBoundFlowElseTheStandardOne()
        {
            AddBill(1, "B001");
            // With no bound flow and no standard flow for the type, starting fails.
            Assert.False(oBill.startCheckFlow(1, ref sReturn));
            Assert.Equal("单据未绑定审批流且默认审批流不存在！", sReturn);

            // Bill 1 has no HCheckFlowID and falls back to the standard flow; bill 2 is bound to
            // the non-standard flow through HCheckFlowID.
            AddFlow("标准", true, 10);
            long lngBound = AddFlow("专用", false, 30, 40);
            AddBill(2, "B002");
            Db.Run("update T_Bill set HCheckFlowID=@p0 where HInterID=2", lngBound);

            Assert.True(oBill.startCheckFlow(1, ref sReturn), sReturn);
            Assert.True(oBill.startCheckFlow(2, ref sReturn), sReturn);
            // A one-step flow leaves HCheckItemNextID at 0. The bound flow starts at item 40, its
            // step 1, with item 30 next.
            Assert.Equal(10, Convert.ToInt64(Bill(1)["HCheckItemNowID"]));
            Assert.Equal(0, Convert.ToInt64(Bill(1)["HCheckItemNextID"]));
            Assert.Equal(40, Convert.ToInt64(Bill(2)["HCheckItemNowID"]));
            Assert.Equal(30, Convert.ToInt64(Bill(2)["HCheckItemNextID"]));
        }

        // job 17
        [Fact]
        public void ShowBillMainAndSub_ReadTheWebViews()
        {
            AddBill(1, "B001");
            Db.Run("insert into T_BillSub2 (HInterID, HEntryID, HQty) values (1, 1, 9)");

            // ShowBillMain returns the requested header columns. For a missing key it returns null
            // and sets the header-missing message.
            Assert.Equal("B001", oBill.ShowBillMain(1, "HBillNo", ref sReturn).Tables[0].Rows[0]["HBillNo"]);
            Assert.Null(oBill.ShowBillMain(9, "HBillNo", ref sReturn));
            Assert.Equal("单据头未找到！", sReturn);
            // Without an entry id, ShowBillSub returns both entries, asserted as 5 then 7. With an
            // entry id it returns just that entry, and ShowBillSub2 reads the second entry table.
            DataTable oSub = oBill.ShowBillSub(1, "HEntryID, HQty", ref sReturn).Tables[0];
            Assert.Equal(new object[] { 5.0, 7.0 }, new[] { oSub.Rows[0]["HQty"], oSub.Rows[1]["HQty"] });
            Assert.Equal(7.0, oBill.ShowBillSub(1, 2, "HQty", ref sReturn).Tables[0].Rows[0]["HQty"]);
            Assert.Equal(9.0, oBill.ShowBillSub2(1, 1, "HQty", ref sReturn).Tables[0].Rows[0]["HQty"]);
            // Repointing MvarItemKeyForWeb at the entry table shows that ShowBillMain reads that
            // name; the overload with an entry id then returns entry 1's HQty of 5.
            oBill.MvarItemKeyForWeb = "T_BillSub";
            Assert.Equal(5.0, oBill.ShowBillMain(1, 1, "HQty", ref sReturn).Tables[0].Rows[0]["HQty"]);
        }

        // job 18
        [Fact]
        public void UpDatePrintQty_CountsEachPrint()
        {
            AddBill(1, "B001");

            // Each call adds one to HPrintQty, so two calls starting from 0 give 2.
            oBill.UpDatePrintQty(1, ref sReturn);
            oBill.UpDatePrintQty(1, ref sReturn);

            Assert.Equal(2, Convert.ToInt32(Bill(1)["HPrintQty"]));
        }

        // job 19
        [Fact]
        public void CheckFlow_AddModifyShowDelete()
        {
            long lngFlow = AddFlow("审批流A", true, 10, 20);
            ClsXt_CheckFlowMain oFlow = new ClsXt_CheckFlowMain();

            // ShowBill loads the flow's header fields and its detail steps into the object.
            Assert.True(oFlow.ShowBill(lngFlow, ref sReturn));
            Assert.Equal("审批流A", oFlow.HName);
            Assert.True(oFlow.HStandard);
            Assert.Equal(2, oFlow.DetailColl.Count);

            oFlow.HName = "审批流B";
            // ModifyBill replaces the stored steps with DetailColl. Afterwards the flow has a
            // single step, item 30, with its check man and jump flag.
            oFlow.DetailColl.Clear();
            oFlow.DetailColl.Add(new ClsXt_CheckFlowSub { HEntryID = 1, HFlowNo = 1, HCheckItemID = 30, HCheckMan = "李四", HJumpFlag = true });
            Assert.True(oFlow.ModifyBill(lngFlow, ref sReturn), sReturn);
            ClsXt_CheckFlowMain oShown = new ClsXt_CheckFlowMain();
            Assert.True(oShown.ShowBill(lngFlow, ref sReturn));
            Assert.Equal("审批流B", oShown.HName);
            Assert.Single(oShown.DetailColl);
            Assert.Equal(30, oShown.DetailColl[0].HCheckItemID);
            Assert.Equal("李四", oShown.DetailColl[0].HCheckMan);
            Assert.True(oShown.DetailColl[0].HJumpFlag);

            // Deleting removes the flow and its steps, after which ShowBill fails with the
            // not-found message.
            Assert.True(oFlow.DeleteBill(lngFlow, ref sReturn));
            Assert.False(oShown.ShowBill(lngFlow, ref sReturn));
            Assert.Equal("单据未找到！", sReturn);
            Assert.Equal(0, Count("select count(*) from Xt_CheckFlowSub where HInterID=@p0", lngFlow));
        }

        // job 20
        [Fact]
        public void CheckFlow_BrowseAndChecks()
        {
            ClsXt_CheckFlowMain oFlow = new ClsXt_CheckFlowMain();
            // With no flows saved at all, browsing fails.
            Assert.False(oFlow.GetFirstBill(ref sReturn));
            Assert.Equal("查询首张单据失败", sReturn);

            long lngFirst = AddFlow("一", false, 10);
            long lngLast = AddFlow("二", false, 20);
            // Each AddBill gets its own key, and first and last match the order in which the flows
            // were saved.
            Assert.NotEqual(lngFirst, lngLast);
            Assert.True(oFlow.GetFirstBill(ref sReturn));
            Assert.Equal(lngFirst, oFlow.HInterID);
            Assert.True(oFlow.GetLastBill(ref sReturn));
            Assert.Equal(lngLast, oFlow.HInterID);

            // Sets a known bill number on the first flow so the duplicate check has one to find.
            // The check follows the same New/Modify rule as for bills.
            Db.Run("update Xt_CheckFlowMain set HBillNo='F001' where HInterID=@p0", lngFirst);
            Assert.True(oFlow.IsExistBillNo(ref sReturn, "F001", ClsPub.Enum_BillStatus.BillStatus_New, 0));
            Assert.False(oFlow.IsExistBillNo(ref sReturn, "F001", ClsPub.Enum_BillStatus.BillStatus_Modify, lngFirst));
            Assert.True(oFlow.IsExistBillNo(ref sReturn, "F001", ClsPub.Enum_BillStatus.BillStatus_Modify, lngLast));

            // A flow counts as in use once any of its steps has a nonzero HRelationQty.
            Assert.False(oFlow.isUse(lngFirst, ref sReturn));
            Db.Run("update Xt_CheckFlowSub set HRelationQty=2 where HInterID=@p0", lngFirst);
            Assert.True(oFlow.isUse(lngFirst, ref sReturn));
        }
    }
}
