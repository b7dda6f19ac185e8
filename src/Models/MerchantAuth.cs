using System;

namespace MySystem.Models
{
    /// <summary>
    /// One verification attempt for a merchant, kept as its own row rather than as fields on the
    /// merchant. ReqData and RespData hold the raw request and response text. ReturnCode and
    /// ReturnMsg keep the result as strings, so no numeric meaning is assumed. The bank card
    /// number, reserved mobile, ID number and real name are the inputs that were checked.
    /// ChannelCode and ChannelName record which channel ran the check, and AuthType distinguishes
    /// kinds of check. A merchant can therefore have several rows, one per attempt or type.
    /// </summary>
    public class MerchantAuth
    {
        /// <summary>
        /// ID
        /// </summary>
        
        public int Id { get; set; }
        /// <summary>
        /// 排序
        /// </summary>

        public int Sort { get; set; }
        /// <summary>
        /// 查看次数
        /// </summary>

        public int QueryCount { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>

        public int Status { get; set; }
        /// <summary>
        /// 0: 禁止删除
        /// </summary>

        public int Version { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>

        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>

        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>

        public string CreateMan { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>

        public string UpdateMan { get; set; }
        /// <summary>
        /// 标题
        /// </summary>

        public string SeoTitle { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>

        public string SeoKeyword { get; set; }
        /// <summary>
        /// 描述
        /// </summary>

        public string SeoDescription { get; set; }
        /// <summary>
        /// 商户Id
        /// </summary>

        public int MerchantId { get; set; }
        /// <summary>
        /// 认证类型
        /// </summary>

        public int AuthType { get; set; }
        /// <summary>
        /// 消息
        /// </summary>

        public string ReturnMsg { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>

        public string ReturnCode { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>

        public string RespData { get; set; }
        /// <summary>
        /// 请求数据
        /// </summary>

        public string ReqData { get; set; }
        /// <summary>
        /// 银行预留电话
        /// </summary>

        public string BankMobile { get; set; }
        /// <summary>
        /// 银行名称
        /// </summary>

        public string BankName { get; set; }
        /// <summary>
        /// 银行卡号
        /// </summary>

        public string BankCardAccount { get; set; }
        /// <summary>
        /// 银行身份证号
        /// </summary>

        public string IdCardNo { get; set; }
        /// <summary>
        /// 实名
        /// </summary>

        public string RealName { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>

        public string MerNo { get; set; }
        /// <summary>
        /// 通道名称
        /// </summary>

        public string ChannelName { get; set; }
        /// <summary>
        /// 通道Code
        /// </summary>

        public string ChannelCode { get; set; }
    }
}
