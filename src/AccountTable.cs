using System;

namespace MySystem
{
    /// <summary>
    /// One record of an account entry, with its amount and the brand kind it belongs to.
    /// </summary>
    public class AccountTable
    {

        public AccountTable()
        {
        }
        /// <summary>
        /// 编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 落地金额（余额*50%）
        /// </summary>
        public decimal DoMoney { get; set; }
        /// <summary>
        /// 0-融易送，1-委buy
        /// </summary>
        public int BrandKind { get; set; }
    }
}
