/*
 * Credits last month's traffic-card profit to user accounts after checking it against the detail
 * rows, then reports the outcome on a message queue. Start calls CheckFlux, which reads the
 * unchecked FluxProfitSummary rows for the month inside one database transaction. For each row
 * whose detail sum matches, it marks the row as checked, adds the profit to the user's account and
 * writes an account record. Redis updates are queued and run only after Commit. The per-user
 * profit totals collected in the "TmpFluxProfit" hash are then moved into per-user, per-brand
 * lists, and the hash is cleared.
 */
namespace MySystem
{
    using global::System;
    using global::Library;
    using MySystem.Models;
    using System.Collections.Generic;
    using System.Linq;

    public class FluxService
    {
        /// <summary>
        /// One shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static readonly FluxService Instance = new FluxService(); 

        private FluxService()
        {

        }

        /// <summary>
        /// Runs the monthly check, stores its outcome in jobInfo and publishes the serialized job
        /// to the "FluxBack" queue.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            try
            {
                // CheckFlux swallows its exceptions and returns "success" only when the month was
                // committed; after a rollback "FluxBack" gets the error message and Status 0.
                var executeMsg = CheckFlux();
                jobInfo.Status = executeMsg == "success" ? 1 : 0;
                jobInfo.Msg = executeMsg == "success" ? "执行完成" : executeMsg;
 
                // If serializing or sending throws, the catch below only writes a log entry, so no
                // reply is sent for this job.
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "FluxBack");

            }
            catch (Exception ex)
            {
                function.WriteLog(System.DateTime.Now.ToString() + ":" + ex.ToString(), "fluxback_service");
            }
        }


        string CheckFlux()
        {
            // The month processed is the calendar month before the current time. TradeMonth is
            // that month as "yyyyMM" text, and it is matched against both the summary and the
            // detail rows.
            DateTime cday = DateTime.Now.AddMonths(-1);
            String TradeMonth = cday.ToString("yyyyMM");
            WebCMSEntities wdb = new WebCMSEntities();
            string failMsg = null;
            // All database writes of the run share this transaction. Each SaveChanges below is
            // flushed inside it and becomes durable only at Commit.
            using (var dbTransaction = wdb.Database.BeginTransaction())
            {
                try
                {
                    // Only rows with CheckStatus 0 are taken, so rows committed by an earlier run
                    // are not credited again. Mismatched rows keep status 0 and are picked up
                    // again on the next run.
                    List<FluxProfitSummary> l = wdb.FluxProfitSummary.Where(m => m.TradeMonth == TradeMonth && m.CheckStatus == 0).ToList();
                    List<Action> cacheWrites = new List<Action>();
                    foreach (FluxProfitSummary sub in l)
                    {
                        int userId = sub.UserId;
                        decimal summaryProfit = sub.FluxProfitAmt;
                        decimal detailAmount = 0;
                        // When a row has no detail rows, detailAmount stays 0. A summary of
                        // exactly 0 then still counts as a match and is credited with zero.
                        bool hasDetail = wdb.FluxProfitDetail.Any(m => m.UserId == sub.UserId && m.TradeDate == sub.TradeMonth);

                        if (hasDetail)
                        {
                            detailAmount = wdb.FluxProfitDetail.Where(m => m.UserId == sub.UserId && m.TradeDate == sub.TradeMonth).Sum(m => m.FluxProfitAmt);
                        }
                        // For example, detail rows of 10.5 and 4.5 sum to 15. A summary
                        // FluxProfitAmt of 15 passes this check, while 15.01 goes to the warning
                        // branch.
                        if (detailAmount == summaryProfit)
                        {
                            FluxProfitSummary osub = wdb.FluxProfitSummary.FirstOrDefault(m => m.Id == sub.Id);
                            if(osub != null)
                            {
                                osub.CheckStatus = 1;
                                wdb.SaveChanges();
                            } 

                            UserAccount _UserAccount = wdb.UserAccount.FirstOrDefault(m => m.UserId == sub.UserId);
                            // A user without an account gets one here. It is saved right away so
                            // that the balance update below applies to a stored entity.
                            if(_UserAccount == null)
                            {
                                _UserAccount = wdb.UserAccount.Add(new UserAccount()
                                {
                                    CreateDate = System.DateTime.Now,
                                    UserId = sub.UserId,
                                    UserProperty = 0,
                                    UserType = (Int32)TypeEnum.UserType.EndUser
                                }).Entity;
                                wdb.SaveChanges();
                            }
                            // The before and after values are taken around the credit for the
                            // record. For example, BalanceAmount 100 and TotalAmount 300 with a
                            // profit of 25 become 125 and 325. FreezeAmount is not changed, so its
                            // before and after values are equal.
                            var beforeTotalAmount = _UserAccount.TotalAmount;
                            var beforeFreezeAmount = _UserAccount.FreezeAmount;
                            var beforeBalanceAmount = _UserAccount.BalanceAmount;
                            _UserAccount.BalanceAmount += summaryProfit;
                            _UserAccount.TotalAmount += summaryProfit;
                            var afterTotalAmount = _UserAccount.TotalAmount;
                            var afterFreezeAmount = _UserAccount.FreezeAmount;
                            var afterBalanceAmount = _UserAccount.BalanceAmount;
                            wdb.SaveChanges();
                            UserAccountRecord _UserAccountRecord = wdb.UserAccountRecord.Add(new UserAccountRecord()
                            {
                                CreateDate = System.DateTime.Now,
                                UpdateDate = System.DateTime.Now,
                                UserId = sub.UserId,
                                ChangeType = (Int32)TypeEnum.AccountRecord.FluxProfit,
                                ProductType = sub.BrandId,
                                ChangeAmount = summaryProfit,
                                BeforeTotalAmount = beforeTotalAmount,
                                AfterTotalAmount = afterTotalAmount,
                                BeforeFreezeAmount = beforeFreezeAmount,
                                AfterFreezeAmount = afterFreezeAmount,
                                BeforeBalanceAmount = beforeBalanceAmount,
                                AfterBalanceAmount = afterBalanceAmount
                            }).Entity;
                            // The record is saved only after the account change, so its before and
                            // after amounts match the saved balance.
                            wdb.SaveChanges();
                            // The cache writes are queued per row and made only after Commit.
                            cacheWrites.Add(() =>
                            {
                            // sub, _UserAccount, _UserAccountRecord and summaryProfit are declared
                            // per iteration, so each queued action writes its own row's values.
                            // The account is cached as it stands after the credit.
                            RedisDbconn.Instance.Set("UserAccount:" + sub.UserId, _UserAccount);
                            // The per-brand machine cache is touched only when an entry already
                            // exists. Its FluxProfit is set to this month's profit, not added to
                            // it.
                            UserMachineData _UserMachineData = RedisDbconn.Instance.Get<UserMachineData>("UserMachineData:" + sub.UserId + "_" + sub.BrandId);
                            if (_UserMachineData != null)
                            {
                                _UserMachineData.FluxProfit = summaryProfit;
                                RedisDbconn.Instance.Set("UserMachineData:" + sub.UserId + "_" + sub.BrandId, _UserMachineData);
                                RedisDbconn.Instance.AddList("Pop:UserMachineData", _UserMachineData);
                            }
                            RedisDbconn.Instance.AddList("UserAccountRecord:" + userId + ":1:" + TradeMonth, _UserAccountRecord);
                            // The hash field joins user id, brand id, a "yyyy年MM月" label and the
                            // "yyyyMM" month with '_'. The loop after Commit splits on that
                            // character, so the parts must not contain '_' themselves.
                            RedisDbconn.Instance.HAddNumber("TmpFluxProfit", sub.UserId + "_" + sub.BrandId+"_"+cday.ToString("yyyy年MM月")+"_"+ cday.ToString("yyyyMM"), summaryProfit);
                            });

                        }
                        else
                        {
                            // A mismatched row is left unchanged in the database. Its warning is
                            // pushed to Redis at once rather than queued, so the warning stays
                            // even if the month is later rolled back.
                            ErrorMsg err = new ErrorMsg();
                            err.Time = DateTime.Now;
                            err.ErrorContent = "同步流量卡分佣失败，数据不一致";
                            err.Obj = Newtonsoft.Json.JsonConvert.SerializeObject(sub);
                            RedisDbconn.Instance.AddList("FluxServiceWarning", err);
                        }
                    }
                    dbTransaction.Commit();
                    // Each queued action runs in the order its row was processed.
                    foreach (Action write in cacheWrites)
                    {
                        write();
                    }
                    // Every field in the hash becomes a list entry, including fields left there
                    // before this run. The hash is then cleared.
                    Dictionary<string, decimal> dic = RedisDbconn.Instance.HGetAll<decimal>("TmpFluxProfit");
                    foreach(String key in dic.Keys)
                    {
                        // arrKey[0] and [1] are the user and brand ids, [2] is the "yyyy年MM月"
                        // label and [3] is the "yyyyMM" value, as built when the field was added.
                        string[] arrKey = key.Split('_');
                        string _UserId = arrKey[0];
                        string _BrandId = arrKey[1];
                        string _TradeMonthKey = arrKey[2];
                        string _TradeMonthKeyValue = arrKey[3];
                        TradeProfitItem tradeProfitItem = new TradeProfitItem()
                        {
                            TradeProfit = dic[key],
                            TradeMonth = _TradeMonthKey,
                            TradeMonthValue = _TradeMonthKeyValue,
                            CreateDate = System.DateTime.Now
                        };
                        RedisDbconn.Instance.AddList("FluxProfitSummary:" + _UserId + ":" + _BrandId, tradeProfitItem);
                    }
                    RedisDbconn.Instance.Clear("TmpFluxProfit");
                }
                catch (Exception e)
                {
                    // Any exception undoes every database change for the month, including
                    // CheckStatus flags. The queued Redis writes are dropped.
                    dbTransaction.Rollback();
                    // A non-null failMsg makes the method return this message instead of
                    // "success".
                    failMsg = e.Message;

                    var err = new ErrorMsg();
                    err.Time = DateTime.Now;
                    err.ErrorContent = e.ToString();
                    function.WriteLog(Newtonsoft.Json.JsonConvert.SerializeObject(err), "ProfitServiceError");
                }
            }
            // The context is disposed only after the transaction block has closed.
            wdb.Dispose();
            var res = failMsg ?? "success";
            return res;

        }
    }
}
