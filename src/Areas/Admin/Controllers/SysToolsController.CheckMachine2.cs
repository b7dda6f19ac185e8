/*
 * Re-checks one machine from the PosMachinesTwo table against the trade-side records in spdb and
 * corrects its binding, credit-card trade total, activation state, owner and merchant link.
 * CheckMachine2Do first validates the maker code and SN, then copies binding data from BindRecord
 * and recomputes CreditTrade from TradeRecord by brand. When AddActPrize is 1 it fills the SEO
 * keyword from the latest ActivateRecord and calls AddAct. Machines that already have a buyer only
 * get their activation checked. The others are assigned to the maker and linked to an existing or
 * newly built merchant record.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    public partial class SysToolsController : BaseController
    {
        /// <summary>
        /// Returns "success" or a message string instead of throwing, so each early return leaves
        /// any changes already saved through db in place.
        /// </summary>
        [HttpPost]
        public string CheckMachine2Do(string MakerCode,string PosSn, string MerNo = "", int AddActPrize = 0)
        {
            if (string.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            if (string.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }
            PosMachinesTwo pos  = db.PosMachinesTwo.FirstOrDefault(m=>m.PosSn==PosSn);
            if (pos == null)
            {
                return "机具SN不存在";
            } 
            Users me=  db.Users.FirstOrDefault(m=>m.MakerCode==MakerCode);
            if (me==null)
            {
                return "创客编号不存在";
            }
            // An unbound machine with a BindRecord is marked bound at the record's time, and the
            // record's MerNo replaces the MerNo passed in for the merchant lookup below.
            if (pos.BindingState == 0)
            {
                var bind=spdb.BindRecord.FirstOrDefault(m=>m.MerSnNo==PosSn);
                if (bind != null)
                {
                    pos.BindingState = 1;
                    pos.BindingTime = bind.CreateTime;
                    db.SaveChanges();
                    MerNo = bind.MerNo;
                }
            }
            //处理流水
            decimal CreditAmt = 0;
            // CreditTrade is only recomputed when trades exist for this SN, and each brand filters
            // on its own ProductType. Most branches divide the sum by 100, so a sum of 150000
            // becomes 1500, but brand 2 keeps the raw sum. A BrandId not listed here stores 0.
            if (spdb.TradeRecord.Any(m=>m.TradeSnNo==pos.PosSn)){
                if (pos.BrandId == 1)
                {
                    CreditAmt = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "1" && m.SerEntryMode != "N" && m.MerNo.StartsWith("M700")).Sum(m => m.TradeAmount) / 100; //开钱贷记卡
                }
                else if (pos.BrandId == 2) //达签账户版
                {
                    CreditAmt = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "2").Sum(m => m.TradeAmount);
                }
                else if (pos.BrandId == 3) //开钱Pro账户版
                {
                    CreditAmt = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "1" && m.SerEntryMode != "N" && m.MerNo.StartsWith("M900")).Sum(m => m.TradeAmount) / 100;
                }
                else if (pos.BrandId == 4 || pos.BrandId == 5 || pos.BrandId == 8 || pos.BrandId == 9) //开钱S1贷记卡
                {
                    CreditAmt = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "4" ).Sum(m => m.TradeAmount) / 100; //开钱S1 手刷
                }
                else if (pos.BrandId == 6) //开钱S1Pro
                {
                    CreditAmt = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "6").Sum(m => m.TradeAmount) / 100; 
                }
                pos.CreditTrade = CreditAmt;
                db.SaveChanges();
                // Runs only after the new total is saved, so StatTradeAmount works from the
                // updated machine row.
                StatTradeAmount(pos.PosSn);
            }
            if (AddActPrize == 1)
            {
                // A keyword that is empty or "0" is replaced by the SeoTitle of the newest
                // ActivateRecord for the SN, picked by the highest Id.
                if (string.IsNullOrEmpty(pos.SeoKeyword) || pos.SeoKeyword == "0")
                {
                    if (spdb.ActivateRecord.Any(m => m.SnNo == pos.PosSn))
                    {
                        var actlog = spdb.ActivateRecord.Where(m => m.SnNo == pos.PosSn).OrderByDescending(m => m.Id).FirstOrDefault() ??
                                     new MySystem.SpModels.ActivateRecord();
                        pos.SeoKeyword = actlog.SeoTitle;
                        db.SaveChanges();
                    }
                } 
                AddAct(pos.Id);
            }
            // A machine that already has a buyer keeps its owner, and only its activation is
            // evaluated against the 1000 credit threshold.
            if (pos.BuyUserId > 0)
            {
                if (pos.CreditTrade < 1000)
                {
                    db.SaveChanges();
                    return "该机具贷记卡累计交易不足1000";
                }
                // Crossing the threshold for the first time activates the machine, and its bound
                // merchant, if found, is marked active with today's standard date.
                if (pos.CreditTrade >= 1000 && pos.ActivationState == 0)
                {
                    pos.ActivationState = 1;
                    pos.ActivationTime = DateTime.Now;
                    var p = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                    if (pos.ActivationState == 1 && p != null)
                    {
                        p.ActiveStatus = 1;
                        p.MerStandardDate = DateTime.Now;
                        RedisDbconn.Instance.Clear("PosMerchantInfo:" + p.Id);
                    }
                }

                else if (pos.CreditTrade >= 1000 && pos.ActivationState == 1)
                {
                    if (AddActPrize == 1)
                    {
                        return "激活奖励已补录";
                    }
                    return "数据正常，无需补录";
                }
                db.SaveChanges();
                RedisDbconn.Instance.Clear("PosMachinesTwo:" + pos.Id);
                return "success";
            }
            else
            {
                // With no buyer yet, the given maker becomes both user and buyer before the
                // threshold check runs.
                pos.UserId = me.Id;
                pos.BuyUserId = me.Id;
                if ( pos.CreditTrade >= 1000 && pos.ActivationState==0)
                {
                    pos.ActivationState = 1;
                    pos.ActivationTime = DateTime.Now;
                }
                // Every path below either replaces this placeholder with a looked-up or newly
                // built record or returns early.
                var merInfo = new PosMerchantInfo();
                if (!string.IsNullOrEmpty(MerNo))
                {
                    merInfo = db.PosMerchantInfo.FirstOrDefault(m => m.KqMerNo == MerNo);
                    if (merInfo == null)
                    {
                        // topUserId is the first id in ParentNav after commas are trimmed and
                        // doubled commas collapsed; for example ",12,,34," becomes "12,34", so
                        // topUserId = 12.
                        int topUserId = 0;
                        if (!string.IsNullOrEmpty(me.ParentNav)) {
                            var parentNav = me.ParentNav.Trim(',').Replace(",,", ",").Split(',');
                            topUserId = int.Parse(parentNav[0]);
                        }
                        var bind = spdb.BindRecord.FirstOrDefault(m => m.MerNo == MerNo);
                        if (bind == null)
                        {
                            return "该机具尚未绑定";
                        }
                        // Both a BindRecord and a Merchants row must exist for MerNo before a
                        // merchant can be built from the Merchants data.
                        var Mer = spdb.Merchants.FirstOrDefault(m => m.MerNo == MerNo);
                        if (Mer == null)
                        {
                            return "该机具尚未绑定";
                        }
                        var pos2 = new PosMerchantInfo()
                        {
                            CreateDate = Mer.CreateTime,
                            UpdateDate = Mer.UpdateTime,
                            TopUserId = topUserId,
                            MerUserType = me.MerchantType,
                            BrandId = int.Parse(Mer.ProductType),
                            SnStoreId = pos.StoreId,
                            SnType = pos.PosSnType,
                            UserId = me.Id,
                            MgrName = Mer.AgentName,
                            MerStatus = 1,
                            KqSnNo = Mer.SnNo,
                            KqMerNo = Mer.MerNo,
                            MerIdcardNo = Mer.MerIdcardNo,
                            MerRealName = Mer.MerRealName,
                            MerchantMobile = Mer.MerMobile,
                            MerchantName = Mer.MerName,
                            MerchantNo = Mer.MerNo
                        };
                        db.PosMerchantInfo.Add(pos2);
                        merInfo = pos2;

                       
                            // Points the MachineForMerNo entry for this merchant number at this
                            // machine, adding one if none exists.
                            var sn = db.MachineForMerNo.FirstOrDefault(m => m.MerNo == pos2.MerchantNo);
                            if (sn==null)
                            {
                                db.MachineForMerNo.Add(new MachineForMerNo
                                {
                                    MerNo = pos2.MerchantNo,
                                    SnId = pos.Id
                                });
                            }
                            else
                            {
                                sn.SnId = pos.Id;
                            } 

                    }
                }
                else
                {
                    // Without a MerNo, the merchant can only be found through an existing
                    // BindMerchantId.
                    if (pos.BindMerchantId > 0)
                    {
                        merInfo = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                    }
                    else
                    {
                        return "找不到机具所属商户";
                    }
                
                }
                merInfo.UserId = me.Id;
                if (pos.ActivationState == 1)
                {
                    merInfo.ActiveStatus = 1;
                    merInfo.MerStandardDate = DateTime.Now;
                }

                // Saves first so a newly added merchant gets its database Id before BindMerchantId
                // copies it; an existing binding is left as it is.
                db.SaveChanges();
                if (pos.BindMerchantId == 0)
                {
                    pos.BindMerchantId = merInfo.Id;
                }
                db.SaveChanges();
                // Clears the keys for both the merchant and the machine after the final save.
                RedisDbconn.Instance.Clear("PosMerchantInfo:" + merInfo.Id);
                RedisDbconn.Instance.Clear("PosMachinesTwo:" + pos.Id);
                return "success";
            }

        } 
    }
}
