/*
 * Holds team configuration limits as settable properties. Each minimum and maximum pair, for
 * users, cycles and start days, is stored separately, and nothing here checks that a minimum stays
 * at or below its maximum.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class TeamConfig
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
        public int EnterEndMin { get; set; }
        public int BlacklistCycle { get; set; }
        /// <summary>
        /// Held as ulong, starting at 0 on a new instance.
        /// </summary>
        public ulong OverlineStatus { get; set; }
        public int MaxStartDayLimit { get; set; }
        public int MinStartDayLimit { get; set; }
        public int MaxCycleNum { get; set; }
        public int MinCycleNum { get; set; }
        public int MaxUserNum { get; set; }
        public int MinUserNum { get; set; }
        /// <summary>
        /// Plain string with no format enforced; it is null until set.
        /// </summary>
        public string LimitBuddyNo { get; set; }
    }
}
