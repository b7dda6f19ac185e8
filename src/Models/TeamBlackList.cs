/*
 * Holds one team blacklist row as settable properties with no logic. EffectStartDate and
 * EffectEndDate are both nullable and unordered, so an open-ended or inverted period is stored as
 * is.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class TeamBlackList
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
        /// Int status code that defaults to 0; no allowed values are enforced here.
        /// </summary>
        public int BlackStatus { get; set; }
        public int TopUserId { get; set; }
        public string Remark { get; set; }
        public DateTime? EffectEndDate { get; set; }
        public DateTime? EffectStartDate { get; set; }
        public string ManagerName { get; set; }
        public string ManagerNo { get; set; }
        public int UserId { get; set; }
    }
}
