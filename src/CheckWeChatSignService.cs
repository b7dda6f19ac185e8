/*
 * Polls WeChat for the applyment state of every merchant sign in the Redis list "WeChatSignList"
 * and moves each merchant's records forward to match. A to-be-signed state stores the signing URL.
 * A finished state closes the WeChat side and, once Alipay has also confirmed, the merchant. A
 * rejected state records the reason and marks both records as failed. Any other state only saves
 * the sub-merchant id when one is returned. Finished and rejected signs are removed from the list,
 * and completion is reported to "PublicBack".
 */
using Library;
using MySystem.PxcModels;
using WebCMSEntities = MySystem.PxcModels.WebCMSEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MySystem.Models;

namespace MySystem
{
    public class CheckWeChatSignService
    {
        CheckWeChatSignService()
        {
        }
        public static readonly CheckWeChatSignService Instance = new CheckWeChatSignService();
        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            // Any exception stops the whole run. No sign is removed from the list and no
            // completion message is sent; only the log entry is written.
            try
            {
                //业务逻辑
                var dbcontent1 = new WebCMSEntities();
                List<MerchantSign> msds = new List<MerchantSign>();
                List<MerchantSign> signLst = RedisDbconn.Instance.GetList<MerchantSign>("WeChatSignList", 1, 10000000);
                foreach (var sign in signLst)
                {
                    // The response is read like a dictionary keyed by field name; ContainsKey is
                    // used below to check for an optional field.
                    var data2 = new WeChatFunction().QueryMerchant(sign.BusinessCode);
                    if (data2["applyment_state"].ToString() == "APPLYMENT_STATE_TO_BE_SIGNED")
                    {
                        string url = data2["sign_url"].ToString();
                        // The Status == 0 filter means the signing URL is stored once; later runs
                        // in the same state find no record.
                        var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId && m.Status==0);
                        if(merchanta!=null)
                        {
                            merchanta.Status = 1;
                            string tmpSeo = function.CheckNull(merchanta.SeoKeyword);
                            if (string.IsNullOrEmpty(tmpSeo))
                            {
                                tmpSeo = "WeChat:" + url + ";";
                            }
                            else
                            {
                                // Unlike the Alipay entry, the WeChat URL is appended after the
                                // existing keywords, as "WeChat:<sign_url>;".
                                tmpSeo = tmpSeo + "WeChat:" + url + ";";
                            }
                            merchanta.SeoKeyword = tmpSeo;

                            var merchant = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                            // Status was just set to 1, so this depends on QueryCount > 0, which
                            // the Alipay check sets once a confirm code exists.
                            if(merchanta.Status > 0 && merchanta.QueryCount > 0)
                            {
                                merchant.Status = 1;
                            }

                            dbcontent1.SaveChanges();

                            RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);
                        }
                    }
                    else if (data2["applyment_state"].ToString() == "APPLYMENT_STATE_FINISHED")
                    {
                        //审核通过
                        var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId && m.Status == 1);
                        if (merchanta != null)
                        {
                            merchanta.Status = 2;
                            RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);

                            var merchant = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                            // QueryCount 2 is set by the Alipay check on confirm success, so
                            // MerchantInfo reaches status 2 only when both channels are done.
                            if (merchant != null && merchanta.Status == 2 && merchanta.QueryCount == 2)
                            {
                                merchant.Status = 2;

                            }

                            dbcontent1.SaveChanges();

                            if (merchant != null && merchanta.Status == 2 && merchanta.QueryCount == 2)
                            {
                                // The per-user list "TmpMerchantInfo:<UserId>" is rewritten
                                // without this merchant by clearing the key and adding back the
                                // rest.
                                var lsms = RedisDbconn.Instance.GetList<MySystem.Models.MerchantInfo>("TmpMerchantInfo:" + merchant.UserId.ToString(), 1, 1000000);
                                var thems = lsms.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                                if (thems != null)
                                {
                                    lsms.Remove(thems);
                                    RedisDbconn.Instance.Clear("TmpMerchantInfo:" + merchant.UserId.ToString());
                                    RedisDbconn.Instance.AddList("TmpMerchantInfo:" + merchant.UserId.ToString(), lsms.ToArray());
                                }
                            }

                            msds.Add(sign);
                        }
                    }
                    else if (data2["applyment_state"].ToString() == "APPLYMENT_STATE_REJECTED")
                    {
                        var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                        if (merchanta != null)
                        {
                            string tmpSeo = function.CheckNull(merchanta.SeoDescription);
                            if(string.IsNullOrEmpty(tmpSeo))
                            {
                                tmpSeo = "WeChat:" + data2["reject_reason"].ToString() + ";";
                            }
                            else
                            {
                                // Each earlier "WeChat:...;" segment is stripped before the new
                                // reason is appended, so only the latest reason is kept.
                                tmpSeo = Regex.Replace(tmpSeo, "WeChat:.*?;", "");
                                tmpSeo = tmpSeo + "WeChat:" + data2["reject_reason"].ToString() + ";";
                            }
                            merchanta.SeoDescription = tmpSeo;
                            // Status -1 marks the WeChat side as rejected.
                            merchanta.Status = -1;
                            dbcontent1.SaveChanges();
                            RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);

                            var merchant = dbcontent1.MerchantInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                            if (merchant != null)
                            {
                                // The merchant is marked failed as well, and its cache entry
                                // "MerchantInfo:<id>" is overwritten.
                                merchant.Status = -1;
                                dbcontent1.SaveChanges();
                                RedisDbconn.Instance.Set("MerchantInfo:" + sign.MerchantAddInfoId.ToString(), merchant);
                            }
                            msds.Add(sign);
                        }
                    }
                    else
                    {
                        // In any other state the sign is not added for removal, so it is polled
                        // again next run; only a returned sub_mchid is stored.
                        string subMchid = "";
                        if(data2.ContainsKey("sub_mchid"))
                        {
                            subMchid = data2["sub_mchid"].ToString();
                            var merchanta = dbcontent1.MerchantAddInfo.FirstOrDefault(m => m.Id == sign.MerchantAddInfoId);
                            if (merchanta != null)
                            {
                                merchanta.SubMchid = subMchid;
                                dbcontent1.SaveChanges();
                                RedisDbconn.Instance.Set("MerchantAddInfo:" + sign.MerchantAddInfoId.ToString(), merchanta);
                            }
                        }
                    }
                }
                if (msds.Count > 0)
                {
                    foreach (var ms in msds)
                    {
                        // Each finished sign is taken out where it stands, so a sign that was
                        // added while this job ran stays listed.
                        RedisDbconn.csredis.LRem("WeChatSignList", 1, ms);
                    }
                }

                jobInfo.Status = 1;
                jobInfo.Msg = "执行完成";
                // The job is marked done and sent back as JSON to the "PublicBack" queue.
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public:merchant:signerr");
            }
        }

    }
}
