/*
 * A property-only record of a user's comment on a product, with contents, a photo list, a star
 * value and agree and back counts.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// ProductComment table.
    /// </summary>
    public class ProductComment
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
        /// AgreeCount, BackCount, HasPhoto and StarNum are strings, not numbers or a bool, so each
        /// must be parsed before use, and a null or malformed value passes unchecked.
        /// </summary>
        public string	AgreeCount	{ get; set; }
        public string	BackCount	{ get; set; }
        public string	Contents	{ get; set; }
        public string	HasPhoto	{ get; set; }
        public string	PhotoList	{ get; set; }
        public string	StarNum	{ get; set; }
        public int	UserId	{ get; set; }
        public int	ProductId	{ get; set; }
    }
}
