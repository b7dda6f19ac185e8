/*
 * Row type for the UserCardRecord set of WebCMSEntities: plain get/set columns with no behaviour.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// UserCardRecord table.
    /// </summary>
    public class UserCardRecord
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
        /// ConsumerId and CardId are plain ints with no navigation properties, so EF Core sets up
        /// no relationships from them.
        /// </summary>
        public int	ConsumerId	{ get; set; }
        public int	CardId	{ get; set; }
    }
}
