/*
 * A data holder with only auto-properties and no validation or behavior, so any value a caller
 * assigns is kept exactly as given.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// ActivityEnrolRecord table.
    /// </summary>
    public class ActivityEnrolRecord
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
        public int	ActId	{ get; set; }
        /// <summary>
        /// Both effect times are nullable DateTime, so either may be null, and nothing here checks
        /// that the start comes before the end.
        /// </summary>
        public DateTime?	EffectEndTime	{ get; set; }
        public DateTime?	EffectStartTime	{ get; set; }
        public string	EnrolMonth	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
