/*
 * Drains a named queue of JSON flux records for a job message and replies with the outcome. Start
 * checks the order string, pops each record, turns it into a string dictionary and passes it to
 * ProfitHelper. A record that fails is logged to public_err and skipped, so draining continues.
 * When the queue is empty, Start sets the job's status and message and publishes the job back on
 * SycnTableDataBack.
 */
using System;
using System.Collections.Generic;
using MySystem.Helper;
using Newtonsoft.Json;

namespace MySystem
{
    /// <summary>
    /// 异步流水
    /// </summary>
    public class SycnFluxRecordService
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static readonly SycnFluxRecordService Instance = new SycnFluxRecordService();
        private SycnFluxRecordService()
        {

        }
        public void Start(JobMqMsg jobInfo)
        {
            string err = "";
            try
            {
                var order = jobInfo.OrderString;
                // Only orders shaped "Sp:<queue>:Sycn" are processed; any other order returns
                // without a reply.
                if (order.StartsWith("Sp:") && order.EndsWith(":Sycn"))
                {
                    // For "Sp:FluxQ:Sycn", Split gives ["Sp","FluxQ","Sycn"], so the queue key is
                    // "FluxQ".
                    var redisQueueKeyName = order.Split(':')[1];
                    // Stays "success" unless a record fails, after which it holds the message of
                    // the latest failure.
                    var excStatus = "success";
                    var haveData = true;
                    while (haveData)
                    {
                        // An empty or null result ends the loop, so each call drains whatever the
                        // queue holds at that time.
                        var data = TendisDbconn.Instance.RPop<string>(redisQueueKeyName);
                        if (!string.IsNullOrEmpty(data))
                        {
                            // Catching each record separately keeps one bad record from stopping
                            // the rest of the queue.
                            try
                            {
                                var addLogList = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
                                ProfitHelper.Instance.StartListenFluxDo(addLogList);
                            }
                            catch (Exception recEx)
                            {
                                var errData = new Dictionary<string, string>();
                                errData.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                errData.Add("ErrMsg", data + ":" + recEx.ToString());
                                TendisDbconn.Instance.AddList("public_err", errData);
                                excStatus = recEx.Message;
                            }
                        }
                        else
                        {
                            haveData = false;
                        }
                    }
                    // Status is 1 with a completion message when every record succeeded, otherwise
                    // 0 with the last error text.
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
                    // Failures outside the record loop, such as a null order string, are written
                    // with a timestamp to public_service.
                    TendisDbconn.Instance.AddList("public_service", DateTime.Now + ":" + ex.ToString());
                }
            }
        }
    }
}
