/*
 * Admin tool actions on the SysToolsController partial class: CheckMachineDo reconciles one POS
 * machine, found by SN, with a maker user found by MakerCode, and CheckMachine2 shows the tool's
 * page. CheckMachineDo first fills the binding state from spdb bind records, then recomputes the
 * machine's credit trade total from spdb trade records by brand and calls StatTradeAmount. When
 * AddActPrize is 1 it also backfills the merchant type and may call AddAct. It then either checks
 * an already-assigned machine against the trade threshold and the 30-day window, or assigns the
 * machine to the user, links or creates its merchant and logs the call. Every outcome is a plain
 * string, "success" on completion; db is saved at several points, so earlier steps persist even
 * when a later check returns an error.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using MySystem.SpModels;
using Newtonsoft.Json;

using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 系统辅助工具
    /// </summary>
    public partial class SysToolsController : BaseController
    {
        #region 分配奖励
        // 机具未绑定用户
        //   给SN分配用户
        // 机具已激活
        //  重新分配（前提是原用户必须下级账户）补录激活奖励
        /// <summary>
        /// 检查机具信息
        /// IsPre 0不验证用户身份 1验证
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string CheckMachineDo(string MakerCode, string PosSn, string MerNo = "", int AddActPrize = 0, int IsPre = 0, int IsSend = 0)
        {
            if (string.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            if (string.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }
            // Machines, products, users and merchants live in db; bind, trade, activate and
            // merchant source records are read from spdb.
            var pos = db.PosMachinesTwo.FirstOrDefault(m => m.PosSn == PosSn);
            if (pos == null)
            {
                return "机具SN不存在";
            }
            var brand = db.KqProducts.FirstOrDefault(m => m.Id == pos.BrandId);
            var me = db.Users.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (me == null)
            {
                return "创客编号不存在";
            }

            // With IsPre 1 an unassigned machine gets this user as buyer, so it later takes the
            // already-assigned branch instead of the assignment branch. These values sit on the
            // tracked entity and are written by whichever later SaveChanges runs.
            if (IsPre == 1)
            {
                if (pos.BuyUserId == 0)
                {
                    pos.BuyUserId = me.Id;
                }
                if (pos.UserId == 0)
                {
                    pos.UserId = me.Id;
                }
            }

            // An unbound machine takes its binding time from the first bind record with its SN,
            // and MerNo is overwritten by that record's merchant number, which the assignment
            // branch then uses to find or create the merchant.
            if (pos.BindingState == 0)
            {
                //1、匹配绑定记录
                var model = spdb.BindRecord.FirstOrDefault(m => m.MerSnNo == PosSn);
                if (model != null)
                {
                    pos.BindingState = 1;
                    pos.BindingTime = model.CreateTime;
                    db.SaveChanges();
                    MerNo = model.MerNo;
                }
            }

            decimal TradeAmount = 0;
            //同步刷卡记录
            var spTrade = spdb.TradeRecord.Any(m => m.TradeSnNo == pos.PosSn);
            // Only when trade records exist is CreditTrade recomputed; otherwise the stored value
            // is kept for the threshold checks below.
            if (spTrade)
            {
                //万羽盛宏
                if (pos.BrandId == 1 )
                {
                    // Each brand filters by its own product type and extra conditions, and most
                    // divide the sum by 100; brand 2 does not. A brand outside these branches
                    // leaves TradeAmount at 0, so CreditTrade is reset to 0.
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "1" && m.SerEntryMode != "N" && m.MerNo.StartsWith("M700")).Sum(m => m.TradeAmount) / 100;
                }
                //贵州丰润
                else if (pos.BrandId == 2)
                {
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "2").Sum(m => m.TradeAmount);
                }
                //深圳鑫顺宏 
                else if (pos.BrandId == 3 )
                {
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "1" && m.SerEntryMode != "N" && m.MerNo.StartsWith("M900")).Sum(m => m.TradeAmount) / 100;
                }
                //新国都、开迅达、亿令行支付宝扫码
                else if (pos.BrandId == 4 || pos.BrandId == 5 || pos.BrandId == 8 || pos.BrandId == 9)
                {
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "4").Sum(m => m.TradeAmount) / 100;
                }
                //易通商户版
                else if (pos.BrandId == 6)
                {
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "6").Sum(m => m.TradeAmount) / 100;
                }
                //易通C
                else if (pos.BrandId == 7)
                {
                    TradeAmount = spdb.TradeRecord.Where(m => m.TradeSnNo == pos.PosSn && m.ProductType == "7" && m.TradeStatus=="00").Sum(m => m.TradeAmount) / 100;
                }
                pos.CreditTrade = TradeAmount;
                db.SaveChanges();
                StatTradeAmount(pos.PosSn);
            }

            //添加激活奖励
            if (AddActPrize == 1)
            {
                //分配给用户
                if (pos.BuyUserId == 0)
                {
                    // Saves made above (binding, credit trade) have already been written when this
                    // returns.
                    return "机具未划拨，无法补录激活奖励";
                }

                // An empty or "0" keyword counts as unset and is replaced by the SeoTitle of the
                // activate record with the highest Id.
                if (string.IsNullOrEmpty(pos.SeoKeyword) || pos.SeoKeyword == "0")
                {
                    //更新商户类型
                    var ax = spdb.ActivateRecord.Any(m => m.SnNo == pos.PosSn);
                    if (ax)
                    {
                        var ac = spdb.ActivateRecord.Where(m => m.SnNo == pos.PosSn).OrderByDescending(m => m.Id).FirstOrDefault() ?? new ActivateRecord();
                        pos.SeoKeyword = ac.SeoTitle;
                        db.SaveChanges();
                    }
                }

                // AddAct runs only if both times are set and activation came within 30 days of
                // binding; e.g. bound on day 1, activated on day 25, gives 24 days, so it runs.
                if (pos.BindingTime != null && pos.ActivationTime != null && ((DateTime)pos.ActivationTime - (DateTime)pos.BindingTime).TotalDays <= 30)
                {
                    AddAct(pos.Id);
                }

            }

            // Threshold for credit trade is 1000, or 5000 for brand 6.
            var limitAmount = 1000m;
            if (pos.BrandId == 6)
            {
                limitAmount = 5000;
            }
            //已分配给下级
            if (pos.BuyUserId > 0 )                
            {
                // E.g. CreditTrade 800 with the 1000 threshold returns the shortfall message
                // ending in "1000".
                if (pos.CreditTrade < limitAmount)
                {
                    return "该机具贷记卡累计交易不足"+ limitAmount.ToString();
                }

                // For a machine not yet activated ActivationTime is null, so this window check is
                // skipped.
                if (pos.BindingTime != null && pos.ActivationTime != null && ((DateTime)pos.ActivationTime - (DateTime)pos.BindingTime).TotalDays > 30)
                {
                    return "机具划拨后已超过30天";
                }
                //更新机具激活时间
                if (pos.CreditTrade >= limitAmount && pos.ActivationState == 0)
                {
                    pos.ActivationState = 1;
                    pos.ActivationTime = DateTime.Now;

                    //更新商户激活状态
                    var boundMerchant = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                    if (pos.ActivationState == 1 && boundMerchant != null)
                    {
                        boundMerchant.ActiveStatus = 1;
                        boundMerchant.MerStandardDate = DateTime.Now;
                    }
                }
                else if (pos.CreditTrade >= limitAmount && pos.ActivationState == 1)
                {
                    // An already-activated machine returns here without the branch's final save;
                    // the notification is queued only when AddActPrize and IsSend are both 1.
                    if (AddActPrize == 1)
                    {
                        //发送通知
                        if (IsSend == 1)
                        {
                            // The message is pushed as JSON onto the Redis list MsgPersonalQueue.
                            RedisDbconn.Instance.AddList("MsgPersonalQueue", JsonConvert.SerializeObject(new MsgPersonal()
                            {
                                UserId = pos.BuyUserId,
                                MsgType = 2,
                                Title = "补录成功通知",
                                Summary = "您的 " + brand.Name + " SN:" + pos.PosSn + "已经成功补录，请查收。",
                                CreateDate = DateTime.Now
                            }));
                        }

                        return "激活奖励已补录";
                    }
                    else
                    {
                        return "数据正常，无需补录";
                    }
                }
                db.SaveChanges();
                return "success";
            }
            else
            {
                // Reached when the machine has no buyer, so it is assigned to this user as both
                // owner and buyer.
                pos.UserId = me.Id;
                pos.BuyUserId = me.Id;
                // The binding must fall within the last 30 days of now; a null BindingTime makes
                // the comparison false, so no activation. E.g. bound 10 days ago with CreditTrade
                // 1200 and state 0 activates now.
                if (pos.CreditTrade >= limitAmount && pos.ActivationState == 0 && pos.BindingTime > DateTime.Now.AddDays(-30))
                {
                    pos.ActivationState = 1;
                    pos.ActivationTime = DateTime.Now;
                }

                // Placeholder replaced below by the merchant found by MerNo or by the machine's
                // existing link.
                PosMerchantInfo merchant = new PosMerchantInfo();
                if (!string.IsNullOrEmpty(MerNo))
                {
                    // A missing merchant is rebuilt from the spdb bind and merchant records for
                    // MerNo.
                    merchant = db.PosMerchantInfo.FirstOrDefault(m => m.KqMerNo == MerNo);
                    if(merchant==null)
                    {
                        int TopUserId = 0;
                        if (!string.IsNullOrEmpty(me.ParentNav))
                        {
                            // The top user is the first id in ParentNav: ",12,,34," trims to
                            // "12,,34", collapses to "12,34" and yields 12.
                            TopUserId = int.Parse(me.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                        }
                        //补充商户信息
                        var bind= spdb.BindRecord.FirstOrDefault(m => m.MerNo == MerNo);
                        // A bind record and a source merchant must both exist; either missing
                        // gives the same not-bound message.
                        if (bind == null)
                        {
                            return "该机具尚未绑定";
                        }

                        var Mer = spdb.Merchants.FirstOrDefault(m => m.MerNo == MerNo);
                        if (Mer == null)
                        {
                            return "该机具尚未绑定";
                        }

                        // Add returns an entry whose Entity is the tracked new merchant; its Id is
                        // assigned at the next save. BrandId is parsed from the source ProductType
                        // string.
                        merchant = db.PosMerchantInfo.Add(new PosMerchantInfo()
                        {
                            CreateDate=Mer.CreateTime,
                            UpdateDate=Mer.UpdateTime,
                            TopUserId = TopUserId,
                            MerUserType = me.MerchantType,
                            BrandId = int.Parse(Mer.ProductType),
                            SnStoreId = pos.StoreId,
                            SnType=pos.PosSnType,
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
                        }).Entity;
                        // The merchant-number-to-machine mapping is created if absent, otherwise
                        // repointed to this machine.
                        MachineForMerNo machine = db.MachineForMerNo.FirstOrDefault(m => m.MerNo == Mer.MerNo);
                        if (machine == null)
                        {
                             machine = db.MachineForMerNo.Add(new MachineForMerNo()
                            {
                                MerNo = Mer.MerNo,
                                SnId = pos.Id
                            }).Entity;
                        }
                        else
                        {
                            machine.SnId = pos.Id;
                        }                

                    }
                }
                else
                {
                    // Without MerNo the machine's existing merchant link is used; an unlinked
                    // machine cannot be completed.
                    if (pos.BindMerchantId > 0)
                    {
                        merchant = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                    }
                    else
                    {
                        return "找不到机具所属商户";
                    }
                }

                // The merchant follows the machine to this user and is marked active with the
                // current date when the machine is activated.
                merchant.UserId = me.Id;
                if (pos.ActivationState == 1)
                {
                    merchant.ActiveStatus = 1;//激活状态
                    merchant.MerStandardDate = DateTime.Now;
                }

                // An existing link is never replaced. A new merchant gets its Id from this first
                // SaveChanges, before the link copies it.
                db.SaveChanges();
                if (pos.BindMerchantId == 0)
                {
                    pos.BindMerchantId = merchant.Id;
                }
               
                // Second save writes the new BindMerchantId link.
                db.SaveChanges();
                // Each completed assignment is logged with the admin name and the call's
                // parameters under the 机具补录日志 category.
                Library.function.WriteLog(DateTime.Now.ToString() + "\n" + SysUserName + "\nMakerCode:" + MakerCode + ", PosSn:" + PosSn + ", MerNo:" + MerNo + ", AddActPrize:" + AddActPrize + ", IsPre:" + IsPre, "机具补录日志");
                return "success";
            }

        }
        #endregion

        /// <summary>
        /// Renders the tool page, passing the controller's RightInfo and the right parameter
        /// through ViewBag.
        /// </summary>
        public IActionResult CheckMachine2(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
    }
}
