using System;

namespace MySystem.CashModels
{
    /// <summary>
    /// 用户身份证
    /// </summary>
    public class UserIdentity
    {
        /// <summary>
        /// One identity check per row. The image and video fields are strings with no format rule
        /// here.
        /// </summary>
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Shared record columns, the same set as the other tables.
        /// </summary>
        public int Version { get; set; }

        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        /// <summary>
        /// LivingScore is a non-nullable int, so a row saved without a score reads back as 0. A 0
        /// cannot be told apart from a real score of zero.
        /// </summary>
        public string Remark { get; set; }




        /// <summary>
        /// 验证状态
        /// </summary>
        public int CheckStatus { get; set; }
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
        public string BuddyName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string BuddyNo { get; set; }
    }
}
