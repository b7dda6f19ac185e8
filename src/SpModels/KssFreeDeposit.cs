using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Deposit-free campaign record from the Kss channel. NewFlag is the text YES or NO, not a
    /// bool. MerBindDate here is the start of the valid period, not a binding time, so it means
    /// something different from the field of the same name in KqMerchant. All dates are nullable.
    /// </summary>
    public class KssFreeDeposit
    {

        /// <summary>
        /// 商户编号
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
        /// 预留字段
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// 是否为新订单(YES/NO)
        ///</summary>
        public string NewFlag { get; set; }

        /// <summary>
        /// 活动名称（活动三重免押⾦、活动四重免押⾦、活动五重免押⾦）
        ///</summary>
        public string ActName { get; set; }

        /// <summary>
        /// 活动名称（CO32101⼀CO32102）
        ///</summary>
        public string ActNo { get; set; }

        /// <summary>
        /// POS编码（pos终端编号）
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// 有效起始时间
        ///</summary>
        public DateTime? MerBindDate { get; set; }

        /// <summary>
        /// pos终端类型（1Q1机具/EBOSS快刷机具）
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }

        /// <summary>
        /// 代理商名称
        ///</summary>
        public string AgentName { get; set; }
    }
}
