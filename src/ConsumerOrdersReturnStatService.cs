/*
 * Handles one job message: starts ProfitHelper's trade listening, then stamps the same JobMqMsg
 * with a status and text and sends it as JSON under the name "PublicBack". Any exception is
 * logged, not rethrown, so a failed run sends no reply.
 */
using Library;
using MySystem.Helper;
using Pomelo.EntityFrameworkCore.MySql.Storage;
using System;
using System.Collections.Generic;

namespace MySystem
{
    public class ConsumerOrdersReturnStatService
    {
        /// <summary>
        /// Private, so callers use the shared Instance.
        /// </summary>
        ConsumerOrdersReturnStatService()
        {
        }
        public static readonly ConsumerOrdersReturnStatService Instance = new ConsumerOrdersReturnStatService();
        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string currResponseMsg = "";
            try
            {
                //业务逻辑
                ProfitHelper.Instance.StartListenTradeDo();
                string msg = "success";
                //返回消息
                jobInfo.Status = msg == "success" ? 1 : 0;
                jobInfo.Msg = msg == "success" ? "执行完成" : msg;
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                // A non-empty currResponseMsg sends a JSON record of time and exception to the
                // "public_err" log; otherwise a timestamped line goes to "public_service".
                if (!string.IsNullOrEmpty(currResponseMsg))
                {
                    Dictionary<string, string> dicErr = new Dictionary<string, string>();
                    dicErr.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dicErr.Add("ErrMsg", ex.ToString());
                    function.WriteLog(Newtonsoft.Json.JsonConvert.SerializeObject(dicErr), "public_err");
                }
                else
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
                }
            }
        }

    }
}
