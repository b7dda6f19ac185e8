/*
 * Hosted background service that repeatedly pops one entry from the "SycnSpServer" Redis list,
 * deserializes it into a JobMqMsg and hands it to SycnSpService.Start, stopping once the host
 * cancels the stopping token.
 */
using MySystem;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

/// <summary>
/// 任务系统的定时服务
/// </summary>
public class SycnSpTimer : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // 1000 / 10 is 100 ms, so this queue is polled about a hundred times as often as the
            // 10-second queues; each pass still takes at most one entry.
            int timespan = 1000 / 10;

            await Task.Delay(timespan).ContinueWith(tsk =>
            {
                try
                {
                    DoWorks();
                }
                catch (Exception)
                {
                    // A failed pass is skipped; polling continues on the next cycle.
                }
            });
        }
    }

    private void DoWorks()
    {
        var jsonContent = RedisDbconn.Instance.RPop<string>("SycnSpServer");
        if (!string.IsNullOrEmpty(jsonContent))
        {
            var jobMsg = JsonConvert.DeserializeObject<JobMqMsg>(jsonContent);
            SycnSpService.Instance.Start(jobMsg);
        }
    }
}
