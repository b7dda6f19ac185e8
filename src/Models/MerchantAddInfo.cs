using System;

namespace MySystem.Models
{
    /// <summary>
    /// 商户
    /// 商户附属信息
    /// </summary>
    public class MerchantAddInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
        /// <summary>
        /// 查看次数
        /// </summary>
        public int QueryCount { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 0: 禁止删除
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateMan { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string UpdateMan { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string SeoTitle { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string SeoKeyword { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string SeoDescription { get; set; }
        /// <summary>
        /// 法人证件有效期止
        /// </summary>
        public DateTime? CardPeriodEnd { get; set; }
        /// <summary>
        /// 法人证件有效期起
        /// </summary>
        public DateTime? CardPeriodBegin { get; set; }
        /// <summary>
        /// 法人证件号
        /// </summary>
        public string IdCardNumber { get; set; }
        /// <summary>
        /// 法人姓名
        /// </summary>
        public string IdCardName { get; set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string IdCardNational { get; set; }
        /// <summary>
        /// 法人证件照
        /// </summary>
        public string IdCardCopy { get; set; }
        /// <summary>
        /// 审核说明
        /// </summary>
        public string AuditDetail { get; set; }
        /// <summary>
        /// 申请状态
        /// </summary>
        public string ApplymentState { get; set; }
        /// <summary>
        /// 签约URL
        /// </summary>
        public string SignUrl { get; set; }
        /// <summary>
        /// 微信子号Id
        /// </summary>
        public string SubMchid { get; set; }
        /// <summary>
        /// 微信申请单编号
        /// </summary>
        public string ApplymentId { get; set; }
        /// <summary>
        /// 银行卡号
        /// </summary>
        public string AccountNumber { get; set; }
        /// <summary>
        /// 银行名称
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// 银行分行ID
        /// </summary>
        public string BankBranchId { get; set; }
        /// <summary>
        /// 开户银行省市编码
        /// </summary>
        public string BankAddressCode { get; set; }
        /// <summary>
        /// 开户银行
        /// </summary>
        public string AccountBank { get; set; }
        /// <summary>
        /// 开户名称
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// 对公/对私卡
        /// </summary>
        public string BankAccountType { get; set; }
        /// <summary>
        /// 自定义成本费率
        /// </summary>
        public string ActivitiesRate { get; set; }
        /// <summary>
        /// // 商户号
        /// </summary>
        public string ActivitiesId { get; set; }
        /// <summary>
        /// 特殊资质
        /// </summary>
        public string Qualifications { get; set; }
        /// <summary>
        /// //主体资格证明类型
        /// </summary>
        public string QualificationType { get; set; }
        /// <summary>
        /// 结算规则ID
        /// </summary>
        public string SettlementId { get; set; }
        /// <summary>
        /// 企业微信场景信息
        /// </summary>
        public string WeworkPics { get; set; }
        /// <summary>
        /// 服务商模式：企业微信子商户corpid
        /// </summary>
        public string SubCorpId { get; set; }
        /// <summary>
        /// WEB场景信息
        /// </summary>
        public string WebAppId { get; set; }
        /// <summary>
        /// WEB域名授权
        /// </summary>
        public string WebAuthorisation { get; set; }
        /// <summary>
        /// WEB域名
        /// </summary>
        public string WebDomain { get; set; }
        /// <summary>
        /// APP
        /// </summary>
        public string AppPics { get; set; }
        /// <summary>
        /// APP场景公众号
        /// </summary>
        public string AppSubAppid { get; set; }
        /// <summary>
        /// 公众号ID
        /// </summary>
        public string AppAppid { get; set; }
        /// <summary>
        /// 小程序场景信息
        /// </summary>
        public string MiniProgramPics { get; set; }
        /// <summary>
        /// 小程序场景公众号
        /// </summary>
        public string MiniProgramSubAppid { get; set; }
        /// <summary>
        /// 公众号ID
        /// </summary>
        public string MiniProgramAppid { get; set; }
        /// <summary>
        /// 公众号场景信息
        /// </summary>
        public string MpPics { get; set; }
        /// <summary>
        /// 服务商模式：子商户的公众号Id
        /// </summary>
        public string MpSubAppid { get; set; }
        /// <summary>
        /// 公众平台配置的AppId
        /// </summary>
        public string MpAppid { get; set; }
        /// <summary>
        ///  服务商模式：推荐关注公众号
        /// </summary>
        public string BizSubAppid { get; set; }
        /// <summary>
        /// 物理配置图片,内部
        /// </summary>
        public string IndoorPic { get; set; }
        /// <summary>
        /// 物理配置图片,门头
        /// </summary>
        public string StoreEntrancePic { get; set; }
        /// <summary>
        /// 经营地址
        /// </summary>
        public string BizStoreAddress { get; set; }
        /// <summary>
        /// 门店省市编码
        /// </summary>
        public string BizAddressCode { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string BizStoreName { get; set; }
        /// <summary>
        /// 销售场景类型
        /// </summary>
        public string SalesScenesType { get; set; }
        /// <summary>
        /// 店铺电话
        /// </summary>
        public string ServicePhone { get; set; }
        /// <summary>
        /// 店铺简称
        /// </summary>
        public string MerchantShortname { get; set; }
        /// <summary>
        /// 受益人证件有效期止
        /// </summary>
        public DateTime? UboInfoIdPeriodEnd { get; set; }
        /// <summary>
        /// 受益人证件有效期起
        /// </summary>
        public DateTime? UboInfoIdPeriodBegin { get; set; }
        /// <summary>
        /// 受益人证件号
        /// </summary>
        public string UboInfoIdNumber { get; set; }
        /// <summary>
        /// 受益人姓名
        /// </summary>
        public string UboInfoName { get; set; }
        /// <summary>
        /// 受益人身份证正面照片
        /// </summary>
        public string UboInfoIdDocCopy { get; set; }
        /// <summary>
        /// 受益人国籍所在地
        /// </summary>
        public string UboInfoIdCardNational { get; set; }
        /// <summary>
        /// 受益人身份证国徽面照片
        /// </summary>
        public string UboInfoIdCardCopy { get; set; }
        /// <summary>
        /// 受益人类型
        /// </summary>
        public string UboInfoIdType { get; set; }
        /// <summary>
        /// 法人
        /// </summary>
        public ulong Owner { get; set; }
        /// <summary>
        /// 法人证件类型
        /// </summary>
        public string IdDocType { get; set; }
        /// <summary>
        /// 对公账户开户许可证正面照片
        /// </summary>
        public string CertificateLetterCopy { get; set; }
        /// <summary>
        /// 组织机构证明有效期止
        /// </summary>
        public DateTime? OrgPeriodEnd { get; set; }
        /// <summary>
        /// 组织机构证明有效期起
        /// </summary>
        public DateTime? OrgPeriodBegin { get; set; }
        /// <summary>
        /// 组织机构类型
        /// </summary>
        public string OrganizationCode { get; set; }
        /// <summary>
        /// 组织机构证件照正面
        /// </summary>
        public string OrganizationCopy { get; set; }
        /// <summary>
        /// 特许经营证件有效期止
        /// </summary>
        public DateTime? PeriodEnd { get; set; }
        /// <summary>
        /// 特许经营证件有效期起
        /// </summary>
        public DateTime? PeriodBegin { get; set; }
        /// <summary>
        /// 特许经营许可证法定代表人姓名
        /// </summary>
        public string CertLegalPerson { get; set; }
        /// <summary>
        /// 特许经营证件住所地址
        /// </summary>
        public string CompanyAddress { get; set; }
        /// <summary>
        /// 特许经营许可证商户名称
        /// </summary>
        public string CertMerchantName { get; set; }
        /// <summary>
        /// 特许经营证件编号
        /// </summary>
        public string CertNumber { get; set; }
        /// <summary>
        /// 特殊证件类型
        /// </summary>
        public string CertType { get; set; }
        /// <summary>
        /// 特许经营许可证照片
        /// </summary>
        public string CertCopy { get; set; }
        /// <summary>
        /// 营业执照上的法定代表人姓名
        /// </summary>
        public string LegalPerson { get; set; }
        /// <summary>
        /// 营业执照注册号
        /// </summary>
        public string LicenseNumber { get; set; }
        /// <summary>
        /// 营业执照照片
        /// </summary>
        public string LicenseCopy { get; set; }
        /// <summary>
        /// 主体类型
        /// </summary>
        public string SubjectType { get; set; }
        /// <summary>
        /// 接收静默通知邮箱
        /// </summary>
        public string ContactEmail { get; set; }
        /// <summary>
        /// 接收短信通知手机号
        /// </summary>
        public string MobilePhone { get; set; }
        /// <summary>
        /// 通知手机号OpenID
        /// </summary>
        public string OpenId { get; set; }
        /// <summary>
        /// 超级管理员身份证件号码
        /// </summary>
        public string ContactIdNumber { get; set; }
        /// <summary>
        /// 超级管理员姓名
        /// </summary>
        public string ContactName { get; set; }
        /// <summary>
        /// 组织机构号
        /// </summary>
        public string BusinessCode { get; set; }
    }
}
