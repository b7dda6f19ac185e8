/*
 * Hosted background service that, every 10 seconds until the host stops, pops one entry from the
 * "TimerStat" Redis list, deserializes it into a JobMqMsg and hands it to StatTimerService.Start.
 * Exceptions are printed and polling continues.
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
public class TimerStatTimer : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            int timespan = 1000 * 10;

            await Task.Delay(timespan).ContinueWith(tsk =>
            {
                try
                {
                    DoWorks();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }
    }

    private void DoWorks()
    {
        var jsonContent = RedisDbconn.Instance.RPop<string>("TimerStat");
        // A null or empty pop means the list had nothing to process, so that pass does no work.
        if (!string.IsNullOrEmpty(jsonContent))
        {
            var jobMsg = JsonConvert.DeserializeObject<JobMqMsg>(jsonContent);
            StatTimerService.Instance.Start(jobMsg);
        }
    }

}
