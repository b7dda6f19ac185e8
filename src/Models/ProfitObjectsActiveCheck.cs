using System;

namespace MySystem.Models
{
    /// <summary>
    /// Query parameter holder used only to carry CheckData. It has no key and maps to no table row.
    /// </summary>
    public  class ProfitObjectsActiveCheck
    {
        /// <summary>
        /// 获得奖励[设备对象] 处理，根据孤儿数据情况，判断是否可以执行，获取对应的配置，核算配置，是否可以获得,如果可以的话，写入记录，获得奖励，保存日志，
        ///（按月的发的话，需不需要要人工审核，这里已经获得了奖励，要不要收回，如果收回的话，是不是不能再获得了。）保存日志，已经无法继续处理，处理失败订单, 处理状态
        /// 标志处理成功或失败,并写入运营平台作为皮瓣数据,方便对账
        /// </summary>
        #region Fields
        
        /// <summary>
        /// Icon:查询参数
        /// </summary>				
        public String CheckData { get; set; }

        #endregion
    }

}
