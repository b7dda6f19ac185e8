using System;

namespace MySystem.Models
{
    /// <summary>
    /// Login account for a shop, linked to its store through MerchantId. AdminName and Password are
    /// the credentials. RightInfo holds the granted permissions as one string, so permission
    /// changes are a rewrite of that text. LastLoginDate stays null until the first login is
    /// recorded. Mobile and Email are free text with no format enforced here. Version is documented
    /// here as a read-only state, while several other records document it as "0: cannot delete".
    /// </summary>
    public class MerchantAdmin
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
        /// 店铺Id
        /// </summary>

        public int MerchantId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>

        public string Note { get; set; }
        /// <summary>
        /// QQ
        /// </summary>

        public string Qq { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>

        public string Email { get; set; }
        /// <summary>
        /// 手机
        /// </summary>

        public string Mobile { get; set; }
        /// <summary>
        /// 最后登录日期
        /// </summary>

        public DateTime? LastLoginDate { get; set; }
        /// <summary>
        /// 权限
        /// </summary>

        public string RightInfo { get; set; }
        /// <summary>
        /// 会员真实姓名
        /// </summary>

        public string RealName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>

        public string Password { get; set; }
        /// <summary>
        /// 账户
        /// </summary>

        public string AdminName { get; set; }
    }
}
