/*
 * Holds one SysAdmin row for the BsModels context: the shared bookkeeping columns, then an admin
 * account's AdminName, Password, RealName, Role and the time of its last login.
 */
using System;

namespace MySystem.BsModels
{
    /// <summary>
    /// SysAdmin table.
    /// </summary>
    public class SysAdmin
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
        public string	AdminName	{ get; set; }
        /// <summary>
        /// LastLoginDate is nullable, so an account that has never logged in reads as null.
        /// </summary>
        public DateTime?	LastLoginDate	{ get; set; }
        public string	Password	{ get; set; }
        public string	RealName	{ get; set; }
        /// <summary>
        /// Role is a string, not a foreign key, so nothing here ties it to a SysAdminRole row.
        /// </summary>
        public string	Role	{ get; set; }
    }
}
