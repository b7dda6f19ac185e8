using System;

namespace MySystem.Models
{
    /// <summary>
    /// Reward tier configuration. KindId selects the data source that triggers the reward. The
    /// AddProfitVal fields are in cents, while the Percents fields are percentages, so the two
    /// amounts are not interchangeable.
    /// </summary>
    public  class ProfitObjectLevels
    {
        /// <summary>
        /// 获得奖励[设备对象] 处理，根据孤儿数据情况，判断是否可以执行，获取对应的配置，核算配置，是否可以获得,如果可以的话，写入记录，获得奖励，保存日志，
        ///（按月的发的话，需不需要要人工审核，这里已经获得了奖励，要不要收回，如果收回的话，是不是不能再获得了。）保存日志，已经无法继续处理，处理失败订单, 处理状态
        /// 标志处理成功或失败,并写入运营平台作为皮瓣数据,方便对账
        /// </summary>
        #region Fields
        
        public Int32 Id { get; set; }

        /// <summary>
        /// Icon:排序字段一般为排序号
        /// </summary>				
        public Int32 Sort { get; set; }

        /// <summary>
        /// Icon:本实体统计查询次数
        /// </summary>				
        public Int32 QueryCount { get; set; }

        /// <summary>
        /// Icon:信息状态：1正常，0删除等其他状态,可自行定义
        /// </summary>				
        public Int32 Status { get; set; }

        /// <summary>
        /// Icon:数据库版本号，用于并发管控
        /// </summary>				
        public Int32 Version { get; set; }

        /// <summary>
        /// Icon:创建时间
        /// </summary>				
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// Icon:更新时间
        /// </summary>				
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Icon:创建人
        /// </summary>				
        public String CreateMan { get; set; }

        /// <summary>
        /// Icon:更新人
        /// </summary>				
        public String UpdateMan { get; set; }

        /// <summary>
        /// Icon:seo标题
        /// </summary>				
        public String SeoTitle { get; set; }

        /// <summary>
        /// Icon:seo关键词
        /// </summary>				
        public String SeoKeyword { get; set; }

        /// <summary>
        /// Icon:seo描述
        /// </summary>				
        public String SeoDescription { get; set; }

        /// <summary>
        /// Icon:额外增加奖励金额/单位分
        /// </summary>				
        public Decimal DebitAddProfitVal { get; set; }

        /// <summary>
        /// Icon:额外增加奖励百分比值
        /// </summary>				
        public Decimal DebitPercents { get; set; }

        /// <summary>
        /// Icon:活动种类1:根据设备id和级别获得奖励/2:根据孤儿订单中的商户Id和级别获
        ///得奖励/3:根据孤儿订单中的set_product_sns.sn_id获得奖励/4:根据孤儿订单中
        ///的set_product_sns.sn_id获得奖励/5:根据set_term_machine_daily.pos_sn 会员
        ///获得奖励/6:根据set_term_machine_daily.pos_sn 新会员获得奖/7:根据set_money_daily.posservicecode 
        ///会员获得奖励/8:根据set_money_daily.posservicecode 新会员获得奖励
        /// </summary>				
        public Int32 KindId { get; set; }

        /// <summary>
        /// Icon:活动版本：专享版联级用户个级奖励，1：直接获得（平级奖励取绝对值，获得相同的奖励）
        /// </summary>				
        public UInt64 LevelDiff { get; set; }

        /// <summary>
        /// Icon:额外增加奖励金额/单位分
        /// </summary>				
        public Decimal AddProfitVal { get; set; }

        /// <summary>
        /// Icon:额外增加奖励百分比值
        /// </summary>				
        public Decimal Percents { get; set; }

        /// <summary>
        /// Icon:活动详情
        /// </summary>				
        public String Name { get; set; }

        /// <summary>
        /// Icon:跳过奖励层级：0：无，1：一级，2：二级
        /// </summary>				
        public Int32 LevelNumber { get; set; }

        #endregion
    }

}
