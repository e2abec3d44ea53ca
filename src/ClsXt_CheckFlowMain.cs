/*
 * Loads, saves, navigates and deletes one approval-flow bill, made of a header row in
 * Xt_CheckFlowMain and detail rows in Xt_CheckFlowSub that are joined by HInterID. The public
 * header fields and DetailColl hold the bill in memory. ShowBill fills them from the database, and
 * AddBill and ModifyBill write them back, so callers set or load them before saving. GetFirstBill
 * and GetLastBill pick the lowest or highest HInterID for this bill type and then load it through
 * ShowBill. DeleteBill, ModifyBill and AddBill run their statements on the shared oCn between
 * BeginTran and Commit, and call RollBack on any exception. Results come back as a bool plus a
 * message in the ref sReturn string.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Windows.Forms;

using  Pub_Class;

namespace DBUtility
{
    /// <summary>
    /// 审批流单
    /// </summary>
    public class ClsXt_CheckFlowMain
    {

        /// <summary>
        /// Bill key shared by the header row and all its detail rows. AddBill assigns a new one,
        /// and ShowBill overwrites it with the loaded row's value.
        /// </summary>
        public long HInterID;
        public string HName;
        public string HBillTypeID;
        public long HDeptID;
        public bool HStandard;
        public string HRemark;
        /// <summary>
        /// Detail lines of the bill in memory. ShowBill clears and refills it, and AddBill and
        /// ModifyBill insert one Xt_CheckFlowSub row per entry, in list order.
        /// </summary>
        public List<ClsXt_CheckFlowSub> DetailColl = new List<ClsXt_CheckFlowSub>();


        /// <summary>
        /// Bill type code. It is stored as HBillType on insert, used as the filter for first/last
        /// and bill-number lookups, and passed to CreateBillID.
        /// </summary>
        private string _mvarItemKey;
        private string _mvarReportTitle;

        public string MvarItemKey
        {
            get { return _mvarItemKey; }
            set { _mvarItemKey = value;}
        }

        public string MvarReportTitle
        {
            get { return _mvarReportTitle; }
            set { _mvarReportTitle = value;}
        }

        /// <summary>
        /// Connection helper used by every query and transaction in this class; each instance
        /// creates its own.
        /// </summary>
        private SQLHelper.ClsCN oCn=new SQLHelper.ClsCN();
        public ClsXt_CheckFlowMain()
        {
            // The defaults give the bill-type code and the title; both can be changed through the
            // properties before any query runs.
            _mvarItemKey = "8803";
            _mvarReportTitle = "审批流单";
        }
        ~ClsXt_CheckFlowMain()
        {
            DetailColl=null;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling each quote, so it's becomes
        /// it''s. A null input returns null, and concatenating null in C# adds nothing, so a null
        /// field is written as the empty literal ''.
        /// </summary>
        private static string SqlText(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        #region '删除单据**************************************************************************************
        public void DeleteBillSub(long lngBillKey)
        {
            oCn.RunProc("Delete From Xt_CheckFlowSub where HInterID=" + lngBillKey);
        }
        public void DeleteBillMain(long lngBillKey)
        {
            oCn.RunProc("Delete From Xt_CheckFlowMain where HInterID=" + lngBillKey);
        }
        /// <summary>
        /// Removes the bill's detail rows and then its header inside one transaction. An exception
        /// in either step rolls both back and returns false with the exception message.
        /// </summary>
        public bool DeleteBill(long lngBillKey, ref string sReturn)
        {
            try
            {
                oCn.BeginTran();
                //清除关联
                DeleteRelation(ref sReturn, lngBillKey);
                DeleteBillSub(lngBillKey);
                DeleteBillMain(lngBillKey);
                sReturn = "删除单据成功！";
                oCn.Commit();
                return true;
            }
            catch (Exception eErr)
            {
                // The rollback undoes any delete that already ran before the failure.
                sReturn = eErr.Message;
                oCn.RollBack();
                return false;
            }

        }
        #endregion

        #region '单据引用*****************************************************************************************
        /// <summary>
        /// Returns true when any detail row of the bill has a non-zero HRelationQty (null counts as
        /// 0), meaning the bill is referenced. A query error returns false, the same as not
        /// referenced, with the message in sReturn.
        /// </summary>
        public bool isUse(long lngBillKey, ref string sReturn)
        {
            try
            {
                DataSet oTempSet;
                oTempSet = oCn.RunProcReturn("Select HinterID from Xt_CheckFlowSub Where HInterID=" + lngBillKey + " and isnull(HRelationQty,0)<>0 ", "Xt_CheckFlowMain");
                if (oTempSet.Tables[0].Rows.Count != 0)
                {
                    sReturn = "单据已被关联,不能操作！";
                    return true;
                }
                else
                {
                    sReturn = "";
                    return false;
                }
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                return false;
            }

        }
        #endregion

        #region '查询首张单据***************************************************************************************
        public bool GetFirstBill(ref string sReturn)
        {
            try
            {
                long lngBillKey = 0;
                DataSet oTempSet;

                // The lowest HInterID of this bill type is the first bill; GetLastBill runs the
                // same query sorted descending.
                oTempSet = oCn.RunProcReturn("Select Top 1 HinterID from Xt_CheckFlowMain Where   HBillType='" + SqlText(_mvarItemKey) + "' Order By HInterID ", "Xt_CheckFlowMain");
                if (oTempSet.Tables[0].Rows.Count != 0)
                {
                    lngBillKey = ClsPub.isLong(oTempSet.Tables[0].Rows[0]["HInterID"].ToString());
                    // A key read as 0 is treated as no bill. When ShowBill fails, its message is
                    // overwritten by the generic failure text below.
                    if (lngBillKey != 0)
                    {
                        if (ShowBill(lngBillKey, ref sReturn))
                        {
                            sReturn = "查询首张单据成功";
                            return true;
                        }
                    }
                }
                sReturn = "查询首张单据失败";
                return false;
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                return false;
            }

        }
        #endregion

        #region '查询末张单据**************************************************************************************
        public bool GetLastBill(ref string sReturn)
        {
            try
            {
                long lngBillKey = 0;
                DataSet oTempSet;

                oTempSet = oCn.RunProcReturn("Select Top 1 HinterID from Xt_CheckFlowMain Where   HBillType='" + SqlText(_mvarItemKey) + "' Order By HInterID Desc", "Xt_CheckFlowMain");
                if (oTempSet.Tables[0].Rows.Count != 0)
                {
                    lngBillKey = ClsPub.isLong(oTempSet.Tables[0].Rows[0]["HInterID"].ToString());
                    if (lngBillKey != 0)
                    {
                        if (ShowBill(lngBillKey, ref sReturn))
                        {
                            sReturn = "查询末张单据成功";
                            return true;
                        }
                    }
                }
                sReturn = "查询末张单据失败";
                return false;
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                return false;
            }
        }
        #endregion

        #region '单号是否重复******************************************************************************************
        /// <summary>
        /// For a new bill, any row with sBillNo counts as a duplicate. Otherwise the bill's own row
        /// (lngBillKey) is excluded, so re-saving an unchanged number passes. A query error returns
        /// true, the same as "duplicate", with the message in sReturn.
        /// </summary>
        public bool IsExistBillNo(ref string sReturn, string sBillNo, ClsPub.Enum_BillStatus oBillStatus, long lngBillKey)
        {
            try
            {
                string sSql;
                sSql = "";
                if (oBillStatus == ClsPub.Enum_BillStatus.BillStatus_New)
                {
                    sSql = " Select HInterID from Xt_CheckFlowMain where hbilltype='" + SqlText(_mvarItemKey) + "'and HBillNO ='" + SqlText(sBillNo) + "'";
                }
                else
                {
                    sSql = " Select HInterID from Xt_CheckFlowMain where hbilltype='" + SqlText(_mvarItemKey) + "'and HBillNO ='" + SqlText(sBillNo) + "' and HInterID<>" + lngBillKey;
                }

                DataSet oTempSet;
                oTempSet = oCn.RunProcReturn(sSql, "Xt_CheckFlowMain");
                if (oTempSet.Tables[0].Rows.Count != 0)
                {
                    sReturn = "单号重复";
                    return true;
                }
                else
                {
                    sReturn = "单号未重复";
                    return false;
                }
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                return true;
            }
        }
        #endregion

        #region '修改点单据***********************************************************************************************
        /// <summary>
        /// Saves the in-memory bill over the one stored under lngBillKey. It updates the header
        /// columns, then deletes all existing detail rows and reinserts DetailColl, so details
        /// removed from the list disappear from the table. All of it runs in one transaction.
        /// </summary>
        public bool ModifyBill(long lngBillKey, ref string sReturn)
        {

            try
            {
                oCn.BeginTran();

                oCn.RunProc("UpDate Xt_CheckFlowMain set  HRemark='" + SqlText(HRemark) + "',HName='" + SqlText(HName) + "',HDeptID=" + HDeptID + ",HBillTypeID='" + SqlText(HBillTypeID) + "',HStandard='" + ClsPub.BoolToString(HStandard) + "' where HInterID=" + lngBillKey);

                DeleteRelation(ref sReturn, lngBillKey);

                DeleteBillSub(lngBillKey);


                //插入单据体
                foreach (ClsXt_CheckFlowSub info in DetailColl)
                {
                    // Each detail row is keyed by lngBillKey, not by info.HInterID, so entries
                    // loaded from another bill are saved under this one. Booleans are written as 1
                    // or 0.
                    oCn.RunProc("Insert into Xt_CheckFlowSub  (HInterID,HEntryID,HCheckMan,HFlowNo,HJumpFlag,HMakerSelf,HCheckItemID )" +
                                "values(" + lngBillKey + "," + info.HEntryID + ",'" + SqlText(info.HCheckMan) + "'," + info.HFlowNo + "," +
                                Convert.ToString(info.HJumpFlag ? 1 : 0) + "," + Convert.ToString(info.HMakerSelf ? 1 : 0) + "," + info.HCheckItemID + ") ");
                }


                sReturn = "修改单据成功！";
                oCn.Commit();
                return true;

            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                oCn.RollBack();
                return false;
            }

        }
        #endregion

        #region '新单据***************************************************************************************************
        /// <summary>
        /// Creates a new bill from the in-memory fields. It gets a fresh key into HInterID, inserts
        /// the header, and then inserts one detail row per DetailColl entry under that key.
        /// </summary>
        public bool AddBill(ref string sReturn)
        {

            try
            {
                // The key is assigned before the transaction starts, so HInterID keeps the new
                // value even when the inserts fail and roll back.
                HInterID = ClsPub.CreateBillID(_mvarItemKey,ref ClsPub.sExeReturnInfo);
                oCn.BeginTran();
                //新增单据主体
                oCn.RunProc("Insert Into Xt_CheckFlowMain   (HBillType,HBillTypeID,HInterID,HDeptID,HRemark,HStandard,HName)  values('" + SqlText(_mvarItemKey) + "','" + SqlText(HBillTypeID.ToString()) + "'," + HInterID + "," + HDeptID + ",'" + SqlText(HRemark) + "'," + Convert.ToString(HStandard ? 1 : 0) + ",'" + SqlText(HName.ToString()) + "') ");

                foreach (ClsXt_CheckFlowSub info in DetailColl)
                {
                    oCn.RunProc("Insert into Xt_CheckFlowSub  (HInterID,HEntryID,HCheckMan,HFlowNo,HJumpFlag,HMakerSelf,HCheckItemID )" +
                                "values(" + HInterID + "," + info.HEntryID + ",'" + SqlText(info.HCheckMan) + "'," + info.HFlowNo + "," +
                                Convert.ToString(info.HJumpFlag ? 1 : 0) + "," + Convert.ToString(info.HMakerSelf ? 1 : 0) + "," + info.HCheckItemID + ") ");
                }

                sReturn = "新增单据成功！";
                oCn.Commit();
                return true;
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                oCn.RollBack();
                return false;
            }

        }
        #endregion

        #region '获取单据*****************************************************************************************
        /// <summary>
        /// Loads the header row with key lngBillKey into the public fields and replaces DetailColl
        /// with its detail rows. If no header exists, it returns false and leaves the fields and
        /// DetailColl as they were. Text values are trimmed, except HCheckMan.
        /// </summary>
        public bool ShowBill(long lngBillKey, ref string sReturn)
        {
            try
            {
                //头
                DataSet oTempSet;
                oTempSet = oCn.RunProcReturn("Select * from Xt_CheckFlowMain Where HInterID=" + lngBillKey, "Xt_CheckFlowMain");
                if (oTempSet.Tables[0].Rows.Count == 0)
                {
                    sReturn = "单据未找到！";
                    return false;
                }
                // HInterID is read back from the row, so after a successful call it equals
                // lngBillKey.
                HInterID = ClsPub.isLong(oTempSet.Tables[0].Rows[0]["HInterID"].ToString());
                HName = oTempSet.Tables[0].Rows[0]["HName"].ToString().Trim();
                HBillTypeID =ClsPub.isStrNull( oTempSet.Tables[0].Rows[0]["HBillTypeID"].ToString().Trim());
                HStandard = ClsPub.isBool(oTempSet.Tables[0].Rows[0]["HStandard"]);
                HRemark = oTempSet.Tables[0].Rows[0]["HRemark"].ToString().Trim();
                HDeptID = ClsPub.isLong(oTempSet.Tables[0].Rows[0]["HDeptID"].ToString());

                //体
                oTempSet = oCn.RunProcReturn("Select * from Xt_CheckFlowSub Where HInterID=" + lngBillKey, "Xt_CheckFlowMain");
                // Clearing first keeps details from a previously shown bill from mixing with this
                // one.
                DetailColl.Clear();
                for (int i = 0; i < oTempSet.Tables[0].Rows.Count; i++)
                {
                    ClsXt_CheckFlowSub oDetail = new ClsXt_CheckFlowSub();
                    oDetail.HInterID = ClsPub.isLong(oTempSet.Tables[0].Rows[i]["HInterID"].ToString());
                    oDetail.HEntryID = ClsPub.isLong(oTempSet.Tables[0].Rows[i]["HEntryID"].ToString());
                    oDetail.HFlowNo = ClsPub.isInt(oTempSet.Tables[0].Rows[i]["HFlowNo"].ToString());
                    oDetail.HCheckItemID = ClsPub.isLong(oTempSet.Tables[0].Rows[i]["HCheckItemID"].ToString());
                    oDetail.HJumpFlag = ClsPub.isBool(oTempSet.Tables[0].Rows[i]["HJumpFlag"].ToString());
                    oDetail.HMakerSelf = ClsPub.isBool(oTempSet.Tables[0].Rows[i]["HMakerSelf"].ToString());
                    oDetail.HCheckMan = oTempSet.Tables[0].Rows[i]["HCheckMan"].ToString();
                    DetailColl.Add(oDetail);
                }
                sReturn ="显示单据成功！";
                return true;
            }
            catch (Exception eErr)
            {
                sReturn = eErr.Message;
                return false;
            }
        }
        #endregion

        #region '单据唯一性******************************************************************************************
        public bool IsExistMainID(ref string sReturn, long lngBillKey)
        {
            sReturn = "";
            return false;
        }
        #endregion

        #region '清除关联关系************************************************************************
        public void DeleteRelation(ref string sReturn, long lngBillKey)
        {
            sReturn = "";
        }
        #endregion
    }
}
