using System.Text;
using RabbitMQ.Client;

namespace MySystem
{
    /// <summary>
    /// Publishes job replies and data messages to RabbitMQ queues. The connection is opened on the
    /// first send with the settings of the "RabbitMq" section and kept for the life of the process.
    /// </summary>
    public class RabbitMQClient
    {
        public static readonly RabbitMQClient Instance = new RabbitMQClient();
        /// <summary>
        /// Connection settings; the start binds them from the "RabbitMq" section of appsettings.json.
        /// </summary>
        public static RabbitMqConfigModel Config;
        private readonly object sendLock = new object();
        private IConnection connection;
        private IModel channel;

        private RabbitMQClient()
        {
        }

        /// <summary>
        /// Sends one message to the named queue, declaring the queue first. A channel is not safe
        /// to share between threads, so sends are taken one at a time.
        /// </summary>
        public void SendMsg(string json, string queueName)
        {
            lock (sendLock)
            {
                if (channel == null || channel.IsClosed)
                {
                    connection?.Dispose();
                    var factory = new ConnectionFactory { HostName = Config.IP, Port = Config.Port, UserName = Config.UserName, Password = Config.Password, VirtualHost = Config.VirtualHost, AutomaticRecoveryEnabled = true };
                    connection = factory.CreateConnection();
                    channel = connection.CreateModel();
                }
                string exchange = Config.ExchangeName ?? "";
                channel.QueueDeclare(queueName, Config.DurableQueue, false, false, null);
                if (exchange != "")
                {
                    channel.ExchangeDeclare(exchange, Config.ExchangeType.ToString(), Config.DurableQueue);
                    channel.QueueBind(queueName, exchange, queueName);
                }
                IBasicProperties props = channel.CreateBasicProperties();
                props.Persistent = Config.DurableMessage;
                channel.BasicPublish(exchange, queueName, props, Encoding.UTF8.GetBytes(json));
            }
        }
    }
}
