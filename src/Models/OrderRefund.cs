/*
 * Holds one refund request as plain properties; OrderId is an int while ProductId is a string, so
 * matching a product against an int id needs conversion.
 */
using System;
namespace MySystem.Models
{
    public class OrderRefund
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public string ErpCode { get; set; }
        public int ErpCompany { get; set; }
        /// <summary>
        /// Photos is a single string, so several images must be packed into it in a format chosen
        /// by its writer.
        /// </summary>
        public string Photos { get; set; }
        public int GoodStatus { get; set; }
        public int MerchantId { get; set; }
        public string Mobile { get; set; }
        public string Contents { get; set; }
        /// <summary>
        /// Amount is a decimal that defaults to 0 and is not compared with any order total here.
        /// </summary>
        public decimal Amount { get; set; }
        public int Reason { get; set; }
        public string ProductId { get; set; }
        public int OrderId { get; set; }
        public int UserId { get; set; }
    }
}
