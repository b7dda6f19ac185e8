/*
 * Data holder for one entry keyed by mobile number and IP, with a reason, a template number and
 * free-text remarks beside the shared record fields, and no validation.
 */
using System;

namespace MySystem.BsModels
{
    public class MsgBlackList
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

        public string Extend { get; set; }

        public string Remark { get; set; }

        public string Reason { get; set; }

        public string Ip { get; set; }

        /// <summary>
        /// Kept as a string, so leading zeros and a plus sign survive, where "0123" stored as a
        /// number would become 123.
        /// </summary>
        public string Mobile { get; set; }

        public int TemplateId { get; set; }

        public string ColId { get; set; }
    }
}
