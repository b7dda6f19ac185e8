/*
 * A plain data holder for one profit entry: it has no methods and no checks, so every value is
 * whatever the caller sets, and unset members keep their type defaults (0 for the numbers and
 * flags, null for the strings and nullable dates).
 */
using System;


namespace MySystem.Models
{
    public class ProfitRecord
    {
        #region  Basic Attribute

        public int Id { get; set; }//Id
        public int Sort { get; set; }//Sort
        public int QueryCount { get; set; }//QueryCount
        public int Status { get; set; }//Status
        public int Version { get; set; }//Version
        public DateTime? CreateDate { get; set; }//CreateDate
        public DateTime? UpdateDate { get; set; }//UpdateDate
        public string CreateMan { get; set; }//CreateMan
        public string UpdateMan { get; set; }//UpdateMan
        public string SeoTitle { get; set; }//SeoTitle
        public string SeoKeyword { get; set; }//SeoKeyword
        public string SeoDescription { get; set; }//SeoDescription
        public int TradeId { get; set; }//TradeId
        public string ParentNav { get; set; }//ParentNav
        public string Remark { get; set; }//Remark
        public int BrandId { get; set; }//BrandId
        /// <summary>
        /// DirectFlag and MerHelpFlag are unsigned 64-bit values, so they can't hold negatives and
        /// won't convert implicitly to or from the int fields around them.
        /// </summary>
        public ulong DirectFlag { get; set; }//DirectFlag
        public int CapFlag { get; set; }//CapFlag
        public int QrPayFlag { get; set; }//QrPayFlag
        /// <summary>
        /// Being decimal, an amount such as 0.10 stays exact, so summing many entries does not
        /// drift the way a double would.
        /// </summary>
        public decimal ProfitAmount { get; set; }//ProfitAmount
        public DateTime? ClearDate { get; set; }//ClearDate
        public DateTime? TradeDate { get; set; }//TradeDate
        public string SnNo { get; set; }//SnNo
        public int MerBuddyType { get; set; }//MerBuddyType
        public int HelpMonthCount { get; set; }//HelpMonthCount
        public ulong MerHelpFlag { get; set; }//MerHelpFlag
        public string MerNo { get; set; }//MerNo
        public int MerchantId { get; set; }//MerchantId
        public int UserId { get; set; }//UserId
        #endregion
    }
}
