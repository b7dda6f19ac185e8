namespace MySystem
{
    class ConfigModel { }

    /// <summary>
    /// Settings for one RabbitMQ connection and the queue, exchange and routing key it uses.
    /// </summary>
    public class RabbitMqConfigModel
    {
        //ip	端口	账号	密码	Vhost	创建的队列名称
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string VirtualHost { get; set; }
        public string QueueName { get; set; }
        //是否持久化，是就填写true
        public bool DurableQueue { get; set; }
        /// <summary>
        /// 交换机名称
        /// </summary>
        public string ExchangeName { get; set; }
        /// <summary>
        /// 发布和订阅者之间的关系
        /// </summary>
        public ExchangeTypeEnum ExchangeType { get; set; }
        /// <summary>
        /// 路由key
        /// </summary>
        public string RoutingKey { get; set; }
        /// <summary>
        /// 是否持久化，是就填写true
        /// </summary>
        public bool DurableMessage { get; set; }
    }
}
