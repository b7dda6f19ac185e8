/*
 * Holds a summary row for a user, brand and stat period: two delay day counts (business and rule),
 * a recommended-user delivery count and an auth count. The counts are ints that default to 0,
 * nothing here checks them, and the two delay values are stored separately rather than reconciled.
 */
using System;


namespace MySystem.Models
{
    public class PullnewSummary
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
        public string Remark { get; set; }//Remark
        public int BizSnDelayDay { get; set; }//BizSnDelayDay
        public int RuleSnDelayDay { get; set; }//RuleSnDelayDay
        public int RecUserDeliveryStdNum { get; set; }//RecUserDeliveryStdNum
        public int RecUserAuthNum { get; set; }//RecUserAuthNum
        public int BrandId { get; set; }//BrandId
        public int UserId { get; set; }//UserId
        /// <summary>
        /// StatMonth and StatDate are plain strings, so their format is set only by whoever writes
        /// them.
        /// </summary>
        public string StatMonth { get; set; }//StatMonth
        public string StatDate { get; set; }//StatDate
        #endregion
    }
}
