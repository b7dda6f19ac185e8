using System;

namespace MySystem.CashModels
{
    /// <summary>
    /// Copies the identity fields of UserIdentity, but names the user RealName and UserNo instead
    /// of BuddyName and BuddyNo. Mapping between the two types must rename these fields.
    /// </summary>
    public class UserTaxSign
    {
        /// <summary>
        /// Shared record columns, as in the other tables.
        /// </summary>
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

        /// <summary>
        /// 响应数据
        /// </summary>
        public string RespData { get; set; }

        /// <summary>
        /// 请求数据
        /// </summary>
        public string ReqData { get; set; }

        /// <summary>
        /// Channel fields tie this signing record to a channel. The raw request and response text
        /// above are kept as unparsed strings.
        /// </summary>
        public string ChannelName { get; set; }
        public string ChannelCode { get; set; }
        /// <summary>
        /// 签名照片
        /// </summary>
        public string SignImageUrl { get; set; }
        /// <summary>
        /// 活体照片
        /// </summary>
        public string LivingImage { get; set; }
        /// <summary>
        /// 人脸比对视频
        /// </summary>
        public string FaceVideo { get; set; }
        /// <summary>
        /// 活体分数
        /// </summary>
        public int LivingScore { get; set; }
        /// <summary>
        /// 身份证反面复印件
        /// </summary>
        public string CertReverseImage { get; set; }
        /// <summary>
        /// 身份证正面复印件
        /// </summary>
        public string CertFrontImage { get; set; }
        /// <summary>
        /// 银行卡号
        /// </summary>
        public string BankCardNo { get; set; }
        /// <summary>
        /// 用户手机号
        /// </summary>
        public string UserMobile { get; set; }
        /// <summary>
        /// 用户身份证
        /// </summary>
        public string IdCardNo { get; set; }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string RealName { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserNo { get; set; }
    }
}
