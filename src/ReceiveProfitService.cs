/*
 * Dispatches a job message on its OrderString and then reports back to the PublicBack queue. Only
 * "SplitAccount" is acted on, by starting ProfitHelper's split-account listener. Any other order
 * string does nothing but is still reported as success.
 */
using Library;
using MySystem;
using MySystem.Helper;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MySystem
{
    /// <summary>
    /// 接收分账
    /// </summary>
    public class ReceiveProfitService
    {
        public static readonly ReceiveProfitService Instance = new ReceiveProfitService();
        private ReceiveProfitService()
        { 
        }

        public void Start(JobMqMsg jobInfo)
        {
            string operationUserId = "";
            try
            {
                string OrderString = jobInfo.OrderString;
                string Rsp = "success";
                switch (OrderString)
                {
                    // Starts listening for split-account messages through ProfitHelper. The order
                    // has no ':', so FileName is the first (only) segment, the whole order string.
                    case "SplitAccount":
                        {
                            string FileName = OrderString.Split(':')[0];
                            ProfitHelper.Instance.StartListenSplitAccount();
                        }
                        break;
                }
                // Rsp is never changed from "success", so every job that reaches this point is
                // reported with Status 1. Exceptions skip the reply and are only logged.
                jobInfo.Status = (Rsp == "success") ? 1 : 0;
                jobInfo.Msg = Rsp == "success" ? "执行完成" : Rsp;
                MySystem.RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(operationUserId))
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dic.Add("ErrMsg", ex.ToString());
                    function.WriteLog(JsonConvert.SerializeObject(dic), "public_err");
                }
                else
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
                }
            }
        }
    }
}
