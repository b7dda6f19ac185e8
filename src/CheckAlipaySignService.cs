/*
 * Polls Alipay for the signing state of every merchant sign queued in the Redis list
 * "AlipaySignList" and moves each merchant's stored records forward to match. A confirm state
 * turns the returned confirm URL into a QR code and records its path. A success state closes the
 * Alipay side. A cancel state records the reason and marks both merchant records as failed. Each
 * database change is also written to its Redis cache key. Signs that reach success or cancel are
 * then taken off the list, and completion is reported to the "PublicBack" queue.
 */
using Library;
using MySystem.Models;
using MySystem.PxcModels;
using WebCMSEntities = MySystem.PxcModels.WebCMSEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MySystem
{
    public class CheckAlipaySignService
    {
        CheckAlipaySignService()
        {
        }
        /// <summary>
        /// The constructor is private, so this shared instance is the only one.
        /// </summary>
        public static readonly CheckAlipaySignService Instance = new CheckAlipaySignService();
        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            // If any sign throws, the rest are skipped and no sign is removed from the list. No
            // completion message goes to PublicBack, and only the log entry is written.
            try
            {
                //业务逻辑
                var dbcontent1 = new WebCMSEntities();
                // Collects the signs that reached a final state in this run, so they can be
                // removed from the Redis list after the loop.
                List<MerchantSign> msds = new List<MerchantSign>();
                List<MerchantSign> signLst = RedisDbconn.Instance.GetList<MerchantSign>("AlipaySignList",1,10000000);
                foreach (var sign in signLst)
                {
                    var str = new AlipayFunction(null).QuerySignStatus(sign.BusinessCode);
                    var data2 = LitJson.JsonMapper.ToObject(str);
                    // Only a response with code "10000" is acted on; for any other code the sign
                    // stays queued and is polled again on the next run.
                    if(data2["alipay_open_agent_order_query_response"]["code"].ToString()=="10000")
                    {
                        if (data2["alipay_open_agent_order_query_response"]["order_status"].ToString() == "MERCHANT_CONFIRM")
                        {
                            string url = data2["alipay_open_agent_order_query_response"]["confirm_url"].ToString();
                            // The QueryCount == 0 filter makes the QR code get generated only once
                            // per merchant; later runs that still see MERCHANT_CONFIRM find no
                            // record and do nothing.
                            var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId && m.QueryCount == 0);
                            if(merchanta!=null)
                            {
                                merchanta.QueryCount = 1;
                                //生成签名地址
                                var tmpFile = "/static/alipay_confirm_url/";
                                //获取待签名地址
                                string fileName = function.MD5_16(Guid.NewGuid().ToString());
                                //生成扫码付款二维码
                                function.CreateQRCode2(url, fileName, "/bsserver_com" + tmpFile, 6);

                                string tmpSeo = function.CheckNull(merchanta.SeoKeyword);
                                if (string.IsNullOrEmpty(tmpSeo))
                                {
                                    // The stored entry has the form
                                    // "Alipay:/static/alipay_confirm_url/<fileName>;".
                                    tmpSeo = "Alipay:"+tmpFile + fileName + ";";
                                }
                                else
                                {
                                    // The new entry is put in front of whatever keywords were
                                    // already stored, for example
                                    // "Alipay:/static/alipay_confirm_url/ab12;WeChat:<url>;".
                                    tmpSeo = "Alipay:" + tmpFile + fileName + ";" + tmpSeo;
                                }
                                merchanta.SeoKeyword = tmpSeo;

                                merchanta.SeoTitle = data2["alipay_open_agent_order_query_response"]["merchant_pid"].ToString();

                                dbcontent1.SaveChanges();

                                // The Redis copy under "MerchantAddInfo:<id>" is overwritten with
                                // the saved entity.
                                RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);
                            }
                        }
                        else if (data2["alipay_open_agent_order_query_response"]["order_status"].ToString() == "MERCHANT_CONFIRM_SUCCESS")
                        {
                            // QueryCount < 2 lets this branch run once per merchant, whether or
                            // not the confirm step was seen first.
                            var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId && m.QueryCount<2);
                            if (merchanta != null)
                            {
                                merchanta.QueryCount = 2;
                                dbcontent1.SaveChanges();
                                RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);
                                var dbprofiles = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                                // Status 2 is set by the WeChat check once that side finishes, so
                                // the temporary entry is dropped only when both channels are done.
                                if (merchanta.Status == 2 && merchanta.QueryCount == 2 && dbprofiles != null)
                                {
                                    // The per-user list "TmpMerchantInfo:<UserId>" is rebuilt by
                                    // clearing the key and adding back every remaining item.
                                    var lsms = RedisDbconn.Instance.GetList<MySystem.PxcModels.MerchantInfo>("TmpMerchantInfo:" + dbprofiles.UserId.ToString(), 1, 1000000);
                                    var thems = lsms.FirstOrDefault(m=> m.Id== sign.MerchantAddInfoId);
                                    if(thems!=null)
                                    {
                                        lsms.Remove(thems);
                                        RedisDbconn.Instance.Clear("TmpMerchantInfo:" + dbprofiles.UserId.ToString());
                                        RedisDbconn.Instance.AddList("TmpMerchantInfo:" + dbprofiles.UserId.ToString(), lsms.ToArray());
                                    }
                                }
                                // Only signs whose record was updated here are queued for removal.
                                msds.Add(sign);
                            }
                        }
                        else if (data2["alipay_open_agent_order_query_response"]["order_status"].ToString() == "MERCHANT_APPLY_ORDER_CANCELED")
                        {
                            var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                            if (merchanta != null)
                            {
                                string tmpSeo = function.CheckNull(merchanta.SeoDescription);
                                if (string.IsNullOrEmpty(tmpSeo))
                                {
                                    tmpSeo = "Alipay:"+ data2["alipay_open_agent_order_query_response"]["reject_reason"].ToString() + ";";
                                }
                                else
                                {
                                    // The lazy pattern removes each earlier "Alipay:...;" segment,
                                    // so only the latest reason is kept. For example,
                                    // "WeChat:x;Alipay:old;" becomes "WeChat:x;Alipay:new;".
                                    tmpSeo = Regex.Replace(tmpSeo, "Alipay:.*?;", "");
                                    tmpSeo = tmpSeo + "Alipay:" + data2["alipay_open_agent_order_query_response"]["reject_reason"].ToString() + ";";
                                }
                                merchanta.SeoDescription = tmpSeo;
                                // QueryCount -1 marks the Alipay side as cancelled.
                                merchanta.QueryCount = -1;
                                dbcontent1.SaveChanges();
                                RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);

                                // MerchantInfo is looked up with the same id as MerchantAddInfo.
                                var merchant = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                                if (merchant != null)
                                {
                                    merchant.Status = -1;
                                    dbcontent1.SaveChanges();
                                    RedisDbconn.Instance.Set("MerchantInfo:" + sign.MerchantAddInfoId.ToString(), merchant);
                                }
                                msds.Add(sign);
                            }
                        }
                    }
                }
                if(msds.Count>0)
                {
                    foreach(var ms in msds)
                    {
                        // Each finished sign is taken out where it stands, so a sign that was
                        // added while this job ran stays listed.
                        RedisDbconn.csredis.LRem("AlipaySignList", 1, ms);
                    }
                }


                jobInfo.Status = 1;
                jobInfo.Msg = "执行完成";
                // Completion is reported by setting Status 1 and a message, then sending the
                // serialized job to the "PublicBack" queue.
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public:merchant:signerr");
            }
        }

    }
}
