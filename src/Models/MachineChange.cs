using System;

namespace MySystem.Models
{
    //机具换货
    public class MachineChange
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
        /// 出库经理电话
        /// </summary>

        public string OutStoreManagerMobile { get; set; }
        /// <summary>
        /// 出库经理姓名
        /// </summary>

        public string OutStoreManager { get; set; }
        /// <summary>
        /// 出库地址
        /// </summary>

        public string OutStoreAddress { get; set; }
        /// <summary>
        /// 出库城区
        /// </summary>

        public string OutStoreAreas { get; set; }
        /// <summary>
        /// 出库店铺名称
        /// </summary>

        public string OutStoreName { get; set; }
        /// <summary>
        /// 出库店铺Id
        /// </summary>

        public int OutStoreId { get; set; }
        /// <summary>
        /// 出库设备型号
        /// </summary>

        public string OutProductName { get; set; }
        /// <summary>
        /// 出库机具型号Id
        /// </summary>

        public int OutProductType { get; set; }
        /// <summary>
        /// 收货店铺经理Id
        /// </summary>

        public int BackStoreUserId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }
        /// <summary>
        /// 收货店铺
        /// </summary>

        public string BackStoreName { get; set; }
        /// <summary>
        /// 收货店铺Id
        /// </summary>

        public int BackStoreId { get; set; }
        /// <summary>
        /// 保存换货SnId的数组 SnType 保存类型 SnNo 机身号
        /// </summary>

        public string ChangeSnExpand { get; set; }
        /// <summary>
        /// 保存原订单Id的数组
        /// </summary>

        public string OrderExpand { get; set; }
        /// <summary>
        /// 完成时间
        /// </summary>

        public DateTime? CompleteTime { get; set; }
        /// <summary>
        /// 审核备注
        /// </summary>

        public string AuditRemark { get; set; }
        /// <summary>
        /// 审核结果 -1 审核不通过  1 审核通过
        /// </summary>

        public int AuditResult { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>

        public DateTime? AuditTime { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>

        public string AuditBy { get; set; }
        /// <summary>
        /// 换货时间
        /// </summary>

        public DateTime? ChangeTime { get; set; }
        /// <summary>
        /// 换货机具数量
        /// </summary>

        public int ChangeDeviceNum { get; set; }
        /// <summary>
        /// 机具型号
        /// </summary>

        public string ChangeDeviceName { get; set; }
        /// <summary>
        /// 云设备 返回 10;    银行  返回 0;
        /// </summary>

        public string BackProductName { get; set; }
        /// <summary>
        /// 银行 启用 则传 1；    云设备 启用 则传 0
        /// </summary>

        public int BackProductType { get; set; }
        /// <summary>
        /// 申请人
        /// </summary>

        public int UserId { get; set; }
        /// <summary>
        /// 换货单号
        /// </summary>

        public string ChangeNo { get; set; }
    }
}
