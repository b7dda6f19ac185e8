/*
 * Checks the admin money screens: recharge sync into user accounts, cash import and its progress,
 * cash-out reversal, cash payment queueing and account freezing. Rows are seeded straight through
 * WebCMSEntities, with user ids from 800000000 to 899999998 and unique order numbers. The screens
 * are then called over HTTP, and the results are read back from the database or Redis. The Redis
 * entries checked by the queueing tests are removed afterwards. The last test sends a real
 * workbook through the import and polls with ProgramFixture.Until until the import has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MySystem.Models;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class MoneyScreensTests
    {
        private readonly HttpClient admin;

        public MoneyScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        [Fact]
        public void SycnCreditsTheMakersAccountOnceAndWritesTheLedger()
        {
            // Next(99999999) gives 0 to 99999998, so ids fall between 800000000 and 899999998.
            int userId = 800000000 + new Random().Next(99999999);
            int id;
            using (var db = new WebCMSEntities())
            {
                // Only the recharge record is seeded; no UserAccount row exists yet for this user.
                var rec = db.SysRechargeRecord.Add(new SysRechargeRecord { UserId = userId, Amount = 25.5m, BizType = 1, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = rec.Id;
            }
            // The id is listed twice in one call and sent again in the next call, so one credit
            // gives 25.5, not 51 or 76.5.
            Assert.Equal("success", admin.GetStringAsync("/Admin/SysRechargeRecord/Sycn?Id=" + id + "," + id).Result);
            Assert.Equal("success", admin.GetStringAsync("/Admin/SysRechargeRecord/Sycn?Id=" + id).Result);

            using (var db = new WebCMSEntities())
            {
                // No account was seeded, so Single here expects the sync to have created exactly
                // one.
                var account = db.UserAccount.Single(m => m.Id == userId);
                Assert.Equal(25.5m, account.BalanceAmount);
                Assert.Equal(25.5m, account.TotalAmount);
                // Single shows that only one ledger row was written, taking the balance from 0 to
                // 25.5.
                var ledger = db.UserAccountRecord.Single(m => m.UserId == userId);
                Assert.Equal(0m, ledger.BeforeBalanceAmount);
                Assert.Equal(25.5m, ledger.AfterBalanceAmount);
                Assert.Equal(1, ledger.ChangeType);
                Assert.Equal(1, db.SysRechargeRecord.Single(m => m.Id == id).SyncStatus);
            }
        }

        [Fact]
        public void CashImportIsQueuedForExcelHelperAndItsProgressRead()
        {
            // The file is never written; only the queueing and the progress reads are tested here.
            string path = ProgramFixture.Unique("/tmp/cash") + ".xlsx";
            string answer = ProgramFixture.Post(admin, "/Admin/UserCashRecord/ImportPost", new Dictionary<string, string> { { "ExcelPath", path } });
            Assert.StartsWith("success|", answer);
            // The answer is "success|code", and the code keys both the queue entry and the
            // progress key.
            string code = answer.Split('|')[1];
            // The entry joins the path, the table name, the code and the admin's login name with
            // "#cut#".
            string item = path + "#cut#UserCashRecord#cut#" + code + "#cut#admin";
            Assert.Contains(item, RedisDbconn.Instance.GetList<string>("ExcelImportV2", 1, 1000));
            // The entry is removed so the list keeps no entry for a file that does not exist.
            RedisDbconn.csredis.LRem("ExcelImportV2", 0, item);

            // No progress key has been set yet, and the screen answers "0".
            Assert.Equal("0", admin.GetStringAsync("/Admin/UserCashRecord/CheckImport?key=" + code).Result);
            RedisDbconn.Instance.Set("CheckImport:" + code, "3 / 10|");
            // Progress written as "3 / 10|" is answered without the part from the pipe on;
            // "success|10" below comes back whole.
            Assert.Equal("3 / 10", admin.GetStringAsync("/Admin/UserCashRecord/CheckImport?key=" + code).Result);
            RedisDbconn.Instance.Set("CheckImport:" + code, "success|10");
            Assert.Equal("success|10", admin.GetStringAsync("/Admin/UserCashRecord/CheckImport?key=" + code).Result);
        }

        [Fact]
        public void ReduceGivesALeaderCashOutBackOnce()
        {
            int userId = 800000000 + new Random().Next(99999999);
            int id;
            using (var db = new WebCMSEntities())
            {
                db.UserAccount.Add(new UserAccount { Id = userId, UserId = userId });
                // TradeType 3 with 5 is the cash-out that the reversal should pay back into
                // LeaderBalanceAmount.
                var rec = db.UserCashRecord.Add(new UserCashRecord { UserId = userId, TradeType = 3, TradeAmount = 5m, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = rec.Id;
            }
            Assert.Equal("success", admin.GetStringAsync("/Admin/UserCashRecord/ReduceDo?Id=" + id).Result);
            // The second reversal is refused, so the balance below is 5 and not 10.
            Assert.Equal("该记录已冲正", admin.GetStringAsync("/Admin/UserCashRecord/ReduceDo?Id=" + id).Result);
            using (var db = new WebCMSEntities())
                Assert.Equal(5m, db.UserAccount.Single(m => m.Id == userId).LeaderBalanceAmount);
        }

        [Fact]
        public void CashQueuesAPaymentOnceAndCloseRemarkFreezesTheAccount()
        {
            string no = "C" + Guid.NewGuid().ToString("N").Substring(0, 12);
            int id, accountId;
            using (var db = new WebCMSEntities())
            {
                var rec = db.UserCashRecord.Add(new UserCashRecord { CashOrderNo = no, TradeAmount = 10m, CreateDate = DateTime.Now }).Entity;
                // The account is not linked to the cash record; it is used only by the CloseRemark
                // step.
                var acc = db.UserAccount.Add(new UserAccount { Id = 800000000 + new Random().Next(99999999) }).Entity;
                db.SaveChanges();
                id = rec.Id; accountId = acc.Id;
            }
            // The first Cash call's answer is ignored; after two calls, one queued entry with
            // QueryCount 1 is expected.
            admin.GetStringAsync("/Admin/UserCashRecord/Cash?Id=" + id).Wait();
            Assert.Equal("success", admin.GetStringAsync("/Admin/UserCashRecord/Cash?Id=" + id).Result);
            var queued = RedisDbconn.Instance.GetList<UserCashRecord>("CashPayApplyQueue", 1, 1000).Where(m => m.CashOrderNo == no).ToList();
            Assert.Single(queued);
            Assert.Equal(1, queued[0].QueryCount);

            // CloseRemark takes the note in SeoDescription and is expected to set AccountStatus to
            // 1.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserAccount/CloseRemark", new Dictionary<string, string> { { "Id", accountId.ToString() }, { "UserId", accountId.ToString() }, { "SeoDescription", "frozen " + no } }));
            using (var db = new WebCMSEntities())
            {
                var acc = db.UserAccount.Single(m => m.Id == accountId);
                Assert.Equal(1, acc.AccountStatus);
                Assert.Equal("frozen " + no, acc.SeoDescription);
            }
        }

        [Fact]
        public void CashImportReadsEachCellUnderItsHeaderWhenACellIsEmpty()
        {
            string no = ProgramFixture.Unique("C");
            using (var db = new WebCMSEntities())
            {
                db.UserCashRecord.Add(new UserCashRecord { CashOrderNo = no, ActualTradeAmount = 9.5m, TradeType = 3, CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet();
            // The data row leaves its second column without a cell, so the cells after the gap
            // must still be read under their own headers.
            string[][] cells = { new[] { "批次", "姓名", "提现单号", "金额", "状态", "备注" }, new[] { "B1", null, no, "9.5", "1", "paid" } };
            for (int r = 0; r < 2; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < 6; c++)
                    if (cells[r][c] != null) row.CreateCell(c).SetCellValue(cells[r][c]);
            }
            string path = "/static/export/" + no + ".xlsx";
            System.IO.Directory.CreateDirectory(Library.function.getPath("/static/export"));
            // The file is written through getPath, the same path resolution that the import's
            // ExcelPath goes through.
            using (var file = System.IO.File.Create(Library.function.getPath(path))) book.Write(file);
            string code = ProgramFixture.Post(admin, "/Admin/UserCashRecord/ImportPost", new Dictionary<string, string> { { "ExcelPath", path } }).Split('|')[1];
            // Polls until the state starts with "success"; "success|1" means one row was updated,
            // and a timeout returns null, which fails the check.
            Assert.Equal("success|1", ProgramFixture.Until(() => { string state = admin.GetStringAsync("/Admin/UserCashRecord/CheckImport?key=" + code).Result; return state.StartsWith("success") ? state : null; }));
            using (var db = new WebCMSEntities())
            {
                var cash = db.UserCashRecord.Single(m => m.CashOrderNo == no);
                // Status and Remark come from the fifth and sixth columns, which would shift if
                // the empty cell were skipped.
                Assert.Equal((1, "paid"), (cash.Status, cash.Remark));
            }
        }
    }
}
