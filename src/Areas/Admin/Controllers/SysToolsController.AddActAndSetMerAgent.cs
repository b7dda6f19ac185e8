/*
 * Admin tools that credit one-off activation rewards for a POS machine, queue a re-sync of a
 * machine's trade totals, and hand a machine and its merchant over to a merchant-type maker.
 * AddAct uses its own database context: it works out reward amounts from the machine's SeoKeyword
 * and brand, then, for each amount not already recorded for that SN, writes the reward row, the
 * per-user-brand machine stats, the account balance and a balance record in one transaction before
 * mirroring the totals into Redis. StatTradeAmount passes a date window to SycnSpTradeService and
 * queues the SN in Redis. SetMerAgentDo checks the posted codes, reassigns the user, merchant and
 * machine, logs a SetMerchantTypeRecord and saves once through the shared db context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Newtonsoft.Json;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// SysTools类
    /// </summary>
    public partial class SysToolsController : BaseController
    {
        /// <summary>
        /// Credits activation rewards for the machine with the given id, but only if it is
        /// activated, has a non-empty SeoKeyword, has a bound merchant row and has a buyer with a
        /// user row; if any of these fails, the method does nothing. It can be rerun, because each
        /// amount is skipped once a reward with the same SN and amount exists.
        /// </summary>
        [NonAction]
        public void AddAct(int posid = 0)
        {
            // A local context is used here, not the controller's db field, and it is disposed at
            // the end of the method.
            MySystem.Models.WebCMSEntities webDb = new MySystem.Models.WebCMSEntities();
            MySystem.Models.PosMachinesTwo pos = webDb.PosMachinesTwo.FirstOrDefault(m => m.ActivationState == 1 && !string.IsNullOrEmpty(m.SeoKeyword) && m.Id == posid);
            if (pos != null)
            {
                var merchant = webDb.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
                if (merchant != null)
                {
                    string Nav = "";
                    if (pos.BuyUserId > 0)
                    {
                        var user = webDb.Users.FirstOrDefault(m => m.Id == pos.BuyUserId);
                        if (user != null)
                        {
                            // The buyer's ParentNav is saved on each reward row as UserNav, and it
                            // also gives the top user id.
                            Nav = user.ParentNav;
                            // When ParentNav is empty, the top user id stays 1.
                            int TopUserId = 1;
                            if (!string.IsNullOrEmpty(Nav))
                            {
                                // Trimming the edge commas and collapsing doubled commas turns
                                // ",1,,25,40," into "1,25,40", which splits into ["1","25","40"]
                                // and gives TopUserId 25. A nav with a single entry "7" gives 7.
                                // int.Parse throws if an entry is not numeric.
                                var navs = Nav.Trim(',').Replace(",,", ",").Split(',');
                                if (navs.Length > 1)
                                {
                                    TopUserId = int.Parse(navs[1]);
                                }
                                else if (navs.Length == 1)
                                {
                                    TopUserId = int.Parse(navs[0]);
                                }
                            }
                            List<decimal> listRewards = new List<decimal>();
                            // SeoKeyword holds the base reward for the machine. It is passed
                            // through Library.function.CheckNum before decimal.Parse, which throws
                            // if the result is not a number.
                            decimal Profit = decimal.Parse(Library.function.CheckNum(pos.SeoKeyword));
                            // For brands other than 1, 3, 4, 5, 6 and 8, the stored value is
                            // divided by 100. For example, 19900 on brand 2 becomes 199, and the
                            // mapping below then turns it into 200.
                            if (pos.BrandId != 1 && pos.BrandId != 3 && pos.BrandId != 4 && pos.BrandId != 5 && pos.BrandId != 6 && pos.BrandId != 8 || (pos.BrandId == 9))
                            {
                                Profit = Profit / 100;
                            }
                            if (Profit > 0)
                            {
                                // After any scaling, the amounts 99, 199, 299 and 249 are raised
                                // to 100, 200, 300 and 260. Every other positive amount is kept as
                                // it is.
                                if (Profit == 99)
                                {
                                    Profit = 100;
                                }
                                if (Profit == 199)
                                {
                                    Profit = 200;
                                }
                                if (Profit == 299)
                                {
                                    Profit = 300;
                                }
                                if (Profit == 249)
                                {
                                    Profit = 260;
                                }
                                listRewards.Add(Profit);
                                // Brand 6 adds a second reward of 40 on top of the base amount.
                                // This needs credit-card trade of at least 10000 and a binding
                                // time within the last 60 days.
                                if (pos.BrandId == 6)
                                {
                                    if (pos.ActivationState == 1 && pos.CreditTrade >= 10000)
                                    {
                                        if (pos.BindingTime.HasValue && pos.BindingTime.Value > DateTime.Now.AddDays(-60))
                                        {
                                            ////首次激活且信用卡交易额大于10000，高达奖励40元，活动二
                                            listRewards.Add(40);
                                        }
                                    }
                                }
                            }
                            else if (pos.BrandId == 6 && Profit == 0)
                            {
                                ////首次激活且信用卡交易额大于10000且2000级以上激活失效机具，给予50元奖励（一次性、拉新奖励、不论最大交易量），活动二
                                listRewards.Add(50);
                            }
                            // Each amount in the list is handled on its own and gets its own
                            // reward row, stats update, balance change and Redis updates. A brand
                            // 6 machine can therefore be credited twice in one run.
                            foreach (var item in listRewards)
                            {
                                decimal prize = item;
                                int RewardType = 0;
                                // Any prize equal to 40 is booked with change type 12, including a
                                // base amount that happens to be 40. Every other prize uses type
                                // 0.
                                if (prize == 40)
                                {
                                    RewardType = 12;
                                }
                                // The duplicate check matches on SN and amount only. A machine
                                // already credited 100 is not credited 100 again, but it would
                                // still be credited a different amount.
                                var pd = webDb.ActiveReward.Any(m => m.KqSnNo == pos.PosSn && m.RewardAmount == prize);
                                if (!pd)
                                {
                                    // If the buyer's user row has vanished since the lookup above,
                                    // an empty Users object is used, so SeoTitle ends up with a
                                    // null real name and nothing fails.
                                    var rewardUser = webDb.Users.FirstOrDefault(m => m.Id == pos.BuyUserId) ?? new Users();
                                    using var tran = webDb.Database.BeginTransaction();
                                    webDb.ActiveReward.Add(new ActiveReward
                                    {
                                        CreateDate = DateTime.Now,
                                        UpdateDate = DateTime.Now,
                                        UserId = pos.BuyUserId,//用户ID
                                        MerchantId = pos.BindMerchantId,//商户ID
                                        StandardDate = pos.ActivationTime,//起算时间
                                        RewardAmount = prize,//计算奖励
                                        BrandId = pos.BrandId,//品牌ID
                                        UserNav = Nav,//用户的导航
                                        DirectBuddyNo = merchant.UserId,//直属伙伴
                                        KqMerNo = merchant.KqMerNo,//开钱通道商户编号
                                        KqSnNo = pos.PosSn,//办钱设备编号
                                        SnType = pos.PosSnType,//记录类型0,1,2,3
                                        SnApplyUserId = pos.BuyUserId,//记录机具所属人
                                        ActType = 0,////0,激活奖励,1,交易激活
                                        SnStoreId = pos.StoreId,
                                        RewardTips = "激活奖励",
                                        Remark = "激活奖励",
                                        ActDate = pos.ActivationTime,
                                        TopUserId = TopUserId,//顶级ID
                                        SeoTitle = rewardUser.RealName,
                                    });
                                    // The reward row is saved first inside a transaction that is
                                    // committed only after the balance is saved, so if a step before
                                    // then throws, nothing is kept and a retry can credit again.
                                    webDb.SaveChanges();
                                    //更新机具统计数量
                                    var BrandId = pos.BuyUserId.ToString() + "_" + pos.BrandId.ToString();
                                    // Machine stats are keyed by "buyerId_brandId", for example
                                    // "25_6". A missing row is created and saved first so that
                                    // ActProfit can be added to it. These saves are all inside the
                                    // open transaction.
                                    var data = webDb.UserMachineData.FirstOrDefault(m => m.IdBrand == BrandId);
                                    if (data == null)
                                    {
                                        data = webDb.UserMachineData.Add(new UserMachineData
                                        {
                                            IdBrand = BrandId,
                                        }).Entity;
                                        webDb.SaveChanges();
                                    }
                                    data.ActProfit += prize;
                                    webDb.SaveChanges();
                                    // The Redis copy is written before the commit. If a later step
                                    // throws, the cached ActProfit can be ahead of the database.
                                    RedisDbconn.Instance.Set("UserMachineData:" + BrandId, data);
                                    //更新账户金额(机具)
                                    var userA = webDb.UserAccount.FirstOrDefault(m => m.Id == pos.BuyUserId);
                                    // The account row uses the buyer id as both its Id and its
                                    // UserId. A missing account is created with default amounts
                                    // before the prize is added.
                                    if (userA == null)
                                    {
                                        userA = webDb.UserAccount.Add(new UserAccount
                                        {
                                            Id = (int)pos.BuyUserId,
                                            UserId = (int)pos.BuyUserId,
                                        }).Entity;
                                        webDb.SaveChanges();
                                    }
                                    //账户余额记录
                                    var beforeTotalAmount = userA.TotalAmount;
                                    var beforeFreezeAmount = userA.FreezeAmount;
                                    var beforeBalanceAmount = userA.BalanceAmount;
                                    userA.BalanceAmount += prize;
                                    userA.TotalAmount += prize;
                                    var afterTotalAmount = userA.TotalAmount;
                                    var afterFreezeAmount = userA.FreezeAmount;
                                    var afterBalanceAmount = userA.BalanceAmount;
                                    var record = webDb.UserAccountRecord.Add(new UserAccountRecord
                                    {
                                        CreateDate = DateTime.Now,
                                        UpdateDate = DateTime.Now,
                                        UserId = pos.BuyUserId,
                                        ChangeType = RewardType,
                                        ProductType = pos.BrandId,
                                        ChangeAmount = prize,
                                        BeforeTotalAmount = beforeTotalAmount,
                                        AfterTotalAmount = afterTotalAmount,
                                        BeforeFreezeAmount = beforeFreezeAmount,
                                        AfterFreezeAmount = afterFreezeAmount,
                                        BeforeBalanceAmount = beforeBalanceAmount,
                                        AfterBalanceAmount = afterBalanceAmount,
                                    }).Entity;
                                    webDb.SaveChanges();
                                    // The reward row, stats, account and balance record become
                                    // permanent together here. The Redis writes below are outside
                                    // the transaction, so a failure in them leaves the database
                                    // already committed.
                                    tran.Commit();

                                    RedisDbconn.Instance.Set("UserAccount:" + pos.BuyUserId.ToString(), userA);
                                    //累加分润金额(1年)，单位统计
                                    var dayKey = pos.ActivationTime.Value.ToString("yyyyMMdd");
                                    var monthKey = pos.ActivationTime.Value.ToString("yyyyMM");
                                    //更新日
                                    var listDay = RedisDbconn.Instance.GetList<string>("ActiveRewardDay:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString(), 1, 10);
                                    if (!listDay.Contains(dayKey))
                                    {
                                        RedisDbconn.Instance.AddList("ActiveRewardDay:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString(), dayKey);
                                    }
                                    // Day and month totals share the "ActiveRewardAmt:" prefix.
                                    // They are told apart only by the length of the key suffix,
                                    // eight digits for a day and six for a month.
                                    RedisDbconn.Instance.AddNumber("ActiveRewardAmt:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString() + ":" + dayKey, prize);
                                    //更新月
                                    var listMonth = RedisDbconn.Instance.GetList<string>("ActiveRewardMonth:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString(), 1, 10);
                                    if (!listMonth.Contains(monthKey))
                                    {
                                        RedisDbconn.Instance.AddList("ActiveRewardMonth:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString(), monthKey);
                                    }
                                    RedisDbconn.Instance.AddNumber("ActiveRewardAmt:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString() + ":" + monthKey, prize);

                                    //商户明细
                                    var listMerchant = RedisDbconn.Instance.GetList<int>("ActiveRewardDetail:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString() + ":" + dayKey, 1, 10);
                                    if (!listMerchant.Contains(pos.BindMerchantId))
                                    {
                                        RedisDbconn.Instance.AddList("ActiveRewardDetail:" + pos.BuyUserId.ToString() + ":" + pos.BrandId.ToString() + ":" + dayKey, pos.BindMerchantId);
                                    }
                                    //更新商户数据
                                    RedisDbconn.Instance.AddNumber("ActiveRewardAmt:mer:" + pos.BindMerchantId.ToString() + ":" + pos.BrandId.ToString() + ":" + dayKey, prize);
                                    //现金明细
                                    RedisDbconn.Instance.AddList("UserAccountRecord:" + pos.BuyUserId.ToString() + ":1:" + monthKey, record);

                                    //更新本月总奖励
                                    RedisDbconn.Instance.AddNumber("UserAccount:" + pos.BuyUserId.ToString() + ":1:" + monthKey, prize);
                                }
                            }
                        }
                    }
                }
            }
            webDb.Dispose();
        }

        /// <summary>
        /// 重新统计
        /// </summary>
        /// <param name="PosSn"></param>
        [NonAction]
        public void StatTradeAmount(string PosSn)
        {
            // The re-sync window starts on the first day of the current month. On the 1st it
            // starts on the first day of the previous month, so the month that just ended is still
            // covered. For example, a run on March 1 covers February 1 to now, and a run on March
            // 15 covers March 1 to now.
            var StartTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01 00:00:00");
            if (DateTime.Now.Day == 1)
            {
                StartTime = DateTime.Parse(DateTime.Now.AddMonths(-1).ToString("yyyy-MM") + "-01 00:00:00");
            }
            var EndTime = DateTime.Now;
            // The sync is started first, and then the SN is queued on ResetTradeAmountList for a
            // trade-amount reset handled elsewhere.
            SycnSpTradeService.Instance.Start(PosSn, StartTime, EndTime);
            RedisDbconn.Instance.AddList("ResetTradeAmountList", PosSn);
        }

        /// <summary>
        /// 设置商户型创客
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult SetMerAgent(string right)
        {
            // The view only needs the caller's rights and the "right" key passed in. Nothing is
            // read from the database here.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string SetMerAgentDo(string MakerCode, string PosSn, string MerNo, int IsSend = 0)
        {
            if (string.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            if (string.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }
            if (string.IsNullOrEmpty(MerNo))
            {
                return "请输入商户编号";
            }
            // Each lookup returns its own message when nothing matches, and the first one that
            // fails ends the request. The product lookup is the only one that is not checked.
            var pos = db.PosMachinesTwo.FirstOrDefault(m => m.PosSn == PosSn);
            if (pos == null)
            {
                return "机具SN不存在";
            }
            var product = db.KqProducts.FirstOrDefault(m => m.Id == pos.BrandId);
            var user = db.Users.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (user == null)
            {
                return "创客编号不存在";
            }
            var merchant = db.PosMerchantInfo.FirstOrDefault(m => m.KqMerNo == MerNo);
            if (merchant == null)
            {
                return "商户编号不存在";
            }
            // The machine is handed to the maker in two places: SeoTitle gets the id as a string
            // and UserId gets it as a number.
            pos.SeoTitle = user.Id.ToString();
            pos.UserId = user.Id;
            // A machine is bound to the posted merchant only if it has no merchant yet. An
            // existing binding is kept, but the merchant below is still reassigned.
            if (pos.BindMerchantId == 0)
            {
                pos.BindMerchantId = merchant.Id;
                //发送提示
                if (IsSend == 1)
                {
                    // The notice goes to the machine's buyer, not to the new maker. It is queued
                    // only when the machine was unbound and IsSend is 1, and it is queued before
                    // the save.
                    RedisDbconn.Instance.AddList("MsgPersonalQueue", JsonConvert.SerializeObject(new MsgPersonal()
                    {
                        UserId = pos.BuyUserId,
                        MsgType = 2,
                        Title = "商户型代理设置成功",
                        Summary = "您的 " + product.Name + " SN:" + pos.PosSn + "已经成功给下级代理" + user.RealName + MakerCode + "，设置为商户型代理，设置成功后的新增交易的分润归商户型代理所有",
                        CreateDate = DateTime.Now
                    }));
                }
            }
            // These three flags make the user and the merchant merchant-type, and they point the
            // merchant at the new maker.
            user.MerchantType = 1;
            merchant.UserId = user.Id;
            merchant.MerUserType = 1;
            // The log row saves the machine's state at the time of the change, with its status
            // fields converted to ulong. It also records the buyer as the source and the maker as
            // the target.
            db.SetMerchantTypeRecord.Add(new SetMerchantTypeRecord()
            {
                CreateDate = DateTime.Now,
                IsRecyc = Convert.ToUInt64(pos.IsPurchase),
                CreditAmount = pos.CreditTrade,
                PosSnType = pos.PosSnType,
                ActDate = pos.ActivationTime,
                BindDate = pos.BindingTime,
                ActStatus = Convert.ToUInt64(pos.ActivationState),
                BindStatus = Convert.ToUInt64(pos.BindingState),
                MerNo = MerNo,
                PosSn = pos.PosSn,
                Note = "后台设置商户型创客",
                ToUserId = user.Id,
                FromUserId = (int)pos.BuyUserId,
            });
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 取消商户型创客
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult CancelMerAgent(string right)
        {
            // This handler only renders the cancel page with the same rights data as SetMerAgent.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
    }
}
