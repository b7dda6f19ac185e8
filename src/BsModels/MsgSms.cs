/*
 * Data holder for one SMS record: target mobile and IP, text and signature, a verify code with its
 * status and error count, the response code and content, and the send time, send type and SMS
 * type.
 */
using System;

namespace MySystem.BsModels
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

        public int Code { get; set; }

        public int VerifyStatus { get; set; }

        public int ErrorNum { get; set; }

        /// <summary>
        /// A string, unlike the int Code above, so a code such as "0123" keeps its leading zero.
        /// </summary>
        public string VerifyCode { get; set; }

        public string RespCode { get; set; }

        public string RespContent { get; set; }

        /// <summary>
        /// Nullable, so an unsent record can leave it null instead of holding DateTime.MinValue.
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
