using System;

namespace MySystem.Models
{
    //机具返机申请
    public class MachineReturn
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
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 操作
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 审核状态：未审核，已审核
        /// </summary>
        public int AuditStatus { get; set; }
        /// <summary>
        /// 返机描述
        /// </summary>
        public string DeviceDesc { get; set; }
        /// <summary>
        /// 返机收件店铺Id
        /// </summary>
        public int ToStoreId { get; set; }
        /// <summary>
        /// 机具SN号
        /// </summary>
        public string DeviceSnNos { get; set; }
        /// <summary>
        /// 返机数量
        /// </summary>
        public int DeviceNum { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public int BrandId { get; set; }
        /// <summary>
        /// 申请人
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 申请号
        /// </summary>

        public string ApplyNo { get; set; }
    }
}
