/*
 * Row type for the ProfitObjects set of WebCMSEntities. Every column is a plain get/set property,
 * and the class holds no logic or relationships.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// ProfitObjects table.
    /// </summary>
    public class ProfitObjects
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
        /// MaxFloor, MaxLevel, MaxLevelContinue and MinProfitVal are strings, so the entity itself
        /// does no numeric parsing or range check on them.
        /// </summary>
        public string	MaxFloor	{ get; set; }
        public string	MaxLevel	{ get; set; }
        public string	MaxLevelContinue	{ get; set; }
        public string	MinProfitVal	{ get; set; }
        public string	Name	{ get; set; }
    }
}
