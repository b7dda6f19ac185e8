using System;
using System.Threading;
using System.Threading.Tasks;
using Library;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;

namespace MySystem
{
    /// <summary>
    /// Feeds one Start(JobMqMsg) handler from a Redis list of JobMqMsg JSON, as the timers feed
    /// theirs: pops until the list is empty, then looks again after a second. An item that is not
    /// a job is logged under "JobList:&lt;list&gt;" and skipped.
    /// </summary>
    public class JobListService : BackgroundService
    {
        private readonly string listName;
        private readonly Action<JobMqMsg> handler;

        public JobListService(string listName, Action<JobMqMsg> handler)
        {
            this.listName = listName;
            this.handler = handler;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                string jsonContent = null;
                try
                {
                    jsonContent = RedisDbconn.Instance.RPop<string>(listName);
                    if (!string.IsNullOrEmpty(jsonContent))
                    {
                        handler(JsonConvert.DeserializeObject<JobMqMsg>(jsonContent) ?? throw new JsonException("empty job"));
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + jsonContent + "\r\n" + ex.ToString(), "JobList:" + listName);
                }
                await Task.Delay(1000, stoppingToken).ContinueWith(tsk => { });
            }
        }
    }
}
