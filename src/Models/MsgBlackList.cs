using System;

namespace MySystem.Models
{
    //短信不通过列表
    public class MsgBlackList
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
        /// 批准记录
        /// </summary>

        public string Extend { get; set; }
        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }
        /// <summary>
        /// 原因
        /// </summary>

        public string Reason { get; set; }
        /// <summary>
        /// IP
        /// </summary>

        public string Ip { get; set; }
        /// <summary>
        /// 手机
        /// </summary>

        public string Mobile { get; set; }
        /// <summary>
        /// 模板Id
        /// </summary>

        public int TemplateId { get; set; }
        /// <summary>
        ///  ColId;
        /// </summary>

        public string ColId { get; set; }
    }
}
