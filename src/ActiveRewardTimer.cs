/*
 * Polls the "ActiveReward" Redis list on a background thread that does not keep the process alive.
 * Each pass takes one entry, deserializes it into a JobMqMsg and hands it to
 * StatService.ActiveReward; every call to Start launches another such thread.
 */
using MySystem;
using Newtonsoft.Json;
using System.Threading;

/// <summary>
/// 任务系统的定时服务
/// </summary>
public class ActiveRewardTimer
{
    public static readonly ActiveRewardTimer Instance = new ActiveRewardTimer();

    private ActiveRewardTimer() { }

    /// <summary>
    /// 异步启动线程
    /// </summary>
    public void Start()
    {
        Thread thread = new Thread(DoWorks);
        thread.IsBackground = true;
        thread.Start();
    }

    private void DoWorks()
    {
        while (true)
        {
            try
            {
                var jsonContent = RedisDbconn.Instance.RPop<string>("ActiveReward");
                if (!string.IsNullOrEmpty(jsonContent))
                {
                    var jobMsg = JsonConvert.DeserializeObject<JobMqMsg>(jsonContent);
                    StatService.Instance.ActiveReward(jobMsg);
                }
            }
            catch (System.Exception)
            {
            }

            // The sleep follows both success and a swallowed exception, so a failing pass is
            // skipped and polling resumes 30 seconds later.
            Thread.Sleep(1000 * 30);
        }
    }
}
