/*
 * Adds, updates and deletes rows of the Xt_CheckItem table from the public HNumber, HName,
 * HStopflag and HRemark fields, and checks whether a number is already used. Callers fill those
 * fields first, since AddNew and ModifyByID write all four of them. Failures are swallowed:
 * AddNew, ModifyByID and DeleteByID return false, HavSameNumber returns true, and no error text is
 * kept.
 */
using System;
using System.Data;

using Pub_Class;


namespace DBUtility
{
    /// <summary>
    /// 审批项目设置
    /// </summary>
    class ClsXt_CheckItem
    {
        private string _mvarItemKey;
        private string _mvarReportTitle;
        public string MvarItemKey
        {
            get { return _mvarItemKey; }
            set { _mvarItemKey = value; }
        }
        public string MvarReportTitle
        {
            get { return _mvarReportTitle; }
            set { _mvarReportTitle = value; }
        }

        public long HItemID;
        public string HNumber;
        public string HName;
        public bool HStopflag;
        public string HRemark;

        private SQLHelper.ClsCN oCN = new SQLHelper.ClsCN();
        public ClsXt_CheckItem()
        {
            MvarItemKey = "Xt_CheckItem";
            MvarReportTitle="货币设置";
        }

        private static string SqlText(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        #region '曾删改接口'********************************************************
        /// <summary>
        /// HItemID is not written by this insert, and this object's HItemID field is left
        /// unchanged.
        /// </summary>
        public bool AddNew()
        {

            try
            {
                oCN.BeginTran();

                oCN.RunProc("Insert into Xt_CheckItem  (HNumber,HName,HStopflag,HRemark)  Values('" + SqlText(HNumber) + "','" + SqlText(HName) + "'," + Convert.ToString(HStopflag ? 1 : 0) + ",'" + SqlText(HRemark) + "')");
                oCN.Commit();
                return true;
            }
            catch (Exception)
            {
                oCN.RollBack();
                return false;
            }
        }
        /// <summary>
        /// Overwrites all four columns of the row with sItemID, so a field left unset is written as
        /// empty text or as 0.
        /// </summary>
        public bool ModifyByID(long sItemID)
        {

            try
            {
                oCN.BeginTran();

                oCN.RunProc("Update Xt_CheckItem set  HNumber='" + SqlText(HNumber) + "',HName='" + SqlText(HName) + "',HStopflag=" + Convert.ToString(HStopflag ? 1 : 0) + ",HRemark= '" + SqlText(HRemark) + "' Where HItemID=" + sItemID);
                oCN.Commit();
                return true;

            }
            catch (Exception)
            {
                oCN.RollBack();
                return false;
            }
        }
        //By ID删除
        public bool DeleteByID(long sItemID)
        {
            try
            {
                // Runs without a transaction. The ID is put in quotes, so 5 becomes '5' in the
                // WHERE clause.
                oCN.RunProc("Delete from Xt_CheckItem where HItemID='" + sItemID + "'");
                return true;

            }
            catch (Exception )
            {
                return false;
            }
        }
        /// <summary>
        /// True when an item other than sItemID already uses sNumber, so pass the edited item's own
        /// ID. With an ID that matches no row, every existing item counts. Errors return true, the
        /// same as a duplicate.
        /// </summary>
        public bool HavSameNumber(long sItemID,string sNumber)
        {
            try
            {
                DataSet oTempSet;
                oTempSet = oCN.RunProcReturn("Select HItemID from Xt_CheckItem Where HItemID<>'" + sItemID + "' and HNumber='" + SqlText(sNumber) + "'", "Xt_CheckItem");
                if (oTempSet.Tables[0].Rows.Count == 0) return false;
                return true;
            }
            catch (Exception)
            {

                return true;
            }
        }
        #endregion
    }
}
