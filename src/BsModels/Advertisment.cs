/*
 * Holds one Advertisment row for the BsModels context, which exposes these as its Advertisment
 * set: the bookkeeping columns shared by the BsModels tables (Id through SeoDescription), then the
 * advertisement's own ColId, Contents, PicPath, Title and Url text.
 */
using System;

namespace MySystem.BsModels
{
    /// <summary>
    /// Advertisment table.
    /// </summary>
    public class Advertisment
    {
        public int	Id	{ get; set; }
        public int	Sort	{ get; set; }
        public int	QueryCount	{ get; set; }
        public int	Status	{ get; set; }
        public int	Version	{ get; set; }
        /// <summary>
        /// CreateDate and UpdateDate are nullable, so a row stored without them reads back as null
        /// and not as a default date.
        /// </summary>
        public DateTime?	CreateDate	{ get; set; }
        public DateTime?	UpdateDate	{ get; set; }
        public string	CreateMan	{ get; set; }
        public string	UpdateMan	{ get; set; }
        public string	SeoTitle	{ get; set; }
        public string	SeoKeyword	{ get; set; }
        public string	SeoDescription	{ get; set; }
        public string	ColId	{ get; set; }
        public string	Contents	{ get; set; }
        public string	PicPath	{ get; set; }
        public string	Title	{ get; set; }
        public string	Url	{ get; set; }
    }
}
