/*
 * A property-only record of six settings, every one typed as a string, alongside the shared
 * bookkeeping fields.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// MerchantParamSet table.
    /// </summary>
    public class MerchantParamSet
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
        /// Even the fields whose names suggest numbers or a flag are strings, so each must be
        /// parsed before use, and a malformed or null value is not rejected here.
        /// </summary>
        public string	DiviPercent	{ get; set; }
        public string	DiviPersons	{ get; set; }
        public string	GetPercent	{ get; set; }
        public string	IsAll	{ get; set; }
        public string	MinPayMoney	{ get; set; }
        public string	ProfitDays	{ get; set; }
    }
}
