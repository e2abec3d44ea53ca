using System;

namespace SQLHelper
{
    /// <summary>
    /// K3 数据库连接类：同 ClsCN，连接 SysParams.DATABASEK3
    /// </summary>
    public class ClsCNK3 : ClsCN
    {
        protected override string DataBase
        {
            get { return SysParams.DATABASEK3; }
        }
    }
}
