/*
 * Feeds the background workers through their Redis list queues or by calling services directly. It
 * then waits for the effect in the database, in Redis, in a log file or as a reply on a RabbitMQ
 * queue. Each test makes its own rows with random ids or unique titles. Several tests push a
 * malformed item ahead of the real job to show the worker carries on past it. Waiting goes through
 * ProgramFixture.Until with a function that returns null until the result exists. Reply uses it to
 * take one job's answer off a RabbitMQ queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MySystem.Models;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class WorkerTests
    {
        /// <summary>
        /// One Random shared by the class supplies merchant, user and job ids.
        /// </summary>
        private static readonly Random random = new Random();

        public WorkerTests(ProgramFixture program)
        {
            program.Browser();
        }

        [Fact]
        public void JobListSkipsABadItemThenReceiveTaskDrainsPersonalMessagesAndReplies()
        {
            string title = "msg" + Guid.NewGuid().ToString("N");
            // Queues the personal message first. The job pushed below asks the worker to sync it
            // into MsgPersonal.
            RedisDbconn.Instance.AddList("MsgPersonalQueue", JsonConvert.SerializeObject(new MsgPersonal { Title = title, CreateDate = DateTime.Now }));
            var job = new JobMqMsg { Id = random.Next(1, int.MaxValue), OrderString = "Ap:MsgPersonal:Sycn" };
            // The malformed item comes before the real job, so the worker must log it and go on.
            RedisDbconn.Instance.AddList("ReceiveTaskService", "not a job " + title);
            RedisDbconn.Instance.AddList("ReceiveTaskService", JsonConvert.SerializeObject(job));

            // The worker answers on PublicBack with the job's Id, and Status 1 marks success.
            var reply = Reply("PublicBack", job.Id);
            Assert.Equal(1, reply.Status);
            using (var db = new WebCMSEntities())
            {
                Assert.True(db.MsgPersonal.Any(m => m.Title == title));
            }
            // The log sits in a folder for the day, named yyyyMMdd under /log/, in a file named
            // after the job list.
            string log = Path.Combine(Library.function.getPath("/log/" + DateTime.Now.ToString("yyyyMMdd") + "/"), "JobList:ReceiveTaskService.txt");
            Assert.Contains("not a job " + title, File.ReadAllText(log));
        }

        [Fact]
        public void PosTradeStatAddsTheJobsTradesToTheMerchantsDay()
        {
            int merchantId = random.Next(100000000, int.MaxValue);
            int[] ids;
            using (var db = new WebCMSEntities())
            {
                // Two trades of 10.5 and 2 go to a fresh merchant.
                var trades = new[] { 10.5m, 2m }.Select(amount => db.TradeRecord.Add(new TradeRecord { MerchantId = merchantId, BrandId = 3, TradeAmount = amount, CreateDate = DateTime.Now }).Entity).ToList();
                db.SaveChanges();
                ids = trades.Select(m => m.Id).ToArray();
            }
            RedisDbconn.Instance.AddList("PosTradeStat", "not a job");
            // StartId to FinishId spans both trade ids. The merchant's summary should reach 10.5 +
            // 2 = 12.5.
            RedisDbconn.Instance.AddList("PosTradeStat", JsonConvert.SerializeObject(new JobMqMsg { StartId = ids.Min(), FinishId = ids.Max() }));

            // Casting to decimal? gives null while no summary row exists yet.
            var total = ProgramFixture.Until(() => Library.dbconn.dtable("select TradeAmount from PosMerchantTradeSummay where MerchantId=" + merchantId).Rows.Cast<System.Data.DataRow>().Select(r => (decimal?)r[0]).FirstOrDefault());
            Assert.Equal(12.5m, total);
        }

        [Fact]
        public void ResetMerchantTradeRebuildsTheMerchantsDays()
        {
            int merchantId = random.Next(100000000, int.MaxValue);
            using (var db = new WebCMSEntities())
            {
                db.TradeRecord.Add(new TradeRecord { MerchantId = merchantId, BrandId = 2, TradeAmount = 7m, CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            // Start and end are both today's midnight, which limits the rebuild to one day.
            string day = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00";
            // The message is merchant, start and end joined by #cut#, as in 123456789#cut#D
            // 00:00:00#cut#D 00:00:00.
            RedisDbconn.Instance.AddList("ResetMerchantTradeQueue", merchantId + "#cut#" + day + "#cut#" + day);

            // The summary stores TradeDate as yyyyMMdd, so the filter formats today that way.
            var total = ProgramFixture.Until(() => Library.dbconn.dtable("select TradeAmount from PosMerchantTradeSummay where MerchantId=" + merchantId + " and TradeDate='" + DateTime.Now.ToString("yyyyMMdd") + "'").Rows.Cast<System.Data.DataRow>().Select(r => (decimal?)r[0]).FirstOrDefault());
            Assert.Equal(7m, total);
        }

        [Fact]
        public void FluxServiceCreditsLastMonthOnlyAndUpdatesTheMachineDataCache()
        {
            int userId = random.Next(100000000, int.MaxValue);
            string lastMonth = DateTime.Now.AddMonths(-1).ToString("yyyyMM");
            FluxProfitSummary last, current;
            using (var db = new WebCMSEntities())
            {
                // Last month holds 5 and the current month holds 8. Only the 5 may be credited.
                last = db.FluxProfitSummary.Add(new FluxProfitSummary { UserId = userId, BrandId = 1, TradeMonth = lastMonth, FluxProfitAmt = 5m }).Entity;
                current = db.FluxProfitSummary.Add(new FluxProfitSummary { UserId = userId, BrandId = 1, TradeMonth = DateTime.Now.ToString("yyyyMM"), FluxProfitAmt = 8m }).Entity;
                db.FluxProfitDetail.Add(new FluxProfitDetail { UserId = userId, TradeDate = lastMonth, FluxProfitAmt = 5m });
                db.SaveChanges();
            }
            // The cache key is the user id and brand joined by "_", and brand 1 matches the
            // summaries.
            RedisDbconn.Instance.Set("UserMachineData:" + userId + "_1", new UserMachineData { IdBrand = userId + "_1" });
            var job = new JobMqMsg { Id = random.Next(1, int.MaxValue) };
            RedisDbconn.Instance.AddList("FluxService", JsonConvert.SerializeObject(job));

            Assert.Equal(1, Reply("FluxBack", job.Id).Status);
            using (var db = new WebCMSEntities())
            {
                // CheckStatus 1 marks last month as credited, while the current month stays at 0.
                // The balance is therefore 5, not 13.
                Assert.Equal(1, db.FluxProfitSummary.Single(m => m.Id == last.Id).CheckStatus);
                Assert.Equal(0, db.FluxProfitSummary.Single(m => m.Id == current.Id).CheckStatus);
                Assert.Equal(5m, db.UserAccount.Single(m => m.UserId == userId).BalanceAmount);
            }
            // The cached machine data must show the same 5 as FluxProfit.
            Assert.Equal(5m, RedisDbconn.Instance.Get<UserMachineData>("UserMachineData:" + userId + "_1").FluxProfit);
        }

        [Fact]
        public void HelpProfitGoesFromStatusZeroToOneThenCreditsAndGoesToTwo()
        {
            int userId = random.Next(100000000, int.MaxValue);
            // A unique tag stands in the month field so the two calls below match only this
            // reward.
            string month = "T" + Guid.NewGuid().ToString("N");
            var reward = new HelpProfitReward { UserId = userId, TradeMonth = month, CreditRewardAmount = 3m, RewardType = 101 };
            using (var db = new WebCMSEntities())
            {
                db.HelpProfitReward.Add(reward);
                db.SaveChanges();
            }
            // Each read uses a new context so the status comes from the database rather than a
            // tracked entity.
            Func<int> status = () => { using (var db = new WebCMSEntities()) return db.HelpProfitReward.Single(m => m.Id == reward.Id).Status; };

            // DoHelpProfit must move the status from 0 to 1 before DoHelpProfit2 credits the 3 and
            // sets it to 2.
            SycnHelpProfitService.Instance.DoHelpProfit(month, "test");
            Assert.Equal(1, status());
            SycnHelpProfitService.Instance.DoHelpProfit2(month, "test");
            Assert.Equal(2, status());
            using (var db = new WebCMSEntities())
            {
                // The account is looked up by an Id equal to the user id.
                Assert.Equal(3m, db.UserAccount.Single(m => m.Id == userId).BalanceAmount);
            }
        }

        [Fact]
        public void ResetUserDataCountsEachAuthorisedUserOnItsAuthDate()
        {
            int userId;
            using (var db = new WebCMSEntities())
            {
                // The user is authorised with an AuthDate. ResetUserData should count the user
                // under AddUser:id:yyyyMMdd for that date.
                var user = db.Users.Add(new Users { AuthFlag = 1, AuthDate = new DateTime(2026, 3, 4) }).Entity;
                db.SaveChanges();
                userId = user.Id;
            }
            StatTimerService.Instance.ResetUserData();
            Assert.Equal(1L, RedisDbconn.Instance.Get<long>("AddUser:" + userId + ":20260304"));
        }

        [Fact]
        public void LegacyUserImportGoesOnPastAShortMobile()
        {
            string code = ProgramFixture.Unique("LG");
            // The first row has a five-digit mobile and the second a full one. Finding the second
            // row imported shows the loop went past the first.
            foreach (var (maker, mobile) in new[] { (code, "12345"), (code + "B", "13800001234") })
                Library.dbconn.op("insert into TmpUsers (MakerCode,Mobile,CreateDate) values (@m,@p,now())", Library.ConfigurationManager.AppSettings["SqlConnStr"], new MySql.Data.MySqlClient.MySqlParameter("@m", maker), new MySql.Data.MySqlClient.MySqlParameter("@p", mobile));
            // the import resumes after the Id in its checkpoint; a database made afresh starts its Ids again
            Library.function.WritePage("/stat/", "UserIdFlag.txt", "0");
            // The import runs on a background thread so it can't hold the process open, while the
            // test polls the Pxc users for the result.
            new Thread(StatDataService.Instance.dosomething) { IsBackground = true }.Start();
            Assert.NotNull(ProgramFixture.Until(() =>
            {
                using var pxc = new MySystem.PxcModels.WebCMSEntities();
                return pxc.Users.FirstOrDefault(m => m.MakerCode == code + "B");
            }));
        }

        /// <summary>
        /// Waits for the reply to one job on a RabbitMQ queue; other messages go back to the queue
        /// when the channel closes.
        /// </summary>
        private static JobMqMsg Reply(string queue, int jobId)
        {
            // The connection settings come from the app's RabbitMQ configuration, so the test
            // reads the broker and virtual host the workers write to.
            var config = RabbitMQClient.Config;
            var factory = new ConnectionFactory { HostName = config.IP, Port = config.Port, UserName = config.UserName, Password = config.Password, VirtualHost = config.VirtualHost };
            return ProgramFixture.Until(() =>
            {
                using (var connection = factory.CreateConnection())
                using (var channel = connection.CreateModel())
                {
                    // Declares the queue with the configured durability. This also creates it when
                    // polling starts before the worker has declared it.
                    channel.QueueDeclare(queue, config.DurableQueue, false, false, null);
                    // BasicGet without auto-ack returns null once the queue is empty, which ends
                    // the loop.
                    for (var item = channel.BasicGet(queue, false); item != null; item = channel.BasicGet(queue, false))
                    {
                        var msg = JsonConvert.DeserializeObject<JobMqMsg>(Encoding.UTF8.GetString(item.Body.ToArray()));
                        if (msg.Id == jobId)
                        {
                            // Only the matching reply is acknowledged and so removed from the
                            // queue.
                            channel.BasicAck(item.DeliveryTag, false);
                            return msg;
                        }
                    }
                    // Null means the reply has not arrived yet.
                    return null;
                }
            });
        }
    }
}
