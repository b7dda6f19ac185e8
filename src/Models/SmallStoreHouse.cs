/*
 * Row type for the SmallStoreHouse set of WebCMSEntities: plain get/set columns with no logic and
 * no navigation properties.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// SmallStoreHouse table.
    /// </summary>
    public class SmallStoreHouse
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
        /// BrandId, FromStoreId and UserId have no navigation properties, so EF Core configures no
        /// relationships from them.
        /// </summary>
        public int	BrandId	{ get; set; }
        public int	FromStoreId	{ get; set; }
        /// <summary>
        /// LaveNum and TotalNum are independent ints; nothing in the class keeps LaveNum between 0
        /// and TotalNum.
        /// </summary>
        public int	LaveNum	{ get; set; }
        public string	Mobile	{ get; set; }
        public string	Remark	{ get; set; }
        public string	StoreName	{ get; set; }
        public string	StoreNo	{ get; set; }
        public int	TotalNum	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
