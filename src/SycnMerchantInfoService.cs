/*
 * Handles a job whose OrderString has the form Sp:name:Sycn by popping every entry from the Redis
 * list named by the middle part, reading each as a string-to-string dictionary, and handing it to
 * ProfitHelper.StartListenMerchantDo. Once the list is empty it sends the job back with status 1
 * on the SycnTableDataBack queue. An exception stops the drain, is logged, and means no reply is
 * sent.
 */
using Library;
using MySystem.Helper;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MySystem
{
    public class SycnMerchantInfoService
    {

        public static readonly SycnMerchantInfoService Instance = new SycnMerchantInfoService();
        private SycnMerchantInfoService()
        {
        }
        public void Start(JobMqMsg jobInfo)
        {
            string ids = "";
            try
            {
                string order = jobInfo.OrderString;
                // A string such as "Sp:Sycn" also passes both checks, because the two affixes
                // overlap; its middle part is "Sycn".
                if (order.StartsWith("Sp:") && order.EndsWith(":Sycn"))
                {
                    string spname = order.Split(':', StringSplitOptions.None)[1];
                    string rtnstr = "";
                    bool flag = true;
                    while (flag)
                    {
                        // Popping stops at the first null or empty entry.
                        string postr = RedisDbconn.Instance.RPop<string>(spname);
                        if (!string.IsNullOrEmpty(postr))
                        {
                            var pomachine = JsonConvert.DeserializeObject<Dictionary<string, string>>(postr);
                            // The flag passed on depends only on the list name: a name starting
                            // with "kq_" gives true, any other gives false.
                            if (spname.StartsWith("kq_"))
                            {
                                // If the call throws, the entry is already off the list, the
                                // remaining entries stay queued, and no reply is sent.
                                ProfitHelper.Instance.StartListenMerchantDo(pomachine,true);
                            }
                            else
                            {
                                ProfitHelper.Instance.StartListenMerchantDo(pomachine, false);
                            }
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
                // ids stays empty throughout, so errors are always logged through the else branch
                // with a timestamp prefix.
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
