/*
 * Hosted background service whose loop only waits 50 ms per pass until the host stops; the
 * continuation run after each delay does nothing.
 */
using Microsoft.Extensions.Hosting;
using MySystem;
using System;
using System.Threading;
using System.Threading.Tasks;

public class TradeService : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            int timespan = 50;
                                 
            await Task.Delay(timespan).ContinueWith(tsk =>
            {

            });
        }
    }
}
