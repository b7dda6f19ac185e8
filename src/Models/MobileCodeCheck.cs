using System;

namespace MySystem.Models
{
    /// <summary>
    /// 手机验证码表
    /// </summary>
    public class MobileCodeCheck
    {
        /// <summary>
        /// 手机
        /// </summary>
        
        public string Mobile { get; set; }
        /// <summary>
        /// 验证码时间
        /// </summary>
        
        public DateTime? CheckCodeTime { get; set; }
        /// <summary>
        /// 验证码序列号
        /// </summary>
        
        public string CheckNo { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        
        public string CheckCode { get; set; }
    }
}
