/*
 * A plain data holder: a shared block of identity, ordering, status, audit and SEO properties,
 * then its own naming, link, picture and content text, all auto-properties with no checks.
 */
using System;

namespace MySystem.BsModels
{
    public class Col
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

        public int ParentId { get; set; }

        public string Url { get; set; }

        public string Contents { get; set; }

        public string ColEnName { get; set; }

        /// <summary>
        /// Typed ulong, not bool, so nothing here limits it to 0 and 1.
        /// </summary>
        public ulong Recommend { get; set; }

        public string ColDetail { get; set; }

        public string ColPicPath { get; set; }

        public string ColName { get; set; }

        /// <summary>
        /// A string, separate from the int Id above; neither value is derived from the other.
        /// </summary>
        public string ColId { get; set; }
    }
}
