/*
 * Holds one message template as plain settable properties, with the same twelve leading
 * bookkeeping properties as the other message classes here.
 */
using System;
namespace MySystem.Models
{
    public class MsgTemplate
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
        public string SignName { get; set; }
        public string Extend { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// MsgType and TemplateType are plain ints defaulting to 0; nothing in this class limits
        /// them to particular values.
        /// </summary>
        public int MsgType { get; set; }
        public int TemplateType { get; set; }
        public string ColId { get; set; }
        public string Content { get; set; }
        public string Title { get; set; }
    }
}
