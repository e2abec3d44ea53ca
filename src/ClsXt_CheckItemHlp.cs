/*
 * Looks up one approval item from Xt_CheckItem by ID, by number, or by letting the user pick it
 * from a list dialog. The result is left in the public HItemID, HNumber and HName fields, and the
 * two lookups also fill HRemark and HStopflag. GetInfoByID and GetInfoByNumber return false when
 * no row matches or any read fails. RefreshView fills a frmHlpInfo_View grid, shows it modally,
 * and copies the chosen row back only when the dialog ends with OK. WherePart is placed in the
 * dialog's search box, and MvarItemKey labels both the query and the dialog.
 */
using System;
using System.Data;

using Pub_Class;

namespace DBUtility
{
    /// <summary>
    /// 审批项目设置帮助
    /// </summary>
    class ClsXt_CheckItemHlp
    {
        private string mvarReportTitle;
        public string MvarReportTitle
        {
            get { return mvarReportTitle; }
            set { mvarReportTitle = value; }
        }
        private SQLHelper.ClsCN oCN = new SQLHelper.ClsCN();
        public ClsXt_CheckItemHlp()
        {
            mvarReportTitle = "审批项目设置";
            ClsName = "审批项目";
            MvarItemKey = "11111";
        }

        #region'接口***************************************************************************************
        public string WherePart;
        public string ClsName;
        #endregion

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #region'必备属性***********************************************************
        public long HItemID;
        public string HNumber;
        public string HName;
        public bool HStopflag;
        public string HRemark;
        public string MvarItemKey;
        #endregion
        /// <summary>
        /// Only the first matching row is used. The direct casts throw on DBNull; with a null
        /// HStopflag, for example, the catch returns false, but HItemID, HNumber, HName and
        /// HRemark, assigned before that point, keep their new values.
        /// </summary>
        public bool GetInfoByID(long sItemID)
        {
            try
            {
                DataSet oTempSet;
                oTempSet = oCN.RunProcReturn("Select * from Xt_CheckItem Where HItemID='" + sItemID + "'", "Xt_CheckItem");
                if (oTempSet.Tables[0].Rows.Count == 0) return false;
                HItemID = Convert.ToInt64(oTempSet.Tables[0].Rows[0]["HItemID"]);
                HNumber = oTempSet.Tables[0].Rows[0]["HNumber"].ToString().Trim();
                HName = oTempSet.Tables[0].Rows[0]["HName"].ToString().Trim();
                HRemark = oTempSet.Tables[0].Rows[0]["HRemark"].ToString().Trim();
                HStopflag =(bool) oTempSet.Tables[0].Rows[0]["HStopflag"];

                oTempSet = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool GetInfoByNumber(string sNumber)
        {
            try
            {
                DataSet oTempSet;
                // The number is quote-escaped inline the same way SqlText does it in the other
                // classes, so it's becomes it''s.
                oTempSet = oCN.RunProcReturn("Select * from Xt_CheckItem Where HNumber='" + (sNumber == null ? null : sNumber.Replace("'", "''")) + "'", "Xt_CheckItem");
                if (oTempSet.Tables[0].Rows.Count == 0) return false;
                HItemID = Convert.ToInt64(oTempSet.Tables[0].Rows[0]["HItemID"]);
                HNumber = oTempSet.Tables[0].Rows[0]["HNumber"].ToString().Trim();
                HName = oTempSet.Tables[0].Rows[0]["HName"].ToString().Trim();
                HRemark = oTempSet.Tables[0].Rows[0]["HRemark"].ToString().Trim();
                HStopflag = (bool)oTempSet.Tables[0].Rows[0]["HStopflag"];

                oTempSet = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        //选单帮助
        public virtual bool RefreshView(string sLike)
        {
            try
            {
                
                Pub_Control.frmHlpInfo_View ofrmHlpInf_View = new Pub_Control.frmHlpInfo_View();


                string sSql;
                sSql ="";
                // The column order here fixes the grid cells read after OK: cell 0 is HItemID,
                // cell 1 is HNumber and cell 2 is HName.
                sSql = " select HitemID,HNumber,HName from Xt_CheckItem order by hnumber";
                ofrmHlpInf_View.sTitle = MvarReportTitle;
                ofrmHlpInf_View.sBill = MvarItemKey;
                ofrmHlpInf_View.txtFindInfo.Text = WherePart;
                DataSet oTempSet;
                ClsSqlHelper ofrmDB = new ClsSqlHelper();
                // Runs on a separate ClsSqlHelper rather than oCN. A null result or an empty table
                // disposes the form and returns false without showing it.
                oTempSet = ofrmDB.RunProcReturn(sSql, MvarItemKey);

                if (oTempSet == null || (oTempSet.Tables[0].Rows.Count == 0))
                {
                    ofrmHlpInf_View.Dispose();
                    return false;
                }
                ofrmHlpInf_View.grdShow.DataSource = oTempSet.Tables[0].DefaultView;
                oTempSet.Dispose();
                oTempSet = null;
                //设置Grid格式
                ofrmHlpInf_View.grdShow.SuspendLayout();
                // Hides the ID column so the user sees only the number and the name.
                ofrmHlpInf_View.grdShow.Columns[0].Visible = false;

                ofrmHlpInf_View.ShowDialog( );

                // Only an OK result copies the current row. Cancelling returns false and leaves
                // the fields unchanged.
                if (ofrmHlpInf_View.OKTag == Pub_Class.ClsPub.Enum_OKTag.ToolTag_OK)
                {
                    HItemID = ClsPub.isLong(ofrmHlpInf_View.grdShow.Rows[ofrmHlpInf_View.grdShow.CurrentRow.Index].Cells[0].Value);
                    HNumber = ClsPub.isStrNull(ofrmHlpInf_View.grdShow.Rows[ofrmHlpInf_View.grdShow.CurrentRow.Index].Cells[1].Value);
                    HName = ClsPub.isStrNull(ofrmHlpInf_View.grdShow.Rows[ofrmHlpInf_View.grdShow.CurrentRow.Index].Cells[2].Value);
                }
                else
                {
                    ofrmHlpInf_View.Dispose();
                    return false;
                }

                ofrmHlpInf_View.Dispose();
                ofrmHlpInf_View = null;
                return true;



            }
            catch (Exception eErr)
            {
                // Exceptions are passed on to the caller instead of being turned into false.
                throw eErr;

            }
        }
    }
}
