/*
 * Data holder for withdrawal rules: per-day and per-month count and amount limits overall and per
 * user, per-withdrawal max and min amounts, audit switches, an alarm mobile and error threshold,
 * and a task time string.
 */
using System;

namespace MySystem.CashModels
{
    public class WithdrawConfig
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

        public string Remark { get; set; }

        public int RuleCheckSwitch { get; set; }

        /// <summary>
        /// A string, not a time type, so its format is checked only by whatever parses it.
        /// </summary>
        public string TaskExecutionTime { get; set; }

        public int CurCashErrors { get; set; }

        public int AlarmCashErrors { get; set; }

        public string AlarmMobile { get; set; }

        /// <summary>
        /// Count limits are ints defaulting to 0; this class cannot tell an unset limit from a
        /// limit of 0.
        /// </summary>
        public int OutMonthTimesLimit { get; set; }

        public int OutDayTimesLimit { get; set; }

        /// <summary>
        /// Amounts are decimal, so base-ten values stay exact: 0.1m + 0.2m is exactly 0.3m, which
        /// double would not give.
        /// </summary>
        public decimal OutMonthAmountLimit { get; set; }

        public decimal OutDayAmountLimit { get; set; }

        public int UserOutMonthTimesLimit { get; set; }

        public int UserOutDayTimesLimit { get; set; }

        public decimal UserOutMonthAmountLimit { get; set; }

        public decimal UserOutDayAmountLimit { get; set; }

        public decimal UserOutAmountLimit { get; set; }

        public decimal UserOutAmountMinLimit { get; set; }

        public string AuditOutSwitchValue { get; set; }

        public int AuditOutSwitchType { get; set; }

        public string AutoAuditOutSwitch { get; set; }
    }
}
