/*
 * Row type for the SchoolMorningMeet set of WebCMSEntities: plain get/set columns with no
 * behaviour or relationships.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// SchoolMorningMeet table.
    /// </summary>
    public class SchoolMorningMeet
    {
        /// <summary>
        /// Id is the primary key by EF Core convention. As an int key, its value is generated by
        /// the database on insert and read back during SaveChanges.
        /// </summary>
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
        public string	Contents	{ get; set; }
        public string	Lecturer	{ get; set; }
        public string	Photo	{ get; set; }
        public string	StudyPerson	{ get; set; }
        public string	Title	{ get; set; }
        public string	Url	{ get; set; }
    }
}
