/*
 * A property-only record of a message for one user, with title, summary, content, url and picture,
 * plus type, push and read markers and a template id.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// MsgPersonal table.
    /// </summary>
    public class MsgPersonal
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
        public string	BgPic	{ get; set; }
        public string	Content	{ get; set; }
        public string	ExtendColumn	{ get; set; }
        /// <summary>
        /// MsgType, PushFlag and ReadFlag are ints rather than enums or bools, so any integer is
        /// accepted, and unset ones read 0.
        /// </summary>
        public int	MsgType	{ get; set; }
        public int	PushFlag	{ get; set; }
        /// <summary>
        /// PushParam and ExtendColumn are free strings, and any structure in them is not parsed
        /// here.
        /// </summary>
        public string	PushParam	{ get; set; }
        public int	ReadFlag	{ get; set; }
        public string	Remark	{ get; set; }
        public string	Summary	{ get; set; }
        public int	TemplateId	{ get; set; }
        public string	Title	{ get; set; }
        public string	Url	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
