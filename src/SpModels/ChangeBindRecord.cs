using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Internal copy of a rebinding record. It is the only shown record with an int Version and
    /// CreateMan/UpdateMan. Version defaults to 0 on a new object. MerSnNo is the terminal bound
    /// before the change and MerNewSnNo the one bound after it, so swapping them on copy reverses
    /// the rebinding. ReBindTime and ConfirmTime are both nullable, so an unconfirmed rebinding can
    /// keep ConfirmTime null. It has both AgentNo and AgentName.
    /// </summary>
    public class ChangeBindRecord
    {

        /// <summary>
        /// Id
        ///</summary>
        public int Id { get; set; }

        /// <summary>
        /// Sort
        ///</summary>
        public int Sort { get; set; }

        /// <summary>
        /// QueryCount
        ///</summary>
        public int QueryCount { get; set; }

        /// <summary>
        /// Status
        ///</summary>
        public int Status { get; set; }

        /// <summary>
        /// 数据版本
        ///</summary>
        public int Version { get; set; }

        /// <summary>
        /// CreateDate
        ///</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// UpdateDate
        ///</summary>
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// CreateMan
        ///</summary>
        public string CreateMan { get; set; }

        /// <summary>
        /// UpdateMan
        ///</summary>
        public string UpdateMan { get; set; }

        /// <summary>
        /// SeoTitle
        ///</summary>
        public string SeoTitle { get; set; }

        /// <summary>
        /// SeoKeyword
        ///</summary>
        public string SeoKeyword { get; set; }

        /// <summary>
        /// SeoDescription
        ///</summary>
        public string SeoDescription { get; set; }

        /// <summary>
        /// 代理商编号
        ///</summary>
        public string AgentNo { get; set; }

        /// <summary>
        /// Field5
        ///</summary>
        public string Field5 { get; set; }

        /// <summary>
        /// Field4
        ///</summary>
        public string Field4 { get; set; }

        /// <summary>
        /// Field3
        ///</summary>
        public string Field3 { get; set; }

        /// <summary>
        /// Field2
        ///</summary>
        public string Field2 { get; set; }

        /// <summary>
        /// Field1
        ///</summary>
        public string Field1 { get; set; }

        /// <summary>
        /// ChannelSerial
        ///</summary>
        public string ChannelSerial { get; set; }

        /// <summary>
        /// ReBindTime
        ///</summary>
        public DateTime? ReBindTime { get; set; }

        /// <summary>
        /// ConfirmTime
        ///</summary>
        public DateTime? ConfirmTime { get; set; }

        /// <summary>
        /// Remark
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// 新的pos
        ///</summary>
        public string MerNewSnNo { get; set; }

        /// <summary>
        /// 产品类型
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 原绑定的POS
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }

        /// <summary>
        /// 代理商名称
        ///</summary>
        public string AgentName { get; set; }

        /// <summary>
        /// 商户编号
        ///</summary>
        public string MerNo { get; set; }
    }
}
