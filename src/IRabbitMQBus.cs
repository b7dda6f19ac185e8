namespace MySystem
{
    /// <summary>
    /// 交换机类型
    /// </summary>
    public enum ExchangeTypeEnum
    {
        /// <summary>
        /// 广播式
        /// </summary>
        fanout = 1,
        /// <summary>
        /// 直接匹配routingKey
        /// </summary>
        direct = 2,
        /// <summary>
        /// 模糊匹配routingKey
        /// </summary>
        topic = 3,
        /// <summary>
        /// 模糊匹配header值
        /// </summary>
        header = 4
    }



    /// <summary>
    /// 消费方处理结果
    /// </summary>
    public enum ProcessingResultsEnum
    {
        /// <summary>
        /// 接受处理
        /// </summary>
        Accept = 0,
        /// <summary>
        /// 处理失败，需要重试
        /// </summary>
        Retry = 1,
        /// <summary>
        /// 处理失败，无需重试
        /// </summary>
        Reject = 2
    }
}
