/*
 * Row type for the StoreMachineApply set of WebCMSEntities: plain get/set columns with no
 * behaviour or relationships.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// StoreMachineApply table.
    /// </summary>
    public class StoreMachineApply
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
        /// ApplyNum, SendNum and SendSn are strings, so these values are kept as text and are not
        /// parsed or validated here.
        /// </summary>
        public string	ApplyNum	{ get; set; }
        public int	BrandId	{ get; set; }
        public string	ErpCode	{ get; set; }
        public string	SendMode	{ get; set; }
        public string	SendNum	{ get; set; }
        public string	SendSn	{ get; set; }
        /// <summary>
        /// Decimal, so the amount keeps exact decimal digits; the entity sets no lower bound on it.
        /// </summary>
        public decimal	UseAmount	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
