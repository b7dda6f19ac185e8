using System;

namespace MySystem.Models
{
    /// <summary>
    /// 注册了的商户
    /// </summary>
    public class MerchantInfo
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
        /// 导航条父级用户Id
        /// </summary>

        public string ParentUserNav { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>

        public int UserId { get; set; }
        /// <summary>
        /// 上次消费时间
        /// </summary>

        public DateTime? LastConsumeDate { get; set; }
        /// <summary>
        /// 总消费笔数
        /// </summary>

        public int TotalConsumeCount { get; set; }
        /// <summary>
        /// 最后新增消费者时间
        /// </summary>

        public DateTime? LastAddConsumerDate { get; set; }
        /// <summary>
        /// 实际消费金额
        /// </summary>

        public decimal TotalActual { get; set; }
        /// <summary>
        /// logo
        /// </summary>

        public string Logo { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>

        public string LoginPwd { get; set; }
        /// <summary>
        /// 总成员数
        /// </summary>

        public int TotalUser { get; set; }
        /// <summary>
        /// 总客户数
        /// </summary>
        
        public int TotalCustomer { get; set; }
        /// <summary>
        /// 总订单数
        /// </summary>
        
        public int TotalOrder { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 是否认证
        /// </summary>
        
        public ulong IsAuth { get; set; }
        /// <summary>
        /// 店铺地址
        /// </summary>
        
        public string Address { get; set; }
        /// <summary>
        /// 城区概要
        /// </summary>
        
        public string Areas { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        
        public string Mobile { get; set; }
        /// <summary>
        /// 店铺
        /// </summary>
        
        public string Name { get; set; }
        /// <summary>
        /// 绑定时间
        /// </summary>
        public DateTime? BindDate { get; set; }
        /// <summary>
        /// 绑定状态
        /// </summary>
        public int BindStatus { get; set; }
        /// <summary>
        /// 激活时间
        /// </summary>
        public DateTime? ActivationDate { get; set; }
        /// <summary>
        /// 激活状态
        /// </summary>
        public int ActivationStatus { get; set; }
    }
}
