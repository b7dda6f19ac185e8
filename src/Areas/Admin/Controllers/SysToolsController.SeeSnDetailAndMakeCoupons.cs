/*
 * Provides admin tool actions. SeeSnDetailDo looks up a POS machine by SN, gathers related rows
 * through the inherited db and spdb contexts, and returns a multi-line plain-text report. If the
 * machine has trouble status it returns a short deposit report early. MakeCouponsDo uses a shared
 * Redis timestamp to allow at most one coupon-generation request per hour, whatever the kind, and
 * pushes accepted requests onto a per-kind Redis list. MakeCoupons and ExportPos only render their
 * views with the inherited RightInfo and the incoming right value.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Library;
using NPOI.HSSF.UserModel;
using Microsoft.EntityFrameworkCore;
using System.Data;
using MySystem.Models.Status;
using MySystem.Models;
using CSRedis;
using System.Security.Cryptography;

namespace MySystem.Areas.Admin.Controllers
{
    public partial class SysToolsController : BaseController
    {
        /// <summary>
        /// 查看机具详情
        /// </summary>
        /// <param name="PosSn"></param>
        /// <returns></returns>
        [HttpPost]
        public string SeeSnDetailDo(string PosSn)
        {
            // Every outcome, including validation failures, is returned as a plain string for the
            // caller to display, with no HTTP error status.
            if (string.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN";
            }
            // FirstOrDefault returns one row, so if several machines share an SN only one of them
            // is reported.
            PosMachinesTwo pos = db.PosMachinesTwo.FirstOrDefault(m=>m.PosSn == PosSn);
            if(pos == null)
            {
                return "机具SN不存在";
            }
            // For machines with trouble status, only buyer deposit information is built and
            // returned, and the full report below is skipped.
            string KContent = "";
            //故障机的情况
            if(pos.Status == (int)PosStatus.Trouble)
            {
                Users U = db.Users.FirstOrDefault(m=>m.Id == pos.BuyUserId) ?? new MySystem.Models.Users();
                // The deposit amount is kept in the SeoKeyword text, run through CheckNum and
                // parsed with decimal.Parse, which throws if the result is not numeric. For brands
                // other than 2 and 7 the stored value is divided by 100, so "9900" reports as 99.
                decimal PriceAmount = decimal.Parse(Library.function.CheckNum(pos.SeoKeyword));
                if(pos.BrandId != 2 && pos.BrandId != 7) //直拓系和和商户系的保证金位置不一样
                {
                    PriceAmount = PriceAmount / 100;
                }
                string DepositReturn = "未领取";
                string DradmanNo = "";
                // A deposit cashback is any ActiveReward row for this SN whose amount is not 40,
                // because 40 marks the separate brand 6 reward. The empty fallback object has Id
                // 0, which keeps the "未领取" defaults.
                var rewards = db.ActiveReward.FirstOrDefault(m => m.KqSnNo == pos.PosSn && m.RewardAmount != Convert.ToDecimal(40)) ?? new MySystem.Models.ActiveReward();
                if (rewards.Id > 0)
                {
                    Users U2 = db.Users.FirstOrDefault(m => m.Id == rewards.UserId) ?? new MySystem.Models.Users();
                    DepositReturn = "已领取";
                    DradmanNo = "创客编号："+ U2.MakerCode+"，姓名："+ U2.RealName+"，手机号："+ U2.Mobile;
                }
                // A null CreateDate, including the fallback object, prints as an empty time.
                string DepositReturnTime = rewards.CreateDate == null ? "" : rewards.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                KContent = "该机具为故障机\n";
                KContent = KContent + "押金返现实际返现对象：" + DradmanNo + "\n";
                KContent = KContent + "押金：" + PriceAmount.ToString() + "\n";
                KContent = KContent + "是否返现：" + DepositReturn + "，领取时间：" + DepositReturnTime + "\n";
                return KContent;
                
            }
            string SpMerNo = "";
            string SpMerName = "";
            // If no merchant matches BindMerchantId, the merchant number stays empty and a
            // placeholder name is shown.
            var spbangding = db.PosMerchantInfo.FirstOrDefault(m => m.Id == pos.BindMerchantId);
            if (spbangding != null)
            {
                SpMerNo = spbangding.KqMerNo;
                SpMerName = spbangding.MerchantName;
            }
            else
            {
                SpMerName = "未找到商户";
            }
            // The empty-entity fallbacks let the string building below print blank fields instead
            // of dereferencing null.
            StoreHouse Store = db.StoreHouse.FirstOrDefault(m => m.Id == pos.StoreId) ?? new MySystem.Models.StoreHouse();
            Users owner = db.Users.FirstOrDefault(m=>m.Id == pos.BuyUserId) ?? new MySystem.Models.Users();
            Users theMan = db.Users.FirstOrDefault(m => m.Id == pos.UserId) ?? new MySystem.Models.Users();
            int TopUserId = 0;
            if (!string.IsNullOrEmpty(owner.ParentNav))
            {
               
                // ParentNav is trimmed of edge commas, doubled commas are collapsed, and the
                // result is split. For example ",1,,5,,9," becomes ["1","5","9"], and the second
                // entry, 5, becomes the top user. A single entry is used as is. int.Parse throws
                // on a non-numeric entry.
                string[] ParentNavIds = owner.ParentNav.Trim(',').Replace(",,",",").Split(',');
                if (ParentNavIds.Length > 1)
                {
                    TopUserId = int.Parse(ParentNavIds[1]);
                }
                if (ParentNavIds.Length == 1)
                {
                    TopUserId = int.Parse(ParentNavIds[0]);
                }
            }
            // When ParentNav is empty, TopUserId stays 0. If no user has that Id, the top-user
            // fields print blank.
            Users TopMan = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
            string BindStatus = "";
            string BindStatusTime ="";
            // An unbound machine is checked against BindRecord in spdb. A record that has not
            // failed shows "执行中", a failed record leaves the status empty, and no record shows
            // "未绑定". A bound machine must have BindingTime set, since .Value is read.
            if (pos.BindingState == (int)BindingStatus.NotBound)
            { 
                var rdres = spdb.BindRecord.FirstOrDefault(m => m.MerSnNo == pos.PosSn);
                if (rdres != null)
                {
                    if(rdres.Status != (int)BindResult.Failed)
                    {
                        BindStatus = "执行中";
                    }
                }
                else
                {
                    BindStatus = "未绑定";
                }
            }
            else
            {
                BindStatus = "已绑定";
                BindStatusTime = pos.BindingTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            }
            string ActiveStatus = "";
            string ActiveStatusTime = "";
            // For an unactivated machine, credit trade under 1000 gives "未刷满1000". At 1000 or more
            // with no TransferTime it needs supplementary entry. At 1000 or more with a
            // TransferTime the status stays empty. An activated machine must have ActivationTime
            // set.
            if(pos.ActivationState == (int)ActivationStatus.NotActivated)
            {
                if(pos.CreditTrade < Convert.ToDecimal(1000))
                {
                    ActiveStatus = "未刷满1000";
                }
                
                else if(pos.TransferTime == null)
                {
                    ActiveStatus = "未激活, 需补录";
                }
            }
            else
            {
                ActiveStatus = "已激活";
                ActiveStatusTime = pos.ActivationTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            }
            string CreditTrade = pos.CreditTrade.ToString();
            // The deposit rules from the trouble branch are applied again: the same SeoKeyword
            // parsing and division by 100 for brands other than 2 and 7.
            decimal PriceAmountTwo = decimal.Parse(Library.function.CheckNum(pos.SeoKeyword));
            if (pos.BrandId != 2 && pos.BrandId != 7) //直拓系和和商户系的保证金位置不一样
            {
                PriceAmountTwo = PriceAmountTwo / 100;
            }
            string DepositReturnTwo = "未领取";
            string DepositReturnReal = "";
            // The same not-40 rule identifies the deposit cashback, and its receiver is shown as
            // the actual cashback recipient.
            ActiveReward reward = db.ActiveReward.FirstOrDefault(m => m.KqSnNo == pos.PosSn && m.RewardAmount != Convert.ToDecimal(40));
            if (reward ==null) reward = new MySystem.Models.ActiveReward();
            if (reward.Id > 0)
            {
                Users U = db.Users.FirstOrDefault(m => m.Id == reward.UserId) ?? new MySystem.Models.Users();
                DepositReturnTwo = "已领取";
                DepositReturnReal = "创客编号：" + U.MakerCode + "，姓名：" + U.RealName + "，手机号：" + U.Mobile;
            }
            string MillionReward = "未领取";
            string PublishDmNo = "";
            // The 40-amount reward is matched only for brand 6 and is printed only when the
            // machine itself is brand 6.
            ActiveReward lisreward = db.ActiveReward.FirstOrDefault(m => m.KqSnNo == pos.PosSn && m.BrandId == 6 && m.RewardAmount == Convert.ToDecimal(40));
            if (lisreward == null) lisreward = new MySystem.Models.ActiveReward();
            if (lisreward.Id > 0)
            {
                Users U = db.Users.FirstOrDefault(m => m.Id == lisreward.UserId) ?? new MySystem.Models.Users();
                MillionReward = "已领取";
                PublishDmNo = "创客编号：" + U.MakerCode + "，姓名：" + U.RealName + "，手机号：" + U.Mobile;
            }
            
            string FlowFee = "未领取";
            string FlowFeePerson = "";
            // When a FluxProfitDetail row exists, its CreateDate must be non-null because .Value
            // is read for the claim time.
            FluxProfitDetail flux = db.FluxProfitDetail.FirstOrDefault(m => m.SnNo == pos.PosSn);
            if (flux == null) flux = new MySystem.Models.FluxProfitDetail();
            if (flux.Id > 0)
            {
                Users U = db.Users.FirstOrDefault(m => m.Id == flux.UserId) ?? new MySystem.Models.Users();
                FlowFee = "已领取（领取时间："+ flux.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "）";
                FlowFeePerson = "创客编号：" + U.MakerCode + "，姓名：" + U.RealName + "，手机号：" + U.Mobile;
            }
            // The buyer is reported as the intended deposit cashback recipient, next to the actual
            // recipient found above.
            Users two = db.Users.FirstOrDefault(m => m.Id == pos.BuyUserId) ?? new MySystem.Models.Users();
            string DepositReturnDradman = "创客编号：" + two.MakerCode + "，姓名：" + two.RealName + "，手机号：" + two.Mobile ;
            string Openreward20 = "未领取";
            string Openreward10 = "未领取";
            // All open-reward rows for the SN are loaded once and then filtered in memory. The
            // first row of amount 20 and the first row of amount 10 decide the two opening
            // rewards.
            var PersonList = db.OpenRewardDetail.Where(m => m.SnNo == pos.PosSn).ToList();
            OpenRewardDetail openreward = PersonList.FirstOrDefault(m=>m.CreditRewardAmount == Convert.ToDecimal(20)) ?? new MySystem.Models.OpenRewardDetail();
            if (openreward.Id > 0)
            {
                Users U = db.Users.FirstOrDefault(m => m.Id == openreward.UserId) ?? new MySystem.Models.Users();
                Openreward20 = "创客编号：" + U.MakerCode + "，姓名：" + U.RealName + "，手机号：" + U.Mobile;
            }
            openreward = PersonList.FirstOrDefault(m => m.CreditRewardAmount == Convert.ToDecimal(10)) ?? new MySystem.Models.OpenRewardDetail();
            if (openreward.Id > 0)
            {
                Users U = db.Users.FirstOrDefault(m => m.Id == openreward.UserId) ?? new MySystem.Models.Users();
                Openreward10 = "创客编号：" + U.MakerCode + "，姓名：" + U.RealName + "，手机号：" + U.Mobile;
            }
            // The recycle application is matched by substring containment of the SN in
            // SwapSnExpand. Its QueryCount is then used as the Id of the order that supplies
            // shipping status and new SNs.
            MachineApply apply = db.MachineApply.FirstOrDefault(R => R.SwapSnExpand.Contains(pos.PosSn)) ?? new MySystem.Models.MachineApply();
            Orders del = db.Orders.FirstOrDefault(m=>m.Id == apply.QueryCount) ?? new MySystem.Models.Orders();
            // A MachineChangeDetail row with this SN as OutSnNo means the machine came from an
            // exchange, and its BackSnNo is printed as the source SN.
            MachineChangeDetail mchdetail = db.MachineChangeDetail.FirstOrDefault(m=>m.OutSnNo == pos.PosSn) ?? new MySystem.Models.MachineChangeDetail();
            string IsApplyNew = pos.IsPurchase == 1 ? "已申请循环" : "未申请循环";
            string IsSend = del.SendStatus == 1 ? "已发货" : "未发货";
            string ApplyTime = apply.CreateDate == null ? "" : apply.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string SendTime = del.SendDate == null ? "" : del.SendDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string TransferTime = pos.TransferTime == null ? "" : pos.TransferTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string RewardTime = reward.CreateDate == null ? "" : reward.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string MillionRewardTimeOne = lisreward.CreateDate == null ? "" : lisreward.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            // The report is built line by line with "\n" separators. Optional lines appear only
            // for exchanged machines and for brand 6.
            string TelNum = "";
            TelNum = TelNum + "机具SN：" + pos.PosSn + "\n";
            TelNum = TelNum + "商户编号：" + SpMerNo+"，商户姓名："+SpMerName + "\n";
            TelNum = TelNum + "商户型机器/直拓机器：创客编号：" + theMan.MakerCode + "，姓名：" + theMan.RealName + "，手机号：" + theMan.Mobile + "\n";
            if (mchdetail.Id > 0)
            {
                TelNum = TelNum + "换机来源机具SN：" + mchdetail.BackSnNo + "\n";
            }
            TelNum = TelNum + "机具所属人：创客编号："+ owner.MakerCode + "，姓名：" + owner.RealName + "，手机号：" + owner.Mobile + "\n";
            TelNum = TelNum + "机器持有人顶级：创客编号：" + TopMan.MakerCode + "，姓名：" + TopMan.RealName + "，手机号：" + TopMan.Mobile + "\n";
            TelNum = TelNum + "机器所属仓库：仓库编号：" + Store.StoreNo+"，仓库名称："+Store.StoreName + "\n";
            // A machine with a PreUserId is shown under that user's small sub-warehouse. The
            // pre-send time comes only from an in-process PreSendStockDetail for this machine Id
            // and user.
            if(pos.PreUserId > 0)
            {
                Users preman = db.Users.FirstOrDefault(m=>m.Id == pos.PreUserId) ?? new MySystem.Models.Users();
                PreSendStockDetail preman_detail = db.PreSendStockDetail.FirstOrDefault(m=>m.SnId == pos.Id && m.ToUserId == pos.PreUserId && m.Status == (int)PreSendSnProcessStatus.OnProcess) ?? new MySystem.Models.PreSendStockDetail();
                string PreSendTime = preman_detail.CreateDate == null ? "" : preman_detail.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                TelNum = TelNum + "机具所属小分仓：创客编号：" + preman.MakerCode + "，姓名：" + preman.RealName + "，手机号：" + preman.Mobile + "，预发时间：" + PreSendTime + "\n";
            }
            else
            {
                TelNum = TelNum + "机具所属小分仓：暂无小分仓\n";
            }
            TelNum = TelNum + "划拨时间：" + TransferTime + "\n";
            TelNum = TelNum + "绑定状态：" + BindStatus + "(绑定时间：" + BindStatusTime + ")\n";
            TelNum = TelNum + "激活状态：" + ActiveStatus + "(激活时间：" + ActiveStatusTime + ")\n";
            TelNum = TelNum + "贷记卡（总）交易额：" + CreditTrade + "\n";
            TelNum = TelNum + "是否循环：" + IsApplyNew+"，申请循环时间："+ApplyTime +"\n";
            TelNum = TelNum + "申请循环后的SN：" + del.SnNos + "\n";
            TelNum = TelNum + "是否发货：" + IsSend + "，发货时间："+ SendTime + "\n";
            TelNum = TelNum + "押金：" + PriceAmountTwo.ToString() + "\n";
            TelNum = TelNum + "是否返现：" + DepositReturnTwo+"，领取时间："+ RewardTime + "\n";
            TelNum = TelNum + "押金返现应返现对象：" + DepositReturnDradman + "\n";
            TelNum = TelNum + "押金返现实际返现对象：" + DepositReturnReal + "\n";
            if (pos.BrandId == 6)
            {
                TelNum = TelNum + "立刷10000奖励：" + MillionReward + "，领取时间：" + MillionRewardTimeOne + "\n";
                TelNum = TelNum + "立刷10000奖励发放人：" + PublishDmNo + "\n";
            }
            TelNum = TelNum + "流量费：" + FlowFee + "\n";
            TelNum = TelNum + "流量费发放对象：" + FlowFeePerson + "\n";
            TelNum = TelNum + "开机奖20：" + Openreward20 + "\n";
            TelNum = TelNum + "开机奖10：" + Openreward10 + "\n";

            return TelNum;
        }

        /// <summary>
        /// Renders the coupon page, passing the permission info and the caller's right value to the
        /// view.
        /// </summary>
        public IActionResult MakeCoupons(string right)

        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 设置优惠卷
        /// </summary>
        /// <param name="Kind"></param>
        /// <param name="Number"></param>
        /// <returns></returns>
        [HttpPost]
        public string MakeCouponsDo(int Kind, int Number)
        {
            // The check time defaults to a far-past value so that the first request, with no Redis
            // key yet, passes the one-hour test.
            DateTime dateTime = DateTime.Parse("1900-01-01");
            string CheckTime = RedisDbconn.Instance.Get<string>("MakerCouponsQueueCheckTime");
            if (!string.IsNullOrEmpty(CheckTime))
            {
                dateTime = DateTime.Parse(CheckTime);
            }
            // One timestamp key covers every Kind. For example, after a request accepted at 10:00,
            // a request at 10:30 gets "请稍后再试" and a request at 11:05 is accepted.
            if (dateTime.AddHours(1) < DateTime.Now)
            {
                // The new check time is written before the request is queued, and Number is pushed
                // unvalidated onto the list for its Kind.
                RedisDbconn.Instance.Set("MakerCouponsQueueCheckTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                RedisDbconn.Instance.AddList("MakerCouponsQueue:" + Kind, Number);
                return "生成程序已执行";
            }
            return "请稍后再试";
        }


        /// <summary>
        /// Renders the export page with the same permission info and right value as MakeCoupons.
        /// </summary>
        public IActionResult ExportPos(string right)

        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        
    }
}
