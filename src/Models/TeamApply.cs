/*
 * Holds one team application row as settable properties with no validation. Paired bounds are
 * stored as separate values: MinUserNum and MaxUserNum, and the Enter and Effect start and end
 * dates. Nothing here stops a minimum from exceeding its maximum or an end date from falling
 * before its start.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class TeamApply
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
        public int TeamStatus { get; set; }
        public int TopUserId { get; set; }
        public string Remark { get; set; }
        public int NotifyFlag { get; set; }
        public string AuditRemark { get; set; }
        /// <summary>
        /// Int result code kept alongside AuditTime and AuditRemark; none of the three are required
        /// to be set together.
        /// </summary>
        public int AuditResult { get; set; }
        public DateTime? AuditTime { get; set; }
        /// <summary>
        /// Free string with no length or format rule applied here.
        /// </summary>
        public string WatchWord { get; set; }
        public int MaxUserNum { get; set; }
        public int MinUserNum { get; set; }
        public DateTime? EnterEndDate { get; set; }
        public DateTime? EnterStartDate { get; set; }
        public DateTime? EffectEndDate { get; set; }
        public DateTime? EffectStartDate { get; set; }
        public string Areas { get; set; }
        public string ManagerName { get; set; }
        public string ManagerNo { get; set; }
        public int UserId { get; set; }
        public string TeamName { get; set; }
        public string TeamNo { get; set; }
    }
}
