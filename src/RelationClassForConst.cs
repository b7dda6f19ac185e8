using System.Collections.Generic;

namespace MySystem
{
    /// <summary>
    /// Labels for the code columns of the account ledgers; a code without a label shows as itself.
    /// </summary>
    public static class RelationClassForConst
    {
        /// <summary>
        /// UserAccountRecord.ChangeType, as the profit sync writes it.
        /// </summary>
        private static readonly Dictionary<int, string> ChangeTypes = new Dictionary<int, string>
        {
            { 1, "单笔分拥" }, { 2, "提现" }, { 3, "购买课程支出" }, { 4, "添加测量店内" }, { 5, "会员费用支出" },
            { 6, "提现失败返还" }, { 7, "账户冻结" }, { 8, "账户解冻" }, { 9, "品牌移交" }, { 10, "品牌购买交易" },
            { 101, "服务商交易返现" }, { 102, "服务商补贴" }, { 111, "直拓商户补贴" },
        };

        public static string GetChangeTypeInfo(int code)
        {
            return ChangeTypes.TryGetValue(code, out string label) ? label : code.ToString();
        }

        public static string GetTradeTypeInfo(int code)
        {
            return code.ToString();
        }

        public static string GetBizTypeInfo(int code)
        {
            return code.ToString();
        }
    }
}
