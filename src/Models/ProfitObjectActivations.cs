/*
 * A property-only record of settings for one ObjectId: a code, start and end dates, a machine
 * count, limit settings and number strings.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// ProfitObjectActivations table.
    /// </summary>
    public class ProfitObjectActivations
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
        public string	Code	{ get; set; }
        /// <summary>
        /// StartDate and EndDate are nullable and unchecked, so either can be null, or the end can
        /// fall before the start.
        /// </summary>
        public DateTime?	EndDate	{ get; set; }
        public string	ExpiredNumber	{ get; set; }
        /// <summary>
        /// LimitDateKind is an int while LimitDateVal and LimitCustomerDate are strings, so the
        /// meaning of each value for a given kind is left to the reader.
        /// </summary>
        public string	LimitCustomerDate	{ get; set; }
        public int	LimitDateKind	{ get; set; }
        public string	LimitDateVal	{ get; set; }
        public int	MachineCount	{ get; set; }
        public int	ObjectId	{ get; set; }
        public string	ProfitNumber	{ get; set; }
        public DateTime?	StartDate	{ get; set; }
    }
}
