/*
 * Pays last month's open rewards into user accounts in one database transaction and reports the
 * outcome on a message queue. Start calls CheckData, which takes every unchecked OpenReward row of
 * the month, flags it as checked and adds its CreditRewardAmount to the user's account. It also
 * writes an account record for each reward. The matching Redis updates are queued and applied only
 * after Commit.
 */
namespace MySystem
{
    using global::System;
    using global::Library;
    using MySystem.Models;
    using System.Collections.Generic;
    using System.Linq;

    public class OpenService
    { 
        /// <summary>
        /// One shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static readonly OpenService Instance = new OpenService(); 

        private OpenService()
        {

        }

        /// <summary>
        /// Runs the monthly job, stores its outcome in jobInfo and publishes the serialized job to
        /// the "OpenBack" queue. A failure while sending is only logged.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            try
            {
               
                // CheckData catches its own exceptions and returns "success" only when the month
                // was committed; after a rollback it returns the error message and Status is 0.
                var executeMsg = CheckData();
                jobInfo.Status = executeMsg == "success" ? 1 : 0;
                jobInfo.Msg = executeMsg == "success" ? "执行完成" : executeMsg;
 
                RabbitMQClient.Instance.SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(jobInfo), "OpenBack");

            }
            catch (Exception ex)
            {
                function.WriteLog(System.DateTime.Now.ToString() + ":" + ex.ToString(), "openback_service");
            }
        }


        string CheckData()
        {
            // The month processed is the calendar month before the current time, as "yyyyMM" text.
            DateTime cday = DateTime.Now.AddMonths(-1);
            String TradeMonth = cday.ToString("yyyyMM");
            WebCMSEntities wdb = new WebCMSEntities();
            string failMsg = null;
            using (var dbTransaction = wdb.Database.BeginTransaction())
            {
                try
                {
                    // Only rows with CheckStatus 0 are taken, so committed rewards are not paid
                    // twice. Every selected row is credited; there is no comparison against detail
                    // rows.
                    List<OpenReward> l = wdb.OpenReward.Where(m => m.TradeMonth == TradeMonth && m.CheckStatus == 0).ToList();
                    List<Action> cacheWrites = new List<Action>();
                    foreach (OpenReward sub in l)
                    {
                        OpenReward osub = wdb.OpenReward.FirstOrDefault(m => m.Id == sub.Id);
                        if(osub != null)
                        {
                            // The checked flag is flushed inside the transaction and becomes
                            // durable only together with the credit, at Commit.
                            osub.CheckStatus = 1;
                            wdb.SaveChanges();
                        }
                        
                        UserAccount _UserAccount = wdb.UserAccount.FirstOrDefault(m => m.UserId == sub.UserId);
                        // A missing account is created and saved first so the credit below updates
                        // a stored entity.
                        if (_UserAccount == null)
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
                        var beforeTotalAmount = _UserAccount.TotalAmount;
                        var beforeFreezeAmount = _UserAccount.FreezeAmount;
                        var beforeBalanceAmount = _UserAccount.BalanceAmount;
                        // For example, a balance of 50 and a total of 200 with a reward of 20
                        // become 70 and 220. FreezeAmount stays the same and is recorded
                        // unchanged.
                        _UserAccount.BalanceAmount += sub.CreditRewardAmount;
                        _UserAccount.TotalAmount += sub.CreditRewardAmount;
                        var afterTotalAmount = _UserAccount.TotalAmount;
                        var afterFreezeAmount = _UserAccount.FreezeAmount;
                        var afterBalanceAmount = _UserAccount.BalanceAmount;
                        wdb.SaveChanges();
                        UserAccountRecord _UserAccountRecord = wdb.UserAccountRecord.Add(new UserAccountRecord()
                        {
                            CreateDate = System.DateTime.Now,
                            UpdateDate = System.DateTime.Now,
                            UserId = sub.UserId,
                            ChangeType = (Int32)TypeEnum.AccountRecord.OpenReward,
                            ProductType = sub.BrandId,
                            ChangeAmount = sub.CreditRewardAmount,
                            BeforeTotalAmount = beforeTotalAmount,
                            AfterTotalAmount = afterTotalAmount,
                            BeforeFreezeAmount = beforeFreezeAmount,
                            AfterFreezeAmount = afterFreezeAmount,
                            BeforeBalanceAmount = beforeBalanceAmount,
                            AfterBalanceAmount = afterBalanceAmount
                        }).Entity;
                        wdb.SaveChanges();
                        // The cache writes are queued per row and applied only after Commit.
                        cacheWrites.Add(() => RedisDbconn.Instance.Set("UserAccount:" + sub.UserId, _UserAccount));
                        // Each row queues two actions. They capture the per-iteration sub,
                        // _UserAccount and _UserAccountRecord, so every action writes its own
                        // row's account and record.
                        cacheWrites.Add(() => RedisDbconn.Instance.AddList("UserAccountRecord:" + sub.UserId + ":1:" + TradeMonth, _UserAccountRecord));
                    }
                    // The cache writes run only after this Commit, so Redis receives only credits
                    // that were committed.
                    dbTransaction.Commit();
                    foreach (Action write in cacheWrites)
                    {
                        write();
                    }
                }
                catch (Exception e)
                {
                    // A failure on any row rolls back every row of the month. The error goes to
                    // the log file and its message is returned to the caller.
                    dbTransaction.Rollback();
                    // A non-null failMsg makes the method return this message instead of
                    // "success".
                    failMsg = e.Message;

                    var err = new ErrorMsg();
                    err.Time = DateTime.Now;
                    err.ErrorContent = e.ToString();
                    function.WriteLog(Newtonsoft.Json.JsonConvert.SerializeObject(err), "StandardServiceError");
                }
            }
            // The context is disposed after the transaction block, whether the month was committed
            // or rolled back.
            wdb.Dispose();
            var res = failMsg ?? "success";
            return res;
        }

    }
}
