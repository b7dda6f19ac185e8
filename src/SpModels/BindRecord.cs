using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Internal copy of a binding record, with the fields of KssBind plus bookkeeping columns. It
    /// carries both CreateDate/UpdateDate and CreateTime/UpdateTime, which are separate nullable
    /// columns, so setting one pair leaves the other null. MerSnNo holds the terminal already bound
    /// and MerNewSnNo the new one. Unlike ActivateRecord it has AgentName but no AgentNo. MerStatus
    /// and MerOperateType are free strings with no checks here, so a value outside the set the
    /// channel sends is stored as is.
    /// </summary>
    public class BindRecord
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
        /// CreateDate
        ///</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// UpdateDate
        ///</summary>
        public DateTime? UpdateDate { get; set; }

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
        /// ChannelSerial
        ///</summary>
        public string ChannelSerial { get; set; }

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
        /// MerNewSnNo
        ///</summary>
        public string MerNewSnNo { get; set; }

        /// <summary>
        /// ProductType
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// MerStatus
        ///</summary>
        public string MerStatus { get; set; }

        /// <summary>
        /// MerOperateType
        ///</summary>
        public string MerOperateType { get; set; }

        /// <summary>
        /// MerOperateDate
        ///</summary>
        public DateTime? MerOperateDate { get; set; }

        /// <summary>
        /// MerSnNo
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// MerName
        ///</summary>
        public string MerName { get; set; }

        /// <summary>
        /// AgentName
        ///</summary>
        public string AgentName { get; set; }

        /// <summary>
        /// MerNo
        ///</summary>
        public string MerNo { get; set; }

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
    }
}
