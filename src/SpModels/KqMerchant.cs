using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// 商户信息录入表
    ///</summary>
    public class KqMerchant
    {

        /// <summary>
        /// Mer_No
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// UpdateTime
        ///</summary>
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// CreateTime
        ///</summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Remark
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// City
        ///</summary>
        public string City { get; set; }

        /// <summary>
        /// Province
        ///</summary>
        public string Province { get; set; }

        /// <summary>
        /// sourcetype
        ///</summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Biz_Ent_Nm
        ///</summary>
        public string BizEnterName { get; set; }

        /// <summary>
        /// Biz_Ent_No
        ///</summary>
        public string BizEnterNo { get; set; }

        /// <summary>
        /// Mer_Rea_Nm
        ///</summary>
        public string MerRealName { get; set; }

        /// <summary>
        /// Mer_Id_No
        ///</summary>
        public string MerIdcardNo { get; set; }

        /// <summary>
        /// 绑定时间
        ///</summary>
        public DateTime? MerBindDate { get; set; }

        /// <summary>
        /// 注册日期
        ///</summary>
        public DateTime? MerRegDate { get; set; }

        /// <summary>
        /// Sn_No
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// Prod_Type
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 手机号
        ///</summary>
        public string MerMobile { get; set; }

        /// <summary>
        /// Mer_Nm
        ///</summary>
        public string MerName { get; set; }
    }
}
