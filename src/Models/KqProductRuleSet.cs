/*
 * Holds a set of product rule parameters as one flat class. Fee settings come first, then groups
 * of start and end dates, each next to the amounts or day counts that go with it. The groups are
 * plain properties with no nested types, so adding a rule means adding properties here.
 */
using System;

namespace MySystem.Models
{
    public class KqProductRuleSet
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        /// <summary>
        /// FeeRate and FeeFixed are separate decimals, and how they combine is decided by callers,
        /// not by this class.
        /// </summary>
        public decimal FeeRate { get; set; }
        public decimal FeeFixed { get; set; }
        public int FeeBindDays { get; set; }
        public decimal HelpSteadyFee { get; set; }
        public decimal HelpFee { get; set; }
        public int HelpMonths { get; set; }
        /// <summary>
        /// Every window here is a pair of nullable DateTime values defaulting to null, and no
        /// member checks that the start comes before the end.
        /// </summary>
        public DateTime? HelpEndDate { get; set; }
        public DateTime? HelpStartDate { get; set; }
        public decimal FlowCardDirectProfit { get; set; }
        /// <summary>
        /// FeeOfDays is typed DateTime? despite its Days suffix, unlike int day counts such as
        /// FeeBindDays and FlowCardFreeDays.
        /// </summary>
        public DateTime? FeeOfDays { get; set; }
        public decimal FlowCardFee { get; set; }
        public int FlowCardFreeDays { get; set; }
        public DateTime? FlowCardEndDate { get; set; }
        public DateTime? FlowCardStartDate { get; set; }
        public DateTime? SubsidyEndDate { get; set; }
        public DateTime? SubsidyStartDate { get; set; }
        public int BigExtendCycleDays { get; set; }
        public decimal BigTotalAmount { get; set; }
        public int PullNewExtendDays { get; set; }
        public DateTime? PullNewEndDate { get; set; }
        public DateTime? PullNewStartDate { get; set; }
        public int CyclePosDays { get; set; }
        /// <summary>
        /// CycleIsOther is a ulong, not a bool, like the Is-prefixed fields in Coupons.
        /// </summary>
        public ulong CycleIsOther { get; set; }
        public DateTime? CycleEndDate { get; set; }
        public DateTime? CycleStartDate { get; set; }
        /// <summary>
        /// OpenStaPrize and OpenStaPrize2 are two distinct amounts stored side by side, and the
        /// class gives no rule for choosing between them.
        /// </summary>
        public decimal OpenStaPrize2 { get; set; }
        public decimal OpenStaPrize { get; set; }
        public decimal OpenStaTrade { get; set; }
        public int OpenStaDays { get; set; }
        public DateTime? OpenEndDate { get; set; }
        public DateTime? OpenStartDate { get; set; }
        public int ActPosCount { get; set; }
        public decimal ActPrize { get; set; }
        public decimal ActFirstDeposit { get; set; }
        public decimal ActFirst { get; set; }
        public decimal ActDeposit { get; set; }
        public DateTime? ActEndDate { get; set; }
        public DateTime? ActStartDate { get; set; }
        public decimal MerStaTradeForMonth { get; set; }
        public int MerStaMonths { get; set; }
        public decimal MerStaProfit { get; set; }
        public DateTime? MerStaEndDate { get; set; }
        public DateTime? MerStaStartDate { get; set; }
        public decimal ActivePrice { get; set; }
        public int ActiveCount { get; set; }
        public decimal Deposit { get; set; }
        public int OrgId { get; set; }
    }
}
