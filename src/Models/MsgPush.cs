/*
 * Carries one push message record as settable properties only; every string starts as null and
 * every number as 0 until something assigns it.
 */
using System;
namespace MySystem.Models
{
    public class MsgPush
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
        /// Mobiles and Devices are single strings rather than collections, so any list they hold is
        /// packed into one value in a format this class does not define.
        /// </summary>
        public string Mobiles { get; set; }
        public string MessageId { get; set; }
        public DateTime? AutoPushDate { get; set; }
        public int TemplateId { get; set; }
        public string Devices { get; set; }
        /// <summary>
        /// IsSilent is an unsigned long flag that starts at 0.
        /// </summary>
        public ulong IsSilent { get; set; }
        public string Details { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string ClientType { get; set; }
    }
}
