using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Activation callback from the Kq channel. It holds the same fields as KqActivate without
    /// ActName, ActNo and SourceType, so those have to come from elsewhere when building a full
    /// activation. Status, counts and month are strings, and all dates are nullable.
    /// </summary>
    public class KqActivateCallBack
    {

        /// <summary>
        /// MerNo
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
        /// Actdt
        ///</summary>
        public DateTime? ActivateDate { get; set; }

        /// <summary>
        /// Actst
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
