/*
 * Holds one message record as a plain data object: public auto-properties with no logic, so any
 * caller may set any value and nothing is checked or derived on assignment.
 */
using System;
namespace MySystem.Models
{
    public class MsgPlacard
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
        public string Url { get; set; }
        public string Remark { get; set; }
        public string ExtendColumn { get; set; }
        /// <summary>
        /// PushTime and the two effect dates are nullable, so an unset time reads as null rather
        /// than DateTime.MinValue, and readers must test HasValue before use.
        /// </summary>
        public DateTime? PushTime { get; set; }
        public string PushParam { get; set; }
        public int PushFlag { get; set; }
        public int PushType { get; set; }
        public string BgPic { get; set; }
        public DateTime? EffectEndDate { get; set; }
        public DateTime? EffectStartDate { get; set; }
        public int ShowType { get; set; }
        /// <summary>
        /// IsTop is an unsigned long, not a bool, so code reading it compares against a number; it
        /// starts at 0.
        /// </summary>
        public ulong IsTop { get; set; }
        public string Content { get; set; }
        public string Summary { get; set; }
        public string Title { get; set; }
        public int MsgType { get; set; }
    }
}
