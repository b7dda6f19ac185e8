/*
 * A property-only record of three decimal star values keyed by user and merchant ids.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// MerchantComment table.
    /// </summary>
    public class MerchantComment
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
        /// <summary>
        /// The three StarNum values are decimal, so fractional values are allowed; no range is
        /// enforced, and each reads 0 until set.
        /// </summary>
        public decimal	StarNum1	{ get; set; }
        public decimal	StarNum2	{ get; set; }
        public decimal	StarNum3	{ get; set; }
        /// <summary>
        /// Nothing here prevents two records for the same user and merchant pair.
        /// </summary>
        public int	UserId	{ get; set; }
        public int	MerchantId	{ get; set; }
    }
}
