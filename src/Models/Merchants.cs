using System;

namespace MySystem.Models
{
    /// <summary>
    /// The shop record. IsRecommend and IsAuth are unsigned integer flags, not bools, so code must
    /// compare them with 0 and 1. PayPwd and LoginPwd are two distinct secrets even though both are
    /// labelled as a password. StarNum1, StarNum2 and StarNum3 are decimal ratings that are kept
    /// apart and never combined here. CommentCount and FollowCount are stored counters, so they
    /// must be updated when comments or follows change rather than recomputed. UserName is the
    /// login account of the shop owner, and Phone is the contact mobile. Province and Areas both
    /// describe the trading region.
    /// </summary>
    public class Merchants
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
        /// 经营区域
        /// </summary>

        public string Province { get; set; }
        /// <summary>
        /// 标题2
        /// </summary>

        public string Title2 { get; set; }
        /// <summary>
        /// 标题
        /// </summary>

        public string Title { get; set; }
        /// <summary>
        /// 是否推荐
        /// </summary>

        public ulong IsRecommend { get; set; }
        /// <summary>
        /// 密码
        /// </summary>

        public string PayPwd { get; set; }
        /// <summary>
        /// 密码
        /// </summary>

        public string LoginPwd { get; set; }
        /// <summary>
        /// 店铺主人登录用户账户
        /// </summary>

        public string UserName { get; set; }
        /// <summary>
        /// 星级3
        /// </summary>

        public decimal StarNum3 { get; set; }
        /// <summary>
        /// 星级2
        /// </summary>

        public decimal StarNum2 { get; set; }
        /// <summary>
        /// 店铺地址
        /// </summary>

        public string Address { get; set; }
        /// <summary>
        /// 评论数量
        /// </summary>

        public int CommentCount { get; set; }
        /// <summary>
        /// 是否认证
        /// </summary>

        public ulong IsAuth { get; set; }
        /// <summary>
        /// 关注数量
        /// </summary>

        public int FollowCount { get; set; }
        /// <summary>
        /// 星级
        /// </summary>

        public decimal StarNum1 { get; set; }
        /// <summary>
        /// 营业执照
        /// </summary>

        public string BusinessLicense { get; set; }
        /// <summary>
        /// 手机
        /// </summary>

        public string Phone { get; set; }
        /// <summary>
        /// 负责人名称
        /// </summary>

        public string Principal { get; set; }
        /// <summary>
        /// 经营区域
        /// </summary>

        public string Areas { get; set; }
        /// <summary>
        /// logo
        /// </summary>

        public string Logo { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>

        public string Name { get; set; }
    }
}
