/*
 * Holds one page's display and update settings as plain properties: title, colors, status bar
 * style, two buttons per side with action strings, and a module path and version.
 */
using System;
namespace MySystem.Models
{
    public class PageUpdateInfo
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
        /// MustUpdate, IsSkid, IsScrollBar and ShowTitle are unsigned longs rather than bools, so
        /// readers compare them to numbers; each starts at 0.
        /// </summary>
        public ulong MustUpdate { get; set; }
        public string GotoPages { get; set; }
        /// <summary>
        /// The button and action strings are independent properties; setting one does not set any
        /// other.
        /// </summary>
        public string RightAction2 { get; set; }
        public string RightAction1 { get; set; }
        public string LeftAction2 { get; set; }
        public string LeftAction1 { get; set; }
        public string RightBtn2 { get; set; }
        public string RightBtn1 { get; set; }
        public string LeftBtn2 { get; set; }
        public string LeftBtn1 { get; set; }
        public ulong IsSkid { get; set; }
        public ulong IsScrollBar { get; set; }
        public string Title { get; set; }
        public ulong ShowTitle { get; set; }
        public string StatusBarStyle { get; set; }
        public string TextColor { get; set; }
        public string BgColor { get; set; }
        public string ModulePath { get; set; }
        /// <summary>
        /// ModuleVersion is an int separate from the shared Version property above.
        /// </summary>
        public int ModuleVersion { get; set; }
    }
}
