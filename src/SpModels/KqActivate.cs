using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Activation record as delivered by the Kq channel. The summary comments show the source field
    /// each property came from. ActivateStatus is a string whose values, per its own comment, are
    /// 0, 1 and 2, so compare text and not numbers. AssessMonthCount and AssessMonth are strings
    /// too. The terminal is in MerSnNo, and ActivateRecord names the same value SnNo.
    /// </summary>
    public class KqActivate
    {

        /// <summary>
        /// MerNo
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// Actnm
        ///</summary>
        public string ActName { get; set; }

        /// <summary>
        /// Actno
        ///</summary>
        public string ActNo { get; set; }

        /// <summary>
        /// Sourcetype
        ///</summary>
        public string SourceType { get; set; }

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
        /// Actvflag
        ///</summary>
        public string ActVerifyFlag { get; set; }

        /// <summary>
        /// Bizentname
        ///</summary>
        public string BizEnterName { get; set; }

        /// <summary>
        /// Bizentno
        ///</summary>
        public string BizEnterNo { get; set; }

        /// <summary>
        /// Meridno
        ///</summary>
        public string MerIdcardNo { get; set; }

        /// <summary>
        /// Merrealnm
        ///</summary>
        public string MerRealName { get; set; }

        /// <summary>
        /// 激活时间
        ///</summary>
        public DateTime? ActivateDate { get; set; }

        /// <summary>
        /// 激活状态 0 未激活 1激活 2解绑
        ///</summary>
        public string ActivateStatus { get; set; }

        /// <summary>
        /// Addt1
        ///</summary>
        public string AssessMonthCount { get; set; }

        /// <summary>
        /// Addt2
        ///</summary>
        public string AssessMonth { get; set; }

        /// <summary>
        /// Merregta
        ///</summary>
        public DateTime? MerRegDate { get; set; }

        /// <summary>
        /// Snnm
        ///</summary>
        public string MerSnNo { get; set; }

        /// <summary>
        /// Prodt
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Mermobile
        ///</summary>
        public string MerMobile { get; set; }

        /// <summary>
        /// MerName
        ///</summary>
        public string MerName { get; set; }
    }
}
