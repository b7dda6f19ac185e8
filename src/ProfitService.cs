/*
 * Settles last month's trade-profit reward rows when a job message arrives, then reports the
 * outcome over RabbitMQ. Start calls Profit, maps its return string to the job's Status and Msg,
 * and publishes the job to the ProfitBack queue. Profit checks each unchecked reward row against
 * the matching ProfitRecord amounts. On a match it marks the row checked and credits the user's
 * account, with all rows sharing one database transaction. Only after Commit does it replay the
 * queued Redis writes and turn the TmpTradeProfit hash into per-user, per-brand TradeProfit list
 * entries.
 */
using Library;
using MySystem;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem
{
    public class ProfitService
    {
        public static readonly ProfitService Instance = new ProfitService();

        private ProfitService()
        { }


        /// <summary>
        /// Profit returns the exception message for failures inside its transaction, so those still
        /// reach ProfitBack with Status 0. Exceptions that escape Profit, or that come from the
        /// send, land in the catch below, and then no reply is sent.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            string operationUserId = "";
            try
            {
                string rsp = Profit();
                // Only the exact string "success" gives Status 1 and the fixed completion text.
                // Any other string gives Status 0 and is itself used as Msg.
                jobInfo.Status = (rsp == "success") ? 1 : 0;
                jobInfo.Msg = rsp == "success" ? "执行完成" : rsp;
                MySystem.RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "ProfitBack");
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(operationUserId))
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dic.Add("ErrMsg", ex.ToString());
                    function.WriteLog(JsonConvert.SerializeObject(dic), "profitback_err");
                }
                else
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "profitback_service");
                }
            }
        }


        /// <summary>
        /// Returns "success" or the message of the exception that rolled the transaction back. Only
        /// rows with CheckStatus 0 are read, and a settled row is set to 1 in the same transaction,
        /// so a committed row is not settled again on a later run.
        /// </summary>
        private string Profit()
        {
            // The window is the previous calendar month. A run on any day of month M gives
            // StartDate as the 1st of M-1 at 00:00, EndDate as the 1st of M, and TradeMonth as M-1
            // in yyyyMM form, which must match the stored TradeMonth text.
            DateTime dt = DateTime.Now.AddMonths(-1);

            DateTime StartDate = DateTime.Parse(dt.ToString("yyyy-MM") + "-01 00:00:00");
            DateTime EndDate = StartDate.AddMonths(1);
            string TradeMonth = dt.ToString("yyyyMM");

            WebCMSEntities WebDb = new WebCMSEntities();
            string failMsg = null;
            // All database writes for every record share one transaction, so a failure undoes the
            // whole batch. The per-record Redis writes are queued and made after Commit.
            using (var transaction = WebDb.Database.BeginTransaction())
            {
                try
                {
                    List<ProfitRewardRecord> ProfitRewardData = WebDb.ProfitRewardRecord.Where(m => m.TradeMonth == TradeMonth && m.CheckStatus == 0).ToList();
                    List<Action> cacheWrites = new List<Action>();
                    //同步分润
                    foreach (var sub in ProfitRewardData)
                    {
                        int _UserId = sub.UserId;
                        int _MerchantId = sub.MerchantId;
                        int _BrandId = sub.BrandId;
                        int _ProfitType = sub.ProfitType;
                        decimal TradeProfit = sub.TradeProfit;
                        decimal TotalProfitAmount = 0;

                        // ProfitType 0 sums the user's own records for the same merchant and
                        // brand, and the Any check leaves the total at 0 when none exist. A
                        // ProfitType other than 0 or 1 also leaves the total at 0, so such a row
                        // only settles when its TradeProfit is 0.
                        if (_ProfitType == 0)
                        {
                            bool IfExist = WebDb.ProfitRecord.Any(m => m.UserId == sub.UserId && m.MerchantId == sub.MerchantId && m.BrandId == sub.BrandId && m.TradeDate >= StartDate && m.TradeDate <= EndDate);
                            if (IfExist)
                            {
                                TotalProfitAmount = WebDb.ProfitRecord.Where(m => m.UserId == sub.UserId && m.MerchantId == sub.MerchantId && m.BrandId == sub.BrandId && m.TradeDate >= StartDate && m.TradeDate <= EndDate).Sum(m => m.ProfitAmount);
                            }
                        }
                        else if (_ProfitType == 1)
                        {
                            // ProfitType 1 sums the records of users below this one. ParentNav
                            // wraps each ancestor id in commas, so matching ",12," finds chains
                            // that contain user 12 without also matching 112 or 120.
                            string UserIdString = "," + sub.UserId.ToString() + ",";
                            bool IfExist = WebDb.ProfitRecord.Any(m => m.ParentNav.Contains(UserIdString) && m.MerchantId == sub.MerchantId && m.BrandId == sub.BrandId && m.TradeDate >= StartDate && m.TradeDate <= EndDate);
                            if (IfExist)
                            {
                                TotalProfitAmount = WebDb.ProfitRecord.Where(m => m.ParentNav.Contains(UserIdString) && m.MerchantId == sub.MerchantId && m.BrandId == sub.BrandId && m.TradeDate >= StartDate && m.TradeDate <= EndDate).Sum(m => m.ProfitAmount);
                            }
                        }

                        // Exact decimal equality is required. A reward of 20.00 against records
                        // summing to 19.99 is not settled and goes to the warning list instead.
                        if (TotalProfitAmount == TradeProfit)
                        {
                            ProfitRewardRecord ProfitRewardUpdate = WebDb.ProfitRewardRecord.FirstOrDefault(m => m.Id == sub.Id);//原交易分润
                            if (ProfitRewardUpdate != null)
                            {
                                ProfitRewardUpdate.CheckStatus = 1;
                                WebDb.SaveChanges();
                            }

                            UserAccount userAccount = WebDb.UserAccount.FirstOrDefault(m => m.UserId == sub.UserId);
                            if (userAccount == null)
                            {
                                // The new account is saved at once so that the balance update
                                // below changes an existing row.
                                userAccount = WebDb.UserAccount.Add(new UserAccount { CreateDate = DateTime.Now, UserId = sub.UserId, UserProperty = 0, UserType = (int)TypeEnum.UserType.EndUser }).Entity;
                                WebDb.SaveChanges();
                            }
                            var BeforeTotalAmount = userAccount.TotalAmount;
                            var BeforeFreezeAmount = userAccount.FreezeAmount;
                            var BeforeBalanceAmount = userAccount.BalanceAmount;

                            // Balance and total both grow by the reward, and the frozen amount is
                            // left alone. With balance 100, total 500 and a reward of 20, the
                            // ledger entry shows 100 to 120 and 500 to 520.
                            userAccount.BalanceAmount += TradeProfit;
                            userAccount.TotalAmount += TradeProfit;

                            var AfterTotalAmount = userAccount.TotalAmount;
                            var AfterFreezeAmount = userAccount.FreezeAmount;
                            var AfterBalanceAmount = userAccount.BalanceAmount;

                            WebDb.SaveChanges();

                            UserAccountRecord CreatorTradeRecord = WebDb.UserAccountRecord.Add(new UserAccountRecord
                            {
                                CreateDate = DateTime.Now,
                                UpdateDate = DateTime.Now,
                                UserId = sub.UserId,
                                ChangeType = 1,
                                ProductType = sub.BrandId,
                                ChangeAmount = TradeProfit,
                                BeforeTotalAmount = BeforeTotalAmount,
                                AfterTotalAmount = AfterTotalAmount,
                                BeforeFreezeAmount = BeforeFreezeAmount,
                                AfterFreezeAmount = AfterFreezeAmount,
                                BeforeBalanceAmount = BeforeBalanceAmount,
                                AfterBalanceAmount = AfterBalanceAmount,
                                TransRecordNo = sub.RecordNo,
                                Remark = ""
                            }).Entity;
                            WebDb.SaveChanges();

                            // Only the Redis updates are queued here. The lambda captures this
                            // iteration's own locals, so each queued write uses its own row's
                            // account, record and amount when it runs after Commit.
                            cacheWrites.Add(() =>
                            {
                            RedisDbconn.Instance.Set("UserAccount:" + userAccount.UserId, userAccount);
                            var redisKey = "UserMachineData:" + sub.UserId.ToString() + "_" + _BrandId.ToString();
                            UserMachineData UserTrade = RedisDbconn.Instance.Get<UserMachineData>(redisKey);
                            if (UserTrade != null)
                            {
                                UserTrade.TradeProfit = TradeProfit;
                                RedisDbconn.Instance.Set(redisKey, UserTrade);
                                RedisDbconn.Instance.AddList("Pop:UserMachineData", UserTrade);
                            }
                            RedisDbconn.Instance.AddList("UserAccountRecord:" + sub.UserId.ToString() + ":1:" + TradeMonth, CreatorTradeRecord);

                            // HAddNumber accumulates under the key
                            // userId_brandId_monthLabel_yyyyMM, so several rows for one user and
                            // brand add up to a single total.
                            RedisDbconn.Instance.HAddNumber("TmpTradeProfit", sub.UserId.ToString() + "_" + _BrandId.ToString() + "_" + dt.ToString("yyyy年MM月") + "分润_" + dt.ToString("yyyyMM"), TradeProfit);
                            });
                        }
                        else
                        {
                            // The warning is pushed at once rather than queued, so it stays even
                            // if a later row rolls the transaction back. The row keeps CheckStatus
                            // 0 and is read again on the next run.
                            ErrorMsg err = new ErrorMsg { Time = DateTime.Now, ErrorContent = "同步交易分润失败，数据不一致", Obj = JsonConvert.SerializeObject(sub) };
                            RedisDbconn.Instance.AddList("ProfitServiceWarning", err);
                        }
                    }
                    transaction.Commit();
                    foreach (Action write in cacheWrites)
                    {
                        write();
                    }

                    // Turns the accumulated per-user, per-brand totals into TradeProfit list
                    // entries. This happens after the commit.
                    var MonthTradeData = RedisDbconn.Instance.HGetAll<decimal>("TmpTradeProfit");
                    foreach (var dicKey in MonthTradeData.Keys)
                    {
                        // Each key splits into four parts in the order written above. For user 12
                        // and brand 3, the parts are "12", "3", the month label and the yyyyMM
                        // value.
                        var DicKeyArray = dicKey.Split('_');
                        string UserId = DicKeyArray[0];
                        string BrandId = DicKeyArray[1];
                        string TradeMonth_ = DicKeyArray[2];
                        string TradeMonthValue_ = DicKeyArray[3];

                        RedisDbconn.Instance.AddList("TradeProfit:" + UserId + ":" + BrandId, new TradeProfitItem { TradeProfit = MonthTradeData[dicKey], TradeMonth = TradeMonth_, TradeMonthValue = TradeMonthValue_, CreateDate = DateTime.Now });
                    }
                    // Clearing the hash after it is read keeps these totals from being added again
                    // on the next run.
                    RedisDbconn.Instance.Clear("TmpTradeProfit");
                }
                catch (Exception ex)
                {
                    // Undoes every CheckStatus, balance and ledger change made in this run before
                    // the message is handed back to Start.
                    transaction.Rollback();
                    failMsg = ex.Message;
                    ErrorMsg err = new ErrorMsg { Time = DateTime.Now, ErrorContent = ex.ToString() };
                    function.WriteLog(JsonConvert.SerializeObject(err), "ProfitServiceError");
                }
            }

            WebDb.Dispose();
            return failMsg ?? "success";
        }
    }
}
