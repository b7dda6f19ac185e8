using System;

namespace MySystem.Models
{
    //换货 子单
    public class MachineChangeDetail
    {
        
        /// <summary>
        /// Each detail row belongs to one exchange order through both ChangeId and ChangeNo, so
        /// both must be set from the same MachineChange record. Returned-device fields (Back*) and
        /// outgoing-device fields (Out*) describe the two sides of a single swap. Keep each pair
        /// aligned: the type id, product name and serial number of one side must all refer to the
        /// same machine. UserId here is the store manager, not the applicant held on the parent
        /// order.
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
        /// 只读状态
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
        /// 退货机身类型
        /// </summary>

        public int BackSnType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }
        /// <summary>
        /// 出库机身类型
        /// </summary>

        public int OutSnType { get; set; }
        /// <summary>
        /// 出库机身号
        /// </summary>

        public string OutSnNo { get; set; }
        /// <summary>
        /// 出库 产品型号名称
        /// </summary>

        public string OutProductName { get; set; }
        /// <summary>
        /// 出库 机具型号Id
        /// </summary>

        public int OutProductType { get; set; }
        /// <summary>
        /// 退货机具状态
        /// </summary>

        public int BackDeviceStatus { get; set; }
        /// <summary>
        /// 退货机身号
        /// </summary>

        public string BackSnNo { get; set; }
        /// <summary>
        /// 店铺经理Id
        /// </summary>

        public int UserId { get; set; }
        /// <summary>
        /// 退货 产品型号名称
        /// </summary>

        public string BackProductName { get; set; }
        /// <summary>
        /// 退货 机具型号Id
        /// </summary>

        public int BackProductType { get; set; }
        /// <summary>
        /// 换货单id
        /// </summary>

        public int ChangeId { get; set; }
        /// <summary>
        /// 换货单号
        /// </summary>

        public string ChangeNo { get; set; }
    }
}
