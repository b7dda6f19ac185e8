/*
 * Describes one text message record as a bag of public properties, with sending state,
 * verification state and provider response side by side and nothing here keeping them consistent.
 */
using System;
namespace MySystem.Models
{
    public class MsgSms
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
        public int SendStatus { get; set; }
        public string Kind { get; set; }
        /// <summary>
        /// Code is an int while VerifyCode and RespCode are strings, so a value read from one
        /// cannot be copied to another without conversion.
        /// </summary>
        public int Code { get; set; }
        public int VerifyStatus { get; set; }
        public int ErrorNum { get; set; }
        public string VerifyCode { get; set; }
        public string RespCode { get; set; }
        public string RespContent { get; set; }
        /// <summary>
        /// SendTime is nullable and stays null until assigned.
        /// </summary>
        public DateTime? SendTime { get; set; }
        public string SignName { get; set; }
        public string Content { get; set; }
        public int SmsType { get; set; }
        public int SendType { get; set; }
        public string Ip { get; set; }
        public string Mobile { get; set; }
        public int TemplateId { get; set; }
        public string ColId { get; set; }
    }
}
