/*
 * Holds one team statistics row as settable properties with no logic. ActMerNum and TeamActMerNum
 * are independent counts, so neither one is derived from the other here.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class TeamDayTop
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
        public int TeamActMerNum { get; set; }
        public int ActMerNum { get; set; }
        /// <summary>
        /// Nullable like TeamStartDate, with no order between the two dates enforced.
        /// </summary>
        public DateTime? TeamEndDate { get; set; }
        public DateTime? TeamStartDate { get; set; }
        public int TeamUserId { get; set; }
        public int TeamId { get; set; }
        public int BrandId { get; set; }
        public int TopUserId { get; set; }
        public int UserId { get; set; }
        public string StatMonth { get; set; }
        /// <summary>
        /// StatDate and StatMonth are free strings. No format is checked, and nothing keeps the day
        /// inside the month.
        /// </summary>
        public string StatDate { get; set; }
    }
}
