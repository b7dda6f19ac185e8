/*
 * Handles a job whose OrderString has the form Sp:name:Sycn by popping every entry from the Redis
 * list named by the middle part and reading each as a string-to-string dictionary. When the list
 * is empty, it sends the job back with status 1 on the SycnTableDataBack queue. Any exception is
 * logged, and then no reply is sent.
 */
using Library;
using MySystem.Models;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MySystem
{
    public class SycnActiveRewardService
    {

        public static readonly SycnActiveRewardService Instance = new SycnActiveRewardService();
        private SycnActiveRewardService()
        {
        }
        public void Start(JobMqMsg jobInfo)
        {
            string ids = "";
            try
            {
                string order = jobInfo.OrderString;
                // Orders of any other form are ignored without a reply or a log entry.
                if (order.StartsWith("Sp:") && order.EndsWith(":Sycn"))
                {
                    // Example: "Sp:Abc:Sycn" splits into "Sp", "Abc" and "Sycn", so the list
                    // popped is "Abc".
                    string spname = order.Split(':', StringSplitOptions.None)[1];
                    string rtnstr = "";
                    bool flag = true;
                    while (flag)
                    {
                        // An empty string in the list is treated like an empty list and ends the
                        // loop.
                        string postr = RedisDbconn.Instance.RPop<string>(spname);
                        if (!string.IsNullOrEmpty(postr))
                        {
                            // An entry that is not valid JSON makes this throw; it has already
                            // left the list, and the rest stay queued.
                            var pomachine = JsonConvert.DeserializeObject<Dictionary<string, string>>(postr);
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                    // The list has been emptied, so the report has status 1.
                    rtnstr = "success";
                    jobInfo.Status = rtnstr == "success" ? 1 : 0;
                    jobInfo.Msg = rtnstr == "success" ? "执行完成" : rtnstr;
                    RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "SycnTableDataBack");
                }
            }
            catch (Exception ex)
            {
                // ids is never assigned in Start, so errors always take the plain branch and go to
                // public_service.
                if (!string.IsNullOrEmpty(ids))
                {
                    var errMsg = new Dictionary<string, string>();
                    errMsg.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    errMsg.Add("ErrMsg", ex.ToString());
                    function.WriteLog(JsonConvert.SerializeObject(errMsg), "public_err");
                }
                else
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
                }
            }
        }
    }
}
