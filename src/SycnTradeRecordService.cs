/*
 * Drains a Redis list of trade records when a job message asks for it, then reports back. An order
 * string of the form "Sp:<Kind>:Sycn" names the list. Items are popped from its right end one at a
 * time, parsed from JSON into a string dictionary and handed to the profit helper. Once the list
 * is empty, the job is sent back on the SycnTableDataBack queue with its status and message set.
 */
using System;
using System.Collections.Generic;
using Library;
using LitJson;
using MySystem.Helper;
using MySystem.SpModels;
using MySystem.PxcModels;
using static MySystem.Helper.ProfitHelper;
using Newtonsoft.Json;

namespace MySystem
{
    public class SycnTradeRecordService
    {
        public static readonly SycnTradeRecordService Instance = new SycnTradeRecordService();

        private SycnTradeRecordService() { }

        public void Start(JobMqMsg jobInfo)
        {
            string name = "";
            try
            {
                var OrderString = jobInfo.OrderString;
                if (OrderString.StartsWith("Sp:") && OrderString.EndsWith(":Sycn"))
                {
                    string Kind = OrderString.Split(':')[1];

                    string logArr = "";
                    bool isBreak = true;
                    while (isBreak)
                    {
                        // An empty or missing value ends the loop, so items pushed while draining
                        // are also taken before it exits.
                        string redisValue = RedisDbconn.Instance.RPop<string>(Kind);
                        if (!string.IsNullOrEmpty(redisValue))
                        {
                            // A malformed item throws here and leaves the loop. The item is
                            // already popped, so it is not retried, and no reply is sent for this
                            // job.
                            Dictionary<string, string> syncTableData = JsonConvert.DeserializeObject<Dictionary<string, string>>(redisValue);
                            // Runs once per popped item, with the parsed trade.
                            ProfitHelper.Instance.StartListenTradeDo(syncTableData);
                        }
                        else
                        {
                            isBreak = false;
                        }
                    }
                    logArr = "success";
                    // Once the list is drained, the reply carries status 1 and the completion message.
                    jobInfo.Status = logArr == "success" ? 1 : 0;
                    jobInfo.Msg = logArr == "success" ? "执行完成" : logArr;
                    RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "SycnTableDataBack");

                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dict.Add("ErrMsg", ex.ToString());
                    function.WriteLog(JsonConvert.SerializeObject(dict), "public_err");
                }
                else
                {
                    // The error is logged with the current time to the public_service log.
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
                }
            }

        }

    }
}
