/*
 * Data holder for one push message: title, details, link, target devices or mobiles, client type
 * and an optional scheduled time, alongside the shared record fields.
 */
using System;

namespace MySystem.BsModels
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
        /// Like Devices below, a single string with no separator or format defined here, so whoever
        /// writes it and whoever reads it must agree on one.
        /// </summary>
        public string Mobiles { get; set; }

        public string MessageId { get; set; }

        /// <summary>
        /// Null when no time is set, which a plain DateTime could not express without a sentinel
        /// value.
        /// </summary>
        public DateTime? AutoPushDate { get; set; }

        public int TemplateId { get; set; }

        public string Devices { get; set; }

        public ulong IsSilent { get; set; }

        public string Details { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string ClientType { get; set; }
    }
}
