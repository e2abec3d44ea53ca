using System.Windows.Forms;

namespace System
{
    /// <summary>
    /// 全局参数
    /// </summary>
    public sealed class SysParams
    {
        #region 全局参数

        /// <summary>
        /// 构造方法
        /// </summary>
        public SysParams() { }
        /// <summary>
        /// 服务器名称
        /// </summary>
        public static string SERVER = "";
        /// <summary>
        /// 数据库名称
        /// </summary>
        public static string DATABASE = "";
        /// <summary>
        /// K3 数据库名称
        /// </summary>
        public static string DATABASEK3 = "";
        /// <summary>
        /// 用户名
        /// </summary>
        public static string USERID = "";
        /// <summary>
        /// 口令
        /// </summary>
        public static string PASSWORD = "";
        /// <summary>
        /// 初始化用户名、口令
        /// </summary>
        public static string INITUSERID = "initadmin";
        /// <summary>
        /// 初始化口令
        /// </summary>
        public static string INITPASSWORD = "<INIT_PASSWORD>";
        /// <summary>
        /// 数据库版本
        /// </summary>
        public static string DBServerVersion = "Ver3.00";
        /// <summary>
        /// 当前版本
        /// </summary>
        public static string CurrentVersion = "3.00";
        #endregion               
    }
}
