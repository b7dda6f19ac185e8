using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// First-trade qualifying record from the Kss channel, with the same fields as KssStageRwd
    /// minus MerStdStage. MerStdStatus is Yes or No as text, and NewFlag is YES or NO. MerBindDate
    /// is the start of the valid period. ProductType may be a comma-separated list.
    /// </summary>
    public class KssTradeFirst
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
        /// 是否为新订单(YES/NO)
        ///</summary>
        public string NewFlag { get; set; }

        /// <summary>
        /// 完成达标状态（Yes：已完成；No：未完成）
        ///</summary>
        public string MerStdStatus { get; set; }

        /// <summary>
        /// 完成达标交易时间
        ///</summary>
        public DateTime? MerStdDate { get; set; }

        /// <summary>
        /// 活动名称
        ///</summary>
        public string ActName { get; set; }

        /// <summary>
        /// 活动编码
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
        /// pos终端类型（1Q1机具EBOSS快刷机具，多个逗号分隔）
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
