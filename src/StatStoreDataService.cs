/*
 * Copies the rows of TmpStoreHouse whose Status matches the literal in the query into StoreHouse,
 * in Id order, on a background thread. For each row it looks up three users by maker code, inserts
 * the store, then makes sure a StoreForCode row for the store code and a StoreForName row for the
 * store name exist and point at the new store's Id. The Id of each finished row is written to a
 * file under /stat/. Any exception stops the import at that row, while the rows already finished
 * stay saved.
 */
using Library;
using MySystem.LannorelModels;
using System;
using System.Data;
using System.Linq;

namespace MySystem
{
    public class StatStoreDataService
    {

        public static readonly StatStoreDataService Instance = new StatStoreDataService();
        private StatStoreDataService()
        {
        }
        public void Start()
        {
            // A background thread does not keep the process alive, so the import can be cut off if
            // the process exits first.
            var tmpThread = new System.Threading.Thread(new System.Threading.ThreadStart(dosomething));
            tmpThread.IsBackground = true;
            tmpThread.Start();
        }
        public void dosomething()
        {
            try
            {
                WebCMSEntities db = new WebCMSEntities();
                // The whole table is read into memory before any insert, so rows added to it
                // during the run are not seen.
                DataTable dt = Library.dbconn.dtable("select * from TmpStoreHouse where Status='正常' order by Id");
                foreach (DataRow dr in dt.Rows)
                {
                    string Id = dr["Id"].ToString();
                    string StoreCode = dr["StoreCode"].ToString();
                    string StoreName = dr["StoreName"].ToString();
                    string StoreAddress = dr["StoreAddress"].ToString();
                    string ManageMakerCode = dr["ManageMakerCode"].ToString();
                    string Manager = dr["Manager"].ToString();
                    string ManageMobile = dr["ManageMobile"].ToString();
                    string ManageEmail = dr["ManageEmail"].ToString();
                    string MakerCode = dr["MakerCode"].ToString();
                    string LimitMakerCode = dr["LimitMakerCode"].ToString();
                    string StoreKind = dr["StoreKind"].ToString();
                    string Status = dr["Status"].ToString();
                    string CreateMan = dr["CreateMan"].ToString();
                    string CreateDate = dr["CreateDate"].ToString();
                    // A maker code with no match falls back to a new UserForMakerCode, so the
                    // store gets that object's default UserId instead of failing.
                    var ManageInfo = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == ManageMakerCode) ?? new UserForMakerCode();
                    var Info = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == MakerCode) ?? new UserForMakerCode();
                    var LimitInfo = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == LimitMakerCode) ?? new UserForMakerCode();
                    // Add returns the tracking entry; its Entity is the object saved below and is
                    // used afterwards for its Id.
                    var store = db.StoreHouse.Add(new StoreHouse()
                    {
                        StoreNo = StoreCode,
                        StoreName = StoreName,
                        Address = StoreAddress,
                        ManageMobile = ManageMobile,
                        ManagerEmail = ManageEmail,
                        StoreKind = StoreKind == "灵动总部" ? 1 : 0,
                        Status = 1,
                        CreateMan = CreateMan,
                        CreateDate = DateTime.Parse(CreateDate),
                        ManageUserId = ManageInfo.UserId,
                        UserId = Info.UserId,
                        LimitTopUserId = LimitInfo.UserId.ToString(),
                    }).Entity;
                    // The store is saved on its own first so that store.Id is set before the code
                    // and name rows are linked to it.
                    db.SaveChanges();
                    var sc = db.StoreForCode.FirstOrDefault(m => m.Code == StoreCode);
                    if (sc == null)
                    {
                        sc = db.StoreForCode.Add(new StoreForCode() { Code = StoreCode }).Entity;
                        db.SaveChanges();
                    }
                    // An existing code row is pointed at the new store, so if two source rows
                    // share a store code the later store wins.
                    sc.StoreId = store.Id;
                    var sn = db.StoreForName.FirstOrDefault(m => m.Name == StoreName);
                    if (sn == null)
                    {
                        sn = db.StoreForName.Add(new StoreForName() { Name = StoreName }).Entity;
                        db.SaveChanges();
                    }
                    // Same rule for names: the last store with a given name owns the StoreForName
                    // row.
                    sn.StoreId = store.Id;
                    // One save writes both StoreId links; if it fails, the store row is already
                    // stored but the links are not.
                    db.SaveChanges();
                    // Written only after the row's saves succeed, so it names the last fully
                    // imported source row.
                    function.WritePage("/stat/", "StoreIdFlag.txt", Id);
                }
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + e.ToString(), "导仓库数据异常");
            }
            // The pause runs once, after the loop ends or fails.
            System.Threading.Thread.Sleep(200);
        }
    }
}
