/*
 * Hourly hosted job that rebuilds the "TeamPersonDayTop" and "TeamDayTop" Redis lists from the
 * same-named database sets, filling each with record Ids taken in descending ActMerNum order. Each
 * pass opens its own WebCMSEntities context and disposes it in finally, whether the rebuild
 * succeeds or throws.
 */
using Microsoft.Extensions.Hosting;
using MySystem;
using MySystem.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public class TeamTopService : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // 1000 * 60 * 60 ms is one hour, and the first rebuild runs only after the first hour
            // has passed.
            int timespan = 1000 * 60 * 60;

            await Task.Delay(timespan).ContinueWith(tsk =>
            {
                var myContainer = new WebCMSEntities();
                try
                {

                var count = myContainer.TeamPersonDayTop;
                // Only Id and ActMerNum are projected, and the ordering is part of the query
                // before ToList loads the rows.
                var topList = count.Select(m => new { m.Id, m.ActMerNum}).OrderByDescending(m=>m.ActMerNum).ToList();

                // Clearing first keeps Ids from piling up across runs; if a later step throws, the
                // list stays empty or partial until the next hourly run.
                RedisDbconn.Instance.Clear("TeamPersonDayTop");

                foreach (var info in topList)
                {
                    RedisDbconn.Instance.AddList("TeamPersonDayTop", info.Id);
                }


                var countday = myContainer.TeamDayTop;
                var topListDay = countday.Select(m => new { m.Id, m.ActMerNum }).OrderByDescending(m => m.ActMerNum).ToList();

                RedisDbconn.Instance.Clear("TeamDayTop");

                foreach (var info in topListDay)
                {
                    RedisDbconn.Instance.AddList("TeamDayTop", info.Id);
                }

                }
                catch (Exception)
                {
                    // A failed rebuild is retried on the next hourly run.
                }
                finally
                {
                    myContainer.Dispose();
                }
            });
        }
    }
}
