/*
 * A property-only record carrying an apply number, an SnNo, brand, merchant and user ids, and a
 * set of audit fields.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// MachineUnBind table.
    /// </summary>
    public class MachineUnBind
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
        public string	ApplyNo	{ get; set; }
        /// <summary>
        /// AuditDate is nullable and AuditStatus is a separate int, so a row can have a status but
        /// no date; nothing here keeps AuditDate, AuditDesc and AuditStatus in step.
        /// </summary>
        public DateTime?	AuditDate	{ get; set; }
        public string	AuditDesc	{ get; set; }
        public int	AuditStatus	{ get; set; }
        public int	BrandId	{ get; set; }
        public int	MerchantId	{ get; set; }
        public string	SnNo	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
