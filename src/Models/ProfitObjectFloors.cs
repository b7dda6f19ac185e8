/*
 * A property-only record of one numbered floor for an ObjectId, holding a percent, an added profit
 * value and a FloorDiff string.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// ProfitObjectFloors table.
    /// </summary>
    public class ProfitObjectFloors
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
        public decimal	AddProfitVal	{ get; set; }
        /// <summary>
        /// FloorDiff is text while the other floor values are numeric, so it must be parsed before
        /// use; FloorNumber reads 0 until set and is not checked for uniqueness.
        /// </summary>
        public string	FloorDiff	{ get; set; }
        public int	FloorNumber	{ get; set; }
        public int	ObjectId	{ get; set; }
        public decimal	Percents	{ get; set; }
    }
}
