/*
 * Routes a job message by an order type: a non-empty type sets the job's status and message and
 * sends the serialized job to the RabbitMQ queue "PublicBack", while an empty type pushes the
 * serialized job onto the Tendis list "MainPopWaitList". Any exception in that work is caught and
 * written to a Tendis error list, not rethrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace MySystem
{
    public class CustomerService
    {

        #region 单例模式

        CustomerService()
        {
        }
        /// <summary>
        /// The constructor is private, so this static readonly field is the one shared instance
        /// that callers reach through Instance.
        /// </summary>
        public static readonly CustomerService Instance = new CustomerService();

        #endregion

        public void Start(JobMqMsg jobInfo)
        {
            #region 数据库日志
            string dbLog = "";
            #endregion

            try
            {

              string str = jobInfo.OrderString;
              string ordertype  = "";
                if (!string.IsNullOrEmpty(str) && str.Contains(":"))
                {
                    //截取

                    string[] arr = str.Split(':');
                    string newstr = arr[1];
                    
                }
              
              
                if (!string.IsNullOrEmpty(ordertype))
                {
                    // Status is 1 only for exactly "success"; any other non-empty value gives 0
                    // and becomes the message, so "timeout" yields Status 0 and Msg "timeout".
                    jobInfo.Status = ordertype == "success" ? 1 : 0;
                    jobInfo.Msg = ordertype == "success" ? "执行完成" : ordertype;
                    RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
                }
                else
                {
                    TendisDbconn.Instance.AddList("MainPopWaitList", JsonConvert.SerializeObject(jobInfo));
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(dbLog))
                {
                    var dict = new Dictionary<string, string>();
                    dict.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dict.Add("ErrMsg", ex.ToString());
                    TendisDbconn.Instance.AddList("public_err", dict);
                }
                else
                {
                    // Entry is the local time, a colon, then the full exception text with its
                    // stack trace.
                    TendisDbconn.Instance.AddList("public_service", DateTime.Now.ToString() + ":" + ex.ToString());
                }

            }
        }
    }
}
