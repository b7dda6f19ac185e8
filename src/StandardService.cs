/*
 * Credits last month's merchant rebate rows to the owning users' accounts and reports the outcome
 * to the StandardBack queue. Start runs CheckData and maps its return to the job's Status and Msg.
 * CheckData resolves each unsynced rebate row's serial number through Redis to a user. It then
 * marks the row synced and adds its CreditRewardAmount to that user's account with a ledger entry,
 * all in one transaction. The queued Redis account and ledger writes run only after Commit.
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
    public class StandardService
    {
        public static readonly StandardService Instance = new StandardService();

        private StandardService()
        { }

        public void Start(JobMqMsg jobInfo)
        {
            string operationUserId = "";
            try
            {
                // CheckData returns "success" or the message of the exception that rolled it back,
                // and only that exact string gives Status 1.
                string rsp = CheckData();
                jobInfo.Status = (rsp == "success") ? 1 : 0;
                jobInfo.Msg = rsp == "success" ? "执行完成" : rsp;
                MySystem.RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "StandardBack");
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(operationUserId))
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ErrTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dic.Add("ErrMsg", ex.ToString());
                    function.WriteLog(JsonConvert.SerializeObject(dic), "standardback_err");
                }
                else
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "standardback_service");
                }
            }
        }


        private string CheckData()
        {
            DateTime dt = DateTime.Now.AddMonths(-1);

            DateTime StartDate = DateTime.Parse(dt.ToString("yyyy-MM") + "-01 00:00:00");
            DateTime EndDate = StartDate.AddMonths(1);
            // TradeMonth is the previous calendar month in yyyyMM form and selects which rebate
            // rows are read.
            string TradeMonth = dt.ToString("yyyyMM");

            WebCMSEntities WebDb = new WebCMSEntities();
            string failMsg = null;
            // One transaction covers all rebate rows. Redis writes are queued and made after Commit.
            using (var transaction = WebDb.Database.BeginTransaction())
            {
                try
                {
                    // Only rows with SyncStatus 0 are read, and each one is set to 1 in the same
                    // transaction, so a committed run does not credit a row twice.
                    List<MerchantRebateDetail> MerchantRebateData = WebDb.MerchantRebateDetail.Where(m => m.TradeMonth == TradeMonth && m.SyncStatus == 0).ToList();
                    List<Action> cacheWrites = new List<Action>();
                    foreach (var sub in MerchantRebateData)
                    {
                        // The lookups chain serial number to machine, machine to POS record, and
                        // POS record to user, all from Redis. A missing entry is replaced by a
                        // new, empty object instead of null, so the next lookup still runs.
                        MachineForMerNo ChildMachine = RedisDbconn.Instance.Get<MachineForMerNo>("MachineForMerNo:" + sub.SnNo) ?? new MachineForMerNo();
                        PosMachines ChildPosMachine = RedisDbconn.Instance.Get<PosMachines>("PosMachines:" + ChildMachine.SnId.ToString()) ?? new PosMachines();
                        Users ChildUser = RedisDbconn.Instance.Get<Users>("Users:" + ChildPosMachine.UserId.ToString()) ?? new Users();
                        int RewardUserId = 0;
                        if (!string.IsNullOrEmpty(ChildUser.ParentNav))
                        {
                            RewardUserId = int.Parse(ChildUser.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                        }
                        MerchantRebateDetail UpMerchantRebateDetail = WebDb.MerchantRebateDetail.FirstOrDefault(m => m.Id == sub.Id);
                        if (UpMerchantRebateDetail != null)
                        {
                            UpMerchantRebateDetail.SyncStatus = 1;
                            WebDb.SaveChanges();
                        }

                        //创建者结算钱包
                        UserAccount userAccount = WebDb.UserAccount.FirstOrDefault(m => m.UserId == ChildUser.Id);
                        // A user without an account gets a new one with UserType 2. It is saved at
                        // once so that the balance change below updates an existing row.
                        if (userAccount == null)
                        {
                            userAccount = WebDb.UserAccount.Add(new UserAccount { CreateDate = DateTime.Now, UserId = ChildUser.Id, UserProperty = 0, UserType = 2 }).Entity;
                            WebDb.SaveChanges();
                        }
                        var BeforeTotalAmount = userAccount.TotalAmount;
                        var BeforeFreezeAmount = userAccount.FreezeAmount;
                        var BeforeBalanceAmount = userAccount.BalanceAmount;

                        // The rebate raises balance and total together and leaves the frozen
                        // amount alone. With balance 50, total 300 and a rebate of 10, the ledger
                        // entry shows 60 and 310.
                        userAccount.BalanceAmount += sub.CreditRewardAmount;
                        userAccount.TotalAmount += sub.CreditRewardAmount;

                        var AfterTotalAmount = userAccount.TotalAmount;
                        var AfterFreezeAmount = userAccount.FreezeAmount;
                        var AfterBalanceAmount = userAccount.BalanceAmount;

                        WebDb.SaveChanges();

                        // Ledger entry of ChangeType 40 carrying the before and after amounts
                        // captured around the update.
                        UserAccountRecord CreatorTradeRecord = WebDb.UserAccountRecord.Add(new UserAccountRecord
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            UserId = ChildUser.Id,
                            ChangeType = 40,
                            ProductType = sub.BrandId,
                            ChangeAmount = sub.CreditRewardAmount,
                            BeforeTotalAmount = BeforeTotalAmount,
                            AfterTotalAmount = AfterTotalAmount,
                            BeforeFreezeAmount = BeforeFreezeAmount,
                            AfterFreezeAmount = AfterFreezeAmount,
                            BeforeBalanceAmount = BeforeBalanceAmount,
                            AfterBalanceAmount = AfterBalanceAmount,
                        }).Entity;
                        WebDb.SaveChanges();

                        // Both writes are queued. Each iteration declares its own userAccount,
                        // ChildUser and CreatorTradeRecord, so every closure posts that row's
                        // values after Commit.
                        cacheWrites.Add(() => RedisDbconn.Instance.Set("UserAccount:" + userAccount.UserId, userAccount));
                        cacheWrites.Add(() => RedisDbconn.Instance.AddList("UserAccountRecord:" + ChildUser.Id.ToString() + ":1:" + TradeMonth, CreatorTradeRecord));
                    }
                    transaction.Commit();
                    foreach (Action write in cacheWrites)
                    {
                        write();
                    }
                }
                catch (Exception ex)
                {
                    // Rollback undoes all SyncStatus, balance and ledger changes of this run, so
                    // the rows stay at SyncStatus 0 and are read again on the next run.
                    transaction.Rollback();
                    failMsg = ex.Message;
                    ErrorMsg err = new ErrorMsg { Time = DateTime.Now, ErrorContent = ex.ToString() };
                    function.WriteLog(JsonConvert.SerializeObject(err), "StandardServiceError");
                }
            }

            WebDb.Dispose();
            return failMsg ?? "success";
        }
    }
}
