using System;

namespace MySystem.Models
{
    //机具换新
    public class MachineRenew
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
        /// 审核日期
        /// </summary>
        public DateTime? AuditDate { get; set; }
        /// <summary>
        /// 审核说明
        /// </summary>
        public string AuditDesc { get; set; }
        /// <summary>
        /// 审核状态：未审核，已审核
        /// </summary>
        public int AuditStatus { get; set; }
        /// <summary>
        /// 需求说明
        /// </summary>
        public string DemandDesc { get; set; }
        /// <summary>
        /// 领用机具SN号
        /// </summary>
        public string DeliverSnNo { get; set; }
        /// <summary>
        /// 领用机具品牌
        /// </summary>
        public int DeliverBrandId { get; set; }
        /// <summary>
        /// 归还机具类型：固定、移动
        /// </summary>
        public int ReplaceSnType { get; set; }
        /// <summary>
        /// 归还机具机身号
        /// </summary>
        public string ReplaceSnNo { get; set; }
        /// <summary>
        /// 归还机具品牌
        /// </summary>
        public int ReplaceBrandId { get; set; }
        /// <summary>
        /// 损坏机具类型
        /// </summary>
        public int DamagedSnType { get; set; }
        /// <summary>
        /// 损坏机具机身号
        /// </summary>
        public string DamagedSnNo { get; set; }
        /// <summary>
        /// 损坏机具品牌
        /// </summary>
        public int DamagedBrandId { get; set; }
        /// <summary>
        /// 申请人
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 申请日期
        /// </summary>

        public string ApplyDate { get; set; }

        /// <summary>
        /// 申请单号
        /// </summary>
        public string ApplyNo { get; set; }
    }
}
