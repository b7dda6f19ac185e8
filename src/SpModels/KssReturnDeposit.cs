using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Deposit return record from the Kss channel. RetFlag is Yes or No, which differs in case from
    /// the YES/NO of NewFlag elsewhere, so compare it ignoring case or exactly per field. RetAmount
    /// and IntervalDay are non-nullable and read 0 when absent. ProductType may hold several
    /// comma-separated values, so split it before comparing.
    /// </summary>
    public class KssReturnDeposit
    {

        /// <summary>
        /// 商户编号
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// 记录最后更新时间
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
        /// 返还订单号
        ///</summary>
        public string RetOrderNo { get; set; }

        /// <summary>
        /// 是否返还完成(Yes/No)
        ///</summary>
        public string RetFlag { get; set; }

        /// <summary>
        /// 返还金额
        ///</summary>
        public decimal RetAmount { get; set; }

        /// <summary>
        /// POS编码（pos终端编号）
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// pos终端类型（1Q1机具EBOSS快刷机具，多个逗号分隔）
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 返还金额间隔日期
        ///</summary>
        public int IntervalDay { get; set; }

        /// <summary>
        /// 返还金额日期
        ///</summary>
        public DateTime? MerStdDate { get; set; }

        /// <summary>
        /// 商户完成处理返押金日期
        ///</summary>
        public DateTime? MerDisposeDate { get; set; }

        /// <summary>
        /// 活动名称（三级返押金）
        ///</summary>
        public string ActName { get; set; }

        /// <summary>
        /// 活动编码 (SBA0041)
        ///</summary>
        public string ActNo { get; set; }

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
