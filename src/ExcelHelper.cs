/*
 * Runs a background worker that pulls spreadsheet import jobs from a Redis list and applies each
 * sheet to the database in batches of up to 100 rows. A job is one of five kinds: registering new
 * POS terminals into warehouses, moving terminals between warehouses, handing warehouse terminals
 * to users found by maker code, returning user-held terminals to a warehouse, or settling
 * withdrawal records. Each batch of a known kind runs in its own EF Core context and transaction.
 * The warehouse kinds then write stock balance entries from per-warehouse, per-brand counts.
 * Progress, per-row errors and cache updates go to Redis under keys built from the job's progress
 * key.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace MySystem
{
    /// <summary>
    /// The class keeps no job state in fields. Everything a job needs lives in locals of
    /// ImportPostDo, so one worker loop handles jobs one after another. Calling Start a second time
    /// would start a second, independent loop polling the same list.
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// This is the one shared instance. The private constructor below stops other code from
        /// creating more, so callers start the worker through ExcelHelper.Instance.Start().
        /// </summary>
        public static readonly ExcelHelper Instance = new ExcelHelper();
        private ExcelHelper() { }

        /// <summary>
        /// Starts ImportPostDo on a new thread and returns at once. A background thread does not
        /// keep the process alive, so the worker ends when the host's foreground threads end, even
        /// in the middle of a batch. A batch whose transaction has not reached Commit by then is
        /// not applied.
        /// </summary>
        public void Start()
        {
            Thread PortRequestThread = new Thread(ImportPostDo);
            PortRequestThread.IsBackground = true;
            PortRequestThread.Start();
        }

        /// <summary>
        /// This polling loop never returns. Each pass takes one job message, loads the sheet into a
        /// DataTable and works through it in batches of up to 100 rows, choosing the branch by job
        /// type. It must run only on the thread created by Start, because it blocks that thread for
        /// good.
        /// </summary>
        public void ImportPostDo()
        {
            while (true)
            {
                // RPop takes from the right end of the list. If producers push on the left, jobs
                // come out oldest first. An empty queue returns null or empty, and the loop waits a
                // second before it polls again.
                string Message;
                try
                {
                    Message = RedisDbconn.Instance.RPop<string>("ExcelImportV2");
                }
                catch (Exception ex)
                {
                    // A Redis failure is logged and retried after a one-second pause. The thread
                    // keeps running instead of ending on the exception.
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "BsServerAdminError");
                    Thread.Sleep(1000);
                    continue;
                }
                if (!string.IsNullOrEmpty(Message))
                {
                    // A job message is four fields joined by "#cut#": file path, job type,
                    // progress key, and the operator account id. Messages with fewer than four
                    // fields are logged and skipped.
                    string[] Messages = Message.Split("#cut#");
                    if (Messages.Length < 4)
                    {
                        // The raw message is logged as it is so a malformed job can be inspected.
                        // RPop has already removed it from the list, so it is not retried.
                        function.WriteLog(Message, "BsServerAdminError");
                        continue;
                    }

                    // Only the first four fields are read, and any further "#cut#" fields are
                    // ignored. Split keeps empty fields, so "a#cut##cut#b#cut#c" still yields four
                    // fields. Its job type is empty, which matches no branch and ends the job
                    // without doing any work.
                    string FilePath = Messages[0];
                    string TypeId = Messages[1];
                    string OnlyKeyId = Messages[2];
                    string UserAccountId = Messages[3];
                    int SuccessCount = 0;
                    int I = 0;
                    string FileUrl = Library.function.getPath(FilePath);
                    // Each non-overlapping "//" in the result of getPath becomes "/", so
                    // "data//up/x.xlsx" becomes "data/up/x.xlsx". A run of three slashes becomes
                    // two.
                    FileUrl = FileUrl.Replace("//", "/");
                    PublicFunction _importExecl = new PublicFunction();
                    // The sheet is read into memory once. Every branch reads cells by column
                    // position, not by header name, so the uploaded sheet's column order must
                    // match the layout that branch expects.
                    DataTable dt = _importExecl.ExcelToDataTable(FileUrl);
                    // TotalRows is the denominator of the "n / total" progress string. It counts
                    // every row, including rows later rejected, so the final numerator can be
                    // smaller than it.
                    int TotalRows = dt.Rows.Count;
                    while (I < dt.Rows.Count)
                    {
                        // A fresh context per batch keeps the change tracker to one transaction's
                        // entities, and it is disposed at the end of the pass. Entities from
                        // earlier batches are not tracked here, so every lookup reads the database
                        // again.
                        WebCMSEntities _db = new WebCMSEntities();
                        // Job type 1 registers new terminals. Each valid row creates a terminal in
                        // the named warehouse, a stock-change record, a change-history record and
                        // a serial-number mapping. The batch then raises each warehouse's counts
                        // by the number of terminals it received per brand.
                        if (TypeId == "1")      //Pos机具数据批次导入
                        {
                            // Each batch commits or rolls back as a unit. Batches already
                            // committed stay in place if a later batch fails, so a failed job can
                            // leave the sheet partly applied.
                            using (var transaction = _db.Database.BeginTransaction())
                            {
                                try
                                {
                                    int Count = 100;
                                    if (dt.Rows.Count - I < 100)
                                    {
                                        Count = dt.Rows.Count - I;
                                    }
                                    // Counts the terminals added in this batch per warehouse and
                                    // brand, keyed "StoreId_BrandId". Three brand-3 terminals
                                    // added to store 12 give the entry "12_3" with value 3. The
                                    // dictionary is rebuilt each batch, so each batch writes its
                                    // own balance entries.
                                    Dictionary<string, int> StoreDict = new Dictionary<string, int>();
                                    for (int r = I; r < (I + Count); r++)
                                    {
                                        // The expected columns, by position, are batch number,
                                        // serial number, device name, device kind, device type,
                                        // warehouse code, brand id, remark and source. Index 8 is
                                        // read, so a sheet with fewer than nine columns throws on
                                        // its first row. The catch then rolls back the batch and
                                        // ends the job.
                                        DataRow dr = dt.Rows[r];
                                        string BatchNo = dr[0].ToString();
                                        string SnNo = dr[1].ToString();
                                        // Every space is removed from the serial number, so "AB 12
                                        // 34" is stored and matched as "AB1234". Other whitespace,
                                        // such as tabs, is kept.
                                        SnNo = SnNo.Replace(" ", "");
                                        string DeviceName = dr[2].ToString();
                                        string DeviceKind = dr[3].ToString();
                                        string DeviceType = dr[4].ToString();
                                        string StoreNo = dr[5].ToString();
                                        string BrandName = dr[6].ToString();
                                        string Remark = dr[7].ToString();
                                        string Source = dr[8].ToString();      //机具来源
                                        // A serial number already in the mapping table is rejected
                                        // as a duplicate. The mapping row for a new terminal is
                                        // saved inside this transaction, so a serial repeated
                                        // later in the same batch is found here and rejected too.
                                        var m = _db.MachineForSnNo.FirstOrDefault(a => a.SnNo == SnNo);
                                        if (m == null)
                                        {
                                            // The brand column goes through function.CheckInt and
                                            // is parsed as a product id. A value that matches no
                                            // product leaves Brand with Id 0, and the row is
                                            // reported as having a wrong brand.
                                            int BrandId = int.Parse(function.CheckInt(BrandName));
                                            var Brand = _db.KqProducts.FirstOrDefault(a => a.Id == BrandId) ?? new MySystem.Models.KqProducts();
                                            if (Brand.Id > 0)
                                            {
                                                // Unmatched codes fall back to empty entities with
                                                // Id 0 rather than null. Later property reads
                                                // therefore do not throw. An unmatched store code is
                                                // reported and the row is skipped.
                                                var storefor = _db.StoreForCode.FirstOrDefault(a => a.Code == StoreNo) ?? new MySystem.Models.StoreForCode();
                                                var store = _db.StoreHouse.FirstOrDefault(a => a.Id == storefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                                if (store.Id == 0)
                                                {
                                                    RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "填写的仓库编号不正确");
                                                    continue;
                                                }
                                                // The new terminal starts in the warehouse resolved
                                                // from the code, and that same warehouse is recorded
                                                // as its source warehouse. The move, assign and
                                                // return branches below leave SourceStoreId
                                                // unchanged and copy it into their records.
                                                var posadd = _db.PosMachinesTwo.Add(new PosMachinesTwo
                                                {
                                                    CreateDate = DateTime.Now,
                                                    PosSn = SnNo,
                                                    BrandId = BrandId,
                                                    StoreId = storefor.StoreId,
                                                    DeviceType = DeviceType,
                                                    BatchNo = BatchNo,
                                                    DeviceName = DeviceName,
                                                    DeviceKind = DeviceKind,
                                                    SourceStoreId = storefor.StoreId,
                                                }).Entity;
                                                // The warehouse's product name and brand are
                                                // overwritten with this row's brand and saved by the
                                                // next SaveChanges. When one warehouse receives
                                                // several brands, it ends up showing the brand of
                                                // the last row added to it.
                                                store.ProductName = Brand.Name;
                                                store.BrandId = BrandId.ToString();
                                                // This is the incoming stock-change entry.
                                                // StockOpDirect 0 matches the receiving-side history
                                                // rows of the move branches, and TransType 0 matches
                                                // the "+" balance entries used throughout this file.
                                                var storechange = _db.StoreStockChange.Add(new StoreStockChange
                                                {
                                                    CreateDate = DateTime.Now,
                                                    CreateMan = UserAccountId,
                                                    StoreId = storefor.StoreId,
                                                    BrandId = BrandId,
                                                    ProductName = RelationClass.GetKqProductBrandInfo(BrandId),
                                                    BizBatchNo = BatchNo,
                                                    TransType = 0,
                                                    SnNo = SnNo,
                                                    StockOpDirect = 0,
                                                    SnStatus = 0,
                                                    DeviceVendor = DeviceName,
                                                    DeviceModel = DeviceKind,
                                                    DeviceType = DeviceType,
                                                    ToDate = DateTime.Now,
                                                    ToRemark = Source,
                                                    BrandType = DeviceType,
                                                    SourceStoreId = storefor.StoreId
                                                }).Entity;
                                                // This save makes the database assign Ids to the new
                                                // terminal and stock-change rows. The change number
                                                // below is built from that Id, so the save must come
                                                // first.
                                                _db.SaveChanges();
                                                string str7 = "SC";
                                                int id2 = storechange.Id;
                                                string str8 = id2.ToString();
                                                // Left-pads the Id with zeros to 18 digits (0x12)
                                                // and puts "SC" in front, giving a 20-character
                                                // number: Id 42 becomes "SC000000000000000042". An
                                                // Id of 18 or more digits gets no padding. The same
                                                // pattern is repeated below for every stock-change
                                                // and balance number.
                                                for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                                {
                                                    str8 = "0" + str8;
                                                }
                                                str7 = str7 + str8;
                                                storechange.ChangeNo = str7;
                                                // The history row carries the same change number,
                                                // which links it to the stock-change row. The next
                                                // SaveChanges saves both, along with the updated
                                                // ChangeNo.
                                                _db.StoreChangeHistory.Add(new StoreChangeHistory
                                                {
                                                    CreateDate = DateTime.Now,
                                                    CreateMan = UserAccountId,
                                                    UserId = store.UserId,
                                                    BrandId = BrandId,
                                                    ChangeRecordNo = str7,
                                                    BizBatchNo = BatchNo,
                                                    TransType = 0,
                                                    SnNo = SnNo,
                                                    StockOpDirect = 0,
                                                    DeviceVendor = DeviceName,
                                                    DeviceType = DeviceType,
                                                    DeviceModel = DeviceKind,
                                                    ToUserId = store.UserId,
                                                    ToStoreId = store.Id,
                                                    ToDate = DateTime.Now,
                                                    ToRemark = Source,
                                                    SourceStoreId = storefor.StoreId,
                                                    StoreId = storefor.StoreId
                                                });
                                                // Maps the serial number to the new terminal's Id,
                                                // which exists because of the earlier save. The
                                                // duplicate check above reads this table.
                                                m = _db.MachineForSnNo.Add(new MachineForSnNo { SnNo = SnNo, SnId = posadd.Id }).Entity;
                                                // These cache writes go straight to Redis and are
                                                // not part of the database transaction.
                                                RedisDbconn.Instance.Set("MachineForSnNo:" + SnNo, m);
                                                _db.SaveChanges();
                                                // The terminal is cached by Id and appended to two
                                                // lists: the warehouse's terminal list and the
                                                // owner-and-brand list keyed by the warehouse's
                                                // UserId. The assign branch later removes it from
                                                // the warehouse list.
                                                RedisDbconn.Instance.Set("PosMachinesTwo:" + posadd.Id.ToString(), posadd);
                                                RedisDbconn.Instance.AddList("PosMachineList:" + storefor.StoreId.ToString(), posadd);
                                                RedisDbconn.Instance.AddList("PosMachinesTwo:" + store.UserId + ":" + BrandId, new PosMachineList { Id = posadd.Id, SnNo = SnNo });
                                                // Adds one to this warehouse-and-brand count,
                                                // creating the entry at 1 on first use.
                                                if (!StoreDict.ContainsKey(storefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                {
                                                    StoreDict.Add(storefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                }
                                                else
                                                {
                                                    StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] = StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                }
                                                SuccessCount++;
                                                // Per-row progress is written as "success count /
                                                // total rows". After the last batch commits it is
                                                // replaced with "success|count".
                                                RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                            }
                                            else
                                            {
                                                // An unknown brand is reported in the job's error
                                                // list and the row is skipped without counting
                                                // toward SuccessCount.
                                                RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "的品牌填写有误");
                                            }
                                        }
                                        else
                                        {
                                            // An existing serial number is reported as already
                                            // entered. The existing terminal is neither updated
                                            // nor added again.
                                            RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "已存在，请勿重复录入");
                                        }
                                    }
                                    I += Count;
                                    // The gathered counts are applied once per warehouse and
                                    // brand. A batch that adds 40 terminals to one warehouse
                                    // therefore writes one balance entry of 40, not 40 entries.
                                    foreach (string key in StoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = StoreDict[key];
                                        // The before values are taken from the warehouse row as
                                        // this context tracks it now, before the counts below are
                                        // applied.
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        // Builds the balance entry from the current counts.
                                        // TotalNum 50 and LaveNum 30 with 7 added give After
                                        // values of 57 and 37, and OutNum stays the same.
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 0,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "+",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = (store.TotalNum + OpStoreNum),
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = (store.LaveNum + OpStoreNum),
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = (store.OutNum)
                                        }).Entity;
                                        // The balance row is saved first so it has an Id for its
                                        // "SC" transaction number, which is set after the padding
                                        // loop below.
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        // The warehouse counts are raised only after the entry has
                                        // captured the before values, so the entry's After values
                                        // equal the newly stored counts.
                                        store.TotalNum += OpStoreNum;
                                        store.LaveNum += OpStoreNum;
                                        _db.SaveChanges();
                                        // Clears the cached warehouse and the owner's warehouse
                                        // list so that later reads load the new counts.
                                        RedisDbconn.Instance.Clear("StoreHouse:" + StoreId.ToString());
                                        RedisDbconn.Instance.Clear("StoreHouseList:" + store.UserId);
                                    }
                                    _db.SaveChanges();
                                    // Commit runs only after every row and balance entry of the
                                    // batch has gone through. Any exception before it goes to the
                                    // catch, which rolls back this batch only.
                                    transaction.Commit();
                                    // After the commit, the shared "StoreHouse" cache key is
                                    // cleared as well.
                                    RedisDbconn.Instance.Clear("StoreHouse");
                                    if (I >= dt.Rows.Count)
                                    {
                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, "success|" + SuccessCount.ToString());
                                    }
                                    // Renews the expiry of the progress key after each committed
                                    // batch, so the key outlasts the job and then goes away.
                                    RedisDbconn.Instance.SetExpire("CheckImport:" + OnlyKeyId, (60000));
                                }
                                catch (Exception e)
                                {
                                    I = dt.Rows.Count;
                                    // For this job type the exception text also goes to a separate
                                    // log before the serialized ErrorMsg is logged like in the
                                    // other branches.
                                    function.WriteLog(e.ToString(), "机具导入异常");
                                    transaction.Rollback();
                                    ErrorMsg _ErrorMsg = new ErrorMsg();
                                    _ErrorMsg.Time = DateTime.Now;
                                    _ErrorMsg.ErrorContent = e.ToString();
                                    function.WriteLog(JsonConvert.SerializeObject(_ErrorMsg), "BsServerAdminError");
                                }
                            }
                        }
                        else if (TypeId == "2")       //Pos机具数据批次分配
                        {
                            // Job type 2 moves terminals between warehouses. Each batch keeps two
                            // counters, both keyed "StoreId_BrandId": StoreDict for terminals
                            // leaving each source warehouse and ToStoreDict for terminals arriving
                            // at each target. They are declared outside the transaction but are
                            // created anew for each batch.
                            Dictionary<string, int> StoreDict = new Dictionary<string, int>();
                            Dictionary<string, int> ToStoreDict = new Dictionary<string, int>();
                            using (var transaction = _db.Database.BeginTransaction())
                            {
                                try
                                {
                                    int Count = 100;
                                    if (dt.Rows.Count - I < 100)
                                    {
                                        Count = dt.Rows.Count - I;
                                    }
                                    for (int r = I; r < I + Count; r++)
                                    {
                                        // The columns, by position, are batch number, source
                                        // warehouse code, source warehouse name, serial number,
                                        // target warehouse code, brand id and an optional remark.
                                        // Index 5 is read, so at least six columns are needed.
                                        DataRow dr = dt.Rows[r];
                                        string BatchNo = dr[0].ToString();
                                        string OutStoreNo = dr[1].ToString();
                                        string OutStoreName = dr[2].ToString();
                                        string SnNo = dr[3].ToString();
                                        SnNo = SnNo.Replace(" ", "");
                                        string StoreNo = dr[4].ToString();
                                        string BrandName = dr[5].ToString();
                                        string Remark = string.Empty;
                                        // The remark is read only when the sheet has a seventh
                                        // column. Otherwise it stays empty.
                                        if (dt.Columns.Count > 6)
                                        {
                                            Remark = dr[6].ToString();
                                        }
                                        int BrandId = int.Parse(function.CheckInt(BrandName));
                                        var Brand = _db.KqProducts.FirstOrDefault(a => a.Id == BrandId) ?? new MySystem.Models.KqProducts();
                                        if (Brand.Id > 0)
                                        {
                                            var storefor = _db.StoreForCode.FirstOrDefault(a => a.Code == OutStoreNo) ?? new MySystem.Models.StoreForCode();
                                            // The stock check below matches keys by prefix, and
                                            // the trailing underscore means store 5 matches "5_3"
                                            // but not "55_3". With LaveNum 2 and two terminals
                                            // already moved out of store 5 in this batch, 2 - 2 =
                                            // 0, which is not above zero, so the row is refused.
                                            var storehouse = _db.StoreHouse.FirstOrDefault(a => a.Id == storefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                            // The stock check reads the stored LaveNum. Balances
                                            // are applied only after the row loop, so rows already
                                            // taken from this warehouse in the batch are subtracted.
                                            if (storehouse.LaveNum - StoreDict.Where(kv => kv.Key.StartsWith(storefor.StoreId.ToString() + "_")).Sum(kv => kv.Value) > 0)
                                            {
                                                // The target warehouse is resolved the same way as
                                                // the source. A code with no warehouse leaves
                                                // tostore with Id 0, and the row is reported as
                                                // having a wrong receiving warehouse.
                                                var tostorefor = _db.StoreForCode.FirstOrDefault(a => a.Code == StoreNo) ?? new MySystem.Models.StoreForCode();
                                                var tostore = _db.StoreHouse.FirstOrDefault(a => a.Id == tostorefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                                if (tostore.Id > 0)
                                                {
                                                    var machinefor = _db.MachineForSnNo.FirstOrDefault(a => a.SnNo == SnNo) ?? new MySystem.Models.MachineForSnNo();
                                                    // Only an unassigned warehouse terminal can move:
                                                    // BuyUserId and UserId are 0, and it is not already
                                                    // in the target warehouse. It must also sit in the
                                                    // source warehouse named on the
                                                    // sheet.
                                                    var sns = _db.PosMachinesTwo.FirstOrDefault(a => a.Id == machinefor.SnId && a.StoreId == storefor.StoreId && a.StoreId != tostore.Id && a.BuyUserId == 0 && a.UserId == 0) ?? new MySystem.Models.PosMachinesTwo();
                                                    if (sns.Id > 0)
                                                    {
                                                        // This is the outgoing stock-change entry for the
                                                        // source warehouse, with TransType 1 and
                                                        // StockOpDirect 1, naming the receiving user and
                                                        // warehouse. Device details and the source warehouse
                                                        // are copied from the terminal, not from the sheet.
                                                        var Add = _db.StoreStockChange.Add(new StoreStockChange
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            StoreId = storefor.StoreId,
                                                            BrandId = BrandId,
                                                            ProductName = RelationClass.GetKqProductBrandInfo(BrandId),
                                                            BizBatchNo = BatchNo,
                                                            TransType = 1,
                                                            SnNo = SnNo,
                                                            StockOpDirect = 1,
                                                            SnStatus = 1,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            FromUserId = storehouse.UserId,
                                                            FromDate = DateTime.Now,
                                                            FromRemark = Remark,
                                                            ToUserId = tostore.UserId,
                                                            ToStoreId = tostorefor.StoreId,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            BrandType = sns.DeviceType
                                                        }).Entity;
                                                        // Saved so the stock-change row has an Id for its
                                                        // change number.
                                                        _db.SaveChanges();
                                                        string str7 = "SC";
                                                        int id2 = Add.Id;
                                                        string str8 = id2.ToString();
                                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                                        {
                                                            str8 = "0" + str8;
                                                        }
                                                        str7 = str7 + str8;
                                                        Add.ChangeNo = str7;
                                                        // The move itself is just this StoreId change. It is
                                                        // saved by the next SaveChanges, together with the
                                                        // change number and the history rows.
                                                        sns.StoreId = tostorefor.StoreId;
                                                        // Two history rows share the change number. One is
                                                        // for the sending warehouse, with StockOpDirect 1
                                                        // and From fields. The other is for the receiving
                                                        // warehouse, with StockOpDirect 0 and To fields.
                                                        _db.StoreChangeHistory.Add(new StoreChangeHistory
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            UserId = storehouse.UserId,
                                                            BrandId = BrandId,
                                                            ChangeRecordNo = str7,
                                                            BizBatchNo = BatchNo,
                                                            TransType = 1,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 1,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            FromUserId = storehouse.UserId,
                                                            FromDate = DateTime.Now,
                                                            FromRemark = Remark,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            StoreId = storehouse.Id
                                                        });
                                                        _db.StoreChangeHistory.Add(new StoreChangeHistory
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            UserId = tostore.UserId,
                                                            BrandId = BrandId,
                                                            ChangeRecordNo = str7,
                                                            BizBatchNo = BatchNo,
                                                            TransType = 1,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 0,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            ToUserId = tostore.UserId,
                                                            ToStoreId = tostore.Id,
                                                            ToDate = DateTime.Now,
                                                            ToRemark = Remark,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            StoreId = tostore.Id
                                                        });
                                                        _db.SaveChanges();
                                                        // Both counters rise by one for this move: the
                                                        // source key in StoreDict and the target key in
                                                        // ToStoreDict. StoreDict also feeds the stock check
                                                        // for later rows in the same batch.
                                                        if (!StoreDict.ContainsKey(storefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                        {
                                                            StoreDict.Add(storefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                        }
                                                        else
                                                        {
                                                            StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] = StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                        }
                                                        if (!ToStoreDict.ContainsKey(tostorefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                        {
                                                            ToStoreDict.Add(tostorefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                        }
                                                        else
                                                        {
                                                            ToStoreDict[tostorefor.StoreId.ToString() + "_" + BrandId.ToString()] = ToStoreDict[tostorefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                        }
                                                        SuccessCount++;
                                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                                    }
                                                    else
                                                    {
                                                        // This branch is reached when the serial is unknown,
                                                        // the terminal is assigned to a user, it is not in
                                                        // the named source warehouse, or it is already in
                                                        // the target warehouse.
                                                        RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "不是仓库机或不在填写的收货仓库中");
                                                    }
                                                    // A target warehouse with no product name takes this
                                                    // row's brand. This runs whether or not the move
                                                    // succeeded, and the per-row SaveChanges below saves
                                                    // it.
                                                    if (String.IsNullOrEmpty(tostore.ProductName))
                                                    {
                                                        tostore.BrandId = BrandId.ToString();
                                                        tostore.ProductName = Brand.Name;
                                                    }
                                                }
                                                else
                                                {
                                                    RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "填写的收货仓库编号不正确");
                                                }
                                            }
                                            else
                                            {
                                                // Insufficient stock is reported with the source
                                                // warehouse's name and code, and nothing is moved.
                                                RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "所在的仓库" + storehouse.StoreName + "(" + storehouse.StoreNo + ")库存不足");
                                            }
                                            // This per-row save writes any tracked edits from the
                                            // row, such as the target warehouse's product name. It
                                            // stays inside the batch transaction.
                                            _db.SaveChanges();
                                        }
                                        else
                                        {
                                            RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "的品牌填写有误");
                                        }
                                    }
                                    I += Count;
                                    // Each source warehouse key gets one "-" entry. TotalNum stays
                                    // the same, LaveNum goes down by the count and OutNum goes up
                                    // by it. LaveNum 30 and OutNum 10 with 4 moved out give 26 and
                                    // 14.
                                    foreach (string key in StoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = StoreDict[key];
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 1,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "-",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = store.TotalNum,
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = store.LaveNum - OpStoreNum,
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = store.OutNum + OpStoreNum
                                        }).Entity;
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        store.LaveNum -= OpStoreNum;
                                        store.OutNum += OpStoreNum;
                                        _db.SaveChanges();
                                        // A Kind 5 JSON message is built by hand and pushed to
                                        // "StoreApplyQueue" for each source key. It carries the
                                        // warehouse, brand and count as strings, so store 12,
                                        // brand 3 and 4 terminals give an OpStoreNum of "4".
                                        string str9 = "{\"Kind\":\"5\",\"Data\":{\"StoreId\":\"" + StoreId.ToString() + "\",\"BrandId\":\"" + BrandId.ToString() + "\",\"OpStoreNum\":\"" + OpStoreNum.ToString() + "\"}}";
                                        RedisDbconn.Instance.AddList("StoreApplyQueue", str9);
                                        RedisDbconn.Instance.Clear("StoreHouse:" + StoreId.ToString());
                                        RedisDbconn.Instance.Clear("StoreHouseList:" + store.UserId);
                                    }
                                    // Each target warehouse key gets one "+" entry, raising
                                    // TotalNum and LaveNum by the count and leaving OutNum alone.
                                    // This is the same update the import branch applies.
                                    foreach (string key in ToStoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = ToStoreDict[key];
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 0,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "+",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = (store.TotalNum + OpStoreNum),
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = (store.LaveNum + OpStoreNum),
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = (store.OutNum)
                                        }).Entity;
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        store.TotalNum += OpStoreNum;
                                        store.LaveNum += OpStoreNum;
                                        _db.SaveChanges();
                                        // The target's queue message puts a minus sign before the
                                        // count. Store 20 receiving 4 terminals sends an
                                        // OpStoreNum of "-4", while the source sent "4".
                                        string str9 = "{\"Kind\":\"5\",\"Data\":{\"StoreId\":\"" + StoreId.ToString() + "\",\"BrandId\":\"" + BrandId.ToString() + "\",\"OpStoreNum\":\"-" + OpStoreNum.ToString() + "\"}}";
                                        RedisDbconn.Instance.AddList("StoreApplyQueue", str9);
                                        RedisDbconn.Instance.Clear("StoreHouse:" + StoreId.ToString());
                                        RedisDbconn.Instance.Clear("StoreHouseList:" + store.UserId);
                                    }
                                    _db.SaveChanges();
                                    // As in the import branch, the "success|" marker is written
                                    // only when this commit completes the last batch.
                                    transaction.Commit();
                                    if (I >= dt.Rows.Count)
                                    {
                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, "success|" + SuccessCount.ToString());
                                    }
                                    RedisDbconn.Instance.SetExpire("CheckImport:" + OnlyKeyId, (60000));
                                }
                                catch (Exception e)
                                {
                                    // Failure handling matches the import branch: the remaining
                                    // rows are abandoned and this batch is rolled back. Only the
                                    // serialized ErrorMsg is logged.
                                    I = dt.Rows.Count;
                                    transaction.Rollback();
                                    ErrorMsg _ErrorMsg = new ErrorMsg();
                                    _ErrorMsg.Time = DateTime.Now;
                                    _ErrorMsg.ErrorContent = e.ToString();
                                    function.WriteLog(JsonConvert.SerializeObject(_ErrorMsg), "BsServerAdminError");
                                }
                            }
                        }
                        else if (TypeId == "3")       //MakerCode机具数据批次分配
                        {
                            // Job type 3 hands warehouse terminals to a user identified by maker
                            // code. The terminal leaves the source warehouse's stock and becomes
                            // the user's. Only source-side "-" balance entries are written,
                            // because no receiving warehouse is involved.
                            Dictionary<string, int> StoreDict = new Dictionary<string, int>();
                            using (var transaction = _db.Database.BeginTransaction())
                            {
                                try
                                {
                                    int Count = 100;
                                    if (dt.Rows.Count - I < 100)
                                    {
                                        Count = dt.Rows.Count - I;
                                    }
                                    for (int r = I; r < I + Count; r++)
                                    {
                                        DataRow dr = dt.Rows[r];
                                        string BatchNo = dr[0].ToString();
                                        // This branch removes spaces from every text column except
                                        // the remark, so a code such as " W 01" matches as "W01".
                                        BatchNo = BatchNo.Replace(" ", "");
                                        string OutStoreNo = dr[1].ToString();
                                        OutStoreNo = OutStoreNo.Replace(" ", "");
                                        string OutStoreName = dr[2].ToString();
                                        OutStoreName = OutStoreName.Replace(" ", "");
                                        string SnNo = dr[3].ToString();
                                        SnNo = SnNo.Replace(" ", "");
                                        string MakerCode = dr[4].ToString();
                                        MakerCode = MakerCode.Replace(" ", "");
                                        string BrandName = dr[5].ToString();
                                        BrandName = BrandName.Replace(" ", "");
                                        string Remark = string.Empty;
                                        if (dt.Columns.Count > 6)
                                        {
                                            Remark = dr[6].ToString();
                                        }
                                        int BrandId = int.Parse(function.CheckInt(BrandName));
                                        var Brand = _db.KqProducts.FirstOrDefault(a => a.Id == BrandId) ?? new MySystem.Models.KqProducts();
                                        if (Brand.Id > 0)
                                        {
                                            var storefor = _db.StoreForCode.FirstOrDefault(a => a.Code == OutStoreNo) ?? new MySystem.Models.StoreForCode();
                                            var storeouthouse = _db.StoreHouse.FirstOrDefault(a => a.Id == storefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                            // This is the same running stock check as in the move
                                            // branch. LaveNum minus the terminals already taken
                                            // from this warehouse in the batch must stay above
                                            // zero.
                                            if (storeouthouse.LaveNum - StoreDict.Where(kv => kv.Key.StartsWith(storefor.StoreId.ToString() + "_")).Sum(kv => kv.Value) > 0)
                                            {
                                                // The maker code maps to a user id, and that user
                                                // must exist with AuthFlag 1. Otherwise the fallback
                                                // user has Id 0, and the row is reported as having a
                                                // wrong maker code or an unverified maker.
                                                var userfor = _db.UserForMakerCode.FirstOrDefault(a => a.MakerCode == MakerCode) ?? new MySystem.Models.UserForMakerCode();
                                                var user = _db.Users.FirstOrDefault(a => a.Id == userfor.UserId && a.AuthFlag == 1) ?? new MySystem.Models.Users();
                                                if (user.Id > 0)
                                                {
                                                    var machinefor = _db.MachineForSnNo.FirstOrDefault(a => a.SnNo == SnNo) ?? new MySystem.Models.MachineForSnNo();
                                                    // The terminal must be unassigned (BuyUserId and
                                                    // UserId both 0) and sit in the source
                                                    // warehouse named on the sheet.
                                                    var sns = _db.PosMachinesTwo.FirstOrDefault(a => a.Id == machinefor.SnId && a.StoreId == storefor.StoreId && a.BuyUserId == 0 && a.UserId == 0) ?? new MySystem.Models.PosMachinesTwo();
                                                    if (sns.Id > 0)
                                                    {
                                                        // This is the outgoing stock-change entry with
                                                        // TransType 2. It records the terminal's binding,
                                                        // activation and merchant state at the moment of
                                                        // transfer. ActRewardUserId takes the terminal's
                                                        // BuyUserId, which the lookup above requires to be
                                                        // 0.
                                                        var Add = _db.StoreStockChange.Add(new StoreStockChange
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            StoreId = storefor.StoreId,
                                                            BrandId = BrandId,
                                                            ProductName = RelationClass.GetKqProductBrandInfo(BrandId),
                                                            BizBatchNo = BatchNo,
                                                            TransType = 2,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 1,
                                                            SnStatus = 1,
                                                            BindStatus = sns.BindingState,
                                                            BindMerchant = sns.BindMerchantId,
                                                            ActiveStatus = sns.ActivationState,
                                                            ActRewardUserId = sns.BuyUserId,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            FromUserId = storeouthouse.UserId,
                                                            FromDate = DateTime.Now,
                                                            FromRemark = Remark,
                                                            ToUserId = userfor.UserId,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            BrandType = sns.DeviceType
                                                        }).Entity;
                                                        // Saved to get the Id for the change number. The
                                                        // second save below stores ChangeNo before the
                                                        // user-side records are added.
                                                        _db.SaveChanges();
                                                        string str7 = "SC";
                                                        int id2 = Add.Id;
                                                        string str8 = id2.ToString();
                                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                                        {
                                                            str8 = "0" + str8;
                                                        }
                                                        str7 = str7 + str8;
                                                        Add.ChangeNo = str7;
                                                        _db.SaveChanges();
                                                        // Records the transfer on the user side with the
                                                        // same change number, from the warehouse owner to
                                                        // the receiving user, with the terminal's binding
                                                        // and activation state copied in.
                                                        var userstoreuserstch = _db.UserStoreChange.Add(new UserStoreChange
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            UserId = storeouthouse.UserId,
                                                            BrandId = BrandId,
                                                            ChangeRecordNo = str7,
                                                            TransType = 0,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 0,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceType = sns.DeviceKind,
                                                            DeviceModel = sns.DeviceType,
                                                            ToUserId = userfor.UserId,
                                                            ToDate = DateTime.Now,
                                                            ToRemark = Remark,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            SnStatus = 1,
                                                            BizBatchNo = BatchNo,
                                                            BindStatus = sns.BindingState,
                                                            BindMerchantId = sns.BindMerchantId,
                                                            ActiveStatus = sns.ActivationState,
                                                            ActRewardUserId = sns.BuyUserId,
                                                            BrandType = sns.DeviceType
                                                        }).Entity;
                                                        // As in the move branch, paired history rows share
                                                        // the change number. The outgoing row is tied to the
                                                        // source warehouse with StockOpDirect 1. The
                                                        // incoming row is for the user, with StockOpDirect 0
                                                        // and no StoreId set.
                                                        _db.StoreChangeHistory.Add(new StoreChangeHistory
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            UserId = storeouthouse.UserId,
                                                            BrandId = BrandId,
                                                            ChangeRecordNo = str7,
                                                            BizBatchNo = BatchNo,
                                                            TransType = 2,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 1,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            FromUserId = storeouthouse.UserId,
                                                            FromDate = DateTime.Now,
                                                            FromRemark = Remark,
                                                            SourceStoreId = sns.SourceStoreId,
                                                            StoreId = storeouthouse.Id
                                                        });
                                                        _db.StoreChangeHistory.Add(new StoreChangeHistory
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            CreateMan = UserAccountId,
                                                            UserId = user.Id,
                                                            BrandId = BrandId,
                                                            ChangeRecordNo = str7,
                                                            BizBatchNo = BatchNo,
                                                            TransType = 0,
                                                            SnNo = SnNo,
                                                            SnType = sns.PosSnType,
                                                            StockOpDirect = 0,
                                                            DeviceVendor = sns.DeviceName,
                                                            DeviceModel = sns.DeviceKind,
                                                            DeviceType = sns.DeviceType,
                                                            ToUserId = user.Id,
                                                            ToDate = DateTime.Now,
                                                            ToRemark = Remark,
                                                            SourceStoreId = sns.SourceStoreId,
                                                        });
                                                        // Setting both BuyUserId and UserId to the user
                                                        // takes the terminal out of the unassigned pool. The
                                                        // move and assign lookups require both to be 0, and
                                                        // the return branch requires BuyUserId above 0.
                                                        sns.BuyUserId = user.Id;
                                                        sns.UserId = user.Id;
                                                        sns.TransferTime = DateTime.Now;
                                                        // RecycEndDate is set 180 days after the transfer
                                                        // time. The return branch clears it back to null.
                                                        sns.RecycEndDate = DateTime.Now.AddDays(Convert.ToDouble(180));
                                                        _db.SaveChanges();
                                                        // The per-user, per-brand machine counters are keyed
                                                        // "UserId_BrandId", for example "88_3". A missing
                                                        // row is created and saved first, so the increments
                                                        // below apply to a tracked entity.
                                                        string IdBrand = user.Id.ToString() + "_" + BrandId;
                                                        var userdata = _db.UserMachineData.FirstOrDefault(m => m.IdBrand == IdBrand);
                                                        if (userdata == null)
                                                        {
                                                            userdata = _db.UserMachineData.Add(new UserMachineData { IdBrand = IdBrand }).Entity;
                                                            _db.SaveChanges();
                                                        }
                                                        userdata.IdBrand = IdBrand;
                                                        // A newly assigned terminal counts toward both the
                                                        // user's total count and unbound count. The cached
                                                        // copy is refreshed right after the save.
                                                        userdata.TotalMachineCount += 1;
                                                        userdata.UnBindCount += 1;
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserMachineData:" + IdBrand, userdata);
                                                        // Moves the terminal between Redis lists. It is
                                                        // removed from the source warehouse's list and
                                                        // appended to the user-and-brand list, with IsBind
                                                        // true only when BindingState is 1.
                                                        RemoveClass.DeletePosMachineList("PosMachineList:" + storefor.StoreId.ToString(), sns.Id);
                                                        RedisDbconn.Instance.AddList("PosMachinesTwo:" + userfor.UserId + ":" + BrandId, new PosMachineList { Id = sns.Id, SnNo = SnNo, IsBind = sns.BindingState == 1 });
                                                        if (!StoreDict.ContainsKey(storefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                        {
                                                            StoreDict.Add(storefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                        }
                                                        else
                                                        {
                                                            StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] = StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                        }
                                                        SuccessCount++;
                                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                                    }
                                                    else
                                                    {
                                                        RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "不是仓库机");
                                                    }
                                                }
                                                else
                                                {
                                                    RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "填写的收货创客编号不正确或创客未认证");
                                                }
                                            }
                                            else
                                            {
                                                RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "所在的仓库" + storeouthouse.StoreName + "(" + storeouthouse.StoreNo + ")库存不足");
                                            }
                                        }
                                        else
                                        {
                                            RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "的品牌填写有误");
                                        }
                                    }
                                    I += Count;
                                    // This branch writes source-side "-" balance entries only,
                                    // with the same arithmetic as the move branch. No
                                    // StoreApplyQueue message is sent for this job type.
                                    foreach (string key in StoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = StoreDict[key];
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 1,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "-",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = store.TotalNum,
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = store.LaveNum - OpStoreNum,
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = store.OutNum + OpStoreNum
                                        }).Entity;
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        store.LaveNum -= OpStoreNum;
                                        store.OutNum += OpStoreNum;
                                        _db.SaveChanges();
                                        RedisDbconn.Instance.Clear("StoreHouse:" + StoreId.ToString());
                                        RedisDbconn.Instance.Clear("StoreHouseList:" + store.UserId);
                                    }
                                    _db.SaveChanges();
                                    transaction.Commit();
                                    // The shared "StoreHouse" cache key is cleared after commit,
                                    // as in the import branch.
                                    RedisDbconn.Instance.Clear("StoreHouse");
                                    if (I >= dt.Rows.Count)
                                    {
                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, "success|" + SuccessCount.ToString());
                                    }
                                    RedisDbconn.Instance.SetExpire("CheckImport:" + OnlyKeyId, (60000));
                                }
                                catch (Exception e)
                                {
                                    I = dt.Rows.Count;
                                    transaction.Rollback();
                                    ErrorMsg _ErrorMsg = new ErrorMsg();
                                    _ErrorMsg.Time = DateTime.Now;
                                    _ErrorMsg.ErrorContent = e.ToString();
                                    function.WriteLog(JsonConvert.SerializeObject(_ErrorMsg), "BsServerAdminError");
                                }
                            }
                        }
                        else if (TypeId == "4")               //Pos机具数据批次回仓库
                        {
                            // Job type 4 returns user-held terminals to a warehouse. The
                            // terminal's ownership, binding and trade state are reset, and it is
                            // placed in the named return warehouse. StoreDict counts per original
                            // warehouse and ToStoreDict per return warehouse.
                            Dictionary<string, int> StoreDict = new Dictionary<string, int>();
                            Dictionary<string, int> ToStoreDict = new Dictionary<string, int>();
                            using (var transaction = _db.Database.BeginTransaction())
                            {
                                try
                                {
                                    int Count = 100;
                                    if (dt.Rows.Count - I < 100)
                                    {
                                        Count = dt.Rows.Count - I;
                                    }
                                    for (int r = I; r < I + Count; r++)
                                    {
                                        DataRow dr = dt.Rows[r];
                                        string BatchNo = dr[0].ToString();
                                        // The columns, by position, are batch number, original
                                        // warehouse code, original warehouse name, serial number,
                                        // return warehouse code, brand id and an optional remark.
                                        string OldStoreNo = dr[1].ToString();
                                        string BeOldStoreName = dr[2].ToString();
                                        string SnNo = dr[3].ToString();
                                        SnNo = SnNo.Replace(" ", "");
                                        string StoreNo = dr[4].ToString();
                                        string BrandName = dr[5].ToString();
                                        string Remark = string.Empty;
                                        if (dt.Columns.Count > 6)
                                        {
                                            Remark = dr[6].ToString();
                                        }
                                        int BrandId = int.Parse(function.CheckInt(BrandName));
                                        var Brand = _db.KqProducts.FirstOrDefault(a => a.Id == BrandId) ?? new MySystem.Models.KqProducts();
                                        if (Brand.Id > 0)
                                        {
                                            // The original warehouse code must resolve to a
                                            // warehouse. It selects the warehouse whose balance
                                            // gets the "-" entry for this return.
                                            var storefor = _db.StoreForCode.FirstOrDefault(a => a.Code == OldStoreNo) ?? new MySystem.Models.StoreForCode();
                                            var beforestorehouse = _db.StoreHouse.FirstOrDefault(a => a.Id == storefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                            if (beforestorehouse.Id > 0)
                                            {
                                                var tostorefor = _db.StoreForCode.FirstOrDefault(a => a.Code == StoreNo) ?? new MySystem.Models.StoreForCode();
                                                var tostore = _db.StoreHouse.FirstOrDefault(a => a.Id == tostorefor.StoreId) ?? new MySystem.Models.StoreHouse();
                                                if (tostore.Id > 0)
                                                {
                                                    var machinefor = _db.MachineForSnNo.FirstOrDefault(a => a.SnNo == SnNo) ?? new MySystem.Models.MachineForSnNo();
                                                    // Only a terminal with BuyUserId above 0 can be
                                                    // returned. An unknown serial or an unassigned
                                                    // terminal is reported as already in a warehouse.
                                                    var sns = _db.PosMachinesTwo.FirstOrDefault(a => a.Id == machinefor.SnId && a.BuyUserId > 0) ?? new MySystem.Models.PosMachinesTwo();
                                                    if (sns.Id > 0)
                                                    {
                                                        // The terminal's full state is logged as JSON before
                                                        // the reset, so the values cleared below stay on
                                                        // record.
                                                        function.WriteLog($"{System.DateTime.Now.ToString()}\n{Newtonsoft.Json.JsonConvert.SerializeObject(sns)}", "机具回仓库日志");
                                                        // Clears ownership, binding, activation, order,
                                                        // recycle date, merchant, trade counters and related
                                                        // user links, and places the terminal in the return
                                                        // warehouse. With BuyUserId and UserId at 0, the
                                                        // move and assign branches can pick it up again from
                                                        // that warehouse.
                                                        sns.StoreId = tostorefor.StoreId;
                                                        sns.BuyUserId = 0;
                                                        sns.UserId = 0;
                                                        sns.BindingState = 0;
                                                        sns.ActivationState = 0;
                                                        sns.BindingTime = null;
                                                        sns.ActivationTime = null;
                                                        sns.OrderId = 0;
                                                        sns.RecycEndDate = null;
                                                        sns.PosSnType = 0;
                                                        sns.BindMerchantId = 0;
                                                        sns.ScanQrTrade = 0;
                                                        sns.DebitCardTrade = 0;
                                                        sns.CreditTrade = 0;
                                                        sns.UserNav = null;
                                                        sns.IsPurchase = 0;
                                                        sns.LeaderUserId = 0;
                                                        sns.PreUserId = 0;
                                                        _db.SaveChanges();
                                                        // The original and return warehouse counters each
                                                        // rise by one for this terminal, keyed by warehouse
                                                        // and brand.
                                                        if (!StoreDict.ContainsKey(storefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                        {
                                                            StoreDict.Add(storefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                        }
                                                        else
                                                        {
                                                            StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] = StoreDict[storefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                        }
                                                        if (!ToStoreDict.ContainsKey(tostorefor.StoreId.ToString() + "_" + BrandId.ToString()))
                                                        {
                                                            ToStoreDict.Add(tostorefor.StoreId.ToString() + "_" + BrandId.ToString(), 1);
                                                        }
                                                        else
                                                        {
                                                            ToStoreDict[tostorefor.StoreId.ToString() + "_" + BrandId.ToString()] = ToStoreDict[tostorefor.StoreId.ToString() + "_" + BrandId.ToString()] + 1;
                                                        }
                                                        SuccessCount++;
                                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                                    }
                                                    else
                                                    {
                                                        RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "已在仓库中");
                                                    }
                                                }
                                                else
                                                {
                                                    RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "填写的退回仓库编号不正确");
                                                }
                                            }
                                            else
                                            {
                                                RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "填写的原仓库编号不正确");
                                            }
                                            _db.SaveChanges();
                                        }
                                        else
                                        {
                                            RedisDbconn.Instance.AddList("ErrList" + OnlyKeyId, "机具" + SnNo + "的品牌填写有误");
                                        }
                                    }
                                    I += Count;
                                    // The original warehouse loses remaining stock and its out
                                    // count rises, matching the After values of its balance
                                    // entry.
                                    foreach (string key in StoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = StoreDict[key];
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 1,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "-",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = store.TotalNum,
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = store.LaveNum - OpStoreNum,
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = store.OutNum + OpStoreNum
                                        }).Entity;
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        store.LaveNum -= OpStoreNum;
                                        store.OutNum += OpStoreNum;
                                        _db.SaveChanges();
                                    }
                                    // The return warehouse gains total and remaining stock,
                                    // matching the After values of its balance
                                    // entry.
                                    foreach (string key in ToStoreDict.Keys)
                                    {
                                        string[] Keys = key.Split('_');
                                        int StoreId = int.Parse(Keys[0]);
                                        int BrandId = int.Parse(Keys[1]);
                                        int OpStoreNum = ToStoreDict[key];
                                        var store = _db.StoreHouse.FirstOrDefault(a => a.Id == StoreId) ?? new MySystem.Models.StoreHouse();
                                        var balancecheck = _db.StoreBalance.Add(new StoreBalance
                                        {
                                            CreateDate = DateTime.Now,
                                            CreateMan = UserAccountId,
                                            StoreId = StoreId,
                                            TransType = 0,
                                            BrandId = BrandId,
                                            OpStoreNum = OpStoreNum,
                                            OpSymbol = "+",
                                            BeforeTotalNum = store.TotalNum,
                                            AfterTotalNum = (store.TotalNum + OpStoreNum),
                                            BeforeLaveNum = store.LaveNum,
                                            AfterLaveNum = (store.LaveNum + OpStoreNum),
                                            BeforeOutNum = store.OutNum,
                                            AfterOutNum = (store.OutNum)
                                        }).Entity;
                                        _db.SaveChanges();
                                        string str7 = "SC";
                                        int id2 = balancecheck.Id;
                                        string str8 = id2.ToString();
                                        for (int j = 0; j < (0x12 - id2.ToString().Length); j++)
                                        {
                                            str8 = "0" + str8;
                                        }
                                        str7 = str7 + str8;
                                        balancecheck.TransRecordNo = str7;
                                        store.TotalNum += OpStoreNum;
                                        store.LaveNum += OpStoreNum;
                                        _db.SaveChanges();
                                    }
                                    _db.SaveChanges();
                                    transaction.Commit();
                                    if (I >= dt.Rows.Count)
                                    {
                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, "success|" + SuccessCount.ToString());
                                    }
                                    RedisDbconn.Instance.SetExpire("CheckImport:" + OnlyKeyId, (60000));
                                }
                                catch (Exception e)
                                {
                                    I = dt.Rows.Count;
                                    transaction.Rollback();
                                    ErrorMsg _ErrorMsg = new ErrorMsg();
                                    _ErrorMsg.Time = DateTime.Now;
                                    _ErrorMsg.ErrorContent = e.ToString();
                                    function.WriteLog(JsonConvert.SerializeObject(_ErrorMsg), "BsServerAdminError");
                                }
                            }
                        }
                        else if (TypeId == "UserCashRecord")            //用户提现导入
                        {
                            // The withdrawal settlement job works through rows that each name a
                            // cash order, amount, new status and remark. A pending record matching
                            // the order number and actual amount gets the new status. Status 1 or
                            // 2 also adjusts the user's account and writes account records, in a
                            // way that depends on the record's TradeType (3, 4 or any other).
                            using (var transaction = _db.Database.BeginTransaction())
                            {
                                try
                                {
                                    int Count = 100;
                                    if (dt.Rows.Count - I < 100)
                                    {
                                        Count = dt.Rows.Count - I;
                                    }

                                    for (int r = I; r < I + Count; r++)
                                    {
                                        // Columns 0 and 1 are not read. The order number, amount,
                                        // status and remark come from columns 2 to 5, so at least
                                        // six columns are needed.
                                        DataRow dr = dt.Rows[r];
                                        string CashOrderNo = dr[2].ToString();
                                        // The amount and status go through function.CheckNum and
                                        // function.CheckInt before parsing. The amount must equal
                                        // the record's ActualTradeAmount exactly for the row to
                                        // match.
                                        decimal Amount = decimal.Parse(function.CheckNum(dr[3].ToString()));
                                        int Status = int.Parse(function.CheckInt(dr[4].ToString()));
                                        string Remark = dr[5].ToString();
                                        CashOrderNo = CashOrderNo.Replace(" ", "");
                                        // Only records still at Status 0 are matched. A row that
                                        // matches nothing is skipped without an error-list entry
                                        // and without adding to SuccessCount.
                                        var edit = _db.UserCashRecord.FirstOrDefault(a => a.CashOrderNo == CashOrderNo && a.ActualTradeAmount == Amount && a.Status == 0);
                                        if (edit != null)
                                        {
                                            // TradeType 3 records work against
                                            // LeaderBalanceAmount.
                                            if (edit.TradeType == 3)
                                            {
                                                edit.Status = Status;
                                                edit.Remark = Remark;
                                                edit.UpdateMan = UserAccountId;
                                                // Status 1 leaves LeaderBalanceAmount unchanged and
                                                // writes a ChangeType 3 record whose before and
                                                // after balances are equal.
                                                if (Status == 1)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        _db.LeaderAccountRecord.Add(new LeaderAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 3,
                                                            ProductType = 99,
                                                            ChangeAmount = _ChangeAmount,
                                                            BeforeBalanceAmount = userAccount.LeaderBalanceAmount,
                                                            AfterBalanceAmount = userAccount.LeaderBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                else if (Status == 2)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        // Status 2 adds the trade amount back to the leader
                                                        // balance, so 100 with a trade amount of 30 becomes
                                                        // 130. The ChangeType 6 record shows before 100 by
                                                        // subtracting the amount from the new balance, and
                                                        // after 130.
                                                        userAccount.LeaderBalanceAmount += _ChangeAmount;
                                                        _db.LeaderAccountRecord.Add(new LeaderAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 6,
                                                            ProductType = 99,
                                                            ChangeAmount = _ChangeAmount,
                                                            BeforeBalanceAmount = userAccount.LeaderBalanceAmount - _ChangeAmount,
                                                            AfterBalanceAmount = userAccount.LeaderBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                // The status, remark and operator on the cash record
                                                // are saved even when the status is neither 1 nor 2,
                                                // or the user account is missing. The cached record
                                                // is then cleared.
                                                _db.SaveChanges();
                                                RedisDbconn.Instance.Clear("UserCashRecord:" + edit.Id.ToString());
                                                SuccessCount++;
                                                RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                            }
                                            else if (edit.TradeType == 4)
                                            {
                                                // TradeType 4 settles against
                                                // HelpProfitBalanceAmount on status 1, but on status
                                                // 2 it refunds into BalanceAmount and FreezeAmount.
                                                edit.Status = Status;
                                                edit.Remark = Remark;
                                                edit.UpdateMan = UserAccountId;
                                                if (Status == 1)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        decimal _ActualChangeAmount = edit.ActualTradeAmount;
                                                        // Status 1 subtracts the full trade amount from the
                                                        // help-profit balance. Three records follow:
                                                        // ChangeType 3 for the actual amount, 4 for the
                                                        // trade fee and 5 for the management fee. All three
                                                        // show the same balances: from 200 with 50 taken,
                                                        // before is 150 + 50 = 200 and after is 150.
                                                        userAccount.HelpProfitBalanceAmount -= _ChangeAmount;
                                                        _db.HelpProfitAccountRecord.Add(new HelpProfitAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 3,
                                                            ProductType = 99,
                                                            ChangeAmount = _ActualChangeAmount,
                                                            BeforeBalanceAmount = userAccount.HelpProfitBalanceAmount + _ChangeAmount,
                                                            AfterBalanceAmount = userAccount.HelpProfitBalanceAmount
                                                        });
                                                        _db.HelpProfitAccountRecord.Add(new HelpProfitAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 4,
                                                            ProductType = 99,
                                                            ChangeAmount = edit.TradeFee,
                                                            BeforeBalanceAmount = userAccount.HelpProfitBalanceAmount + _ChangeAmount,
                                                            AfterBalanceAmount = userAccount.HelpProfitBalanceAmount
                                                        });
                                                        _db.HelpProfitAccountRecord.Add(new HelpProfitAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 5,
                                                            ProductType = 99,
                                                            ChangeAmount = edit.ManageFee,
                                                            BeforeBalanceAmount = userAccount.HelpProfitBalanceAmount + _ChangeAmount,
                                                            AfterBalanceAmount = userAccount.HelpProfitBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        // Here the account is cached under a
                                                        // "HelpProfitAccount:" key, while the other branches
                                                        // use "UserAccount:".
                                                        RedisDbconn.Instance.Set("HelpProfitAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                else if (Status == 2)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        // Status 2 moves the trade amount from FreezeAmount
                                                        // back to BalanceAmount: Freeze 80 and Balance 20
                                                        // with 50 give Freeze 30 and Balance 70. TotalAmount
                                                        // is not touched, so its before and after values in
                                                        // the ChangeType 6 record are equal.
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        decimal _TotalAmount = userAccount.TotalAmount;
                                                        decimal _FreezeAmount = userAccount.FreezeAmount;
                                                        decimal _BalanceAmount = userAccount.BalanceAmount;
                                                        userAccount.BalanceAmount += _ChangeAmount;
                                                        userAccount.FreezeAmount -= _ChangeAmount;
                                                        decimal _AfterTotalAmount = userAccount.TotalAmount;
                                                        decimal _AfterFreezeAmount = userAccount.FreezeAmount;
                                                        decimal _AfterBalanceAmount = userAccount.BalanceAmount;
                                                        _db.UserAccountRecord.Add(new UserAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 6,
                                                            ProductType = 99,
                                                            ChangeAmount = _ChangeAmount,
                                                            BeforeTotalAmount = _TotalAmount,
                                                            AfterTotalAmount = _AfterTotalAmount,
                                                            BeforeFreezeAmount = _FreezeAmount,
                                                            AfterFreezeAmount = _AfterFreezeAmount,
                                                            BeforeBalanceAmount = _BalanceAmount,
                                                            AfterBalanceAmount = _AfterBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                _db.SaveChanges();
                                                RedisDbconn.Instance.Clear("UserCashRecord:" + edit.Id.ToString());
                                                SuccessCount++;
                                                RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                            }
                                            else
                                            {
                                                // Any other TradeType settles against the main
                                                // account fields.
                                                edit.Status = Status;
                                                edit.Remark = Remark;
                                                edit.UpdateMan = UserAccountId;
                                                if (Status == 1)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        // A successful withdrawal sets QueryCount to 1 on
                                                        // the account.
                                                        userAccount.QueryCount = 1;
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        decimal _TotalAmount = userAccount.TotalAmount;
                                                        decimal _FreezeAmount = userAccount.FreezeAmount;
                                                        decimal _BalanceAmount = userAccount.BalanceAmount;
                                                        // Status 1 moves the trade amount from FreezeAmount
                                                        // to WithdrawAmount and leaves BalanceAmount and
                                                        // TotalAmount as they were. Freeze 80 with 50
                                                        // withdrawn becomes 30, and WithdrawAmount rises by
                                                        // 50.
                                                        userAccount.WithdrawAmount += edit.TradeAmount;
                                                        userAccount.FreezeAmount -= edit.TradeAmount;
                                                        decimal _AfterTotalAmount = userAccount.TotalAmount;
                                                        decimal _AfterFreezeAmount = userAccount.FreezeAmount;
                                                        decimal _AfterBalanceAmount = userAccount.BalanceAmount;
                                                        // The three records (ChangeType 3 for the actual
                                                        // amount, 4 for the trade fee, 5 for the management
                                                        // fee) share one before-and-after snapshot taken
                                                        // around the update above. Each therefore shows the
                                                        // whole movement rather than its own part.
                                                        _db.UserAccountRecord.Add(new UserAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 3,
                                                            ProductType = 99,
                                                            ChangeAmount = edit.ActualTradeAmount,
                                                            BeforeTotalAmount = _TotalAmount,
                                                            AfterTotalAmount = _AfterTotalAmount,
                                                            BeforeFreezeAmount = _FreezeAmount,
                                                            AfterFreezeAmount = _AfterFreezeAmount,
                                                            BeforeBalanceAmount = _BalanceAmount,
                                                            AfterBalanceAmount = _AfterBalanceAmount
                                                        });
                                                        _db.UserAccountRecord.Add(new UserAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 4,
                                                            ProductType = 99,
                                                            ChangeAmount = edit.TradeFee,
                                                            BeforeTotalAmount = _TotalAmount,
                                                            AfterTotalAmount = _AfterTotalAmount,
                                                            BeforeFreezeAmount = _FreezeAmount,
                                                            AfterFreezeAmount = _AfterFreezeAmount,
                                                            BeforeBalanceAmount = _BalanceAmount,
                                                            AfterBalanceAmount = _AfterBalanceAmount
                                                        });
                                                        _db.UserAccountRecord.Add(new UserAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 5,
                                                            ProductType = 99,
                                                            ChangeAmount = edit.ManageFee,
                                                            BeforeTotalAmount = _TotalAmount,
                                                            AfterTotalAmount = _AfterTotalAmount,
                                                            BeforeFreezeAmount = _FreezeAmount,
                                                            AfterFreezeAmount = _AfterFreezeAmount,
                                                            BeforeBalanceAmount = _BalanceAmount,
                                                            AfterBalanceAmount = _AfterBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                else if (Status == 2)
                                                {
                                                    var userAccount = _db.UserAccount.FirstOrDefault(a => a.Id == edit.UserId);
                                                    if (userAccount != null)
                                                    {
                                                        // This is the same refund as TradeType 4 with status
                                                        // 2: the trade amount goes from FreezeAmount back to
                                                        // BalanceAmount, with a ChangeType 6 record.
                                                        decimal _ChangeAmount = edit.TradeAmount;
                                                        decimal _TotalAmount = userAccount.TotalAmount;
                                                        decimal _FreezeAmount = userAccount.FreezeAmount;
                                                        decimal _BalanceAmount = userAccount.BalanceAmount;
                                                        userAccount.BalanceAmount += _ChangeAmount;
                                                        userAccount.FreezeAmount -= _ChangeAmount;
                                                        decimal _AfterTotalAmount = userAccount.TotalAmount;
                                                        decimal _AfterFreezeAmount = userAccount.FreezeAmount;
                                                        decimal _AfterBalanceAmount = userAccount.BalanceAmount;
                                                        _db.UserAccountRecord.Add(new UserAccountRecord
                                                        {
                                                            CreateDate = DateTime.Now,
                                                            UpdateDate = DateTime.Now,
                                                            UserId = edit.UserId,
                                                            ChangeType = 6,
                                                            ProductType = 99,
                                                            ChangeAmount = _ChangeAmount,
                                                            BeforeTotalAmount = _TotalAmount,
                                                            AfterTotalAmount = _AfterTotalAmount,
                                                            BeforeFreezeAmount = _FreezeAmount,
                                                            AfterFreezeAmount = _AfterFreezeAmount,
                                                            BeforeBalanceAmount = _BalanceAmount,
                                                            AfterBalanceAmount = _AfterBalanceAmount
                                                        });
                                                        _db.SaveChanges();
                                                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), userAccount);
                                                    }
                                                }
                                                _db.SaveChanges();
                                                RedisDbconn.Instance.Clear("UserCashRecord:" + edit.Id.ToString());
                                                SuccessCount++;
                                                RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, SuccessCount.ToString() + " / " + TotalRows.ToString());
                                            }
                                        }
                                    }
                                    // This branch has no balance step. The batch just advances and
                                    // commits like the warehouse branches.
                                    I += Count;
                                    _db.SaveChanges();
                                    transaction.Commit();
                                    if (I >= dt.Rows.Count)
                                    {
                                        RedisDbconn.Instance.Set("CheckImport:" + OnlyKeyId, "success|" + SuccessCount.ToString());
                                    }
                                    RedisDbconn.Instance.SetExpire("CheckImport:" + OnlyKeyId, (60000));
                                }
                                catch (Exception e)
                                {
                                    // As in the other branches, the remaining rows are abandoned
                                    // and only this batch's database work is rolled back.
                                    I = dt.Rows.Count;
                                    transaction.Rollback();
                                    ErrorMsg _ErrorMsg = new ErrorMsg();
                                    _ErrorMsg.Time = DateTime.Now;
                                    _ErrorMsg.ErrorContent = e.ToString();
                                    function.WriteLog(JsonConvert.SerializeObject(_ErrorMsg), "BsServerAdminError");
                                }
                            }
                        }
                        else
                        {
                            I = dt.Rows.Count;
                        }
                        // The batch context is disposed after each pass that completes or whose
                        // exception was caught, before the next batch creates a new one.
                        _db.Dispose();
                    }
                }
                else
                {
                    // This wait happens only when the queue was empty. A pass that handled a job
                    // skips it, so jobs waiting back to back are taken without delay.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
