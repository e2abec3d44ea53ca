/*
 * Carries out the shared lifecycle actions on a document stored in a main table and up to four
 * child tables, whose names are held in the public MvarItemKey fields. The actions are check and
 * uncheck, close and reopen at bill or line level, void and unvoid, delete, approval-flow start
 * and rejection, record navigation and display queries. Each action builds SQL text from those
 * table names and runs it through the shared oCn connection, through oCnK3 for the K3 lookups, or
 * through a connection the caller passes in. Results come back as a bool plus a message in the ref
 * sReturn string. The transactional overloads follow one pattern: open a transaction on oCn,
 * update status columns, optionally call a caller-named stored procedure whose first row must
 * carry HBack "0", write a System_Log row, then commit. BillType and the table-name fields must be
 * set before any method runs; virtual hooks such as ShowBill and DeleteRelation let a derived
 * document class add its own behaviour.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using Pub_Class;
using Pub_Control;
using SQLHelper;
namespace DBUtility
{
  public class ClsXt_BaseBill
  {
    /// <summary>
    /// Bill type code. Navigation and bill-number checks compare it with HBillType, or FTranType in
    /// the K3 queries, and approval-flow rows store it as HBillTypeID.
    /// </summary>
    public string BillType;
    /// <summary>
    /// Connection used by every H-table method unless a ClsCN is passed in. Its BeginTran, Commit
    /// and RollBack calls bracket the transactional overloads.
    /// </summary>
    public ClsCN oCn = new ClsCN();
    public ClsCNK3 oK3Cn = new ClsCNK3();
    /// <summary>
    /// Connection used only by the K3 variants: IsExistBillNoK3, GetNextBillK3 and the other K3
    /// navigators. These query F-prefixed columns such as FInterID, FBillNo and FTranType.
    /// </summary>
    public ClsCNK3 oCnK3 = new ClsCNK3();

    /// <summary>
    /// Main table name. Every bill-level read and update targets it, filtering on HInterID, which
    /// is the bill key passed in as lngBillKey.
    /// </summary>
    public string MvarItemKey;
    /// <summary>
    /// First child table name. isUse reads HRelationQty from it, the row-level close and reopen
    /// methods update it by HInterID and HEntryID, and DeleteBillSub deletes from it.
    /// </summary>
    public string MvarItemKeySub;
    /// <summary>
    /// Optional extra child tables, used only by the delete path. DeleteBillSub2 to DeleteBillSub4
    /// each skip their delete while the matching name is empty.
    /// </summary>
    public string MvarItemKeySub2;
    public string MvarItemKeySub3;
    public string MvarItemKeySub4;
    /// <summary>
    /// Module caption placed in the SystemName column of log rows. A title T is written as
    /// "LMES-T模块".
    /// </summary>
    public string MvarReportTitle;

    /// <summary>
    /// Display source for ShowBillSub. MvarItemKeySubForWeb2 plays the same role for ShowBillSub2,
    /// so the display queries can read from a different object than the tables the update methods
    /// change.
    /// </summary>
    public string MvarItemKeySubForWeb;
    public string MvarItemKeySubForWeb2;
    /// <summary>
    /// Display source for both ShowBillMain overloads; the entry-level overload also filters it by
    /// HEntryID.
    /// </summary>
    public string MvarItemKeyForWeb;

    public string HBillSubType;
    /// <summary>
    /// Captured once, when the object is built, and written into the WorkstationName column of
    /// every System_Log row this class inserts.
    /// </summary>
    private string ComputerName = SystemInformation.ComputerName;
    private string IPAddress = "";
    /// <summary>
    /// Blanks the table-name and title fields so that string concatenation and the empty-name tests
    /// in DeleteBillSub2 to DeleteBillSub4 see "" rather than null until a caller or derived class
    /// fills them in.
    /// </summary>
    public ClsXt_BaseBill()
    {
      BillType = "";
      MvarItemKey = "";
      MvarItemKeySub = "";
      MvarItemKeySub2 = "";
      MvarItemKeySub3 = "";
      MvarItemKeySub4 = "";
      MvarReportTitle = "";
      MvarItemKeySubForWeb = "";
      MvarItemKeySubForWeb2 = "";
      MvarItemKeyForWeb = "";

    }
    ~ClsXt_BaseBill()
    {

    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a T-SQL '...' literal, and turns null
    /// into an empty string. For example, a'b becomes a''b. Callers pass it only the values they
    /// wrap in quotes; numeric keys go into the SQL through ToString.
    /// </summary>
    private static string SqlStr(string value)
    {
      if (value == null)
      {
        return "";
      }
      return value.Replace("'", "''");
    }

    /// <summary>
    /// 反作废单据
    /// </summary>
    /// <param name="lngBillKey"></param>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool AbandonCancelltion(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

        // A close mark wins over a check mark. A bill with both HCloseMan and HChecker filled goes
        // back to status 3, one with only HChecker goes to 2, and one with neither goes to 1.
        if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
        }
        else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=2 Where HInterID=" + lngBillKey.ToString());
        }
        else
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
        }
        sReturn = "";
        return true;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }

    }
    /// <summary>
    /// Same status restore as the two-argument overload, but done inside a transaction on oCn and
    /// followed by a System_Log row with state 反作废. Any failure rolls back both the update and the
    /// log insert before the exception is rethrown.
    /// </summary>
    public bool AbandonCancelltion(Int64 lngBillKey, string HBillNo, string sUser, ref string sReturn)
    {

      try
      {

        // The transaction starts before the header read, so the status decision and the update run
        // on the same transaction.
        oCn.BeginTran();


        DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

        if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
        }
        else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=2 Where HInterID=" + lngBillKey.ToString());
        }
        else
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
        }


        // HBillNo is used only for the log text; the update itself is keyed on lngBillKey alone.
        string HMemo = "反作废单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反作废')");


        sReturn = "反作废单据成功！";
        // Commit comes after the log insert, so a failed insert leaves the void mark in place.
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }
    /// <summary>
    /// Refuses to unvoid when isUse finds lines with a nonzero HRelationQty, returning false with
    /// isUse's message and changing nothing. Otherwise it restores the status, then runs the
    /// procedure named by procName with (key, bill number, user) in the same transaction.
    /// </summary>
    public bool AbandonCancelltion(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";


      // isUse runs before BeginTran, so an exception from it reaches the caller without a RollBack
      // call.
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          oCn.BeginTran();


          DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

          if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
          }
          else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=2 Where HInterID=" + lngBillKey.ToString());
          }
          else
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='',HDeleteDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
          }

          // procName is inserted verbatim; the bill number and the user are quoted through SqlStr.
          // For key 57, number A-1 and user u the text is exec procName 57,'A-1','u'.
          sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
          odata = oCn.RunProcReturn(sql, procName);
          // A null result, a result with no tables, or a result whose first table has no rows
          // counts as a failure. The status restore is rolled back and a fixed message is
          // returned.
          if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
          {
            sReturn = "反作废过程中出错，请与网络管理人员联系";
            oCn.RollBack();
            return false;
          }
          // The procedure reports its own verdict in HBack. Anything other than the text "0" rolls
          // back the restore, and HRemark becomes the message shown to the user.
          if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
          {
            sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
            oCn.RollBack();
            return false;
          }

          string HMemo = "反作废单据，单据号：" + HBillNo;
          string HSystemName = "LMES-" + MvarReportTitle + "模块";
          oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反作废')");


          sReturn = "反作废单据成功！";
          oCn.Commit();
          return true;

        }
        catch (Exception er)
        {
          oCn.RollBack();
          sReturn = er.Message;
          throw er;
        }
      }
    }
    /// <summary>
    /// Reopens a closed bill without a transaction or a log entry. It clears HCloseMan and
    /// HCloseDate, sets HCloseType to 0 and picks the status from the remaining marks.
    /// </summary>
    public bool CancelClose(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

        // Here a void mark wins over a check mark: voided gives 4, checked gives 2, otherwise 1.
        if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=4,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=2,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=1,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }

        sReturn = "";
        return true;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// Transactional form of the reopen that also writes a 反关闭 log row. The update and the log
    /// commit or roll back together.
    /// </summary>
    public bool CancelClose(Int64 lngBillKey, string HBillNo, string sUser, ref string sReturn)
    {
      try
      {
        oCn.BeginTran();

        DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

        if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=4,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=2,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=1,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }

        string HMemo = "反关闭单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反关闭')");
        sReturn = "反关闭单据成功！";
        oCn.Commit();

        return true;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }

    /// <summary>
    /// Adds a caller-named stored procedure after the status restore. An empty result or a nonzero
    /// HBack rolls back the reopen. This overload does not call isUse first.
    /// </summary>
    public bool CancelClose(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      try
      {
        string sql = "";
        oCn.BeginTran();

        DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

        if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=4,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else if (odata.Tables[0].Rows[0]["HChecker"].ToString() != "")
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=2,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }
        else
        {
          oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='',HCloseDate=null,HBillStatus=1,HCloseType = 0 Where HInterID=" + lngBillKey.ToString());
        }

        // The procedure receives (key, quoted bill number, quoted user), the same argument shape
        // used by the other procedure overloads.
        sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        odata = oCn.RunProcReturn(sql, procName);
        if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "反关闭过程中出错，请与网络管理人员联系";
          oCn.RollBack();
          return false;
        }
        if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
          oCn.RollBack();
          return false;
        }


        // The log row is written only after the procedure has returned HBack "0", so a rejected
        // reopen leaves no log entry.
        string HMemo = "反关闭单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反关闭')");


        sReturn = "反关闭单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }

    /// <summary>
    /// 行反关闭，在此函数执行前，需先准备好参数
    /// </summary>
    /// <param name="lngBillKey"></param>
    /// <param name="HEntryID"></param>
    /// <param name="HBillNo"></param>
    /// <param name="sUser"></param>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool CancelRow(Int64 lngBillKey, Int64 HEntryID, string HBillNo, string sUser, ref string sReturn)
    {
      DataSet odata;
      try
      {
        // The line is looked up by HInterID and HEntryID before any transaction starts. A missing
        // line returns false with 行记录不存在 and never touches the transaction.
        string sql = "select * from " + this.MvarItemKeySub + " where HInterID=" + lngBillKey.ToString() + " and HEntryID = " + HEntryID.ToString();
        odata = oCn.RunProcReturn(sql, MvarItemKeySub);
        if (odata == null || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "行记录不存在！";
          return false;
        }

        oCn.BeginTran();
        // HEntryCloseDate is given an empty string here, while the bill-level reopen methods write
        // null to HCloseDate. HCloseType returns to 0.
        sql = " Update " + MvarItemKeySub + " set HCloseMan='',HEntryCloseDate='',HCloseType=0 Where HInterID=" + lngBillKey.ToString() + " and HEntryID = " + HEntryID.ToString();
        oCn.RunProc(sql);

        string HMemo = "行反关闭，单据号：" + HBillNo + "；子表内码：" + HEntryID.ToString();
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        // The log text names both the bill number and the line key, such as "行反关闭，单据号：A-1；子表内码：3"
        // for entry 3.
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','行反关闭')");

        sReturn = "行反关闭成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }
    /// <summary>
    /// Unchecks a bill. isUse blocks it first; then, inside one transaction, it clears HChecker and
    /// HCheckDate, restores the status, reverses stock for the listed bill types and asks the
    /// stock-control procedure whether the result is acceptable. This overload writes no log row.
    /// </summary>
    public bool AbandonCheck(Int64 lngBillKey, ref string sReturn)
    {
      string sql = "";
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          oCn.BeginTran();

          DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

          // A void mark wins over a close mark: voided gives 4, closed gives 3, otherwise 1.
          if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=4 Where HInterID=" + lngBillKey.ToString());
          }
          else if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
          }
          else
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
          }

          // The header is read again after the update, and HBillType is taken from that stored row
          // for the stock steps.
          sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
          odata = oCn.RunProcReturn(sql, MvarItemKey);


          if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
          {
            string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
            // For these bill types the inventory procedure runs with direction '2', the
            // counterpart of the '1' that the two-argument CheckBill sends for the same list.
            // Other types skip the stock update but still go through the stock-control check
            // below.
            if (xtBillType == "1201" || xtBillType == "1202" || xtBillType == "1203" || xtBillType == "1247" || xtBillType == "1244" || xtBillType == "1251" || xtBillType == "1210" || xtBillType == "1204")
            {
              odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','2'", "h_KF_UPDateICinventory");

            }

            // The stock-control procedure runs for every bill whose row was found. A null result,
            // or an HBack other than "0", rolls back the whole uncheck, including the status
            // change. If the first table is empty, Rows[0] throws and the catch rolls back and
            // rethrows.
            DataSet sdata = oCn.RunProcReturn("Exec h_p_KF_ICinventoryStockCtrl '" + lngBillKey.ToString() + "', '" + xtBillType + "'", "h_p_KF_ICinventoryStockCtrl");
            if (sdata == null)
            {
              sReturn = "库存更新后控制判断失败！";
              oCn.RollBack();
              return false;
            }
            else if (ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBack"]) != "0")
            {
              sReturn = "库存更新失败！" + ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBackRemark"]);
              oCn.RollBack();
              return false;
            }
          }

          sReturn = "";
          oCn.Commit();
          return true;

        }
        catch (Exception er)
        {
          oCn.RollBack();
          sReturn = er.Message;
          throw er;
        }
      }
    }
    /// <summary>
    /// Procedure-driven uncheck. After isUse and the status restore, procName must return HBack
    /// "0". Only then are stock movements reversed, the stock-control procedure consulted and a 反审核
    /// log row written, all in one transaction.
    /// </summary>
    public bool AbandonCheck(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          oCn.BeginTran();

          DataSet odata = oCn.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

          if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=4 Where HInterID=" + lngBillKey.ToString());
          }
          else if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
          }
          else
          {
            oCn.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
          }

          // The custom procedure runs before any stock reversal, so its rejection rolls back the
          // status change before inventory is touched.
          sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
          odata = oCn.RunProcReturn(sql, procName);
          if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
          {
            sReturn = "反审核过程中出错，请与网络管理人员联系";
            oCn.RollBack();
            return false;
          }
          if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
          {
            sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
            oCn.RollBack();
            return false;
          }

          sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
          odata = oCn.RunProcReturn(sql, MvarItemKey);


          if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
          {
            string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
            // Bill types in this list reverse stock through h_KF_UPDateICinventory with direction
            // '2'. Type 1207 has its own branch below, and every other type posts nothing but
            // still goes through the control check.
            if (xtBillType == "1201"
                                 || xtBillType == "1202"
                                 || xtBillType == "1203"
                                 || xtBillType == "1247"
                                 || xtBillType == "1244"
                                 || xtBillType == "1251"
                                 || xtBillType == "1210"
                                 || xtBillType == "1205"
                                 || xtBillType == "1250"
                                  || xtBillType == "1206"
                                  || xtBillType == "1245"
                                  || xtBillType == "1239"
                  )
            {
              odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','2'", "h_KF_UPDateICinventory");
            }
            else if (xtBillType == "1207")   //库存移动
            {
              // Bill type 1207 goes through h_KF_UPDateICinventory_Move with the same key, type
              // and '2' arguments.
              odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory_Move  '" + lngBillKey.ToString() + "','" + xtBillType + "','2'", "h_KF_UPDateICinventory_Move");
            }
            // The control procedure judges the stock state after the reversal. Its HBack other
            // than "0" rolls back everything done so far, and HBackRemark is appended to the
            // message.
            DataSet sdata = oCn.RunProcReturn("Exec h_p_KF_ICinventoryStockCtrl '" + lngBillKey.ToString() + "', '" + xtBillType + "'", "h_p_KF_ICinventoryStockCtrl");
            if (sdata == null)
            {
              sReturn = "库存更新失败后控制判断失败！";
              oCn.RollBack();
              return false;
            }
            else if (ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBack"]) != "0")
            {
              sReturn = "库存更新失败！" + ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBackRemark"]);
              oCn.RollBack();
              return false;
            }
          }


          string HMemo = "反审核单据，单据号：" + HBillNo;
          string HSystemName = "LMES-" + MvarReportTitle + "模块";
          oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反审核')");


          sReturn = "反审核单据成功！";
          oCn.Commit();
          return true;

        }
        catch (Exception er)
        {

          oCn.RollBack();
          sReturn = er.Message;
          throw er;
        }
      }
    }
    /// <summary>
    /// Starts the approval flow for a bill. It refuses when Xt_BillCheckFlowStatus already holds
    /// rows for this key and BillType, or when the bill is missing. Flow steps are then copied into
    /// status rows and the bill is marked as in approval. Errors are appended to sReturn and
    /// reported with a false return rather than rethrown.
    /// </summary>
    public bool startCheckFlow(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        string HBillNo = "";
        string HCheckFlowID = "";
        string HCheckItemNowID = "";
        string HCheckItemNextID = "";
        //检测是否存在审批流单据
        string sql = "select * from Xt_BillCheckFlowStatus where HBillInterID = " + lngBillKey.ToString() + " and HBillTypeID = '" + this.BillType + "'";
        DataSet odata = oCn.RunProcReturn(sql, "Xt_BillCheckFlowStatus");
        // Any existing status row blocks a restart, whatever its check state.
        // RejectCheckFlowProgress deletes these rows, which is what lets a new start pass this
        // test.
        if (odata != null && odata.Tables[0].Rows.Count > 0)
        {
          sReturn = "单据已发起审批，不可重复审批！";
          return false;
        }

        sql = "select * from " + this.MvarItemKey + " where HInterID = " + lngBillKey.ToString();
        odata = oCn.RunProcReturn(sql, this.MvarItemKey);
        if (odata == null || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据不存在！";
          return false;
        }
        HBillNo = odata.Tables[0].Rows[0]["HBillNo"].ToString();
        // The bill's own HCheckFlowID chooses the flow. The text "0" means no flow is bound, and
        // the standard flow for BillType is used instead.
        string HBindFlowID = odata.Tables[0].Rows[0]["HCheckFlowID"].ToString();

        DataSet oCheckData;
        if (HBindFlowID == "0")
        {
          //检测是否有默认的流水单
          string sql1 = "select b.HInterID,b.HCheckItemID from Xt_CheckFlowMain as a inner join Xt_CheckFlowSub as b on a.HInterID = b.HInterID where a.HBillTypeID = '" + this.BillType + "' and a.HStandard = 1 order by b.HFlowNo asc";
          // The standard flow is the one flagged HStandard = 1 for this BillType. Its steps come
          // back in HFlowNo order, so row 0 is the first step.
          oCheckData = oCn.RunProcReturn(sql1, "Xt_CheckFlowMain");
          if (oCheckData == null || oCheckData.Tables[0].Rows.Count == 0)
          {
            sReturn = "单据未绑定审批流且默认审批流不存在！";
            return false;
          }
        }
        else
        {
          // A bound flow is looked up by its HInterID and must also belong to BillType; otherwise
          // no rows come back and the start is refused.
          string sql1 = "select b.HInterID,b.HCheckItemID from Xt_CheckFlowMain as a inner join Xt_CheckFlowSub as b on a.HInterID = b.HInterID where a.HBillTypeID = '" + this.BillType + "' and a.HInterID = " + HBindFlowID + " order by b.HFlowNo asc";
          oCheckData = oCn.RunProcReturn(sql1, "Xt_CheckFlowMain");
          if (oCheckData == null || oCheckData.Tables[0].Rows.Count == 0)
          {
            sReturn = "审批流不存在！";
            return false;
          }
        }
        // The flow id and the current step come from the first step row. The next step is the
        // second row's HCheckItemID, or "0" for a one-step flow. Steps 11, 12, 13 give now 11 and
        // next 12; a single step 11 gives now 11 and next 0.
        HCheckFlowID = oCheckData.Tables[0].Rows[0]["HInterID"].ToString();
        HCheckItemNowID = oCheckData.Tables[0].Rows[0]["HCheckItemID"].ToString();
        if (oCheckData.Tables[0].Rows.Count >= 2)
        {
          HCheckItemNextID = oCheckData.Tables[0].Rows[1]["HCheckItemID"].ToString();
        }
        else
        {
          HCheckItemNextID = "0";
        }

        // The transaction covers only the status inserts and the bill update; the checks above run
        // before it opens.
        oCn.BeginTran();

        // One status row is inserted per step, each with an empty checker, date and note, so a
        // three-step flow leaves three pending rows.
        for (int i = 0; i < oCheckData.Tables[0].Rows.Count; i++)
        {
          string sql3 = "insert into Xt_BillCheckFlowStatus(HBillTypeID,HBillInterID,HBillNo,HCheckFlowID,HCheckItemID,HChecker,HCheckDate,HCheckNote) values('" + this.BillType + "'," + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "'," + oCheckData.Tables[0].Rows[i]["HInterID"].ToString() + "," + oCheckData.Tables[0].Rows[i]["HCheckItemID"].ToString() + ",'','','')";
          oCn.RunProc(sql3);
        }

        // HBillStatus becomes 6, and the bill records the flow and both step ids.
        // RejectCheckFlowProgress later reads HCheckItemNowID from here.
        string sql2 = "update " + this.MvarItemKey + " set HCheckFlowID = " + HCheckFlowID + ",HCheckItemNowID=" + HCheckItemNowID + ",HCheckItemNextID=" + HCheckItemNextID + ",HBillStatus=6 where HInterID = " + lngBillKey.ToString();
        oCn.RunProc(sql2);

        oCn.Commit();

        return true;
      }
      catch (Exception Error)
      {
        // sReturn keeps any text already in it, and the exception message is appended.
        sReturn = sReturn + Error.Message;
        oCn.RollBack();
        return false;
      }
    }

    /// <summary>
    /// Rejects a bill that is in approval. isUse blocks it first. Inside a transaction it checks
    /// that status rows exist and that the user holds a right for the bill's current step, then
    /// deletes the status rows and resets the bill. It is virtual, so a document type can replace
    /// the whole rejection.
    /// </summary>
    public virtual bool RejectCheckFlowProgress(Int64 lngBillKey, string HBillNo, string sUser, ref string sReturn)
    {
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          oCn.BeginTran();

          //获取当前流水线以及当前审批号
          string sql = "select c.* from Xt_CheckFlowMain as a inner join Xt_CheckFlowSub as b on a.HInterID = b.HInterID inner join Xt_BillCheckFlowStatus as c on a.HBillTypeID = c.HBillTypeID and b.HCheckItemID = c.HCheckItemID where c.HBillTypeID = '" + this.BillType + "' and c.HBillInterID = " + lngBillKey.ToString() + " order by b.HFlowNo asc";
          DataSet odata = oCn.RunProcReturn(sql, "Xt_BillCheckFlowStatus");
          if (odata == null || odata.Tables[0].Rows.Count == 0)
          {
            sReturn = "驳回失败!原因:未发起审批！！";
            oCn.RollBack();
            return false;
          }

          string HCheckFlowID = odata.Tables[0].Rows[0]["HCheckFlowID"].ToString();
          //获取当前审批号
          sql = "select * from " + this.MvarItemKey + " where HInterID = " + lngBillKey.ToString();
          odata = oCn.RunProcReturn(sql, this.MvarItemKey);
          // The bill's HCheckItemNowID, set by startCheckFlow, decides which step's right is
          // required. A user whose rights cover only a later step gets 无权限 and a rollback.
          string HCheckItemNowID = odata.Tables[0].Rows[0]["HCheckItemNowID"].ToString();
          //判断有无当前审批号/审批流权限
          sql = "select * from Xt_CheckUserRight where HUserID = '" + SqlStr(sUser) + "' and HCheckFlowInterID = " + HCheckFlowID + " and HCheckItemID = " + HCheckItemNowID;
          DataSet oCheckData = oCn.RunProcReturn(sql, "Xt_CheckUserRight");
          if (oCheckData.Tables[0].Rows.Count == 0)
          {
            sReturn = "无权限！";
            oCn.RollBack();
            return false;
          }

          //撤回审批流水单
          sql = "Delete Xt_BillCheckFlowStatus where HBillTypeID = '" + this.BillType + "' and HBillInterID=" + lngBillKey.ToString() + " and HCheckFlowID=" + HCheckFlowID;
          oCn.RunProc(sql);

          // The bill returns to status 5 with both step ids set to 0 and the check marks cleared.
          oCn.RunProc(" Update " + this.MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=5,HCheckItemNowID = 0,HCheckItemNextID = 0 Where HInterID=" + lngBillKey.ToString());


          string HMemo = "驳回单据，单据号：" + HBillNo;
          string HSystemName = "LMES-" + MvarReportTitle + "模块";
          oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','驳回')");

          sReturn = "反审核单据成功！";
          oCn.Commit();
          return true;

        }
        catch (Exception er)
        {

          oCn.RollBack();
          sReturn = er.Message;
          throw er;
        }
      }
    }
    /// <summary>
    /// Variant of the procedure-driven uncheck that runs every statement on the caller's connection
    /// oCN and never calls BeginTran, Commit or RollBack. After a false return or an exception, the
    /// status update already sent stays in whatever transaction the caller holds, and the caller
    /// decides its fate. It skips the stock-control procedure, and isUse still reads through this
    /// object's oCn.
    /// </summary>
    public bool AbandonCheck(ClsCN oCN, Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          DataSet odata = oCN.RunProcReturn("select * from " + MvarItemKey + " where HInterID=" + lngBillKey.ToString(), MvarItemKey);

          if (odata.Tables[0].Rows[0]["HDeleteMan"].ToString() != "")
          {
            oCN.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=4 Where HInterID=" + lngBillKey.ToString());
          }
          else if (odata.Tables[0].Rows[0]["HCloseMan"].ToString() != "")
          {
            oCN.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=3 Where HInterID=" + lngBillKey.ToString());
          }
          else
          {
            oCN.RunProc(" Update " + MvarItemKey + " set HChecker='',HCheckDate=null,HBillStatus=1 Where HInterID=" + lngBillKey.ToString());
          }

          sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
          odata = oCN.RunProcReturn(sql, procName);
          // These failure paths set the message and return false, but the status update above has
          // already run on oCN; only the caller can undo it.
          if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
          {
            sReturn = "反审核过程中出错，请与网络管理人员联系";
            return false;
          }
          if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
          {
            sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
            return false;
          }

          sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
          odata = oCN.RunProcReturn(sql, MvarItemKey);


          if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
          {
            string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
            // Listed bill types reverse stock with direction '2' on oCN. This variant has no
            // move-procedure branch for 1207.
            if (xtBillType == "1201"
                 || xtBillType == "1202"
                 || xtBillType == "1203"
                 || xtBillType == "1247"
                 || xtBillType == "1244"
                 || xtBillType == "1251"
                 || xtBillType == "1210"
                 || xtBillType == "1205"
                 || xtBillType == "1250"
                  || xtBillType == "1206"
                  || xtBillType == "1245"
                  || xtBillType == "1239"
                  || xtBillType == "1256")
            {
              odata = oCN.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','2'", "h_KF_UPDateICinventory");
            }

          }

          string HMemo = "反审核单据，单据号：" + HBillNo;
          string HSystemName = "LMES-" + MvarReportTitle + "模块";
          oCN.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','反审核')");


          sReturn = "反审核单据成功！";
          return true;

        }
        catch (Exception er)
        {

          sReturn = er.Message;
          throw er;
        }
      }
    }

    /// <summary>
    /// Checks a bill as the logged-in user from ClsPub.CurUserName. Inside a transaction it stamps
    /// the server date and HBillStatus 2, posts stock with direction '1' for the listed types, and
    /// runs the stock-control procedure for any bill found. It writes no log row and makes no isUse
    /// test.
    /// </summary>
    public bool CheckBill(Int64 lngBillKey, ref string sReturn)
    {

      string sql = "";
      try
      {
        string sUser = ClsPub.CurUserName;
        string sdate = ClsPub.GetServerDate();
        oCn.BeginTran();
        // sdate is embedded as a quoted literal, so the text GetServerDate returns must be one the
        // database can convert to a date.
        oCn.RunProc(" Update " + MvarItemKey + " set HChecker='" + SqlStr(sUser) + "',HCheckDate='" + sdate + "',HBillStatus=2 Where HInterID=" + lngBillKey.ToString());

        sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
        DataSet odata = oCn.RunProcReturn(sql, MvarItemKey);
        if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
        {
          string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
          // Listed bill types post stock with direction '1'. Other types post nothing but still
          // pass through the control procedure below.
          if (xtBillType == "1201" || xtBillType == "1202" || xtBillType == "1203" || xtBillType == "1247" || xtBillType == "1244" || xtBillType == "1251" || xtBillType == "1210" || xtBillType == "1204")
          {
            odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','1'", "h_KF_UPDateICinventory");
          }
          DataSet sdata = oCn.RunProcReturn("Exec h_p_KF_ICinventoryStockCtrl '" + lngBillKey.ToString() + "', '" + xtBillType + "'", "h_p_KF_ICinventoryStockCtrl");
          if (sdata == null)
          {
            sReturn = "库存更新后控制判断失败！";
            oCn.RollBack();
            return false;
          }
          // A control verdict other than "0" undoes the check and the stock posting together, and
          // HBackRemark is appended to the message.
          if (ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBack"]) != "0")
          {
            sReturn = "库存更新失败！" + ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBackRemark"]);
            oCn.RollBack();
            return false;
          }

        }
        sReturn = "";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }

    /// <summary>
    /// Only stamps HChecker and HCheckDate for the given user. It leaves HBillStatus unchanged and
    /// runs no transaction, stock update or log; any error is rethrown after being put in sReturn.
    /// </summary>
    public bool CheckBill(Int64 lngBillKey, string sUser, ref string sReturn)
    {


      try
      {
        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HChecker='" + SqlStr(sCulUser) + "',HCheckDate='" + sdate + "' Where HInterID=" + lngBillKey.ToString());

        sReturn = "";
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }

    }

    /// <summary>
    /// Full check path. It sets status 2, requires procName to return HBack "0", posts stock with
    /// direction '1' (the move procedure for 1207), runs the stock-control check and writes a 审核
    /// log row, all committed together. A failure at any step also rolls back the status change.
    /// </summary>
    public bool CheckBill(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {


      string sql = "";
      try
      {

        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCn.BeginTran();
        oCn.RunProc(" Update " + MvarItemKey + " set HChecker='" + SqlStr(sCulUser) + "',HCheckDate='" + sdate + "',HBillStatus=2 Where HInterID=" + lngBillKey.ToString());

        sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        DataSet odata = oCn.RunProcReturn(sql, procName);
        if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "审核过程中出错，请与网络管理人员联系";
          oCn.RollBack();
          return false;
        }
        if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
          oCn.RollBack();
          return false;
        }

        sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
        odata = oCn.RunProcReturn(sql, MvarItemKey);
        if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
        {
          string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
          // Listed types post through h_KF_UPDateICinventory. Type 1207 uses the move procedure,
          // and any other type posts nothing but is still judged by the control procedure.
          if (xtBillType == "1201"
                                   || xtBillType == "1202"
                                   || xtBillType == "1203"
                                   || xtBillType == "1247"
                                   || xtBillType == "1244"
                                   || xtBillType == "1251"
                                   || xtBillType == "1210"
                                   || xtBillType == "1250"
                                    || xtBillType == "1206"
                                    || xtBillType == "1245"
                                    || xtBillType == "1239"
                     )
          {
            odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','1'", "h_KF_UPDateICinventory");
          }
          else if (xtBillType == "1207")   //库存移动
          {
            odata = oCn.RunProcReturn("exec h_KF_UPDateICinventory_Move  '" + lngBillKey.ToString() + "','" + xtBillType + "','1'", "h_KF_UPDateICinventory_Move");
          }

          DataSet sdata = oCn.RunProcReturn("Exec h_p_KF_ICinventoryStockCtrl '" + lngBillKey.ToString() + "', '" + xtBillType + "'", "h_p_KF_ICinventoryStockCtrl");
          if (sdata == null)
          {
            sReturn = "库存更新后控制判断失败！";
            oCn.RollBack();
            return false;
          }
          if (ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBack"]) != "0")
          {
            sReturn = "库存更新失败！" + ClsPub.isStrNull(sdata.Tables[0].Rows[0]["HBackRemark"]);
            oCn.RollBack();
            return false;
          }
        }

        string HMemo = "审核单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','审核')");

        sReturn = "审核单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        oCn.RollBack();
        sReturn = er.Message;
        throw er;
      }

    }

    /// <summary>
    /// Caller-connection form of the full check. It runs the same statements except the
    /// stock-control procedure and the move procedure, and makes no transaction calls. An early
    /// false return therefore leaves the status update pending on oCN for the caller to commit or
    /// roll back.
    /// </summary>
    public bool CheckBill(ClsCN oCN, Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {

      string sql = "";
      try
      {

        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCN.RunProc(" Update " + MvarItemKey + " set HChecker='" + SqlStr(sCulUser) + "',HCheckDate='" + sdate + "',HBillStatus=2 Where HInterID=" + lngBillKey.ToString());

        sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        DataSet odata = oCN.RunProcReturn(sql, procName);
        if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "审核过程中出错，请与网络管理人员联系";
          return false;
        }
        if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
          return false;
        }

        sql = "select * from  " + MvarItemKey + " where HInterID=" + lngBillKey.ToString();
        odata = oCN.RunProcReturn(sql, MvarItemKey);
        if (odata != null && odata.Tables.Count > 0 && odata.Tables[0].Rows.Count > 0)
        {
          string xtBillType = odata.Tables[0].Rows[0]["HBillType"].ToString();
          // Same list as the transactional check plus 1256, posted with direction '1' on oCN;
          // there is no 1207 branch here.
          if (xtBillType == "1201"
                                 || xtBillType == "1202"
                                 || xtBillType == "1203"
                                 || xtBillType == "1247"
                                 || xtBillType == "1244"
                                 || xtBillType == "1251"
                                 || xtBillType == "1210"
                                 || xtBillType == "1250"
                                  || xtBillType == "1206"
                                  || xtBillType == "1245"
                                  || xtBillType == "1239"
                                  || xtBillType == "1256"
                  )
          {
            odata = oCN.RunProcReturn("exec h_KF_UPDateICinventory  '" + lngBillKey.ToString() + "','" + xtBillType + "','1'", "h_KF_UPDateICinventory");

          }
        }

        string HMemo = "审核单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCN.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','审核')");

        sReturn = "审核单据成功！";
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }

    }

    /// <summary>
    /// Closes a bill as ClsPub.CurUserName. A single update sets HCloseMan, HCloseDate from the
    /// server date, HBillStatus 3 and HCloseType 1, outside any transaction and without a log
    /// entry.
    /// </summary>
    public bool CloseBill(Int64 lngBillKey, ref string sReturn)
    {


      try
      {

        string sUser = ClsPub.CurUserName;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='" + SqlStr(sUser) + "',HCloseDate='" + sdate + "',HBillStatus=3,HCloseType = 1 Where HInterID=" + lngBillKey.ToString());

        sReturn = "";
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }

    }

    /// <summary>
    /// Same close update inside a transaction, plus a 关闭 log row for the given user. A failed
    /// insert rolls back the close as well.
    /// </summary>
    public bool CloseBill(Int64 lngBillKey, string HBillNo, string sUser, ref string sReturn)
    {

      try
      {

        oCn.BeginTran();


        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='" + SqlStr(sCulUser) + "',HCloseDate='" + sdate + "',HBillStatus=3,HCloseType = 1 Where HInterID=" + lngBillKey.ToString());

        string HMemo = "关闭单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','关闭')");



        sReturn = "关闭单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }

    /// <summary>
    /// Close followed by procName. An empty result or a nonzero HBack rolls back the close and
    /// returns HRemark or a fixed message; a 关闭 log row follows only on success.
    /// </summary>
    public bool CloseBill(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";
      try
      {
        oCn.BeginTran();
        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HCloseMan='" + SqlStr(sCulUser) + "',HCloseDate='" + sdate + "',HBillStatus=3,HCloseType = 1 Where HInterID=" + lngBillKey.ToString());

        sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        DataSet odata = oCn.RunProcReturn(sql, procName);
        if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "关闭过程中出错，请与网络管理人员联系";
          oCn.RollBack();
          return false;
        }
        if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
          oCn.RollBack();
          return false;
        }

        string HMemo = "关闭单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','关闭')");



        sReturn = "关闭单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }
    /// <summary>
    /// 行关闭
    /// 在此函数执行前，需要准备一下参数
    /// </summary>
    /// <param name="lngBillKey"></param>
    /// <param name="HEntryID"></param>
    /// <param name="HBillNo"></param>
    /// <param name="sUser"></param>
    /// <param name="procName"></param>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool CloseRow(Int64 lngBillKey, Int64 HEntryID, string HBillNo, string sUser, string procName, ref string sReturn)
    {
      // Closes one line of MvarItemKeySub and logs 行关闭, then calls procName with (key, entry id,
      // bill number, user). The log insert comes before the procedure in the same transaction, so
      // a procedure failure rolls back both the line update and the log.
      try
      {
        oCn.BeginTran();

        string sUserTem = sUser;
        string sdateTem = ClsPub.GetServerDate();

        // The line is chosen by HInterID plus HEntryID; no existence check is made first, so a key
        // that matches nothing updates zero rows.
        string sqlTem = " Update " + MvarItemKeySub + " set HCloseMan='" + SqlStr(sUserTem) +
            "',HEntryCloseDate='" + sdateTem + "',HCloseType=1 Where HInterID=" + lngBillKey.ToString() +
            " and HEntryID = " + HEntryID.ToString();
        oCn.RunProc(sqlTem);

        string HMemo = "行关闭，单据号：" + HBillNo + "；子表内码：" + HEntryID.ToString();
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','行关闭')");

        // For key 57, entry 3, number A-1 and user u the text is exec procName 57,3,'A-1','u'.
        string sql = "exec " + procName + " " + lngBillKey.ToString() + "," + HEntryID.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        DataSet Sdata = oCn.RunProcReturn(sql, procName);
        // A null result, or no rows in the first table, fails the close and rolls it back.
        if (Sdata == null || Sdata.Tables[0].Rows.Count <= 0)
        {
          sReturn = "行关闭失败，原因：行关闭后控制错误，请联系网络管理人员！";
          oCn.RollBack();
          return false;
        }
        // A nonzero HBack prefixes HRemark with 关闭失败 in the returned message.
        if (Sdata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = "关闭失败，原因：" + Sdata.Tables[0].Rows[0]["HRemark"].ToString();
          oCn.RollBack();
          return false;
        }

        sReturn = "行关闭成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }
    /// <summary>
    /// Line close without a follow-up procedure: it updates the line and writes the log row in one
    /// transaction. A missing line still returns true, because the update simply touches zero rows.
    /// </summary>
    public bool CloseRow(Int64 lngBillKey, Int64 HEntryID, string HBillNo, string sUser, ref string sReturn)
    {
      try
      {
        oCn.BeginTran();

        string sUserTem = sUser;
        string sdateTem = ClsPub.GetServerDate();

        string sqlTem = " Update " + MvarItemKeySub + " set HCloseMan='" + SqlStr(sUserTem) +
            "',HEntryCloseDate='" + sdateTem + "',HCloseType=1 Where HInterID=" + lngBillKey.ToString() +
            " and HEntryID = " + HEntryID.ToString();
        oCn.RunProc(sqlTem);

        string HMemo = "行关闭，单据号：" + HBillNo + "；子表内码：" + HEntryID.ToString();
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','行关闭')");

        sReturn = "行关闭成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }
    /// <summary>
    /// 作废单据
    /// </summary>
    /// <param name="lngBillKey"></param>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool Cancelltion(Int64 lngBillKey, ref string sReturn)
    {
      // Voids a bill as ClsPub.CurUserName in one update that sets HDeleteMan, HDeleteDate from
      // the server date and HBillStatus 4, with no transaction or log. AbandonCancelltion reverses
      // it.
      try
      {
        string sUser = ClsPub.CurUserName;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='" + SqlStr(sUser) + "',HDeleteDate='" + sdate + "',HBillStatus=4 Where HInterID=" + lngBillKey.ToString());

        sReturn = "";
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// Transactional void for a given user with a 作废 log row; the update and the log row commit
    /// together.
    /// </summary>
    public bool Cancelltion(Int64 lngBillKey, string HBillNo, string sUser, ref string sReturn)
    {

      try
      {

        oCn.BeginTran();

        string sCulUser = sUser;
        string sdate = ClsPub.GetServerDate();
        oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='" + SqlStr(sCulUser) + "',HDeleteDate='" + sdate + "',HBillStatus=4 Where HInterID=" + lngBillKey.ToString());


        string HMemo = "作废单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','作废')");


        sReturn = "作废单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }

    }

    /// <summary>
    /// Void guarded by isUse and followed by procName. Any HBack other than "0" undoes the void.
    /// </summary>
    public bool Cancelltion(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";
      if (this.isUse(lngBillKey, ref sReturn))
      {
        return false;
      }
      else
      {
        try
        {
          oCn.BeginTran();

          DataSet odata;

          string sCulUser = sUser;
          string sdate = ClsPub.GetServerDate();
          oCn.RunProc(" Update " + MvarItemKey + " set HDeleteMan='" + SqlStr(sCulUser) + "',HDeleteDate='" + sdate + "',HBillStatus=4 Where HInterID=" + lngBillKey.ToString());



          sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
          odata = oCn.RunProcReturn(sql, procName);
          if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
          {
            sReturn = "作废过程中出错，请与网络管理人员联系";
            oCn.RollBack();
            return false;
          }
          if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
          {
            sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
            oCn.RollBack();
            return false;
          }

          string HMemo = "作废单据，单据号：" + HBillNo;
          string HSystemName = "LMES-" + MvarReportTitle + "模块";
          oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','作废')");



          sReturn = "作废单据成功！";
          oCn.Commit();
          return true;

        }
        catch (Exception er)
        {
          oCn.RollBack();
          sReturn = er.Message;
          throw er;
        }

      }
    }

    /// <summary>
    /// Deletes every line of the first child table for the bill. It has no empty-name guard, so
    /// MvarItemKeySub must be set before DeleteBill runs.
    /// </summary>
    public void DeleteBillSub(Int64 lngBillKey)
    {
      oCn.RunProc("Delete From " + MvarItemKeySub + "  where HInterID=" + lngBillKey.ToString());

    }
    /// <summary>
    /// Skipped when no second child table is configured; DeleteBillSub3 and DeleteBillSub4 follow
    /// the same pattern for their tables.
    /// </summary>
    public void DeleteBillSub2(Int64 lngBillKey)
    {
      if (MvarItemKeySub2 != "")
      {
        oCn.RunProc("Delete From " + MvarItemKeySub2 + "  where HInterID=" + lngBillKey.ToString());
      }
    }
    public void DeleteBillSub3(Int64 lngBillKey)
    {
      if (MvarItemKeySub3 != "")
      {
        oCn.RunProc("Delete From " + MvarItemKeySub3 + "  where HInterID=" + lngBillKey.ToString());
      }
    }
    public void DeleteBillSub4(Int64 lngBillKey)
    {
      if (MvarItemKeySub4 != "")
      {
        oCn.RunProc("Delete From " + MvarItemKeySub4 + "  where HInterID=" + lngBillKey.ToString());
      }
    }
    /// <summary>
    /// Removes the header row; both DeleteBill overloads call it last, after the child tables.
    /// </summary>
    public void DeleteBillMain(Int64 lngBillKey)
    {
      oCn.RunProc("Delete From " + MvarItemKey + "  where HInterID=" + lngBillKey.ToString());
    }
    /// <summary>
    /// Deletes a bill inside one transaction: the DeleteRelation hook first, then the child tables,
    /// then the header, so a failure at any stage rolls back everything. The message DeleteRelation
    /// leaves in sReturn is overwritten on success. No isUse check is made, and no log row is
    /// written.
    /// </summary>
    public virtual bool DeleteBill(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        oCn.BeginTran();
        DeleteRelation(ref sReturn, lngBillKey);
        DeleteBillSub(lngBillKey);
        DeleteBillSub2(lngBillKey);
        DeleteBillSub3(lngBillKey);
        DeleteBillSub4(lngBillKey);
        DeleteBillMain(lngBillKey);

        sReturn = "删除单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }

    /// <summary>
    /// Same deletion, followed by procName inside the same transaction after the rows are gone. An
    /// HBack other than "0" restores them through the rollback; a 删除 log row is written on success.
    /// </summary>
    public bool DeleteBill(Int64 lngBillKey, string HBillNo, string procName, string sUser, ref string sReturn)
    {
      string sql = "";
      try
      {
        oCn.BeginTran();
        DeleteRelation(ref sReturn, lngBillKey);
        DeleteBillSub(lngBillKey);
        DeleteBillSub2(lngBillKey);
        DeleteBillSub3(lngBillKey);
        DeleteBillSub4(lngBillKey);
        DeleteBillMain(lngBillKey);

        sql = "exec " + procName + " " + lngBillKey.ToString() + ",'" + SqlStr(HBillNo) + "','" + SqlStr(sUser) + "'";
        DataSet odata = oCn.RunProcReturn(sql, procName);
        if (odata == null || odata.Tables.Count == 0 || odata.Tables[0].Rows.Count == 0)
        {
          sReturn = "删除过程中出错，请与网络管理人员联系";
          oCn.RollBack();
          return false;
        }
        if (odata.Tables[0].Rows[0]["HBack"].ToString() != "0")
        {
          sReturn = odata.Tables[0].Rows[0]["HRemark"].ToString();
          oCn.RollBack();
          return false;
        }


        string HMemo = "删除单据，单据号：" + HBillNo;
        string HSystemName = "LMES-" + MvarReportTitle + "模块";
        oCn.RunProc("Insert into  System_Log(GeginDate,userid,WorkstationName,WorkList,SystemName,NetUserName,State) values (getdate(),'" + SqlStr(sUser) + "','" + ComputerName + "','" + SqlStr(HMemo) + "','" + HSystemName + "','" + IPAddress + "','删除')");


        sReturn = "删除单据成功！";
        oCn.Commit();
        return true;

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        oCn.RollBack();
        throw er;
      }
    }

    /// <summary>
    /// Reports whether any line of MvarItemKeySub for the bill has a nonzero HRelationQty, with
    /// null counted as 0. Lines with quantities 0, null and 5 give true; lines with 0 and null give
    /// false. True makes the guarded actions stop with 单据已被关联.
    /// </summary>
    public bool isUse(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        DataSet oData = oCn.RunProcReturn("Select HinterID from " + MvarItemKeySub + "  Where HInterID=" + lngBillKey.ToString() + " and isnull(HRelationQty,0)<>0 ", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          sReturn = "单据已被关联,不能操作！";
          return true;
        }
        sReturn = "";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Looks among bills of this BillType whose HBillNo sorts after the given number as a string,
    /// takes the lowest HInterID and hands that key to ShowBill. No row, a zero key or a false
    /// ShowBill all return false with 查询下张单据失败.
    /// </summary>
    public bool GetNextBill(ref string sReturn, string HBillNo)
    {
      try
      {
        Int64 lngBillKey = 0;
        // The filter is on HBillNo but the order is on HInterID. If A2 has id 9 and A3 has id 7,
        // the next bill after A1 is id 7, A3.
        DataSet oData = oCn.RunProcReturn("Select Top 1 HinterID from " + MvarItemKey + "  Where HBillNo>'" + SqlStr(HBillNo) + "' and HBillType='" + BillType + "' Order By HInterID ", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          // ClsPub.isLong converts the id text; a result of 0 is treated the same as finding no
          // row.
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["HInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询下张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询下张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Mirror of GetNextBill: it takes the bill numbers before HBillNo and picks the highest
    /// HInterID first.
    /// </summary>
    public bool GetPrevousBill(ref string sReturn, string HBillNo)
    {
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCn.RunProcReturn("Select Top 1 HinterID from " + MvarItemKey + "  Where HBillNo<'" + SqlStr(HBillNo) + "' and HBillType='" + BillType + "' Order By HInterID Desc", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["HInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询上张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询上张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Shows the bill of this BillType with the lowest HInterID.
    /// </summary>
    public bool GetFirstBill(ref string sReturn)
    {
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCn.RunProcReturn("Select Top 1 HinterID from " + MvarItemKey + "  Where   HBillType='" + BillType + "' Order By HInterID ", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["HInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询首张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询首张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Shows the bill of this BillType with the highest HInterID.
    /// </summary>
    public bool GetLastBill(ref string sReturn)
    {
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCn.RunProcReturn("Select Top 1 HinterID from " + MvarItemKey + "  Where   HBillType='" + BillType + "' Order By HInterID Desc", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["HInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询末张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询末张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Only a new bill is checked for an existing header with the same HInterID. For any other
    /// status it returns false with ID未重复 without querying.
    /// </summary>
    public virtual bool IsExistMainID(ref string sReturn, Int64 lngBillKey, ClsPub.Enum_BillStatus oBillStatus)
    {
      try
      {
        string sql = "";
        if (oBillStatus == Pub_Class.ClsPub.Enum_BillStatus.BillStatus_New)
        {
          sql = "Select HInterID from " + MvarItemKey + "  where HInterID =" + lngBillKey.ToString();
          DataSet oData = oCn.RunProcReturn(sql, " + MvarItemKey + "); ;
          if (oData.Tables[0].Rows.Count != 0)
          {
            sReturn = "ID重复";
            return true;
          }
        }
        sReturn = "ID未重复";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// Checks a K3 bill number against FBILLNO for the same FTranType on oCnK3. A new bill clashes
    /// with any match, while an existing bill ignores its own FInterID, so editing bill 57 and
    /// keeping its number returns false.
    /// </summary>
    public bool IsExistBillNoK3(ref string sReturn, string sBillNo, ClsPub.Enum_BillStatus oBillStatus, Int64 lngBillKey)
    {
      try
      {
        string sql = "";
        if (oBillStatus == Pub_Class.ClsPub.Enum_BillStatus.BillStatus_New)
        {
          sql = "Select FInterID from " + MvarItemKey + "  where ftrantype='" + BillType + "'and FBillNO ='" + SqlStr(sBillNo) + "'";
        }
        else
        {
          sql = "Select FInterID from " + MvarItemKey + "  where ftrantype='" + BillType + "'and FBillNO ='" + SqlStr(sBillNo) + "' and FInterID<>" + lngBillKey.ToString();
        }
        DataSet oData = oCnK3.RunProcReturn(sql, " + MvarItemKey + "); ;
        if (oData.Tables[0].Rows.Count != 0)
        {
          sReturn = "单号重复";
          return true;
        }

        sReturn = "单号未重复";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }
    /// <summary>
    /// H-table counterpart of the bill-number check, virtual for per-document rules. On an
    /// exception it returns true with the message and the SQL text, so a caller that stops on a
    /// duplicate also stops on a failed query.
    /// </summary>
    public virtual bool IsExistBillNo(ref string sReturn, string sBillNo, ClsPub.Enum_BillStatus oBillStatus, Int64 lngBillKey)
    {
      string sql = "";
      try
      {

        if (oBillStatus == Pub_Class.ClsPub.Enum_BillStatus.BillStatus_New)
        {
          sql = "Select HInterID from " + MvarItemKey + "  where hbilltype='" + BillType + "'and HBillNO ='" + SqlStr(sBillNo) + "'";
        }
        else
        {
          sql = "Select HInterID from " + MvarItemKey + "  where hbilltype='" + BillType + "'and HBillNO ='" + SqlStr(sBillNo) + "' and HInterID<>" + lngBillKey.ToString();
        }
        DataSet oData = oCn.RunProcReturn(sql, " + MvarItemKey + "); ;
        if (oData.Tables[0].Rows.Count != 0)
        {
          sReturn = "单号重复";
          return true;
        }

        sReturn = "单号未重复";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message + "sql:" + sql;
        return true;
      }
    }
    /// <summary>
    /// The base save and load hooks do nothing and return true; a derived document class overrides
    /// them. The navigation methods depend on ShowBill, so with the base version they report
    /// success once a key is found.
    /// </summary>
    public virtual bool ModifyBill(Int64 lngBillKey, ref string sReturn)
    {
      return true;
    }
    public virtual bool AddBill(ref string sReturn)
    {
      return true;
    }
    public virtual bool ShowBill(Int64 lngBillKey, ref string sReturn)
    {
      return true;
    }
    public virtual bool ModifyBill_APP(Int64 lngBillKey, ref string sReturn)
    {
      return true;
    }
    public virtual bool AddBill_APP(ref string sReturn)
    {
      return true;
    }
    /// <summary>
    /// DeleteBill calls this hook before removing any rows, inside its transaction. The base
    /// version only clears sReturn, and AddNewRelation has the same empty base.
    /// </summary>
    public virtual void DeleteRelation(ref string sReturn, Int64 lngBillKey)
    {
      sReturn = "";
    }
    public virtual void AddNewRelation(ref string sReturn, Int64 lngBillKey)
    {
      sReturn = "";
    }

    /// <summary>
    /// 金蝶下张单据
    /// </summary>
    /// <param name="sReturn"></param>
    /// <param name="HBillNo"></param>
    /// <returns></returns>
    public bool GetNextBillK3(ref string sReturn, string HBillNo)
    {
      // K3 form of GetNextBill. It runs on oCnK3, filters on FTranType, compares FBillNo, and
      // passes the FInterID found to ShowBill as the key.
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCnK3.RunProcReturn("Select Top 1 FinterID from " + MvarItemKey + " " +
                                            " Where FBillNo>'" + SqlStr(HBillNo) + "' and FTranType='" + BillType + "' Order By FInterID ", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["FInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询下张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询下张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// 金蝶查询首张单据
    /// </summary>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool GetFirstBillK3(ref string sReturn)
    {
      // K3 form of GetFirstBill: lowest FInterID for this FTranType.
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCnK3.RunProcReturn("Select Top 1 FinterID from " + MvarItemKey + "  Where " +
                                            "   FTranType='" + BillType + "' Order By FInterID ", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["FInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询首张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询首张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// 金蝶查询末张单据
    /// </summary>
    /// <param name="sReturn"></param>
    /// <returns></returns>
    public bool GetLastBillK3(ref string sReturn)
    {
      // K3 form of GetLastBill: highest FInterID for this FTranType.
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCnK3.RunProcReturn("Select Top 1 FinterID from " + MvarItemKey + "  Where " +
                                            "   FTranType='" + BillType + "' Order By FInterID Desc", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["FInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询末张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询末张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// 金蝶查询上张单据
    /// </summary>
    /// <param name="sReturn"></param>
    /// <param name="HBillNo"></param>
    /// <returns></returns>
    public bool GetPrevousBillK3(ref string sReturn, string HBillNo)
    {
      // K3 form of GetPrevousBill: FBillNo before the given number, highest FInterID first.
      try
      {
        Int64 lngBillKey = 0;
        DataSet oData = oCnK3.RunProcReturn("Select Top 1 FinterID from " + MvarItemKey + " " +
                                            " Where FBillNo<'" + SqlStr(HBillNo) + "' and FTranType='" + BillType + "' Order By FInterID Desc", MvarItemKey);
        if (oData.Tables[0].Rows.Count != 0)
        {
          lngBillKey = ClsPub.isLong(oData.Tables[0].Rows[0]["FInterID"].ToString());
          if (lngBillKey != 0)
          {
            if (this.ShowBill(lngBillKey, ref sReturn))
            {
              sReturn = "查询上张单据成功";
              return true;
            }
          }
        }

        sReturn = "查询上张单据失败";
        return false;
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }
    }

    /// <summary>
    /// Returns the columns listed in sShowItem, which is spliced in verbatim (for example
    /// HBillNo,HDate), for the bill from MvarItemKeyForWeb. A null return means no row or an error,
    /// and sReturn says which; errors are not rethrown.
    /// </summary>
    public DataSet ShowBillMain(Int64 lngBillKey, string sShowItem, ref string sReturn)
    {
      string sql = "";
      try
      {
        sql = "Select " + sShowItem + " from " + MvarItemKeyForWeb + " Where HInterID=" + lngBillKey.ToString();

        DataSet oData = oCn.RunProcReturn("Select " + sShowItem + " from " + MvarItemKeyForWeb + " Where HInterID=" + lngBillKey.ToString(), MvarItemKeyForWeb);

        if (oData == null || oData.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据头未找到！";
          return null;
        }
        else
        {
          sReturn = "显示单据头成功！";
          return oData;
        }


      }
      catch (Exception er)
      {
        sReturn = er.Message;
        return null;
      }
    }
    /// <summary>
    /// Header query narrowed by HEntryID as well, so this overload needs MvarItemKeyForWeb to
    /// expose an HEntryID column.
    /// </summary>
    public DataSet ShowBillMain(Int64 lngBillKey, Int64 HEntryID, string sShowItem, ref string sReturn)
    {
      string sql = "";
      try
      {
        sql = "Select " + sShowItem + " from " + MvarItemKeyForWeb + " Where HInterID="
            + lngBillKey.ToString() + " and HEntryID=" + HEntryID.ToString();
        DataSet oData = oCn.RunProcReturn("Select " + sShowItem + " from " + MvarItemKeyForWeb + " Where HInterID="
            + lngBillKey.ToString() + " and HEntryID=" + HEntryID.ToString(), MvarItemKeyForWeb);

        if (oData == null || oData.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据头未找到！";
          return null;
        }
        else
        {
          sReturn = "显示单据头成功！";
          return oData;
        }

      }
      catch (Exception er)
      {
        sReturn = er.Message;
        return null;
      }


    }
    /// <summary>
    /// Returns the bill's lines from MvarItemKeySubForWeb in HEntryID order. An empty result
    /// returns null with 单据体未找到, and on an error the message ends with the SQL text.
    /// </summary>
    public DataSet ShowBillSub(Int64 lngBillKey, string sShowItem, ref string sReturn)
    {
      string sql = "";
      try
      {
        sql = "Select " + sShowItem + "  from " + MvarItemKeySubForWeb + " Where HInterID=" + lngBillKey.ToString()+" order by HEntryID ";

        DataSet oData = oCn.RunProcReturn("Select " + sShowItem + "  from " + MvarItemKeySubForWeb + " Where HInterID=" + lngBillKey.ToString()+" order by HEntryID ", MvarItemKeySubForWeb);
        if (oData == null || oData.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据体未找到！";
          return null;
        }
        else
        {
          sReturn = "显示单据体成功！";
          return oData;
        }

      }
      catch (Exception er)
      {
        sReturn = er.Message + sql;
        return null;
      }


    }
    /// <summary>
    /// Single-line form of ShowBillSub. The HEntryID filter leaves at most the rows of that one
    /// entry, so the ordering has little effect.
    /// </summary>
    public DataSet ShowBillSub(Int64 lngBillKey, Int64 HEntryID, string sShowItem, ref string sReturn)
    {
      string sql = "";
      try
      {
        sql = "Select " + sShowItem + "  from " + MvarItemKeySubForWeb + " Where HInterID=" + lngBillKey.ToString()+" and HEntryID="+HEntryID.ToString()+" order by HEntryID ";

        DataSet oData = oCn.RunProcReturn("Select " + sShowItem + "  from " + MvarItemKeySubForWeb + " Where HInterID=" + lngBillKey.ToString() + " and HEntryID=" + HEntryID.ToString() + " order by HEntryID ", MvarItemKeySubForWeb);
        if (oData == null || oData.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据体未找到！";
          return null;
        }
        else
        {
          sReturn = "显示单据体成功！";
          return oData;
        }

      }
      catch (Exception er)
      {
        sReturn = er.Message + sql;
        return null;
      }


    }
    /// <summary>
    /// Same single-line query against the second display source, MvarItemKeySubForWeb2.
    /// </summary>
    public DataSet ShowBillSub2(Int64 lngBillKey, Int64 HEntryID, string sShowItem, ref string sReturn)
    {
      string sql = "";
      try
      {
        sql = "Select " + sShowItem + "  from " + MvarItemKeySubForWeb2 + " Where HInterID=" + lngBillKey.ToString() + " and HEntryID=" + HEntryID.ToString() + " order by HEntryID ";

        DataSet oData = oCn.RunProcReturn("Select " + sShowItem + "  from " + MvarItemKeySubForWeb2 + " Where HInterID=" + lngBillKey.ToString() + " and HEntryID=" + HEntryID.ToString() + " order by HEntryID ", MvarItemKeySubForWeb2);
        if (oData == null || oData.Tables[0].Rows.Count == 0)
        {
          sReturn = "单据体未找到！";
          return null;
        }
        else
        {
          sReturn = "显示单据体成功！";
          return oData;
        }

      }
      catch (Exception er)
      {
        sReturn = er.Message + sql;
        return null;
      }


    }



    /// <summary>
    /// Adds one to HPrintQty in the table, so each call counts one print. A null HPrintQty stays
    /// null under SQL arithmetic, and errors are rethrown after being put in sReturn.
    /// </summary>
    public void UpDatePrintQty(Int64 lngBillKey, ref string sReturn)
    {
      try
      {
        oCn.RunProc(" Update " + MvarItemKey + " set HPrintQty=HPrintQty + 1  Where HInterID=" + lngBillKey.ToString());
        sReturn = "";
      }
      catch (Exception er)
      {
        sReturn = er.Message;
        throw er;
      }


    }





  }
}
