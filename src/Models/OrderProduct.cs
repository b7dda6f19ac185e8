/*
 * A property-only record of one product line on an order: ids, name, code, photo, count, price,
 * serial numbers and totals.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// OrderProduct table.
    /// </summary>
    public class OrderProduct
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
        public string	NormDetail	{ get; set; }
        public int	OrderId	{ get; set; }
        public string	ProductCode	{ get; set; }
        public int	ProductCount	{ get; set; }
        public int	ProductId	{ get; set; }
        public string	ProductName	{ get; set; }
        public string	ProductPhoto	{ get; set; }
        /// <summary>
        /// ProductPrice is a string while TotalPrice is decimal, and nothing here computes
        /// TotalPrice from price times count, so the two values can disagree.
        /// </summary>
        public string	ProductPrice	{ get; set; }
        /// <summary>
        /// SnNos is a single string, not a list, so any separator between serial numbers is left to
        /// the code that reads it.
        /// </summary>
        public string	SnNos	{ get; set; }
        public int	StoreId	{ get; set; }
        public int	TotalIntegral	{ get; set; }
        public decimal	TotalPrice	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
