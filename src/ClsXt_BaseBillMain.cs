using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace DBUtility
{
    /// <summary>
    /// 此处不是数据库表，而是多个基础表单的基础表头字段。在做返写的时候可以用到
    /// </summary>
    public class ClsXt_BaseBillMain
	{
        /// <summary>
        /// Plain public fields with no constructor or validation: every value stays at its type
        /// default (0, null, false, DateTime.MinValue) until the caller sets it, so unset fields
        /// are indistinguishable from real zeros.
        /// </summary>
        public long HYear; //年份
        public long HPeriod;//月份
        public string HBillType;//单据格式。如“单位类别表”的单据格式为:00001
        /// <summary>
        /// No default is supplied here, so a caller that forgets to set it leaves null.
        /// </summary>
        public string HBillSubType; //对应“单位类别表”中的“单据编号表.编号”。调用该类的时候需要传值
        public Int64 HInterID;//单据表头的内码
        public DateTime HDate;//业务日期
        public string HBillNo;//单据编号"0001"
        public Int32 HBillStatus;//状态 0新建 1正常 2已关闭 3删除  其他定义标志待定
        public Int64 HCheckItemNowID;//当前审核人
        public Int64 HCheckItemNextID; //下一审核人
        public Int64 HCheckFlowID;
        public string HRemark;//备注
        public string HEmpCode;//录入人
        /// <summary>
        /// Audit dates are kept as strings, not DateTime, so their format is whatever the caller
        /// writes.
        /// </summary>
        public string HMaker;//录入人
        public string HMakeDate;//录入日期
        public string HUpDater;//修改人
        public string HUpDateDate;//修改日期
        public string HChecker;//审核人
        public string HCheckDate;//审核日期
        public string HBacker;//反审核人
        public string HBackDate;//反审核日期
        public string HBackRemark;
        public string HCloseMan;//关闭人
        public string HCloseDate;//关闭时间
        /// <summary>
        /// As a bool this holds only two reasons: false for manual close, true for purchase invoice
        /// done.
        /// </summary>
        public bool HCloseType;//关闭原因0手工关闭，1已做进货发票
        public string HDeleteMan;//删除人
        public string HDeleteDate;//删除日期
        public Int64 HBillerID;
        public string HMainSourceBillNo;
        public string HMainSourceBillType;
        public Int64 HMainSourceInterID;
        public Int64 HMainSourceEntryID;
        public Int64 HItemMainID;
        public Int64 HPRDORGID; //产权组织ID
        public Int64 HSTOCKORGID;//库存组织ID
        public Int64 HOWNERID;//货主组织ID
        public Int64 HUSEORGID;//使用组织ID
        public Int64 HCREATEORGID;//创建组织ID
        public bool HUseFlag; //使用标志，有为1. 无为0
    }
}
