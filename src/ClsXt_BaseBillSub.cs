using System;

namespace DBUtility
{
    /// <summary>
    /// 单据项目对象
    /// </summary>
    public class ClsXt_BaseBillSub
    {
        /// <summary>
        /// 订单内码
        /// </summary>
        public long HInterID;
        /// <summary>
        /// 项目内码
        /// </summary>
        public long HEntryID;
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string HBillNo_bak;
        /// <summary>
        /// 行关闭操作员
        /// </summary>
        public string HCloseMan;
        /// <summary>
        /// 行关闭类型
        /// </summary>
        public bool HCloseType;
        /// <summary>
        /// 源单内码
        /// </summary>
        public long HSourceInterID;
        /// <summary>
        /// 源单项目内码
        /// </summary>
        public long HSourceEntryID;
        /// <summary>
        /// 源单流水号
        /// </summary>
        public string HSourceBillNo;
        /// <summary>
        /// 源单类型
        /// </summary>
        public string HSourceBillType;
        /// <summary>
        /// 关联基本数量
        /// </summary>
        public double HRelationQty;
        /// <summary>
        /// 关联入库数量
        /// </summary>
        public double HRelationQty_In;
        /// <summary>
        /// 关联出库数量
        /// </summary>
        public double HRelationQty_Out;
        /// <summary>
        /// 关联不良数量
        /// </summary>
        public double HRelationQty_Bad;
        /// <summary>
        /// 关联委外数量
        /// </summary>
        public double HRelationQty_WWOrder;
        /// <summary>
        /// 关联金额
        /// </summary>
        public double HRelationMoney;
        /// <summary>
        /// 备注
        /// </summary>
        public string HRemark;
        /// <summary>
        /// 行关闭日期
        /// </summary>
        public DateTime HEntryCloseDate;
        /// <summary>
        /// 库存主组织内码
        /// </summary>
        public long HStockOrgID;
        /// <summary>
        /// 货主内码
        /// </summary>
        public long HOWNERID;
        /// <summary>
        /// 委托组织内码
        /// </summary>
        public long HOtherOrgID;
        /// <summary>
        /// 货主类型
        /// </summary>
        public string HOWNERTYPEID;
    }

}
