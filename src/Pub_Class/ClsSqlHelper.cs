namespace Pub_Class
{
    /// <summary>
    /// 数据库连接类：SQLHelper.ClsCN 的另一个名称
    /// </summary>
    public class ClsSqlHelper : SQLHelper.ClsCN
    {
    }
}
