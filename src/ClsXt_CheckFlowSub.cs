/*
 * Holds one detail line of an approval flow, copied to and from Xt_CheckFlowSub rows by
 * ClsXt_CheckFlowMain.
 */
namespace DBUtility
{
    /// <summary>
    /// 审批细单接口
    /// </summary>
    public class  ClsXt_CheckFlowSub
    {

        public long HInterID;
        public long HEntryID;
        public int HSno;
        public int HFlowNo;
        public long HCheckItemID;
        public bool HJumpFlag;
        public bool HMakerSelf;
        public string HCheckMan;
    }
}
