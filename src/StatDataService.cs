/*
 * Runs long-lived background loops that rewrite user data, and keeps Redis trade counters. Start
 * launches dosomething2 on a background thread. That loop walks users in id order, builds each
 * user's ancestor chain from ParentUserId and stores it in ParentNav. dosomething copies TmpUsers
 * rows into Users in the same batched way. Both loops keep their progress in a marker file under
 * /stat/ that is rewritten after every row, so a restart resumes after the last saved id, and both
 * sleep 200 ms between passes. StatCreatorData separately adds an order's amount to daily and
 * monthly counters.
 */
using Library;
using MySystem;
using MySystem.PxcModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace MySystem
{
    /// <summary>
    /// 统计数据
    /// </summary>
    public class StatDataService
    {
        public static readonly StatDataService Instance = new StatDataService();
        private StatDataService()
        { }
        public void Start()
        {
            Thread thread = new Thread(dosomething2);
            // IsBackground lets the process exit without waiting for this endless loop.
            thread.IsBackground = true;
            thread.Start();
        }
        public void dosomething()
        {
            bool flag = true;
            while (flag)
            {
                try
                {
                    var UserIdFlag = function.ReadInstance("/stat/" + "UserIdFlag.txt");
                    // A missing or empty marker means starting from id 0, that is, from the first
                    // row.
                    if (string.IsNullOrEmpty(UserIdFlag))
                    {
                        UserIdFlag = "0";
                    }
                    PxcModels.WebCMSEntities WebDb = new PxcModels.WebCMSEntities();
                    // Reads the next 1000 TmpUsers rows after the marker in Id order. When none
                    // remain, the pass does nothing and the loop keeps polling.
                    DataTable dt = dbconn.dtable(@"select * from TmpUsers where Id>" + long.Parse(UserIdFlag).ToString() + " order by Id limit 1000");
                    foreach (DataRow dr in dt.Rows)
                    {
                        var oldUserId = dr["Id"].ToString();

                        var oldMakerCode = dr["MakerCode"].ToString();
                        var oldRealName = dr["RealName"].ToString();
                        var oldMobile = dr["Mobile"].ToString();

                        var oldUpRealName = dr["UpRealName"].ToString();
                        var oldUpMakerCode = dr["UpMakerCode"].ToString();

                        var oldTopRealName = dr["TopRealName"].ToString();
                        var oldTopMakerCode = dr["TopMakerCode"].ToString();

                        var oldUserLevel = dr["UserLevel"].ToString();
                        // Levels are stored as "K" plus a number, so "K3" becomes 3 below, and an
                        // empty level counts as K1.
                        if (string.IsNullOrEmpty(oldUserLevel))
                        {
                            oldUserLevel = "K1";
                        }
                        var oldWithdraw = dr["Withdraw"].ToString();

                        var oldCreateDate = dr["CreateDate"].ToString();

                        ulong AuthFlag = 0;
                        DateTime AuthDate = DateTime.Parse("1900-01-01");
                        // A non-empty real name marks the user as authenticated now. Otherwise
                        // AuthFlag stays 0 with the placeholder date.
                        if (!string.IsNullOrEmpty(oldRealName))
                        {
                            AuthFlag = 1;
                            AuthDate = DateTime.Now;
                        }

                        // The initial password is the MD5 of the mobile number from the eighth
                        // character on. For an 11-digit number, that is the last four digits; a
                        // number of seven characters or fewer is taken whole.
                        Users NewUsers = WebDb.Users.Add(new Users
                        {
                            LoginPwd = function.MD532(oldMobile.Length > 7 ? oldMobile.Substring(7) : oldMobile),
                            MakerCode = oldMakerCode,
                            RealName = oldRealName,
                            Mobile = oldMobile,
                            UserLevel = int.Parse(oldUserLevel.Replace("K", "")),
                            SettleAmount = decimal.Parse(function.CheckNum(oldWithdraw)),
                            CreateDate = DateTime.Parse(oldCreateDate),
                            SeoTitle = oldUpMakerCode,
                            AuthFlag = AuthFlag,//是否認證
                            AuthDate = AuthDate//認證日期
                        }).Entity;
                        WebDb.SaveChanges();

                        // The marker moves only after the row is saved. If a row throws, the rest
                        // of the batch is skipped and the next pass starts again from that row.
                        function.WritePage("/stat/", "UserIdFlag.txt", oldUserId);
                    }
                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "导数据异常");
                }
                Thread.Sleep(200);
            }
        }

        public void dosomething2()
        {
            bool flag = true;
            while (flag)
            {
                try
                {
                    var UIdFlag = function.ReadInstance("/stat/UIdFlag.txt");
                    if (string.IsNullOrEmpty(UIdFlag))
                    {
                        UIdFlag = "0";
                    }
                    int Uid = int.Parse(UIdFlag);
                    PxcModels.WebCMSEntities WebDb = new PxcModels.WebCMSEntities();
                    // Takes the next 100 user ids above the marker in ascending order.
                    List<int> UserIds = WebDb.Users.Select(m => m.Id).Where(m => m > Uid).OrderBy(m => m).Take(100).ToList();
                    foreach (int UserId in UserIds)
                    {
                        int ParentUserId = UserId;
                        string ParentNav = "";
                        // Walks up ParentUserId until it reaches 0 or a missing user, prepending
                        // each id. User 5, with parent 3, whose parent 1 has ParentUserId 0, gives
                        // ",1,,3,,5,".
                        while (ParentUserId > 0)
                        {
                            var thisUser = WebDb.Users.FirstOrDefault(m => m.Id == ParentUserId);
                            if (thisUser != null)
                            {
                                ParentNav = "," + ParentUserId.ToString() + "," + ParentNav;
                                ParentUserId = thisUser.ParentUserId;
                            }
                            else
                            {
                                ParentUserId = 0;
                            }
                        }
                        if (!string.IsNullOrEmpty(ParentNav))
                        {
                            string[] UserIdList = ParentNav.Trim(',').Replace(",,", ",").Split(',');
                            foreach (string UIds in UserIdList)
                            {
                                int SubUserId = int.Parse(UIds);
                                var thisUser = WebDb.Users.FirstOrDefault(m => m.Id == SubUserId);
                                if (thisUser != null)
                                {
                                    // Each user in the chain gets the part of the string before
                                    // its own id, which is its ancestors. With ",1,,3,,5,", user 1
                                    // gets "", user 3 gets ",1," and user 5 gets ",1,,3,".
                                    thisUser.ParentNav = ParentNav.Substring(0, ParentNav.IndexOf("," + UIds + ","));
                                }
                            }
                        }
                        WebDb.SaveChanges();

                        function.WritePage("/stat/", "UIdFlag.txt", UserId.ToString());
                    }
                    WebDb.SaveChanges();
                    WebDb.Dispose();

                }
                catch (Exception ex)
                {
                    function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "执行上下级异常");
                }
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Adds the order's PayMoney to the user's daily (yyyyMMdd) and monthly (yyyyMM) TradeStat
        /// counters in Redis. UpdateDate must have a value, or .Value throws.
        /// </summary>
        public void StatCreatorData(int UserId, ConsumerOrders order)
        {
            var statDate = order.UpdateDate.Value.ToString("yyyyMMdd");
            var statMonth = order.UpdateDate.Value.ToString("yyyyMM");

            RedisDbconn.Instance.AddNumber("TradeStat:" + UserId.ToString() + ":" + statDate, order.PayMoney);
            RedisDbconn.Instance.AddNumber("TradeStat:" + UserId.ToString() + ":" + statMonth, order.PayMoney);
        }
    }
}
