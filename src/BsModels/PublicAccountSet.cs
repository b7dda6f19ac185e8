/*
 * Holds one set of external account settings as plain properties grouped by name prefix, with app
 * ids, keys and secrets for each service plus a server IP; unlike the other models it lacks the
 * shared audit and SEO block, and Id, Sort and Status are its only int properties.
 */
namespace MySystem.BsModels
{
    public class PublicAccountSet
    {
        public int Id { get; set; }

        public int Sort { get; set; }

        public string AliyunAndroidActivity { get; set; }

        public string AliyunAndroidNotifyTitle { get; set; }

        public string AliyunRegionId { get; set; }

        public string SmsApiDefaultTemplate { get; set; }

        public string SmsApiUserId { get; set; }

        public string SmsApiSign { get; set; }

        public string SmsApiPwd { get; set; }

        public string ErpAppCode { get; set; }

        public string ErpApiUrl { get; set; }

        public string MeiQiaAppKey { get; set; }

        public string MobAppSecret { get; set; }

        public string MobAppKey { get; set; }

        public string AliyunPushIosAppSecret { get; set; }

        public string AliyunPushIosAppId { get; set; }

        public string AliyunPushAndroidAppSecret { get; set; }

        public string AliyunPushAndroidAppId { get; set; }

        public string AliyunAccessKeySecret { get; set; }

        public string AliyunAccessKeyId { get; set; }

        public string QqIosAppKey { get; set; }

        public string QqIosAppId { get; set; }

        public string QqAndroidAppKey { get; set; }

        public string QqAndroidAppId { get; set; }

        public string WeChatMiniAppSecret { get; set; }

        public string WeChatMiniAppId { get; set; }

        /// <summary>
        /// A string, so IPv4 and IPv6 text both fit; no parsing happens here.
        /// </summary>
        public string ServerIp { get; set; }

        public string WeChatOpenAppSecret { get; set; }

        public string WeChatOpenAppId { get; set; }

        public string WeChatPayKey { get; set; }

        public string WeChatMchId { get; set; }

        public string WeChatAppSecret { get; set; }

        public string WeChatAppId { get; set; }

        /// <summary>
        /// Key material is kept as whole strings; any encoding or line format is left to the code
        /// that reads it.
        /// </summary>
        public string AlipayPublicKey { get; set; }

        public string AlipayPrivateKey { get; set; }

        public string AlipayPartnerId { get; set; }

        public string AlipayAppId { get; set; }
        /// <summary>
        /// Declared after the keys but an ordinary int; a new instance holds 0 until it is set.
        /// </summary>
        public int Status { get; set; }
    }
}
