/*
 * Data holder for site-wide settings: site name, URL, index keywords and description, contact
 * details, logo, stats code, and upload rules for size, allowed extensions, auto zoom, watermark
 * and remote storage.
 */
using System;

namespace MySystem.BsModels
{
    public class SystemSet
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

        public string StartAdPhoto { get; set; }

        public int UploadAutoZoomQuality { get; set; }

        /// <summary>
        /// This and the other upload switches are ulong, not bool, so nothing here restricts them
        /// to 0 or 1.
        /// </summary>
        public ulong UploadOss { get; set; }

        public string Logo { get; set; }

        public string WebStatCode { get; set; }

        public string Phone { get; set; }

        public string Address { get; set; }

        public string RightInfo { get; set; }

        public string UploadWaterPath { get; set; }

        public string UploadWaterPosition { get; set; }

        public ulong UploadAutoWater { get; set; }

        /// <summary>
        /// Zoom width, height and quality are independent ints with no range enforced, so 0 or
        /// negative values can be stored.
        /// </summary>
        public int UploadAutoZoomHeight { get; set; }

        public int UploadAutoZoomWidth { get; set; }

        public ulong UploadAutoZoom { get; set; }

        public int UploadMaxSize { get; set; }

        /// <summary>
        /// One string for all allowed extensions; the list format is decided by the code that reads
        /// it.
        /// </summary>
        public string UploadExt { get; set; }

        public string IndexDescription { get; set; }

        public string IndexKeyword { get; set; }

        public string WebName { get; set; }

        public string WebUrl { get; set; }
    }
}
