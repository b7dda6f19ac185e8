using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Binding record from the Kss channel. MerStatus takes Bind, ReBind or UnBind per its comment,
    /// and it is compared as plain text with no enum to catch typos or case. MerSnNo is the
    /// terminal already bound and MerNewSnNo the new one. Both UpdateTime and MerOperateDate are
    /// described as the upload time of the campaign file.
    /// </summary>
    public class KssBind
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
        /// POS编号（新）
        ///</summary>
        public string MerNewSnNo { get; set; }

        /// <summary>
        /// pos终端类型（1Q1机具/EBOSS快刷机具）
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// POS绑定状态（Bind绑定/ReBind换绑/UnBind解绑）
        ///</summary>
        public string MerStatus { get; set; }

        /// <summary>
        /// POS操作类型（生成活动/重新发送活动）
        ///</summary>
        public string MerOperateType { get; set; }

        /// <summary>
        /// 活动文件上传时间
        ///</summary>
        public DateTime? MerOperateDate { get; set; }

        /// <summary>
        /// POS编号（已经绑定的POS编号）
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
    }
}
