/*
 * Exercises the SysTools admin actions that repair maker relations, machines, merchants, coupons
 * and rewards by seeding rows in the main database, posting the action's form and reading the
 * result back. User builds a maker with its UserForMakerCode row and a ParentNav path derived from
 * its parent, Pos builds a machine with its MachineForSnNo row, and Row runs one query in a fresh
 * context so each read comes from the database after the server's change. Every seeded code
 * carries the random upper-case tag so lookups by maker code or SN find only this run's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MySystem.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class SysToolsTests
    {
        private readonly HttpClient admin;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        public SysToolsTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Reads the arguments as name and value in turn, so ("PosSn", "S1") posts PosSn=S1; with
        /// no arguments the form is empty, which the empty-field checks use.
        /// </summary>
        private string Post(string action, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return ProgramFixture.Post(admin, "/Admin/SysTools/" + action, form);
        }

        /// <summary>
        /// Saves one row in its own context; the generated Id is on the row it returns.
        /// </summary>
        private static T Add<T>(T row) where T : class
        {
            using var db = new WebCMSEntities();
            db.Add(row);
            db.SaveChanges();
            return row;
        }

        /// <summary>
        /// ParentNav chains comma-wrapped Ids: a root gets "" and ParentUserId 0, its child ",5,"
        /// for parent Id 5, and that child's child with Id 9 ",5,,9,", since each level appends
        /// ",Id," to its parent's path.
        /// </summary>
        private Users User(string code, Users parent = null)
        {
            var user = Add(new Users { MakerCode = code + tag, RealName = code, ParentUserId = parent?.Id ?? 0, ParentNav = parent == null ? "" : parent.ParentNav + "," + parent.Id + "," });
            // Each maker code also gets a UserForMakerCode row pointing at the new user's Id.
            Add(new UserForMakerCode { MakerCode = user.MakerCode, UserId = user.Id });
            return user;
        }

        /// <summary>
        /// The set callback runs before saving, so whatever it changes is stored; MachineForSnNo
        /// follows once the machine has its Id.
        /// </summary>
        private PosMachinesTwo Pos(string sn, Action<PosMachinesTwo> set = null)
        {
            var pos = new PosMachinesTwo { PosSn = sn + tag, BrandId = 1 };
            set?.Invoke(pos);
            Add(pos);
            Add(new MachineForSnNo { SnNo = pos.PosSn, SnId = pos.Id });
            return pos;
        }

        /// <summary>
        /// The context lives only for this read, so the result comes from the database rather than
        /// from rows a context already tracked.
        /// </summary>
        private static T Row<T>(Func<WebCMSEntities, T> read)
        {
            using var db = new WebCMSEntities();
            return read(db);
        }

        [Fact]
        public void EveryToolScreenRendersWithItsPostAction()
        {
            // Maps each tool screen to the action its page must reference; SeeSpLog and
            // SeeSnDetail both point at SeeSnDetailDo.
            var screens = new Dictionary<string, string> { { "RelationForUser", "RelationForUserDo" }, { "CheckMachine", "CheckMachineDo" }, { "CheckMachine2", "CheckMachine2Do" },
                { "SetMerAgent", "SetMerAgentDo" }, { "CancelMerAgent", "CancelMerAgentDo" }, { "SeeSpLog", "SeeSnDetailDo" }, { "SeeSnDetail", "SeeSnDetailDo" }, { "MakeCoupons", "MakeCouponsDo" },
                { "ExportPos", "ExportPosCheck" }, { "ChangePos", "ChangePosDo" }, { "Unbind", "UnbindDo" }, { "ChangeSignQuan", "ChangeSignQuanDo" }, { "ChangeSignSn", "ChangeSignSnDo" },
                { "Index", "IndexData" }, { "Prize100", "AddPrize100" }, { "LisFee", "LisFeeProcess" }, { "SeeMerchantType", "SeeMerchantTypeDo" } };
            foreach (var screen in screens)
            {
                Assert.Contains("/Admin/SysTools/" + screen.Value, admin.GetStringAsync("/Admin/SysTools/" + screen.Key + "?right=x").Result);
            }
        }

        [Fact]
        public void EmptyFieldsGiveTheirMessages()
        {
            // Each post fills the fields checked before the missing one, so SetMerAgentDo gets
            // MakerCode and PosSn and must complain about the merchant number.
            Assert.Equal("请输入创客编号", Post("RelationForUserDo"));
            Assert.Equal("请输入创客编号", Post("CheckMachineDo"));
            Assert.Equal("请输入机具SN", Post("CheckMachine2Do", "MakerCode", "K1"));
            Assert.Equal("请输入商户编号", Post("SetMerAgentDo", "MakerCode", "K1", "PosSn", "S1"));
            Assert.Equal("请输入机具SN", Post("CancelMerAgentDo", "MakerCode", "K1"));
            Assert.Equal("请输入机具SN", Post("SeeSnDetailDo"));
            Assert.Equal("请输入新机具SN", Post("ChangePosDo", "OldSn", "S1"));
            Assert.Equal("请输入创客编号", Post("UnbindDo", "PosSn", "S1"));
            Assert.Equal("请输入机具券码，多个券码用回车分隔", Post("ChangeSignQuanDo"));
            Assert.Equal("请输入机具SN，多个SN用回车分隔", Post("ChangeSignSnDo"));
            Assert.Equal("请输入机具号", Post("LisFeeDo"));
            Assert.Equal("请输入机具SN或者创客编号", Post("SeeMerchantTypeDo"));
            // Prize100Do answers JSON instead of plain text, with code 1 for the empty input.
            Assert.Equal("1", (string)JObject.Parse(Post("Prize100Do"))["code"]);
        }

        [Fact]
        public void UnknownSnIsReportedNotFound()
        {
            // NO + tag matches no machine; ChangeSignSnDo is given a real maker so that it gets as
            // far as the SN check.
            Assert.Equal("机具SN不存在", Post("SeeSnDetailDo", "PosSn", "NO" + tag));
            Assert.Equal("机具SN不存在", Post("UnbindDo", "PosSn", "NO" + tag, "MakerCode", "K1"));
            Assert.Equal("该机具不存在", Post("ChangeSignSnDo", "PosSn", "NO" + tag, "MakerCode", User("K").MakerCode));
        }

        [Fact]
        public void RelationForUserMovesMemberAndRebuildsDownlinePaths()
        {
            var top = User("T"); var other = User("O"); var member = User("M", top); var child = User("C", member);
            // StatDataService rebuilds the paths of new users within a pass of 200 ms; let it pass over these before the move.
            System.Threading.Thread.Sleep(1000);
            // An unknown parent and a parent inside the member's own downline are both refused.
            Assert.Equal("上级创客编号不存在", Post("RelationForUserDo", "MakerCode", member.MakerCode, "ParentMakerCode", "NO" + tag));
            Assert.Equal("上级创客不能是自己或自己的下级", Post("RelationForUserDo", "MakerCode", member.MakerCode, "ParentMakerCode", child.MakerCode));
            // The member's maker code is sent lower-cased and still found.
            Assert.Equal("success", Post("RelationForUserDo", "MakerCode", member.MakerCode.ToLower(), "ParentMakerCode", other.MakerCode));
            var moved = Row(db => db.Users.First(m => m.Id == member.Id));
            Assert.Equal(other.Id, moved.ParentUserId);
            // The child's path is rebuilt from the member's new path plus the member's Id.
            Assert.Equal(moved.ParentNav + "," + member.Id + ",", Row(db => db.Users.First(m => m.Id == child.Id)).ParentNav);
        }

        [Fact]
        public void CheckMachineGivesAnUnassignedMachineOnlyAndRecountsItsTrade()
        {
            // The Sp trade record for the SN has ProductType "2" and amount 1500 beside the
            // machine's BrandId 2; after the check the machine's CreditTrade must be 1500.
            var maker = User("A"); var merchant = Add(new PosMerchantInfo { KqMerNo = "MER" + tag });
            var pos = Pos("CM", p => { p.BrandId = 2; p.BindMerchantId = merchant.Id; });
            using (var sp = new MySystem.SpModels.WebCMSEntities())
            {
                sp.TradeRecord.Add(new MySystem.SpModels.TradeRecord { TradeSnNo = pos.PosSn, ProductType = "2", TradeAmount = 1500 });
                sp.SaveChanges();
            }
            Assert.Equal("success", Post("CheckMachineDo", "MakerCode", maker.MakerCode, "PosSn", pos.PosSn));
            var given = Row(db => db.PosMachinesTwo.First(m => m.Id == pos.Id));
            Assert.Equal((maker.Id, maker.Id, 1500m), (given.BuyUserId, given.UserId, given.CreditTrade));
            // The SN must also be queued on ResetTradeAmountList.
            Assert.Contains(pos.PosSn, RedisDbconn.Instance.GetList<string>("ResetTradeAmountList", 1, 1000));

            // A machine that already has a buyer stays with its buyer.
            Assert.Equal("success", Post("CheckMachineDo", "MakerCode", User("B").MakerCode, "PosSn", pos.PosSn));
            var kept = Row(db => db.PosMachinesTwo.First(m => m.Id == pos.Id));
            // The buyer stays the first maker and the machine shows ActivationState 1.
            Assert.Equal((maker.Id, 1), (kept.BuyUserId, kept.ActivationState));
        }

        [Fact]
        public void CheckMachine2RecordsTheActivationRewardOnce()
        {
            // The machine is already bound and activated with 2000 of credit trade and belongs to
            // an owner who has a parent.
            var top = User("T"); var owner = User("W", top); var merchant = Add(new PosMerchantInfo { KqMerNo = "MER" + tag, UserId = owner.Id });
            var pos = Pos("CR", p => { p.BuyUserId = owner.Id; p.UserId = owner.Id; p.BindMerchantId = merchant.Id; p.ActivationState = 1; p.ActivationTime = DateTime.Now; p.BindingState = 1; p.BindingTime = DateTime.Now; p.CreditTrade = 2000; p.SeoKeyword = "99"; });
            // Posting twice must leave a single reward of 100 and a balance of 100, so the second
            // post records nothing more.
            Assert.Equal("激活奖励已补录", Post("CheckMachine2Do", "MakerCode", owner.MakerCode, "PosSn", pos.PosSn, "AddActPrize", "1"));
            Assert.Equal("激活奖励已补录", Post("CheckMachine2Do", "MakerCode", owner.MakerCode, "PosSn", pos.PosSn, "AddActPrize", "1"));
            Assert.Equal(new[] { 100m }, Row(db => db.ActiveReward.Where(m => m.KqSnNo == pos.PosSn).Select(m => m.RewardAmount).ToArray()));
            Assert.Equal(100m, Row(db => db.UserAccount.First(m => m.Id == owner.Id)).BalanceAmount);
        }

        [Fact]
        public void SetMerAgentIsRecordedSeenAndCancelled()
        {
            // The agent is a child of the buyer, and the merchant starts owned by the buyer.
            var buyer = User("B"); var agent = User("G", buyer);
            var merchant = Add(new PosMerchantInfo { KqMerNo = "MER" + tag, KqSnNo = "SA" + tag, UserId = buyer.Id });
            var pos = Pos("SA", p => { p.BuyUserId = buyer.Id; p.UserId = buyer.Id; p.BindMerchantId = merchant.Id; });
            // Setting the agent moves the merchant to the agent with MerUserType 1; cancelling
            // must restore the buyer and 0.
            Assert.Equal("success", Post("SetMerAgentDo", "MakerCode", agent.MakerCode, "PosSn", pos.PosSn, "MerNo", merchant.KqMerNo));
            Assert.Equal((agent.Id, 1), Row(db => db.PosMerchantInfo.Where(m => m.Id == merchant.Id).Select(m => new ValueTuple<int, int>(m.UserId, m.MerUserType)).First()));
            // SeeMerchantTypeDo names the agent's maker code as the target of the operation.
            Assert.Contains("操作对象：创客编号：" + agent.MakerCode, Post("SeeMerchantTypeDo", "PosSn", pos.PosSn));

            Assert.Equal("success", Post("CancelMerAgentDo", "MakerCode", agent.MakerCode, "PosSn", pos.PosSn));
            Assert.Equal((buyer.Id, 0), Row(db => db.PosMerchantInfo.Where(m => m.Id == merchant.Id).Select(m => new ValueTuple<int, int>(m.UserId, m.MerUserType)).First()));
        }

        [Fact]
        public void SeeSnDetailReportsTheMachineAndTroubleMachines()
        {
            var owner = User("D");
            var pos = Pos("SD", p => { p.BuyUserId = owner.Id; });
            string report = Post("SeeSnDetailDo", "PosSn", pos.PosSn);
            Assert.Contains("机具所属人：创客编号：" + owner.MakerCode, report);
            Assert.Contains("绑定状态：未绑定", report);
            // A machine with Status -1 is reported as a trouble machine at the very start of the
            // answer.
            Assert.StartsWith("该机具为故障机", Post("SeeSnDetailDo", "PosSn", Pos("TR", p => p.Status = -1).PosSn));
        }

        [Fact]
        public void MakeCouponsQueuesOncePerHour()
        {
            // Clearing the check time and the queue for kind 7 lets the first post run whatever
            // earlier runs left; the second post within the hour is refused.
            RedisDbconn.Instance.Clear("MakerCouponsQueueCheckTime");
            RedisDbconn.Instance.Clear("MakerCouponsQueue:7");
            Assert.Equal("生成程序已执行", Post("MakeCouponsDo", "Kind", "7", "Number", "50"));
            Assert.Equal("请稍后再试", Post("MakeCouponsDo", "Kind", "7", "Number", "50"));
            // The queue must hold the requested number 50.
            Assert.Equal(50, RedisDbconn.Instance.RPop<int>("MakerCouponsQueue:7"));
        }

        [Fact]
        public void ExportPosListsBoundLowTradeMachinesAndFinishes()
        {
            // A bound machine with only 10 of credit trade must be listed by its Sn, and the check
            // then answers finish.
            var pos = Pos("EX", p => { p.BindingState = 1; p.CreditTrade = 10; });
            var export = JObject.Parse(Post("ExportPosDo"));
            Assert.Contains(export["Obj"], r => (string)r["Sn"] == pos.PosSn);
            Assert.Equal("finish", admin.GetStringAsync("/Admin/SysTools/ExportPosCheck").Result);
        }

        [Fact]
        public void ChangePosMovesTheMachineToTheNewSn()
        {
            var owner = User("P");
            // Both stores start with 5 left: one takes the old machine back and rises to 6, the
            // other gives the new one out and drops to 4.
            var back = Add(new StoreHouse { StoreNo = "BK" + tag, BrandId = "1", LaveNum = 5 }); var outs = Add(new StoreHouse { StoreNo = "OT" + tag, BrandId = "1", LaveNum = 5 });
            Add(new StoreForCode { Code = back.StoreNo, StoreId = back.Id }); Add(new StoreForCode { Code = outs.StoreNo, StoreId = outs.Id });
            var old = Pos("OL", p => { p.BuyUserId = owner.Id; p.CreditTrade = 300; }); var fresh = Pos("NW");
            Assert.Equal("success", Post("ChangePosDo", "OldSn", old.PosSn, "NewSn", fresh.PosSn, "BackStoreNo", back.StoreNo, "OutStoreNo", outs.StoreNo));
            // The old machine gets Status -1 and the new SN takes over its buyer and its credit
            // trade of 300.
            Assert.Equal(-1, Row(db => db.PosMachinesTwo.First(m => m.Id == old.Id)).Status);
            Assert.Equal((owner.Id, 300m), Row(db => db.PosMachinesTwo.Where(m => m.Id == fresh.Id).Select(m => new ValueTuple<int, decimal>(m.BuyUserId, m.CreditTrade)).First()));
            Assert.Equal((6, 4), Row(db => (db.StoreHouse.First(m => m.Id == back.Id).LaveNum, db.StoreHouse.First(m => m.Id == outs.Id).LaveNum)));
        }

        [Fact]
        public void UnbindFreesARecentlyBoundMachineOfItsBuyer()
        {
            var owner = User("U");
            // The machine is bound just now, so it counts as recently bound.
            var pos = Pos("UB", p => { p.BuyUserId = owner.Id; p.BindingState = 1; p.BindingTime = DateTime.Now; p.BindMerchantId = 1; });
            Assert.Equal("机具SN和创客不匹配", Post("UnbindDo", "PosSn", pos.PosSn, "MakerCode", User("X").MakerCode));
            Assert.Equal("success", Post("UnbindDo", "PosSn", pos.PosSn, "MakerCode", owner.MakerCode));
            // Unbinding clears the binding state and merchant and leaves a MachineUnBind record
            // for the SN.
            Assert.Equal((0, 0), Row(db => db.PosMachinesTwo.Where(m => m.Id == pos.Id).Select(m => new ValueTuple<int, int>(m.BindingState, m.BindMerchantId)).First()));
            Assert.True(Row(db => db.MachineUnBind.Any(m => m.SnNo == pos.PosSn)));
        }

        [Fact]
        public void ChangeSignQuanGivesEveryLineOrNone()
        {
            var leader = User("L");
            Add(new PosCoupons { ExchangeCode = "Q1" + tag }); Add(new PosCoupons { ExchangeCode = "Q2" + tag });
            // Coupon codes are split by line; one unknown code gives the not-found message.
            Assert.Equal("机具券不存在", Post("ChangeSignQuanDo", "Coupons", "Q1" + tag + "\nNO" + tag, "MakerCode", leader.MakerCode));
            Assert.Equal("success", Post("ChangeSignQuanDo", "Coupons", "Q1" + tag + "\nQ2" + tag, "MakerCode", leader.MakerCode));
            // Both coupons end with the leader's Id.
            Assert.Equal(2, Row(db => db.PosCoupons.Count(m => m.ExchangeCode.EndsWith(tag) && m.LeaderUserId == leader.Id)));
        }

        [Fact]
        public void ChangeSignSnGivesUnassignedMachinesToTheLeader()
        {
            var leader = User("L"); var pos = Pos("LS");
            // A machine already given to a leader is no longer found by the action, so the second
            // post answers as if it did not exist.
            Assert.Equal("success", Post("ChangeSignSnDo", "PosSn", pos.PosSn, "MakerCode", leader.MakerCode));
            Assert.Equal(leader.Id, Row(db => db.PosMachinesTwo.First(m => m.Id == pos.Id)).LeaderUserId);
            Assert.Equal("该机具不存在", Post("ChangeSignSnDo", "PosSn", pos.PosSn, "MakerCode", leader.MakerCode));
        }

        [Fact]
        public void IndexDataFindsTheApplicationBySn()
        {
            var order = Add(new Orders { OrderNo = "O" + tag });
            var maker = User("M");
            // QueryCount holds the order's Id and the order's Sort the application's Id, set once
            // both exist; the list row must show the OrderNo beside the ApplyNo.
            var apply = Add(new MachineApply { ApplyNo = "A" + tag, SwapSnExpand = "SW" + tag, SendSn = "SD" + tag, QueryCount = order.Id, UserId = maker.Id, Status = 1, CreateDate = new DateTime(2026, 3, 4, 5, 6, 7) });
            using (var db = new WebCMSEntities()) { db.Orders.First(m => m.Id == order.Id).Sort = apply.Id; db.SaveChanges(); }
            var row = JArray.Parse(Post("IndexData", "SwapSnExpand", "SW" + tag)).Single();
            Assert.Equal(("A" + tag, "O" + tag), ((string)row["ApplyNo"], (string)row["OrderNo"]));
            // CreateDate comes back as yyyy-MM-dd HH:mm:ss, Status as a string, and ComeSn holds
            // the SwapSnExpand value.
            Assert.Equal((maker.MakerCode, "M", "SW" + tag, "SD" + tag, "2026-03-04 05:06:07", "1"), ((string)row["MakerCode"], (string)row["RealName"], (string)row["ComeSn"], (string)row["SendSn"], (string)row["CreateDate"], (string)row["Status"]));
        }

        [Fact]
        public void Prize100IsPaidOnceToAQualifiedUpline()
        {
            var parent = User("H"); var buyer = User("Y", parent);
            // The parent is given three machines, and the buyer a paid order of 600 an hour old
            // holding one of product 10.
            for (int i = 0; i < 3; i++) Pos("PZ" + i, p => p.UserId = parent.Id);
            var order = Add(new Orders { OrderNo = "P" + tag, UserId = buyer.Id, PayStatus = 1, TotalPrice = 600, PayDate = DateTime.Now.AddHours(-1) });
            Add(new OrderProduct { OrderId = order.Id, ProductId = 10, ProductCount = 1 });
            var check = JObject.Parse(Post("Prize100Do", "MakerCode", buyer.MakerCode));
            // The check answers code 0 and the order's Id when there is a prize to pay.
            Assert.Equal(("0", order.Id.ToString()), ((string)check["code"], (string)check["id"]));
            Assert.Equal("发放成功", Post("AddPrize100", "Id", order.Id.ToString()));
            // A second payment is refused and the check then reports the order as paid; records of
            // change type 112 for the order must sum to 100.
            Assert.Equal("已发放，请勿重复发放", Post("AddPrize100", "Id", order.Id.ToString()));
            Assert.Contains("已发放", (string)JObject.Parse(Post("Prize100Do", "MakerCode", buyer.MakerCode))["result"]);
            Assert.Equal(100m, Row(db => db.UserAccountRecord.Where(m => m.QueryCount == order.Id && m.ChangeType == 112).Sum(m => m.ChangeAmount)));
        }

        [Fact]
        public void LisFeeSendsEachSnToTheFeeApiAndTracksProgress()
        {
            // The two SNs are on CRLF-separated lines, and each must leave one answer with code 00
            // in the log.
            string log = Post("LisFeeDo", "PosSns", "L1" + tag + "\r\nL2" + tag, "Fee", "0.6", "Kind", "M5", "Fix", "0");
            Assert.Equal(2, log.Split("\"code\":\"00\"").Length - 1);
            // After both SNs are sent, the progress reads 2 / 2.
            Assert.Equal("2 / 2", admin.GetStringAsync("/Admin/SysTools/LisFeeProcess").Result);
        }

        [Fact]
        public void CancelMerAgentBindsAnUnboundTerminalAndRefusesOneWithoutMerchant()
        {
            var buyer = User("CB"); var agent = User("CG", buyer);
            var pos = Pos("CU", p => p.BuyUserId = buyer.Id);
            var merchant = Add(new PosMerchantInfo { KqSnNo = pos.PosSn, UserId = agent.Id, MerUserType = 1 });
            // The machine has a buyer but no bound merchant, while a merchant row carries its SN
            // and the agent; cancelling must bind that merchant to the machine.
            Assert.Equal("success", Post("CancelMerAgentDo", "MakerCode", agent.MakerCode, "PosSn", pos.PosSn));
            Assert.Equal(merchant.Id, Row(db => db.PosMachinesTwo.First(m => m.Id == pos.Id)).BindMerchantId);
            // A machine with no merchant row for its SN is refused with its own message.
            Assert.Equal("找不到机具所属商户", Post("CancelMerAgentDo", "MakerCode", agent.MakerCode, "PosSn", Pos("CN").PosSn));
        }
    }
}
