/*
 * Holds one UploadParams row for the BsModels context: the shared bookkeeping columns, then the
 * table and column an upload setting belongs to, each with an English and a display name, plus the
 * ParamString for that column.
 */
using System;

namespace MySystem.BsModels
{
    /// <summary>
    /// UploadParams table.
    /// </summary>
    public class UploadParams
    {
        public int	Id	{ get; set; }
        public int	Sort	{ get; set; }
        public int	QueryCount	{ get; set; }
        public int	Status	{ get; set; }
        public int	Version	{ get; set; }
        public DateTime?	CreateDate	{ get; set; }
        public DateTime?	UpdateDate	{ get; set; }
        public string	CreateMan	{ get; set; }
        public string	UpdateMan	{ get; set; }
        public string	SeoTitle	{ get; set; }
        public string	SeoKeyword	{ get; set; }
        public string	SeoDescription	{ get; set; }
        public string	ColumnEnName	{ get; set; }
        public string	ColumnName	{ get; set; }
        /// <summary>
        /// ParamString is free text, so its format depends entirely on the code that reads it.
        /// </summary>
        public string	ParamString	{ get; set; }
        public string	TableEnName	{ get; set; }
        public string	TableName	{ get; set; }
    }
}
