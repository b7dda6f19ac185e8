/*
 * Records one detail row keyed by user and stat period, with a recommended user, a mall order
 * (order number, product, brand, order and send times), and separate business and reward status
 * ints. It holds no logic, so no status changes when the dates or order fields change.
 */
using System;


namespace MySystem.Models
{
    public class PullNewDetail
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
        public DateTime? RegDate { get; set; }//RegDate
        public int RecUserType { get; set; }//RecUserType
        public string Remark { get; set; }//Remark
        /// <summary>
        /// RewardStatus, BizStatus and Status are independent ints, so setting one does not change
        /// the others.
        /// </summary>
        public int RewardStatus { get; set; }//RewardStatus
        public int BizStatus { get; set; }//BizStatus
        public int RecMallProductNum { get; set; }//RecMallProductNum
        public string RecMallProductName { get; set; }//RecMallProductName
        public int RecMallBrandId { get; set; }//RecMallBrandId
        public DateTime? RecMallSendTime { get; set; }//RecMallSendTime
        public DateTime? RecMallOrderTime { get; set; }//RecMallOrderTime
        public string RecMallOrder { get; set; }//RecMallOrder
        public int RecUserId { get; set; }//RecUserId
        public int StatType { get; set; }//StatType
        public int UserId { get; set; }//UserId
        /// <summary>
        /// StatMonth and StatDate are strings, while RegDate and the mall times are DateTime?, so
        /// filtering by period compares text, not dates.
        /// </summary>
        public string StatMonth { get; set; }//StatMonth
        public string StatDate { get; set; }//StatDate
        #endregion
    }
}
