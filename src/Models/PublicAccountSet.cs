/*
 * Groups a single set of account settings: apart from the int Id, every property is a string
 * holding an app id, key, secret, address or template, as its name indicates. Unlike the other
 * models here, it has no status, sort, version or date fields, so nothing in it records when a
 * value changed. There is no validation: an unset value is null, and an empty string is kept as
 * given.
 */
using System;


namespace MySystem.Models
{
    public class PublicAccountSet
    {
        #region  Basic Attribute

        public int Id { get; set; }//Id
        public string AliyunAndroidActivity { get; set; }//AliyunAndroidActivity
        public string AliyunAndroidNotifyTitle { get; set; }//AliyunAndroidNotifyTitle
        public string AliyunRegionId { get; set; }//AliyunRegionId
        public string SmsApiDefaultTemplate { get; set; }//SmsApiDefaultTemplate
        public string SmsApiUserId { get; set; }//SmsApiUserId
        public string SmsApiSign { get; set; }//SmsApiSign
        public string SmsApiPwd { get; set; }//SmsApiPwd
        public string ErpAppCode { get; set; }//ErpAppCode
        public string ErpApiUrl { get; set; }//ErpApiUrl
        public string MeiQiaAppKey { get; set; }//MeiQiaAppKey
        public string MobAppSecret { get; set; }//MobAppSecret
        public string MobAppKey { get; set; }//MobAppKey
        public string AliyunPushIosAppSecret { get; set; }//AliyunPushIosAppSecret
        public string AliyunPushIosAppId { get; set; }//AliyunPushIosAppId
        public string AliyunPushAndroidAppSecret { get; set; }//AliyunPushAndroidAppSecret
        public string AliyunPushAndroidAppId { get; set; }//AliyunPushAndroidAppId
        public string AliyunAccessKeySecret { get; set; }//AliyunAccessKeySecret
        public string AliyunAccessKeyId { get; set; }//AliyunAccessKeyId
        public string QqIosAppKey { get; set; }//QqIosAppKey
        public string QqIosAppId { get; set; }//QqIosAppId
        public string QqAndroidAppKey { get; set; }//QqAndroidAppKey
        public string QqAndroidAppId { get; set; }//QqAndroidAppId
        public string WeChatMiniAppSecret { get; set; }//WeChatMiniAppSecret
        public string WeChatMiniAppId { get; set; }//WeChatMiniAppId
        /// <summary>
        /// ServerIp is a string, not an IPAddress, so no address parsing or checking happens here.
        /// </summary>
        public string ServerIp { get; set; }//ServerIp
        public string WeChatOpenAppSecret { get; set; }//WeChatOpenAppSecret
        public string WeChatOpenAppId { get; set; }//WeChatOpenAppId
        public string WeChatPayKey { get; set; }//WeChatPayKey
        public string WeChatMchId { get; set; }//WeChatMchId
        public string WeChatAppSecret { get; set; }//WeChatAppSecret
        public string WeChatAppId { get; set; }//WeChatAppId
        /// <summary>
        /// The public and private key properties are plain strings, so any key format, padding or
        /// line breaks must be handled by the code that reads them.
        /// </summary>
        public string AlipayPublicKey { get; set; }//AlipayPublicKey
        public string AlipayPrivateKey { get; set; }//AlipayPrivateKey
        public string AlipayPartnerId { get; set; }//AlipayPartnerId
        public string AlipayAppId { get; set; }//AlipayAppId
        #endregion
    }
}
