/*
 * Drains the Redis list "ConsumerOrdersStat", which AlipayPayBackService fills with one RefundItem
 * per settled order, and sends each item back to its payment channel as a refund. PayMode 1 goes
 * through AlipayFunction.Refund and PayMode 2 through WeChatFunction.Refund with the merchant's
 * SubMchid; any other value counts as a failure. A successful refund sets the ConsumerOrders row
 * named by ProfitId to Status 1, and failures are logged to ConsumerOrdersRefundFail. Start runs
 * the drain and then reports completion on the "PublicBack" queue.
 */
using Library;
using MySystem.PxcModels;
using Pomelo.EntityFrameworkCore.MySql.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem
{
    public class ConsumerOrdersReturnDoService
    {
        ConsumerOrdersReturnDoService()
        {
        }
        public static readonly ConsumerOrdersReturnDoService Instance = new ConsumerOrdersReturnDoService();
        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string currResponseMsg = "";
            try
            {
                //业务逻辑
                DoRefund();
                string msg = "success";
                //返回消息
                jobInfo.Status = msg == "success" ? 1 : 0;
                jobInfo.Msg = msg == "success" ? "执行完成" : msg;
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




        void DoRefund()
        {
            bool hasdh = true;
            // Runs until RPop returns null, so every item queued at that moment, and any pushed
            // meanwhile, is handled in one call.
            while (hasdh == true)
            {
                RefundItem tmpref = RedisDbconn.Instance.RPop<RefundItem>("ConsumerOrdersStat");
                if (tmpref != null)
                {
                    bool bo = false;
                    var dbcontent1 = new WebCMSEntities();
                    // Each item has its own try, so one failing refund is logged and the drain
                    // goes on; popped items are never pushed back, so a failed refund is not
                    // retried here.
                    try
                    {
                    if(tmpref.PayMode==1)
                    {
                        // The amount is sent with two decimals, e.g. 3.5 becomes "3.50"; only a
                        // response code of "10000" counts as success.
                        string refundReply = new AlipayFunction(null).Refund(tmpref.TradeNo, tmpref.RefundMoney.ToString("f2"), "YOUR_ALIPAY_APP_AUTH_TOKEN");
                        var data2 = LitJson.JsonMapper.ToObject(refundReply);
                        if(data2["alipay_trade_refund_response"]["code"].ToString()=="10000")
                        {
                            bo = true;
                        }
                    }
                    else if(tmpref.PayMode==2)
                    {
                        string mch_appId = "YOUR_WECHAT_APP_ID";
                        string mch_id = "YOUR_WECHAT_MCH_ID";
                        // A missing merchant falls back to an empty entity, so the refund is still
                        // attempted with whatever SubMchid that gives instead of throwing here.
                        var dbmerAdd = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == tmpref.MerchantId) ?? new MerchantAddInfo();
                        var dbmer = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == tmpref.MerchantId) ?? new MerchantInfo();

                        string tmemchanid = dbmerAdd.SubMchid;

                        string memname = dbmer.Name;
                        //订单号不同次退款不同多次退款需要生成新的退款号（长度限制64）
                        string outOrderNo = DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8);
                        // outOrderNo is a 17-digit timestamp down to milliseconds plus
                        // function.get_Random(8), giving a fresh refund number for every attempt.
                        var dicRet = new WeChatFunction().Refund(mch_appId, mch_id, tmemchanid, tmpref.RefundMoney, tmpref.TotalMoney, tmpref.TradeNo, outOrderNo);
                        // Without a status key, or with any value other than SUCCESS, the refund
                        // counts as failed.
                        if(dicRet.ContainsKey("status"))
                        {
                            if(dicRet["status"]== "SUCCESS")
                            {
                                bo = true;
                            }
                        }
                    }


                    if (bo)
                    {
                        var dbuserprofit = dbcontent1.ConsumerOrders.FirstOrDefault(m => m.Id == tmpref.ProfitId);
                        if (dbuserprofit != null)
                        {
                            dbuserprofit.Status = 1;
                            dbcontent1.SaveChanges();
                        }
                    }
                    else
                    {
                        function.WriteLog(DateTime.Now.ToString() + ":" + Newtonsoft.Json.JsonConvert.SerializeObject(tmpref), "ConsumerOrdersRefundFail");
                    }
                    }
                    catch (Exception ex)
                    {
                        function.WriteLog(DateTime.Now.ToString() + ":" + Newtonsoft.Json.JsonConvert.SerializeObject(tmpref) + ":" + ex.ToString(), "ConsumerOrdersRefundFail");
                    }
                    // Runs after both success and a caught failure, so each item's context is
                    // disposed before the next pop.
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
