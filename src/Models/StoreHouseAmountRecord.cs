/*
 * Row type for the StoreHouseAmountRecord set of WebCMSEntities: plain get/set columns with no
 * logic.
 */
using System;

namespace MySystem.Models
{
    /// <summary>
    /// StoreHouseAmountRecord table.
    /// </summary>
    public class StoreHouseAmountRecord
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
        /// OperateType and AmountType are plain ints with no enum behind them here, so the entity
        /// does not check their values.
        /// </summary>
        public int	OperateType	{ get; set; }
        /// <summary>
        /// BeforeAmount, UseAmount and AfterAmount are stored independently; the class derives none
        /// of them from the others.
        /// </summary>
        public decimal	AfterAmount	{ get; set; }
        public int	AmountType	{ get; set; }
        public int	ApplyId	{ get; set; }
        public decimal	BeforeAmount	{ get; set; }
        public decimal	UseAmount	{ get; set; }
        public int	UserId	{ get; set; }
    }
}
