/*
 * Drains a Redis list of mall-order payment callbacks and fulfils each paid order. Fulfilment
 * marks the order paid, hands out pooled PosCoupons for the coupon products, logs the change in
 * PosCouponOrders, and may credit a 100 referral reward to an upline user. Start is the queue
 * entry point: dosomething pops items from "PayCallBack2" until the list is empty and passes each
 * to sloveAlipayCallBack, then Start reports the job once on the "PublicBack" RabbitMQ queue.
 * checkOrder and addcoupon repeat the allocation and reward steps for one order id; checkOrder
 * also moves the order through its statuses, while addcoupon leaves status alone. Each method
 * opens its own WebCMSEntities context, saves in several separate steps rather than one
 * transaction, and mirrors changed rows into Redis under "Orders:" and "UserAccount:" keys.
 */
using LitJson;
using Library;
using Microsoft.EntityFrameworkCore;
using MySystem.PxcModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem
{
    /// <summary>
    /// Singleton with no fields, so concurrent calls share only the database and Redis, never
    /// in-memory state.
    /// </summary>
    public class AlipayPayBack2Service
    {
        /// <summary>
        /// The one shared instance; the private constructor below makes this the only way to obtain
        /// one.
        /// </summary>
        public static readonly AlipayPayBack2Service Instance = new AlipayPayBack2Service();

        private AlipayPayBack2Service() { }

        /// <summary>
        /// Processes the whole backlog, then reports the job once: Status 1 with "执行完成" on normal
        /// return, or Status 0 with the exception message. Because dosomething catches failures
        /// item by item, only errors outside item processing reach the catch, such as the Redis pop
        /// or the first RabbitMQ send.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string msg = "";
            try
            {
                dosomething();

                string flag = "success";
                jobInfo.Status = flag == "success" ? 1 : 0;
                jobInfo.Msg = flag == "success" ? "执行完成" : flag;
                RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dic.Add("ErrMsg", ex.ToString());
                    Library.function.WriteLog(JsonConvert.SerializeObject(dic), "public_err");
                }
                else
                {
                    // Failures reaching here are written under the same log name as per-item
                    // failures, prefixed with the local time.
                    Library.function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "商城订单支付回调异常");
                }
                // The job is still reported, as failed, so the caller gets exactly one reply on
                // this path as well.
                jobInfo.Status = 0;
                jobInfo.Msg = ex.Message;
                RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
        }

        /// <summary>
        /// Pops and processes items one at a time. The loop ends at the first empty pop, so items
        /// pushed after that wait for the next Start. A failing item is logged with its raw payload
        /// and is not pushed back onto the list.
        /// </summary>
        private void dosomething()
        {
            bool flag = true;
            while(flag)
            {
                // RPop removes the item before it is processed; a null or empty result means the
                // list is drained and ends the loop.
                string data = RedisDbconn.Instance.RPop<string>("PayCallBack2");
                if(!string.IsNullOrEmpty(data))
                {
                    try
                    {
                        sloveAlipayCallBack(data);
                    }
                    catch (Exception ex)
                    {
                        // The raw payload is logged next to the exception, which is the only
                        // remaining copy of a dropped item.
                        Library.function.WriteLog(DateTime.Now.ToString() + ":" + data + ":" + ex.ToString(), "商城订单支付回调异常");
                    }
                }
                else
                {
                    flag = false;
                }
            }
        }

        /// <summary>
        /// Fulfils one callback payload. out_trade_no is looked up in OrderForNo, whose OrderIds
        /// column lists the orders paid under that trade number. Each listed order still at Status
        /// 0 is marked paid, then gets coupons or a referral reward depending on its product.
        /// Exceptions are not caught here; they propagate to dosomething, which logs them.
        /// </summary>
        public void sloveAlipayCallBack(string content)
        {
            JsonData jsonData = JsonMapper.ToObject(content);
            string OrderNo = jsonData["out_trade_no"].ToString();
            string transaction_id = jsonData["transaction_id"].ToString();
            // total_fee goes through function.CheckNum before decimal.Parse; a result that does
            // not parse as a decimal throws and aborts the whole payload before any database work.
            var orderPayOrderAmount = decimal.Parse(Library.function.CheckNum(jsonData["total_fee"].ToString()));

            // One context serves every order in the payload, and changes saved before an exception
            // stay saved.
            WebCMSEntities context = new WebCMSEntities();

            OrderForNo orderfornoinfo = context.OrderForNo.FirstOrDefault(m => m.OrderNo == OrderNo);
            // An unknown trade number leaves everything untouched.
            if(orderfornoinfo!=null)
            {
                // OrderIds is comma separated: "12,15" processes order 12 and then order 15. An
                // empty piece, such as from a trailing comma, makes int.Parse throw, leaving the
                // earlier orders processed and the later ones not.
                string[] OrderIds = orderfornoinfo.OrderIds.Split(',');
                foreach(string OrderIdstr in OrderIds)
                {
                    int OrderId = int.Parse(OrderIdstr);
                    // The Status == 0 filter keeps a repeated callback from paying, allocating or
                    // rewarding the same order a second time.
                    var order = context.Orders.FirstOrDefault(m => m.Id == OrderId && m.Status == 0);
                    if(order!=null)
                    {
                        order.Status = 1;
                        order.PayDate = DateTime.Now;
                        order.PayStatus = 1;
                        // Saved at once, so the paid state persists even if coupon allocation
                        // below fails.
                        context.SaveChanges();

                        // Caches the paid order under "Orders:{Id}"; for coupon products this key
                        // is cleared again after allocation.
                        RedisDbconn.Instance.Set("Orders:" + order.Id, order);

                        // Only the first OrderProduct line of the order is consulted; any further
                        // lines play no part in allocation or reward.
                        var productinfo = context.OrderProduct.FirstOrDefault(m => m.OrderId == OrderId);
                        if(productinfo !=null)
                        {
                            // Products 10 to 13 are the coupon products; their orders go straight
                            // from Status 1 to Status 2 after payment.
                            if(productinfo.ProductId == 10 || productinfo.ProductId==11|| productinfo.ProductId == 12||productinfo.ProductId==13)
                            {
                                order.Status = 2;
                                context.SaveChanges();
                                int count = productinfo.ProductCount;
                                int qcKind = 0; //聚合码类型(1 = 电签码, 2 = 盒子码)
                                // qcKind selects the pool by PosCoupons.QueryCount. Product 10
                                // always gives 1 and 11 gives 2. Products 12 and 13 choose by
                                // NormDetail: "电签POS" gives 1 and "大POS" gives 2. Any other
                                // NormDetail leaves qcKind at 0, drawing from coupons whose
                                // QueryCount is 0.
                                if(productinfo.ProductId == 10)
                                {
                                    qcKind = 1;
                                }else if (productinfo.ProductId == 11)
                                {
                                    qcKind = 2;
                                }
                                else if (productinfo.ProductId == 12)
                                {
                                    if(productinfo.NormDetail == "电签POS")
                                    {
                                        qcKind = 1;
                                    }else if(productinfo.NormDetail == "大POS")
                                    {
                                        qcKind = 2;
                                    }
                                }
                                else if (productinfo.ProductId == 13)
                                {
                                    if (productinfo.NormDetail == "电签POS")
                                    {
                                        qcKind = 1;
                                    }
                                    else if (productinfo.NormDetail == "大POS")
                                    {
                                        qcKind = 2;
                                    }
                                }

                                string SnNos = "";                         
                                // The pool is unlocked, unused coupons with UserId 0, taken in Id
                                // order, at most ProductCount. If fewer are free, fewer are
                                // returned and every count below uses the real number:
                                // ProductCount 5 with 3 free coupons hands out 3.
                                List<PosCoupons> posCoupons = context.PosCoupons.Where(m => m.IsLock == 0 && m.IsUse == 0 && m.UserId == 0 && m.QueryCount == qcKind).OrderBy(m=>m.Id).Take(count).ToList();
                                foreach(var coupon in posCoupons)
                                {
                                    // Querying by Id in the same context returns the entity
                                    // already tracked from the list above. Its edits are written
                                    // by the SaveChanges after the log row is added.
                                    PosCoupons coupon2 = context.PosCoupons.FirstOrDefault(m => m.Id == coupon.Id);
                                    if(coupon2 != null)
                                    {
                                        coupon2.CreateDate = DateTime.Now;
                                        // Setting UserId is what takes the coupon out of the pool,
                                        // because the pool query requires UserId 0; IsUse and
                                        // IsLock stay unchanged. UpdateDate is set 180 days ahead.
                                        coupon2.UserId = order.UserId;
                                        coupon2.UpdateDate = DateTime.Now.AddDays(180);
                                        // Exchange codes are joined with commas: codes A1 and B2
                                        // give "A1,B2," which TrimEnd turns into "A1,B2". With no
                                        // coupons, SnNos becomes empty.
                                        SnNos += coupon2.ExchangeCode + ",";
                                    }
                                }
                                order.SnNos = SnNos.TrimEnd(',');
                                //创建领取记录
                                string orderNo = "SC" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8);
                                // PosCouponForUser rows are keyed by the user id itself. A missing
                                // row is created and saved first, so the before-values read next
                                // come from a stored row.
                                PosCouponForUser posCoupomFU = context.PosCouponForUser.FirstOrDefault(m => m.Id == order.UserId);
                                if (posCoupomFU == null)
                                {
                                    posCoupomFU = context.PosCouponForUser.Add(new PosCouponForUser() { Id = order.UserId }).Entity;
                                    context.SaveChanges();
                                }
                                var beforeOut = posCoupomFU.OutNum;
                                var beforeTotal = posCoupomFU.TotalNum;
                                var beforeStock = posCoupomFU.StockNum;

                                // TotalNum and StockNum both grow by the coupons actually handed
                                // out, while OutNum is untouched, so BeforeOut always equals
                                // AfterOut. For example, TotalNum 4 and StockNum 2 plus 3 coupons
                                // become 7 and 5.
                                posCoupomFU.TotalNum += posCoupons.Count;
                                posCoupomFU.StockNum += posCoupons.Count;


                                var afterOut = posCoupomFU.OutNum;
                                var afterTotal = posCoupomFU.TotalNum;
                                var afterStock = posCoupomFU.StockNum;

                                //扫呗优惠卷订单
                                PosCouponOrders posCouponOrders = context.PosCouponOrders.Add(new PosCouponOrders()
                                {
                                    QueryCount = qcKind,
                                    CreateDate = DateTime.Now,
                                    ChangeKind =1,
                                    ChangeCount =posCoupons.Count,
                                    AfterOut = afterOut,
                                    AfterTotal = afterTotal,
                                    AfterStock = afterStock,
                                    BeforeOut = beforeOut,
                                    BeforeTotal = beforeTotal,
                                    BeforeStock = beforeStock,
                                    OrderNo=orderNo,
                                    ToUserId = order.UserId,
                                    FromUserId = 0
                                }).Entity;
                                // One save writes the coupon assignments, the order's SnNos and
                                // Status 2, the user counters, and the PosCouponOrders row
                                // (ChangeKind 1, FromUserId 0).
                                context.SaveChanges();

                                // Drops the cached order, whose copy still showed Status 1 and no
                                // SnNos.
                                RedisDbconn.Instance.Clear("Orders:" + order.Id);
                            }

                            // Products 10 and 11 can also trigger the referral reward, evaluated
                            // after any coupon allocation above.
                            if(productinfo.ProductId==10 || productinfo.ProductId == 11)
                            {
                                //先判断是不是全新用户
                                bool checkPrize = context.UserAccountRecord.Any(m => m.QueryCount == OrderId);
                                // checkPrize is true when a UserAccountRecord already carries this
                                // order id in QueryCount, as the reward record below does. SelfBuy
                                // counts the buyer's OrderProduct lines for products 10 or 11,
                                // including this order, so a first purchase gives 1. The reward
                                // runs only for that first purchase and only if it was not paid
                                // before.
                                int SelfBuy = context.OrderProduct.Count(m => m.UserId == order.UserId && (m.ProductId == 10 || m.ProductId == 11));
                                // These log lines are monitoring output and do not affect any
                                // decision.
                                function.WriteLog("OrderId:" + OrderId, "推荐下单奖励监控日志");
                                function.WriteLog("checkPrize:" + checkPrize, "推荐下单奖励监控日志");
                                function.WriteLog("SelfBuy:" + SelfBuy, "推荐下单奖励监控日志");
                                if (SelfBuy == 1 && (!checkPrize))
                                {
                                    //是全新用户的话
                                    Users userInfo = context.Users.FirstOrDefault(m => m.Id == order.UserId);
                                    if(userInfo!=null)
                                    {
                                        int ParentUserId = userInfo.ParentUserId;
                                        // Walks up the ParentUserId chain until an ancestor
                                        // qualifies or the id is no longer positive. At most one
                                        // ancestor is rewarded, because qualifying sets
                                        // ParentUserId to 0.
                                        while(ParentUserId > 0)
                                        {
                                            // Qualification sums three counts for the candidate:
                                            // machines with PosSnType 0, activated machines, and
                                            // unused coupons held. One machine can count in both
                                            // of the first two, so an activated PosSnType 0
                                            // machine plus one unused coupon already reaches 3.
                                            int hasMachineOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.PosSnType == 0);
                                            int ActiveOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.ActivationState == 1);
                                            int hasCoupondOne = context.PosCoupons.Count(m => m.UserId == ParentUserId && m.IsUse == 0);
                                            // MakerCode here is the buyer's, logged unchanged on
                                            // every step of the walk.
                                            function.WriteLog("MakerCode:" + userInfo.MakerCode, "推荐下单奖励监控日志");
                                            function.WriteLog("machineCount:" + hasMachineOne, "推荐下单奖励监控日志");
                                            function.WriteLog("ActiveCount:" + ActiveOne, "推荐下单奖励监控日志");
                                            if (hasMachineOne + ActiveOne + hasCoupondOne >= 3)
                                            {
                                                //满足条件
                                                function.WriteLog("满足条件", "推荐下单奖励监控日志");
                                                function.WriteLog("\r\n\r\n" , "推荐下单奖励监控日志");
                                                // UserAccount rows use the user id as their key. A
                                                // missing account is created and saved before its
                                                // balances are read as before-values.
                                                UserAccount useraccountinfo = context.UserAccount.FirstOrDefault(m => m.Id == ParentUserId);
                                                if(useraccountinfo == null)
                                                {
                                                    useraccountinfo = context.UserAccount.Add(new UserAccount() { Id=ParentUserId,UserId =ParentUserId}).Entity;
                                                    context.SaveChanges();
                                                }
                                                var beforeTotal = useraccountinfo.TotalAmount;
                                                var beforeBalance = useraccountinfo.BalanceAmount;
                                                var beforeFreeze = useraccountinfo.FreezeAmount;

                                                // Adds 100 to TotalAmount and BalanceAmount and
                                                // leaves FreezeAmount untouched: 250 and 80 become
                                                // 350 and 180. The record below keeps before and
                                                // after values with ChangeType 112 and QueryCount
                                                // set to the order id, which checkPrize looks for on
                                                // a later call.
                                                useraccountinfo.TotalAmount += 100;
                                                useraccountinfo.BalanceAmount += 100;
                                                var afterTotal = useraccountinfo.TotalAmount;
                                                var afterBalance = useraccountinfo.BalanceAmount;
                                                var afterFreeze = useraccountinfo.FreezeAmount;
                                                //UserAccountRecord 流水
                                                UserAccountRecord useraccountrecord = context.UserAccountRecord.Add(new UserAccountRecord
                                                {
                                                    CreateDate = DateTime.Now,
                                                    UpdateDate = DateTime.Now,
                                                    UserId = ParentUserId,
                                                    ChangeType = 112,
                                                    ChangeAmount = 100,
                                                    BeforeTotalAmount = beforeTotal,
                                                    AfterTotalAmount = afterTotal,
                                                    BeforeFreezeAmount = beforeFreeze,
                                                    AfterFreezeAmount = afterFreeze,
                                                    BeforeBalanceAmount = beforeBalance,
                                                    AfterBalanceAmount = afterBalance,
                                                    QueryCount = OrderId
                                                }).Entity;
                                                // Saves the new balance and the record together,
                                                // then caches the account under
                                                // "UserAccount:{ParentUserId}".
                                                context.SaveChanges();
                                                RedisDbconn.Instance.Set("UserAccount:" + ParentUserId, useraccountinfo);

                                                //更改机器激活有效时间
                                                var posArry = context.PosMachinesTwo.Select(m => new { m.Id, m.UserId, m.BindingState, m.RecycEndDate });
                                                var subPosList = posArry.Where(m => m.UserId == ParentUserId && m.BindingState == 0 && m.RecycEndDate != null).ToList();
                                                foreach (var subPos in subPosList)
                                                {
                                                    PosMachinesTwo sinfo = context.PosMachinesTwo.FirstOrDefault(m => m.Id == subPos.Id);
                                                    if (sinfo != null)
                                                    {
                                                        sinfo.RecycEndDate = sinfo.RecycEndDate.Value.AddDays(30);
                                                    }
                                                }
                                                // One save writes all the extended dates.
                                                context.SaveChanges();

                                                // Ends the walk after the first reward.
                                                ParentUserId = 0;
                                            }
                                            else
                                            {
                                                //往前推
                                                Users puserInfo = context.Users.FirstOrDefault(m => m.Id == ParentUserId) ?? new Users();
                                                // A missing ancestor falls back to a blank Users,
                                                // and that object's ParentUserId then decides
                                                // whether the walk goes on.
                                                ParentUserId = puserInfo.ParentUserId;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            context.Dispose();
        }

        /// <summary>
        /// Fulfils one order by id without the queue or OrderForNo. Orders above Status 1 are left
        /// as they are. Otherwise a Status 0 order is marked paid, and a coupon-product order moves
        /// to Status 2 and gets coupons; products 10 and 11 may also pay the referral reward to the
        /// direct parent.
        /// </summary>
        public void checkOrder(int OrderId)
        {
            WebCMSEntities context = new WebCMSEntities();
            // Any order at Status 2 or higher counts as done, so calling again after allocation
            // changes nothing.
            if (context.Orders.Any(m => m.Id == OrderId && m.Status > 1))
            {
                context.Dispose();
                return;
            }

            var order = context.Orders.FirstOrDefault(m => m.Id == OrderId); 
            if (order != null)
            {
                // Only Status 0 is promoted to paid; an order found at Status 1 keeps its PayDate
                // but still continues to allocation.
                if (order.Status == 0)
                {
                    order.Status = 1;
                    order.PayDate = DateTime.Now;
                    order.PayStatus = 1;
                    context.SaveChanges();

                    RedisDbconn.Instance.Set("Orders:" + order.Id, order);
                }
                var productinfo = context.OrderProduct.FirstOrDefault(m => m.OrderId == OrderId);
                if (productinfo != null)
                {
                    if (productinfo.ProductId == 10 || productinfo.ProductId == 11 || productinfo.ProductId == 12 || productinfo.ProductId == 13)
                    {
                        // Status is 1 at this point, since higher values returned early; it moves
                        // to 2 before coupons are drawn.
                        if(order.Status == 1)
                        {
                            order.Status = 2;
                            context.SaveChanges();
                        }
                        int count = productinfo.ProductCount;
                        // Same qcKind rule as the callback path: product 10 gives 1, 11 gives 2,
                        // and 12 or 13 choose by NormDetail, with 0 for any other text.
                        int qcKind = 0; //聚合码类型(1 = 电签码, 2 = 盒子码)
                        if (productinfo.ProductId == 10)
                        {
                            qcKind = 1;
                        }
                        else if (productinfo.ProductId == 11)
                        {
                            qcKind = 2;
                        }
                        else if (productinfo.ProductId == 12)
                        {
                            if (productinfo.NormDetail == "电签POS")
                            {
                                qcKind = 1;
                            }
                            else if (productinfo.NormDetail == "大POS")
                            {
                                qcKind = 2;
                            }
                        }
                        else if (productinfo.ProductId == 13)
                        {
                            if (productinfo.NormDetail == "电签POS")
                            {
                                qcKind = 1;
                            }
                            else if (productinfo.NormDetail == "大POS")
                            {
                                qcKind = 2;
                            }
                        }
                        string SnNos = "";

                        // Same pool rule as the callback path: UserId 0, unlocked, unused, ordered
                        // by Id, at most ProductCount. Assignment again only sets UserId and the
                        // two dates.
                        List<PosCoupons> posCoupons = context.PosCoupons.Where(m => m.IsLock == 0 && m.IsUse == 0 && m.UserId == 0 && m.QueryCount == qcKind).OrderBy(m => m.Id).Take(count).ToList();
                        foreach (var coupon in posCoupons)
                        {
                            PosCoupons coupon2 = context.PosCoupons.FirstOrDefault(m => m.Id == coupon.Id);
                            if (coupon2 != null)
                            {
                                coupon2.CreateDate = DateTime.Now;
                                coupon2.UserId = order.UserId;
                                coupon2.UpdateDate = DateTime.Now.AddDays(180);
                                SnNos += coupon2.ExchangeCode + ",";
                            }
                        }
                        order.SnNos = SnNos.TrimEnd(',');
                        // Same "SC" number format as the callback path.
                        string orderNo = "SC" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8);
                        PosCouponForUser posCoupomFU = context.PosCouponForUser.FirstOrDefault(m => m.Id == order.UserId);
                        if (posCoupomFU == null)
                        {
                            posCoupomFU = context.PosCouponForUser.Add(new PosCouponForUser() { Id = order.UserId }).Entity;
                            context.SaveChanges();
                        }
                        // Before-values are read after the row is sure to exist; only TotalNum and
                        // StockNum change below.
                        var beforeOut = posCoupomFU.OutNum;
                        var beforeTotal = posCoupomFU.TotalNum;
                        var beforeStock = posCoupomFU.StockNum;

                        posCoupomFU.TotalNum += posCoupons.Count;
                        posCoupomFU.StockNum += posCoupons.Count;


                        var afterOut = posCoupomFU.OutNum;
                        var afterTotal = posCoupomFU.TotalNum;
                        var afterStock = posCoupomFU.StockNum;

                        //扫呗优惠卷订单
                        PosCouponOrders posCouponOrders = context.PosCouponOrders.Add(new PosCouponOrders()
                        {
                            QueryCount = qcKind,
                            CreateDate = DateTime.Now,
                            ChangeKind = 1,
                            ChangeCount = posCoupons.Count,
                            AfterOut = afterOut,
                            AfterTotal = afterTotal,
                            AfterStock = afterStock,
                            BeforeOut = beforeOut,
                            BeforeTotal = beforeTotal,
                            BeforeStock = beforeStock,
                            OrderNo = orderNo,
                            ToUserId = order.UserId,
                            FromUserId = 0
                        }).Entity;
                        // Writes coupons, SnNos, Status 2, counters and the log row together,
                        // after which the cached order is cleared.
                        context.SaveChanges();

                        RedisDbconn.Instance.Clear("Orders:" + order.Id);
                    }
                    // Eligibility here counts the buyer's other orders for products 10 or 11,
                    // excluding this one, so a first purchase gives SelfBuy 0. No
                    // UserAccountRecord is checked for an earlier reward on this order.
                    if (productinfo.ProductId == 10 || productinfo.ProductId == 11)
                    {
                        //先判断是不是全新用户
                        int SelfBuy = context.OrderProduct.Count(m => m.UserId == order.UserId && m.OrderId != OrderId && (m.ProductId == 10 || m.ProductId == 11));
                        if (SelfBuy == 0)
                        {
                            //是全新用户的话
                            Users userInfo = context.Users.FirstOrDefault(m => m.Id == order.UserId);
                            if (userInfo != null)
                            {
                                // Only the direct parent is tested; when it falls short of 3,
                                // nothing further up the chain is examined.
                                int ParentUserId = userInfo.ParentUserId;
                                int hasMachineOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.PosSnType == 0);
                                int ActiveOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.ActivationState == 1);
                                int hasCoupondOne = context.PosCoupons.Count(m => m.UserId == ParentUserId && m.IsUse == 0);
                                // Same three-count threshold as the callback path; a ParentUserId
                                // of 0 is counted like any other id.
                                if (hasMachineOne + ActiveOne + hasCoupondOne >= 3)
                                {
                                    //满足条件
                                    UserAccount useraccountinfo = context.UserAccount.FirstOrDefault(m => m.Id == ParentUserId);
                                    if (useraccountinfo == null)
                                    {
                                        useraccountinfo = context.UserAccount.Add(new UserAccount() { Id = ParentUserId, UserId = ParentUserId }).Entity;
                                        context.SaveChanges();
                                    }
                                    var beforeTotal = useraccountinfo.TotalAmount;
                                    var beforeBalance = useraccountinfo.BalanceAmount;
                                    var beforeFreeze = useraccountinfo.FreezeAmount;

                                    // Same 100 credit and ChangeType 112 record as the callback
                                    // path, with QueryCount set to the order id.
                                    useraccountinfo.TotalAmount += 100;
                                    useraccountinfo.BalanceAmount += 100;
                                    var afterTotal = useraccountinfo.TotalAmount;
                                    var afterBalance = useraccountinfo.BalanceAmount;
                                    var afterFreeze = useraccountinfo.FreezeAmount;
                                    //UserAccountRecord 流水
                                    UserAccountRecord useraccountrecord = context.UserAccountRecord.Add(new UserAccountRecord
                                    {
                                        CreateDate = DateTime.Now,
                                        UpdateDate = DateTime.Now,
                                        UserId = ParentUserId,
                                        ChangeType = 112,
                                        ChangeAmount = 100,
                                        BeforeTotalAmount = beforeTotal,
                                        AfterTotalAmount = afterTotal,
                                        BeforeFreezeAmount = beforeFreeze,
                                        AfterFreezeAmount = afterFreeze,
                                        BeforeBalanceAmount = beforeBalance,
                                        AfterBalanceAmount = afterBalance,
                                        QueryCount = OrderId
                                    }).Entity;
                                    context.SaveChanges();
                                    RedisDbconn.Instance.Set("UserAccount:" + ParentUserId, useraccountinfo);

                                    //更改机器激活有效时间
                                    var posArry = context.PosMachinesTwo.Select(m => new { m.Id, m.UserId, m.BindingState, m.RecycEndDate });
                                    var subPosList = posArry.Where(m => m.UserId == ParentUserId && m.BindingState == 0 && m.RecycEndDate != null).ToList();
                                    foreach (var subPos in subPosList)
                                    {
                                        PosMachinesTwo sinfo = context.PosMachinesTwo.FirstOrDefault(m => m.Id == subPos.Id);
                                        if (sinfo != null)
                                        {
                                            sinfo.RecycEndDate = sinfo.RecycEndDate.Value.AddDays(30);
                                        }
                                    }
                                    context.SaveChanges();

                                }
                            }
                        }
                    }
                }
            }
            context.Dispose();
        }

        /// <summary>
        /// Runs coupon allocation and the referral check for one order without reading or changing
        /// Status, PayStatus or PayDate. Nothing marks the order as handled, so every call draws
        /// another batch from the pool and re-evaluates the reward.
        /// </summary>
        public void addcoupon(int OrderId)
        {
            WebCMSEntities context = new WebCMSEntities();
            var order = context.Orders.FirstOrDefault(m => m.Id == OrderId);
            if (order != null)
            {
                var productinfo = context.OrderProduct.FirstOrDefault(m => m.OrderId == OrderId);
                if (productinfo != null)
                {
                    // Product and qcKind selection match the other two paths.
                    if (productinfo.ProductId == 10 || productinfo.ProductId == 11 || productinfo.ProductId == 12 || productinfo.ProductId == 13)
                    {
                        int count = productinfo.ProductCount;
                        int qcKind = 0; //聚合码类型(1 = 电签码, 2 = 盒子码)
                        if (productinfo.ProductId == 10)
                        {
                            qcKind = 1;
                        }
                        else if (productinfo.ProductId == 11)
                        {
                            qcKind = 2;
                        }
                        else if (productinfo.ProductId == 12)
                        {
                            if (productinfo.NormDetail == "电签POS")
                            {
                                qcKind = 1;
                            }
                            else if (productinfo.NormDetail == "大POS")
                            {
                                qcKind = 2;
                            }
                        }
                        else if (productinfo.ProductId == 13)
                        {
                            if (productinfo.NormDetail == "电签POS")
                            {
                                qcKind = 1;
                            }
                            else if (productinfo.NormDetail == "大POS")
                            {
                                qcKind = 2;
                            }
                        }
                        string SnNos = "";

                        // Same pool rule again; each call takes the next free coupons by Id.
                        List<PosCoupons> posCoupons = context.PosCoupons.Where(m => m.IsLock == 0 && m.IsUse == 0 && m.UserId == 0 && m.QueryCount == qcKind).OrderBy(m => m.Id).Take(count).ToList();
                        foreach (var coupon in posCoupons)
                        {
                            PosCoupons coupon2 = context.PosCoupons.FirstOrDefault(m => m.Id == coupon.Id);
                            if (coupon2 != null)
                            {
                                coupon2.CreateDate = DateTime.Now;
                                coupon2.UserId = order.UserId;
                                coupon2.UpdateDate = DateTime.Now.AddDays(180);
                                SnNos += coupon2.ExchangeCode + ",";
                            }
                        }
                        // SnNos is overwritten with the codes of this batch only, dropping any
                        // codes stored by an earlier call.
                        order.SnNos = SnNos.TrimEnd(',');
                        string orderNo = "SC" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8);
                        PosCouponForUser posCoupomFU = context.PosCouponForUser.FirstOrDefault(m => m.Id == order.UserId);
                        if (posCoupomFU == null)
                        {
                            posCoupomFU = context.PosCouponForUser.Add(new PosCouponForUser() { Id = order.UserId }).Entity;
                            context.SaveChanges();
                        }
                        var beforeOut = posCoupomFU.OutNum;
                        var beforeTotal = posCoupomFU.TotalNum;
                        var beforeStock = posCoupomFU.StockNum;

                        // Counters grow by this batch's size; a repeated call adds again and
                        // writes another PosCouponOrders row.
                        posCoupomFU.TotalNum += posCoupons.Count;
                        posCoupomFU.StockNum += posCoupons.Count;


                        var afterOut = posCoupomFU.OutNum;
                        var afterTotal = posCoupomFU.TotalNum;
                        var afterStock = posCoupomFU.StockNum;

                        //扫呗优惠卷订单
                        PosCouponOrders posCouponOrders = context.PosCouponOrders.Add(new PosCouponOrders()
                        {
                            QueryCount = qcKind,
                            CreateDate = DateTime.Now,
                            ChangeKind = 1,
                            ChangeCount = posCoupons.Count,
                            AfterOut = afterOut,
                            AfterTotal = afterTotal,
                            AfterStock = afterStock,
                            BeforeOut = beforeOut,
                            BeforeTotal = beforeTotal,
                            BeforeStock = beforeStock,
                            OrderNo = orderNo,
                            ToUserId = order.UserId,
                            FromUserId = 0
                        }).Entity;
                        // Saves coupon assignments, SnNos, counters and the log row together.
                        context.SaveChanges();

                        // Clears the cached order even though its status was not touched here.
                        RedisDbconn.Instance.Clear("Orders:" + order.Id);
                    }
                    // As in checkOrder, the count excludes this order, so a buyer with no other
                    // product 10 or 11 lines qualifies.
                    if (productinfo.ProductId == 10 || productinfo.ProductId == 11)
                    {
                        //先判断是不是全新用户
                        int SelfBuy = context.OrderProduct.Count(m => m.UserId == order.UserId && m.OrderId != OrderId && (m.ProductId == 10 || m.ProductId == 11));
                        if (SelfBuy == 0)
                        {
                            //是全新用户的话
                            Users userInfo = context.Users.FirstOrDefault(m => m.Id == order.UserId);
                            if (userInfo != null)
                            {
                                // Only the direct parent is tested, with the same three-count
                                // threshold of 3.
                                int ParentUserId = userInfo.ParentUserId;
                                int hasMachineOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.PosSnType == 0);
                                int ActiveOne = context.PosMachinesTwo.Count(m => m.UserId == ParentUserId && m.ActivationState == 1);
                                int hasCoupondOne = context.PosCoupons.Count(m => m.UserId == ParentUserId && m.IsUse == 0);
                                if (hasMachineOne + ActiveOne + hasCoupondOne >= 3)
                                {
                                    //满足条件
                                    UserAccount useraccountinfo = context.UserAccount.FirstOrDefault(m => m.Id == ParentUserId);
                                    if (useraccountinfo == null)
                                    {
                                        useraccountinfo = context.UserAccount.Add(new UserAccount() { Id = ParentUserId, UserId = ParentUserId }).Entity;
                                        context.SaveChanges();
                                    }
                                    var beforeTotal = useraccountinfo.TotalAmount;
                                    var beforeBalance = useraccountinfo.BalanceAmount;
                                    var beforeFreeze = useraccountinfo.FreezeAmount;

                                    // Same 100 credit as the other paths, but this record leaves
                                    // QueryCount unset, so the order-id lookup in
                                    // sloveAlipayCallBack does not match it.
                                    useraccountinfo.TotalAmount += 100;
                                    useraccountinfo.BalanceAmount += 100;
                                    var afterTotal = useraccountinfo.TotalAmount;
                                    var afterBalance = useraccountinfo.BalanceAmount;
                                    var afterFreeze = useraccountinfo.FreezeAmount;
                                    //UserAccountRecord 流水
                                    UserAccountRecord useraccountrecord = context.UserAccountRecord.Add(new UserAccountRecord
                                    {
                                        CreateDate = DateTime.Now,
                                        UpdateDate = DateTime.Now,
                                        UserId = ParentUserId,
                                        ChangeType = 112,
                                        ChangeAmount = 100,
                                        BeforeTotalAmount = beforeTotal,
                                        AfterTotalAmount = afterTotal,
                                        BeforeFreezeAmount = beforeFreeze,
                                        AfterFreezeAmount = afterFreeze,
                                        BeforeBalanceAmount = beforeBalance,
                                        AfterBalanceAmount = afterBalance,
                                    }).Entity;
                                    context.SaveChanges();
                                    // Caches the updated account under
                                    // "UserAccount:{ParentUserId}", as the other paths do.
                                    RedisDbconn.Instance.Set("UserAccount:" + ParentUserId, useraccountinfo);

                                    //更改机器激活有效时间
                                    var posArry = context.PosMachinesTwo.Select(m => new { m.Id, m.UserId, m.BindingState, m.RecycEndDate });
                                    var subPosList = posArry.Where(m => m.UserId == ParentUserId && m.BindingState == 0 && m.RecycEndDate != null).ToList();
                                    foreach (var subPos in subPosList)
                                    {
                                        PosMachinesTwo sinfo = context.PosMachinesTwo.FirstOrDefault(m => m.Id == subPos.Id);
                                        if (sinfo != null)
                                        {
                                            sinfo.RecycEndDate = sinfo.RecycEndDate.Value.AddDays(30);
                                        }
                                    }
                                    context.SaveChanges();

                                }
                            }
                        }
                    }
                }
            }
            context.Dispose();
        }
    }
}
