/*
 * Holds the fields of one base-data record as public fields, most named like the table columns
 * that ClsGy_Base_Ctl reads and writes, such as HItemID, HNumber, HName, HParentID, HCheckEmp and
 * HStopEmp; it has no behaviour of its own.
 */
using System;

namespace DBUtility
{
    /// <summary>
    /// 基础资料对象
    /// </summary>
    public class ClsGy_Base_Model
    {
        public long HItemID;//物品内码
        public string HNumber;
        public string HHelpCode;//助级码
        public string HName;//物品名称
        public string HShortNumber;//物品静态代码
        public Boolean HEndFlag;//物品类型
        public Boolean HStopflag;//禁用标志
        public string HRemark;
        /// <summary>
        /// Starts at 0 unless set, so a new record has no parent by default.
        /// </summary>
        public long HParentID = 0;
        public long HLevel;//物品内部级别
        public string HModel;
        /// <summary>
        /// Starts with a fixed label rather than null.
        /// </summary>
        public string HUseFlag = "未使用";
        public long HUnitID;
        public string HUnitNumber;//计量单位
        public string HUnitName;//计量单位
        public long HEntryID;
        public string HMakeEmp;
        /// <summary>
        /// The time fields here are strings, not DateTime values.
        /// </summary>
        public string HMakeTime;
        public string HCheckEmp;
        public string HCheckTime;
        public string HModifyEmp;
        public string HModifyTime;
        public string HStopEmp;
        public string HStopTime;
        public long HUSEORGID;
        public long HCREATEORGID;
        public long HInterID;
        public string HModClass;
        public string HKey;
        public string HCaption;
        public string HValue;
        public bool HReadonly;
        public string HExplanation;
        public string HFarmat;
        public ClsGy_Base_Model():base() { }
    }
}
