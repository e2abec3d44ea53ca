/*
 * Runs one example bill through the approval, check, close and void calls of the bill base class
 * against a live SQL Server database. Main fills the connection settings in SysParams and sets the
 * current user. It creates the example header and entry tables and an after-check procedure, saves
 * a two-step approval flow for bill type 9901, then inserts one bill under a key from
 * ClsPub.CreateBillID. ClsEx_Bill binds that bill type to the Ex_Bill and Ex_BillSub tables. Each
 * call on it is printed with its result, its message and the row state that Status reads back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Pub_Class;
using SQLHelper;

namespace BillExample
{
    /// <summary>
    /// 示例单据：表头 Ex_Bill，表体 Ex_BillSub
    /// </summary>
    public class ClsEx_Bill : ClsXt_BaseBill
    {
        /// <summary>
        /// Filled by ShowBill from the header row; it stays null until a ShowBill call succeeds.
        /// </summary>
        public string HBillNo;

        public ClsEx_Bill()
        {
            // Must match the HBillTypeID of the flow saved in Main and the type passed to
            // CreateBillID, because this one code ties the bill to its flow and to its key
            // counter.
            BillType = "9901";
            MvarItemKey = "Ex_Bill";
            MvarItemKeySub = "Ex_BillSub";
            MvarReportTitle = "示例单据";
        }

        public override bool ShowBill(Int64 lngBillKey, ref string sReturn)
        {
            DataSet oData = oCn.RunProcReturn("select HBillNo from Ex_Bill where HInterID=" + lngBillKey.ToString(), MvarItemKey);
            // A null DataSet and an empty first table are both reported as not found, and HBillNo
            // is then left as it was.
            if (oData == null || oData.Tables[0].Rows.Count == 0)
            {
                sReturn = "单据未找到！";
                return false;
            }
            HBillNo = oData.Tables[0].Rows[0]["HBillNo"].ToString();
            return true;
        }
    }

    public class Program
    {
        /// <summary>
        /// Creates the header with the status, flow, checker, closer, void and print-count columns
        /// that the base bill methods read and write. It also creates an entry table with the
        /// per-row close columns and HRelationQty. The script drops nothing, so it expects a
        /// database where these tables do not exist yet.
        /// </summary>
        private const string DDL =
            "create table Ex_Bill (HInterID bigint not null primary key, HBillNo nvarchar(50) not null, HBillType nvarchar(20) not null, HDate datetime null," +
            " HBillStatus int not null default 1, HCheckFlowID bigint not null default 0, HCheckItemNowID bigint not null default 0, HCheckItemNextID bigint not null default 0," +
            " HMaker nvarchar(50) not null default '', HChecker nvarchar(50) not null default '', HCheckDate datetime null, HCloseMan nvarchar(50) not null default ''," +
            " HCloseDate datetime null, HCloseType bit not null default 0, HDeleteMan nvarchar(50) not null default '', HDeleteDate datetime null, HPrintQty int not null default 0);" +
            "create table Ex_BillSub (HInterID bigint not null, HEntryID bigint not null, HCloseMan nvarchar(50) not null default '', HEntryCloseDate datetime null," +
            " HCloseType bit not null default 0, HRelationQty decimal(18,4) not null default 0)";

        /// <summary>
        /// Post-check procedure named in the CheckBill call below. It always answers HBack '0' with
        /// an empty HRemark, which is the answer the tests treat as letting a check go through.
        /// </summary>
        private const string AfterCheck =
            "create procedure Ex_Bill_AfterCheck @HInterID bigint, @HBillNo nvarchar(50), @HUser nvarchar(50) as" +
            " select '0' as HBack, '' as HRemark";

        public static void Main(string[] args)
        {
            // 登录
            SysParams.SERVER = "localhost";
            SysParams.DATABASE = "DBUtility";
            SysParams.USERID = "sa";
            // Read from the environment when the variable is set, otherwise a fixed fallback is
            // used.
            SysParams.PASSWORD = Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD") ?? "DBUtility#1";
            // Current user for the bill methods that take no user argument; here it is also passed
            // explicitly and written to HMaker.
            ClsPub.CurUserName = "admin";
            string sReturn = "";

            ClsCN oCn = new ClsCN();
            // RunProc throws on any SQL error, so a failed table or procedure creation stops Main
            // before the flow or the bill is written.
            oCn.RunProc(DDL);
            oCn.RunProc(AfterCheck);

            // 两步审批流
            ClsXt_CheckFlowMain oFlow = new ClsXt_CheckFlowMain();
            oFlow.HName = "示例审批流";
            // Ties the flow to bill type 9901. HStandard marks it as the default flow that
            // startCheckFlow falls back to when a bill has no HCheckFlowID of its own, as with the
            // bill inserted below.
            oFlow.HBillTypeID = "9901";
            oFlow.HStandard = true;
            // HFlowNo orders the steps. By the tests' expectations, startCheckFlow makes the step
            // with the lowest HFlowNo current and the next one following, giving HCheckItemNowID 1
            // and HCheckItemNextID 2 here.
            oFlow.DetailColl.Add(new ClsXt_CheckFlowSub { HEntryID = 1, HFlowNo = 1, HCheckItemID = 1, HCheckMan = "张三" });
            oFlow.DetailColl.Add(new ClsXt_CheckFlowSub { HEntryID = 2, HFlowNo = 2, HCheckItemID = 2, HCheckMan = "李四" });
            // A successful AddBill fills oFlow.HInterID with the new flow's key, which is printed
            // next to the result.
            Console.WriteLine("AddBill (flow): " + oFlow.AddBill(ref sReturn) + " " + sReturn + ", HInterID " + oFlow.HInterID);

            // 新单据
            long lngBillKey = ClsPub.CreateBillID("9901", ref sReturn);
            // With a null table name, RunProcReturn runs the insert without reading results and
            // throws on failure; getdate() stamps the server's time rather than the local clock.
            oCn.RunProcReturn("insert into Ex_Bill (HInterID, HBillNo, HBillType, HDate, HMaker) values (@HInterID, @HBillNo, @HBillType, getdate(), @HMaker)", null,
                new SqlParameter("@HInterID", lngBillKey), new SqlParameter("@HBillNo", "EX0001"), new SqlParameter("@HBillType", "9901"), new SqlParameter("@HMaker", ClsPub.CurUserName));
            // One entry row with HRelationQty 0; the tests show that a nonzero value there makes
            // AbandonCheck refuse.
            oCn.RunProcReturn("insert into Ex_BillSub (HInterID, HEntryID) values (@HInterID, 1)", null, new SqlParameter("@HInterID", lngBillKey));
            Console.WriteLine("bill EX0001, HInterID " + lngBillKey);

            ClsEx_Bill oBill = new ClsEx_Bill();
            // The call is evaluated before Status in each concatenation, so the printed state is
            // the row as it stands after that call.
            Console.WriteLine("startCheckFlow: " + oBill.startCheckFlow(lngBillKey, ref sReturn) + " " + sReturn + Status(oCn, lngBillKey));
            // Passes the procedure created above as the post-check step and the current user as
            // the checker.
            Console.WriteLine("CheckBill: " + oBill.CheckBill(lngBillKey, "EX0001", "Ex_Bill_AfterCheck", ClsPub.CurUserName, ref sReturn) + " " + sReturn + Status(oCn, lngBillKey));
            Console.WriteLine("CloseBill: " + oBill.CloseBill(lngBillKey, "EX0001", ClsPub.CurUserName, ref sReturn) + " " + sReturn + Status(oCn, lngBillKey));
            Console.WriteLine("Cancelltion: " + oBill.Cancelltion(lngBillKey, "EX0001", ClsPub.CurUserName, ref sReturn) + " " + sReturn + Status(oCn, lngBillKey));
        }

        /// <summary>
        /// Reads back the header's state columns after each call. It indexes the first row
        /// directly, so the bill row must exist and the query must succeed.
        /// </summary>
        private static string Status(ClsCN oCn, long lngBillKey)
        {
            DataRow oRow = oCn.RunProcReturn("select HBillStatus, HCheckItemNowID, HCheckItemNextID, HChecker, HCloseMan, HDeleteMan from Ex_Bill where HInterID=" + lngBillKey.ToString(), "Ex_Bill").Tables[0].Rows[0];
            return " (HBillStatus " + oRow["HBillStatus"] + ", HCheckItemNowID " + oRow["HCheckItemNowID"] + ", HCheckItemNextID " + oRow["HCheckItemNextID"]
                + ", HChecker '" + oRow["HChecker"] + "', HCloseMan '" + oRow["HCloseMan"] + "', HDeleteMan '" + oRow["HDeleteMan"] + "')";
        }
    }
}
