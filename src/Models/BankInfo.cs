/*
 * A property-only record in which all five bank fields are strings, so codes and numbers keep any
 * leading zeros but get no format check.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// BankInfo table.
    /// </summary>
    public class BankInfo
    {
        public int	Id	{ get; set; }
        public int	Sort	{ get; set; }
        public int	QueryCount	{ get; set; }
        public int	Status	{ get; set; }
        public int	Version	{ get; set; }
        /// <summary>
        /// CreateDate and UpdateDate are nullable, so a row without either stamp reads null rather
        /// than a default date.
        /// </summary>
        public DateTime?	CreateDate	{ get; set; }
        public DateTime?	UpdateDate	{ get; set; }
        public string	CreateMan	{ get; set; }
        public string	UpdateMan	{ get; set; }
        public string	SeoTitle	{ get; set; }
        public string	SeoKeyword	{ get; set; }
        public string	SeoDescription	{ get; set; }
        public string	BankCode	{ get; set; }
        public string	BankName	{ get; set; }
        public string	BankNameAbbr	{ get; set; }
        public string	UnitedBankName	{ get; set; }
        public string	UnitedBankNo	{ get; set; }
    }
}
