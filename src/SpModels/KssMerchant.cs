using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Merchant registration from the Kss channel. MerStatus is the audit state as text, Pass,
    /// NotPass or Hold, so any check must match the case exactly. MerAuditDate is nullable and can
    /// stay null while the state is Hold. Province and City are free strings.
    /// </summary>
    public class KssMerchant
    {

        /// <summary>
        /// 商户编码
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// 活动文件上传时间
        ///</summary>
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// 记录创建时间
        ///</summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 预留字段，主要记录POS上传文件的code
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// 商户注册市
        ///</summary>
        public string City { get; set; }

        /// <summary>
        /// 商户注册省
        ///</summary>
        public string Province { get; set; }

        /// <summary>
        /// pos终端类型（1Q1机具/EBOSS快刷机具）
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 审核状态（Pass：通过；不通过：NotPass；待审核：Hold）
        ///</summary>
        public string MerStatus { get; set; }

        /// <summary>
        /// 审核时间
        ///</summary>
        public DateTime? MerAuditDate { get; set; }

        /// <summary>
        /// 商户注册时间
        ///</summary>
        public DateTime? MerRegDate { get; set; }

        /// <summary>
        /// 商户身份证号
        ///</summary>
        public string MerIdcardNo { get; set; }

        /// <summary>
        /// 商户手机号
        ///</summary>
        public string MerMobile { get; set; }

        /// <summary>
        /// 真实姓名
        ///</summary>
        public string MerRealName { get; set; }

        /// <summary>
        /// 代理商名称
        ///</summary>
        public string AgentName { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }
    }
}
