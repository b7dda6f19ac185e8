/*
 * Holds site-wide settings as plain settable properties, covering branding text, contact details
 * and upload handling. The class only stores these values and applies none of them itself.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class SystemSet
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
        /// UploadOss, UploadAutoWater and UploadAutoZoom are ulong values that start at 0 on a new
        /// instance.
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
        /// Height and width are separate ints with no minimum checked, so 0 is a valid stored
        /// value; UploadAutoZoomQuality has no range enforced either.
        /// </summary>
        public int UploadAutoZoomHeight { get; set; }
        public int UploadAutoZoomWidth { get; set; }
        public ulong UploadAutoZoom { get; set; }
        public int UploadMaxSize { get; set; }
        public string UploadExt { get; set; }
        public string IndexDescription { get; set; }
        public string IndexKeyword { get; set; }
        public string WebName { get; set; }
        public string WebUrl { get; set; }
    }
}
