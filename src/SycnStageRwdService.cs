/*
 * Drains a named queue of JSON stage reward records for a job message and replies when done. Start
 * checks the order string, pops records until the queue is empty, and passes each one as a string
 * dictionary to ProfitHelper's standard handler. Unlike the flux service, records are not guarded
 * one by one. A failing record ends the run in the outer catch, the remaining records stay queued
 * and no reply is published.
 */
using System;
using System.Collections.Generic;
using MySystem.Helper;
using Newtonsoft.Json;

namespace MySystem
{
    /// <summary>
    /// 异步记录阶段奖励
    /// </summary>
    public class SycnStageRwdService
    {
        /// <summary>
        /// Single shared instance; the constructor is private.
        /// </summary>
        public static readonly SycnStageRwdService Instance = new SycnStageRwdService();
        private SycnStageRwdService()
        {

        }
        public void Start(JobMqMsg jobInfo)
        {
            string err = "";
            try
            {
                var order = jobInfo.OrderString;
                if (order.StartsWith("Sp:") && order.EndsWith(":Sycn"))
                {
                    // The queue key is the middle segment, for example "StageQ" from
                    // "Sp:StageQ:Sycn".
                    var redisQueueKeyName = order.Split(':')[1];
                    var excStatus = "";
                    var haveData = true;
                    while (haveData)
                    {
                        var data = TendisDbconn.Instance.RPop<string>(redisQueueKeyName);
                        if (!string.IsNullOrEmpty(data))
                        {
                            var addLogList = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
                            ProfitHelper.Instance.StartListenStandardDo(addLogList);
                        }
                        else
                        {
                            haveData = false;
                        }
                    }
                    // Reaching this line means every popped record was handled, so the status is
                    // always 1 with the completion message.
                    excStatus = "success";
                    jobInfo.Status = excStatus == "success" ? 1 : 0;
                    jobInfo.Msg = excStatus == "success" ? "执行完成" : excStatus;
                    RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "SycnTableDataBack");
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(err))
                {
                    var data = new Dictionary<string, string>();
                    data.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    data.Add("ErrMsg", ex.ToString());
                    TendisDbconn.Instance.AddList("public_err", data);
                }
                else
                {
                    // Any exception from the run is logged with a timestamp to public_service.
                    TendisDbconn.Instance.AddList("public_service", DateTime.Now + ":" + ex.ToString());
                }
            }
        }
    }
}
