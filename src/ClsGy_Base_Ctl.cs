/*
 * Gives a base-data table, named at run time by MvarItemKey, its shared database operations:
 * checks for children and duplicate numbers, setting and clearing audit, close and stop marks, and
 * deleting rows. Every method builds one SQL string by concatenation and runs it through the
 * single oCn helper, passing the static Pub_Class.ClsPub.sExeReturnInfo by reference on each call.
 * The short ByID methods issue one statement without looking at the row's current state. The
 * ByHItemID methods first read the row and return false with a message in sReturn when its state
 * forbids the change. Otherwise they update it and write a log entry between BeginTran and Commit,
 * calling RollBack and rethrowing on any exception.
 */
using System;
using System.Data;

namespace DBUtility
{
    /// <summary>
    /// Holds the connection helper and the table settings that every operation below reads, so one
    /// instance serves one table at a time.
    /// </summary>
    public class ClsGy_Base_Ctl
    {
        public ClsGy_Base_Ctl()
            : base()
        {
        }

        /// <summary>
        /// Shared by all methods of an instance, so the BeginTran, Commit and RollBack calls in the
        /// ByHItemID methods act on the same helper that ran their queries.
        /// </summary>
        public Pub_Class.ClsSqlHelper oCn = new Pub_Class.ClsSqlHelper();
        /// <summary>
        /// Must be set before any method is called, since every statement uses it as the table name
        /// and RunProcReturn also receives it as the name of the result table.
        /// </summary>
        public string MvarItemKey;//表名
        /// <summary>
        /// Only read by the ByHItemID methods, which put it at the start of each log message.
        /// </summary>
        public string MvarReportTitle;//标题

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and turns
        /// null into an empty string; for example O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string sValue)
        {
            return sValue == null ? "" : sValue.Replace("'", "''");
        }
        /// <summary>
        /// 增加编码只有编码
        /// </summary>
        /// <returns></returns>
        public virtual bool AddNew()
        {
            // Returns true without touching the database; because it is virtual, a derived class
            // can replace it with real insert logic.
            return true;
        }
        /// <summary>
        /// Same as the parameterless overload; sReturn is left unchanged.
        /// </summary>
        public virtual bool AddNew(ref string sReturn)
        {
            return true;
        }
        /// <summary>
        /// 修改编码只有编码
        /// </summary>
        /// <returns></returns>
        public virtual bool ModifyByID(long sItemID)
        {
            // Returns true without touching the database; a derived class can override it to save
            // changes to the record with this ID.
            return true;
        }
        /// <summary>
        /// Same as the one-argument overload; sReturn is left unchanged.
        /// </summary>
        public virtual bool ModifyByID(long sItemID, ref string sReturn)
        {
            return true;
        }
        /// <summary>
        /// 判断是否有下级编码
        /// </summary>
        /// <returns></returns>
        public bool HavChildCodes(long sItemID)
        {
            DataSet lDsCaption;
            try
            {

                // Looks for any row whose HParentID equals the given ID, so an ID of 5 produces
                // Where HParentID='5'.
                lDsCaption = oCn.RunProcReturn("Select HItemID from " + MvarItemKey + " Where HParentID='" + sItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                // True as soon as one child row exists; the count of children is not used.
                if (lDsCaption.Tables[0].Rows.Count == 0)
                    return false;
                else return true;
            }
            catch (Exception err)
            {
                // Query errors are passed on to the caller rather than turned into a false result.
                throw err;
            }
        }
        /// <summary>
        /// 判断是否有母级类别
        /// </summary>
        /// <returns></returns>
        public virtual bool HavParentCode(string sCode, long sItemID)
        {
            // Always reports that a parent exists unless a derived class overrides it; neither
            // argument is read here.
            return true;
        }
        /// <summary>
        /// Reports whether another row already uses the number; the row with sItemID itself is
        /// excluded, so saving a record under its own unchanged number is not counted as a
        /// duplicate.
        /// </summary>
        public bool HavSameNumber(long sItemID, string sNumber)
        {
            DataSet lDsCaption;
            try
            {

                // sNumber is quoted through SqlText while sItemID is compared unquoted as a
                // number.
                lDsCaption = oCn.RunProcReturn("Select HItemID from " + MvarItemKey + " Where HItemID<>" + sItemID.ToString() + " and HNumber='" + SqlText(sNumber) + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsCaption.Tables[0].Rows.Count == 0)
                    return false;
                else return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号审核
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool AuditByID(long sItemID, ref string sReturn)
        {
            String lOpName;
            try
            {
                // The audit mark records whoever is the current user at call time.
                lOpName = Pub_Class.ClsPub.CurUserName;
                // Writes to the HCheckDate column; AuditByID2 is the same operation for tables
                // whose column is HCheckTime.
                oCn.RunProc("Update " + MvarItemKey + "   set HCheckEmp = '" + SqlText(lOpName) + "',HCheckDate=getdate()  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                // Cleared only after the update returns; on an exception it holds the error
                // message instead.
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号反审核
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool DeAuditByID(long sItemID, ref string sReturn)
        {
            try
            {
                // Clears the auditor to an empty string and the date to null, whatever the row
                // held before.
                oCn.RunProc("Update " + MvarItemKey + "   set HCheckEmp = '', HCheckDate=null  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号禁用
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool StopByID(long sItemID)
        {
            try
            {
                // Sets only HStopflag and does not check child rows, unlike StopByHItemID.
                oCn.RunProc("Update " + MvarItemKey + "   set HStopflag=1  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号反禁用
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool UnStopByID(long sItemID)
        {
            try
            {
                // Sets only HStopflag back to 0 and does not check the parent row, unlike
                // AbandonStopByHItemID.
                oCn.RunProc("Update " + MvarItemKey + "   set HStopflag=0  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// 行关闭
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool CloseByID(long sItemID, ref string sReturn)
        {
            String lOpName;
            try
            {
                lOpName = Pub_Class.ClsPub.CurUserName;
                // Records the current user and server time in HCloseEmp and HCloseDate; CloseByID2
                // uses HCloseTime instead.
                oCn.RunProc("Update " + MvarItemKey + "   set HCloseEmp = '" + SqlText(lOpName) + "',HCloseDate=getdate()  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 取消行关闭
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool DeCloseByID(long sItemID, ref string sReturn)
        {
            try
            {
                // Clears both close columns, whether or not the row was closed.
                oCn.RunProc("Update " + MvarItemKey + "   set HCloseEmp = '', HCloseDate=null  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号审核
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool AuditByID2(long sItemID, ref string sReturn)
        {
            String lOpName;
            try
            {
                lOpName = Pub_Class.ClsPub.CurUserName;
                // Identical to AuditByID except that the timestamp goes to HCheckTime.
                oCn.RunProc("Update " + MvarItemKey + "   set HCheckEmp = '" + SqlText(lOpName) + "',HCheckTime=getdate()  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 根据ID号反审核
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool DeAuditByID2(long sItemID, ref string sReturn)
        {
            try
            {
                // Identical to DeAuditByID except that HCheckTime is the column set to null.
                oCn.RunProc("Update " + MvarItemKey + "   set HCheckEmp = '', HCheckTime=null  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 行关闭
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool CloseByID2(long sItemID, ref string sReturn)
        {
            String lOpName;
            try
            {
                lOpName = Pub_Class.ClsPub.CurUserName;
                // Identical to CloseByID except that the timestamp goes to HCloseTime.
                oCn.RunProc("Update " + MvarItemKey + "   set HCloseEmp = '" + SqlText(lOpName) + "',HCloseTime=getdate()  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 取消行关闭
        /// </summary>
        /// <param name="sItemID"></param>
        /// <returns></returns>
        public bool DeCloseByID2(long sItemID, ref string sReturn)
        {
            try
            {
                // Identical to DeCloseByID except that HCloseTime is the column set to null.
                oCn.RunProc("Update " + MvarItemKey + "   set HCloseEmp = '', HCloseTime=null  where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                sReturn = "";
                return true;
            }
            catch (Exception err)
            {
                sReturn = err.Message;
                throw err;
            }
        }
        /// <summary>
        /// 删除编码
        /// </summary>
        /// <returns></returns>
        public bool DeleteByID(long sItemID)
        {
            try
            {
                // Removes the row without checking for children; HavChildCodes can be called first
                // when that matters.
                oCn.RunProc("Delete from " + MvarItemKey + " where HItemID='" + sItemID.ToString() + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// 删除基础资料
        /// </summary>
        /// <param name="sNumber"></param>
        /// <returns></returns>
        public bool DeleteByNumber(string sNumber)
        {
            try
            {
                // Removes every row with this number, so if numbers are duplicated more than one
                // row goes.
                oCn.RunProc("Delete from " + MvarItemKey + " where HNumber='" + SqlText(sNumber) + "'", ref Pub_Class.ClsPub.sExeReturnInfo);
                return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// Audits one row in HMaker's name; returns false without any update when the row is
        /// missing or already audited.
        /// </summary>
        public bool CheckByHItemID(Int64 HItemID, string HMaker, ref string sReturn)
        {
            DataSet lDsData;
            try
            {
                // The whole row is read so its HNumber and HName can go into the log message after
                // the update.
                lDsData = oCn.RunProcReturn("select * from " + MvarItemKey + " where HItemID='" + HItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData.Tables[0].Rows.Count == 0)
                {
                    sReturn = "未查询到任何数据，请刷新数据后重新选择！";
                    return false;
                }
                // A non-empty HCheckEmp is what counts as audited here; HCheckTime is not
                // examined.
                if (lDsData.Tables[0].Rows[0]["HCheckEmp"].ToString() != "")
                {
                    sReturn = "单据已审核，不允许重复审核！";
                    return false;
                }
                //开启事务
                oCn.BeginTran();
                //审核
                oCn.RunProc("Update " + MvarItemKey + " set HCheckEmp = '" + SqlText(HMaker) + "',HCheckTime=getdate() where HItemID=" + HItemID.ToString(), ref Pub_Class.ClsPub.sExeReturnInfo);
                // Written after the update and before Commit, so it runs while the transaction is
                // still open.
                Pub_Class.ClsPub.Add_Log("", MvarReportTitle + "审核，代码：" + lDsData.Tables[0].Rows[0]["HNumber"].ToString() + ",名称：" + lDsData.Tables[0].Rows[0]["HName"].ToString(), HMaker);
                sReturn = "";
                //提交事务
                oCn.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // sReturn gets the message before the transaction is rolled back and the exception
                // is rethrown.
                sReturn = ex.Message;
                oCn.RollBack();
                throw ex;
            }
        }
        /// <summary>
        /// Reverses CheckByHItemID: refuses rows that are missing or whose HCheckEmp is empty,
        /// otherwise clears HCheckEmp and HCheckTime and logs it.
        /// </summary>
        public bool AbandonCheckByHItemID(Int64 HItemID, string HMaker, ref string sReturn)
        {
            DataSet lDsData;
            try
            {
                lDsData = oCn.RunProcReturn("select * from " + MvarItemKey + " where HItemID='" + HItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData.Tables[0].Rows.Count == 0)
                {
                    sReturn = "未查询到任何数据，请刷新数据后重新选择！";
                    return false;
                }
                // An empty HCheckEmp means the row was never audited, so there is nothing to undo.
                if (lDsData.Tables[0].Rows[0]["HCheckEmp"].ToString() == "")
                {
                    sReturn = "单据未审核，不允许反审核！";
                    return false;
                }
                //开启事务
                oCn.BeginTran();
                //反审核
                oCn.RunProc("Update " + MvarItemKey + " set HCheckEmp = '',HCheckTime=null where HItemID=" + HItemID.ToString(), ref Pub_Class.ClsPub.sExeReturnInfo);
                // Logged under HMaker, the caller who undid the audit, not the original auditor.
                Pub_Class.ClsPub.Add_Log("", MvarReportTitle + "反审核，代码：" + lDsData.Tables[0].Rows[0]["HNumber"].ToString() + ",名称：" + lDsData.Tables[0].Rows[0]["HName"].ToString(), HMaker);
                sReturn = "";
                //提交事务
                oCn.Commit();
                return true;
            }
            catch (Exception ex)
            {
                sReturn = ex.Message;
                oCn.RollBack();
                throw ex;
            }
        }
        /// <summary>
        /// Stops a row only when it is not already stopped and none of its children is still
        /// active.
        /// </summary>
        public bool StopByHItemID(Int64 HItemID, string HMaker, ref string sReturn)
        {
            DataSet lDsData;
            DataSet lDsData2;
            try
            {
                lDsData = oCn.RunProcReturn("select * from " + MvarItemKey + " where HItemID='" + HItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData.Tables[0].Rows.Count == 0)
                {
                    sReturn = "未查询到任何数据，请刷新数据后重新选择！";
                    return false;
                }
                // Already-stopped is judged by HStopEmp, not by HStopflag, so a row stopped
                // through StopByID, which leaves HStopEmp untouched, passes this check.
                if (lDsData.Tables[0].Rows[0]["HStopEmp"].ToString() != "")
                {
                    sReturn = "单据已禁用，不允许重复禁用！";
                    return false;
                }
                // Any child with HStopflag 0 blocks the stop; for example, with two children where
                // one is already stopped, the other still blocks it.
                lDsData2 = oCn.RunProcReturn("select HItemID from " + MvarItemKey + " where HStopflag=0 and HParentID='" + HItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData2.Tables[0].Rows.Count > 0)
                {
                    sReturn = "所选单据存在未禁用的子项目,不允许禁用！";
                    return false;
                }
                //开启事务
                oCn.BeginTran();
                //状态修改
                oCn.RunProc("Update " + MvarItemKey + " set HStopflag=1,HStopEmp = '" + SqlText(HMaker) + "',HStopTime=getdate() where HItemID=" + HItemID.ToString(), ref Pub_Class.ClsPub.sExeReturnInfo);
                // Logged only after the update, using the number and name read before it.
                Pub_Class.ClsPub.Add_Log("", MvarReportTitle + "禁用，代码：" + lDsData.Tables[0].Rows[0]["HNumber"].ToString() + ",名称：" + lDsData.Tables[0].Rows[0]["HName"].ToString(), HMaker);
                sReturn = "";
                //提交事务
                oCn.Commit();
                return true;
            }
            catch (Exception ex)
            {
                sReturn = ex.Message;
                oCn.RollBack();
                throw ex;
            }
        }
        /// <summary>
        /// Restarts a row only when it is marked stopped and its parent is not stopped.
        /// </summary>
        public bool AbandonStopByHItemID(Int64 HItemID, string HMaker, ref string sReturn)
        {
            DataSet lDsData;
            DataSet lDsData2;
            try
            {
                lDsData = oCn.RunProcReturn("select * from " + MvarItemKey + " where HItemID='" + HItemID.ToString() + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData.Tables[0].Rows.Count == 0)
                {
                    sReturn = "未查询到任何数据，请刷新数据后重新选择！";
                    return false;
                }
                // An empty HStopEmp means the row is treated as not stopped and is refused.
                if (lDsData.Tables[0].Rows[0]["HStopEmp"].ToString() == "")
                {
                    sReturn = "单据未禁用，不允许反禁用！";
                    return false;
                }
                // Looks up the parent through the row's own HParentID; if no row has that ID, for
                // example when HParentID is 0 and no such row exists, nothing is found and the
                // restart is allowed.
                lDsData2 = oCn.RunProcReturn("select HItemID from " + MvarItemKey + " where HStopflag=1 and HItemID='" + SqlText(lDsData.Tables[0].Rows[0]["HParentID"].ToString()) + "'", MvarItemKey, ref Pub_Class.ClsPub.sExeReturnInfo);
                if (lDsData2.Tables[0].Rows.Count > 0)
                {
                    sReturn = "所选单据上级项目已禁用,不允许反禁用！";
                    return false;
                }
                //开启事务
                oCn.BeginTran();
                //状态修改
                oCn.RunProc("Update " + MvarItemKey + " set HStopflag=0,HStopEmp = '',HStopTime=null where HItemID=" + HItemID.ToString(), ref Pub_Class.ClsPub.sExeReturnInfo);
                // The update clears HStopEmp and HStopTime along with HStopflag, so the row can
                // later pass the check in StopByHItemID again.
                Pub_Class.ClsPub.Add_Log("", MvarReportTitle + "反禁用，代码：" + lDsData.Tables[0].Rows[0]["HNumber"].ToString() + ",名称：" + lDsData.Tables[0].Rows[0]["HName"].ToString(), HMaker);
                sReturn = "";
                //提交事务
                oCn.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // Same failure path as the other ByHItemID methods: message into sReturn, then
                // rollback, then rethrow.
                sReturn = ex.Message;
                oCn.RollBack();
                throw ex;
            }
        }
    }
}
