/*
 * Data holder for one notice: title, summary, content and optional background picture, plus
 * display options, an effective date window and push settings, all as unchecked auto-properties.
 */
using System;

namespace MySystem.BsModels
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

        public DateTime? PushTime { get; set; }

        public string PushParam { get; set; }

        public int PushFlag { get; set; }

        public int PushType { get; set; }

        public string BgPic { get; set; }

        /// <summary>
        /// Both window ends are nullable and independent; nothing here keeps EffectStartDate before
        /// EffectEndDate, so callers must check the order themselves.
        /// </summary>
        public DateTime? EffectEndDate { get; set; }

        public DateTime? EffectStartDate { get; set; }

        public int ShowType { get; set; }

        /// <summary>
        /// A ulong rather than bool, so any value from 0 up can be stored.
        /// </summary>
        public ulong IsTop { get; set; }

        public string Content { get; set; }

        public string Summary { get; set; }

        public string Title { get; set; }

        public int MsgType { get; set; }
    }
}
