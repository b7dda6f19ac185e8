using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Internal copy of an activation record, with the same business fields as KqActivate plus
    /// bookkeeping columns (Id, Sort, QueryCount, Status, Seo fields and the spare Field1 to
    /// Field5). The terminal number is held in SnNo here, while KqActivate and KqActivateCallBack
    /// call it MerSnNo, so any copy between them has to map that name by hand. ActivateStatus,
    /// AssessMonthCount and AssessMonth are strings even though they read as a status and counts,
    /// so parse them before comparing or adding. Every date is nullable and a missing value stays
    /// null. The int columns default to 0 when a record is built without them, so code that treats
    /// 0 as a real Status or QueryCount cannot tell it from unset.
    /// </summary>
    public class ActivateRecord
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
        /// 产品类型
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// 代理商编号
        ///</summary>
        public string AgentNo { get; set; }

        /// <summary>
        /// 备注
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// 营业执照名称
        ///</summary>
        public string BizEnterName { get; set; }

        /// <summary>
        /// 营业执照编码
        ///</summary>
        public string BizEnterNo { get; set; }

        /// <summary>
        /// 身份证号码
        ///</summary>
        public string MerIdcardNo { get; set; }

        /// <summary>
        /// 真是姓名
        ///</summary>
        public string MerRealName { get; set; }

        /// <summary>
        /// 激活时间
        ///</summary>
        public DateTime? ActivateDate { get; set; }

        /// <summary>
        /// 激活状态
        ///</summary>
        public string ActivateStatus { get; set; }

        /// <summary>
        /// 考核交易天数
        ///</summary>
        public string AssessMonthCount { get; set; }

        /// <summary>
        /// 考核月份
        ///</summary>
        public string AssessMonth { get; set; }

        /// <summary>
        /// 注册日期
        ///</summary>
        public DateTime? MerRegDate { get; set; }

        /// <summary>
        /// POS终端
        ///</summary>
        public string SnNo { get; set; }

        /// <summary>
        /// 商户手机号码
        ///</summary>
        public string MerMobile { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }

        /// <summary>
        /// 商户编号
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// ChannelSerial
        ///</summary>
        public string ChannelSerial { get; set; }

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
