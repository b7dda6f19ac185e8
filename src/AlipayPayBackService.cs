/*
 * Drains the Redis list "PayCallBack" of JSON payment notices and settles each matching consumer
 * order. Each notice's out_trade_no is mapped through ConsumerOrderForNo to a ConsumerOrders row
 * that must still be unpaid (Status 0) and whose PayMoney equals the notified total_fee. That row
 * is marked paid and saved, then announced on the "Pop:ConsumerOrders" queue and pushed onto Redis
 * lists. ConsumerOrdersReturnDoService later drains one of those lists, "ConsumerOrdersStat", to
 * issue refunds. Start runs the drain and then reports completion on the "PublicBack" queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library;
using MySystem.PxcModels;

namespace MySystem
{
    public class AlipayPayBackService
    {
        AlipayPayBackService()
        {
        }
        public static readonly AlipayPayBackService Instance = new AlipayPayBackService();
        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string currResponseMsg = "";
            try
            {
                //业务逻辑
                dosomething();
                string msg = "success";
                //返回消息
                jobInfo.Status = msg == "success" ? 1 : 0;
                jobInfo.Msg = msg == "success" ? "执行完成" : msg;
                // Reached only after the list is empty; an exception while draining skips this
                // reply and is only logged below.
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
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

        private void dosomething()
        {
            bool hasdh = true;
            // Loops until RPop returns null or an empty string, so one Start call handles every
            // notice queued at that moment, including ones pushed while it runs.
            while (hasdh == true)
            {
                string dhmsg = RedisDbconn.Instance.RPop<string>("PayCallBack");//提出消息
                if (!string.IsNullOrEmpty(dhmsg))
                {
                    // Any exception while parsing or saving ends the whole drain in Start's catch;
                    // notices still in the list wait for the next run.
                    var data2 = LitJson.JsonMapper.ToObject(dhmsg);
                    string OrderNo = data2["out_trade_no"].ToString();//订单号
                    string pay_trad_no = data2["transaction_id"].ToString();//微信支付流水
                    decimal totalMoney = decimal.Parse(function.CheckNum(data2["total_fee"].ToString()));//支付金额                    
                    var dbcontent1 = new WebCMSEntities();

                    var dborder = dbcontent1.ConsumerOrderForNo.FirstOrDefault(m=> m.OrderNo == OrderNo);
                    if(dborder!=null)
                    {
                        // Requiring Status 0 makes repeated notices for the same order harmless:
                        // once the first sets Status 1, later ones find no row and change nothing.
                        var dbprofile = dbcontent1.ConsumerOrders.FirstOrDefault(m => m.Id == dborder.OrderIds && m.Status == 0);
                        // Decimal equality compares values, so a PayMoney of 12.50 matches a
                        // parsed total of 12.5; any other amount leaves the order unpaid.
                        if (dbprofile != null && dbprofile.PayMoney == totalMoney)
                        {
                            dbprofile.Status = 1;
                            dbprofile.UpdateDate = DateTime.Now;
                        
                            dbprofile.PayMoney = dbprofile.PayMoney;
                            dbprofile.MaxDivi = dbprofile.MaxDivi;

                            // Saved before anything is published, so the queue and Redis consumers
                            // only see orders already stored as paid.
                            dbcontent1.SaveChanges();

                            BothdisDbconn.Instance.SendMq("Pop:ConsumerOrders", dbprofile);
                            //加入统计黑名单
                            RedisDbconn.Instance.AddList("ConsumerOrdersStat", new RefundItem { PayMode = dbprofile.PayMode, TradeNo = pay_trad_no, RefundMoney = dbprofile.ReturnMoney, TotalMoney = totalMoney, MerchantId = dbprofile.MerchantId, ProfitId = dbprofile.Id });
                            //加入返佣日志黑名单
                            RedisDbconn.Instance.AddList("ConsumerOrders:Divi:List", dbprofile.Id.ToString());
                            RedisDbconn.Instance.AddList("ConsumerOrders:Divi:" + dbprofile.MerchantId.ToString(),dbprofile);
                        }
                    }
                    dbcontent1.Dispose();
                }
                else
                {
                    hasdh = false;
                }
            }
        }
    }
}
