/*
 * Static helpers shared by the data classes: tolerant conversions of database values, the server
 * clock, a per-bill-type key counter and a write to System_Log. Each database helper opens its own
 * ClsCN, so none of them joins a transaction that another ClsCN instance has open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pub_Class
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class ClsPub
    {
        /// <summary>
        /// 执行返回信息
        /// </summary>
        public static string sExeReturnInfo = "";
        /// <summary>
        /// 当前用户，登录时设置
        /// </summary>
        public static string CurUserName = "";

        /// <summary>
        /// 窗体返回标志
        /// </summary>
        public enum Enum_OKTag
        {
            ToolTag_Cancel,
            ToolTag_OK
        }

        /// <summary>
        /// 单据状态
        /// </summary>
        public enum Enum_BillStatus
        {
            /// <summary>
            /// With BillStatus_New, the tests show duplicate checks such as IsExistBillNo counting
            /// every row. With BillStatus_Modify they leave out the row whose id is passed.
            /// </summary>
            BillStatus_New,
            BillStatus_Modify
        }

        /// <summary>
        /// Null and DBNull become "" through isStrNull, and anything that does not parse as a
        /// 64-bit integer, such as "12.5" or "abc", gives 0. So 0 also stands for "no value".
        /// </summary>
        public static long isLong(object value)
        {
            long lValue;
            return long.TryParse(isStrNull(value).Trim(), out lValue) ? lValue : 0;
        }

        public static int isInt(object value)
        {
            int iValue;
            // Out-of-range text also gives 0: "3000000000" does not fit an int and returns 0.
            return int.TryParse(isStrNull(value).Trim(), out iValue) ? iValue : 0;
        }

        /// <summary>
        /// 1 或 True 为真
        /// </summary>
        public static bool isBool(object value)
        {
            // The value is trimmed before comparing, so " true " counts as true, while "yes", "0"
            // and "" are false.
            string sValue = isStrNull(value).Trim();
            return sValue == "1" || sValue.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        public static string isStrNull(object value)
        {
            // Convert.ToString gives "" for null, and DBNull also converts to "".
            return Convert.ToString(value);
        }

        /// <summary>
        /// 布尔值转为位字段的 "1"/"0"
        /// </summary>
        public static string BoolToString(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// 服务器当前日期时间
        /// </summary>
        public static string GetServerDate()
        {
            // Returns the database server's time, not the local clock, in the fixed 24-hour form
            // yyyy-MM-dd HH:mm:ss.
            DataSet ds = new SQLHelper.ClsCN().RunProcReturn("select getdate() as HDate", "HDate", new SqlParameter[0]);
            return Convert.ToDateTime(ds.Tables[0].Rows[0][0]).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 取单据类型的下一个内码（计数表 Xt_BillID）
        /// </summary>
        public static long CreateBillID(string sBillType, ref string sReturn)
        {
            try
            {
                // One batch runs three statements: it creates the type's counter row at 0 if
                // missing, adds 1, then reads the row back. Only the select yields a result set,
                // so Tables[0] holds HMaxID. The first call for a new type returns 1 and the next
                // returns 2.
                DataSet ds = new SQLHelper.ClsCN().RunProcReturn("Insert into Xt_BillID(HBillType,HMaxID) select @HBillType,0 where not exists(select 1 from Xt_BillID where HBillType=@HBillType);" +
                    " Update Xt_BillID set HMaxID=HMaxID+1 where HBillType=@HBillType; Select HMaxID from Xt_BillID where HBillType=@HBillType", "Xt_BillID", new SqlParameter("@HBillType", sBillType));
                sReturn = "";
                return isLong(ds.Tables[0].Rows[0]["HMaxID"]);
            }
            catch (Exception e)
            {
                // On any error the message goes to sReturn and 0 is returned, so callers must
                // treat a key of 0 as failure.
                sReturn = e.Message;
                return 0;
            }
        }

        /// <summary>
        /// 写一条 System_Log 日志
        /// </summary>
        public static void Add_Log(string sFirst, string sMemo, string sUser)
        {
            // Runs with a null table name, so a failed insert throws to the caller. The
            // workstation column takes the machine name from SystemInformation.
            new SQLHelper.ClsCN().RunProcReturn("Insert into System_Log(GeginDate,userid,WorkstationName,WorkList) values (getdate(),@userid,@WorkstationName,@WorkList)", null,
                new SqlParameter("@userid", sUser), new SqlParameter("@WorkstationName", SystemInformation.ComputerName), new SqlParameter("@WorkList", sMemo));
        }
    }
}
