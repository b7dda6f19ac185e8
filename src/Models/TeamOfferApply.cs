/*
 * Holds one team offer application row as settable properties with no validation. TeamStatus and
 * TeamApplyStatus are kept as separate int codes. TeamId, TeamLeader, TopUserId and UserId are
 * stored as independent ids.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class TeamOfferApply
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
        public int TeamApplyStatus { get; set; }
        public int TopUserId { get; set; }
        public int TeamLeader { get; set; }
        public int TeamId { get; set; }
        public int UserId { get; set; }
        public string Remark { get; set; }
        public int NotifyFlag { get; set; }
        public string AuditRemark { get; set; }
        /// <summary>
        /// Audit result, time and remark are set independently, and AuditTime stays null until
        /// assigned.
        /// </summary>
        public int AuditResult { get; set; }
        public DateTime? AuditTime { get; set; }
        public DateTime? EnterDate { get; set; }
        /// <summary>
        /// The effect start and end dates are both nullable, with no ordering check between them.
        /// </summary>
        public DateTime? EffectEndDate { get; set; }
        public DateTime? EffectStartDate { get; set; }
        public string Areas { get; set; }
        public string ManagerName { get; set; }
        public string ManagerNo { get; set; }
    }
}
