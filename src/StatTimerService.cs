/*
 * Adds merchant counts to Redis counters for each user up the parent chain, and can also rebuild
 * or extend user counts the same way. Start runs the merchant count and then sends the job back
 * with status 1 on the PublicBack queue; if counting throws, the error is logged and no reply is
 * sent. ResetUserData clears four groups of user counter keys and rebuilds them from every
 * authorised user, while SetUserData adds the counts for one user without clearing anything first.
 * Each walk goes from a user through ParentUserId until it reaches 0 or a user that is not found.
 */
using Library;
using MySql.Data.MySqlClient;
using MySystem.LannorelModels;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace MySystem
{
    public class StatTimerService
    {

        public static readonly StatTimerService Instance = new StatTimerService();
        private StatTimerService()
        {
        }
        public void Start(JobMqMsg jobInfo)
        {
            try
            {
                dosomething();
                // rtnstr is fixed to "success", so any reply that is sent always has status 1 and
                // the completion message.
                string rtnstr = "success";
                jobInfo.Status = rtnstr == "success" ? 1 : 0;
                jobInfo.Msg = rtnstr == "success" ? "执行完成" : rtnstr;
                // Reached only when dosomething returns; an exception skips the reply and goes to
                // the catch.
                RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
            }
        }
        public void dosomething()
        {
            var db = new WebCMSEntities();
            //商户统计
            string StartTime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
            string EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Picks merchants whose MerStandardDate falls from two days ago up to now and that
            // have QueryCount 0; QueryCount is set to 1 below, so a row is counted once even
            // though the windows of runs overlap.
            var dt = Library.dbconn.dtable("select Id,UserId,BrandId,MerStandardDate from PosMerchantInfo where MerStandardDate>='" + StartTime + "' and MerStandardDate<'" + EndTime + "' and QueryCount=0");
            // Each row read is marked only after its counters are added, so if counting fails
            // partway, the rows not yet marked are picked up again on the next run.
            foreach (DataRow dr in dt.Rows)
            {
                DateTime MerStandardDate = DateTime.Parse(dr["MerStandardDate"].ToString());
                // Day and month keys come from MerStandardDate, not from the time of the run.
                string strMN = MerStandardDate.ToString("yyyyMM");
                string strDateNo = MerStandardDate.ToString("yyyyMMdd");
                int UserId = int.Parse(dr["UserId"].ToString());
                int BrandId = int.Parse(dr["BrandId"].ToString());
                // Every counter is raised by this fixed step of 1.
                int TopNum = 1;
                int Num = 0;
                // Example: merchant user 5 is authorised, its parent 3 is not, and 3 has
                // ParentUserId 0; user 5 gets both its own and its team counters, user 3 gets
                // none, and the walk stops after 3.
                while (UserId > 0)
                {
                    Num++;
                    var usertem = db.Users.FirstOrDefault(m => m.Id == UserId);
                    if (usertem != null)
                    {
                        if (usertem.AuthFlag == 1)
                        {
                            // Num is 1 only for the merchant's own user, so only that user gets
                            // the TotalPosMerchant counters, even if it is not authorised and an
                            // ancestor is.
                            if (Num == 1)
                            {
                                RedisDbconn.Instance.AddInt($"TotalPosMerchant:{UserId}:{strDateNo}", TopNum);
                                RedisDbconn.Instance.AddInt($"TotalPosMerchant:{UserId}:{strMN}", TopNum);

                                RedisDbconn.Instance.AddInt($"TotalPosMerchant:{UserId}:{BrandId}:{strDateNo}", TopNum);
                                RedisDbconn.Instance.AddInt($"TotalPosMerchant:{UserId}:{BrandId}:{strMN}", TopNum);
                            }
                            // Team counters go to every authorised user on the chain, the
                            // merchant's own user included.
                            RedisDbconn.Instance.AddInt($"TeamTotalPosMerchant:{UserId}:{strDateNo}", TopNum);
                            RedisDbconn.Instance.AddInt($"TeamTotalPosMerchant:{UserId}:{strMN}", TopNum);

                            RedisDbconn.Instance.AddInt($"TeamTotalPosMerchant:{UserId}:{BrandId}:{strDateNo}", TopNum);
                            RedisDbconn.Instance.AddInt($"TeamTotalPosMerchant:{UserId}:{BrandId}:{strMN}", TopNum);
                        }
                        // Users that are not authorised still pass the walk on to their parent.
                        UserId = usertem.ParentUserId;
                    }
                    else
                    {
                        UserId = 0;
                    }
                }
                // The flag is set after all counters for the row are added, with the Id passed as
                // a parameter.
                Library.dbconn.op("update PosMerchantInfo set QueryCount=1 where Id=@Id", ConfigurationManager.AppSettings["SqlConnStr"], new MySqlParameter("@Id", dr["Id"]));
            }
            db.Dispose();
        }
        /// <summary>
        /// 重置所有缓存用户数据
        /// </summary>
        public void ResetUserData()
        {
            // The four key groups are cleared before rebuilding, so counts added earlier by
            // SetUserData are wiped and rebuilt here with the rest.
            RedisDbconn.Instance.Clear("TotalUser:*");
            RedisDbconn.Instance.Clear("TeamTotalUser:*");
            RedisDbconn.Instance.Clear("AddUser:*");
            RedisDbconn.Instance.Clear("TeamAddUser:*");
            var db = new WebCMSEntities();
            // Each authorised user is counted once as a new user on its AuthDate day and month,
            // and once in the team counters of itself and every authorised ancestor.
            string sql = "select Id,AuthDate from Users where AuthFlag=1 order by Id";
            var dt = Library.dbconn.dtable(sql);
            foreach (DataRow dr in dt.Rows)
            {
                int userid = int.Parse(dr["Id"].ToString());
                // The day and month keys come from the user's AuthDate.
                DateTime AuthFlag = DateTime.Parse(dr["AuthDate"].ToString());
                string strMN = AuthFlag.ToString("yyyyMM");
                string strDateNo = AuthFlag.ToString("yyyyMMdd");
                // Num marks the first step, so only the starting user gets TotalUser and AddUser.
                int Num = 0;
                while (userid > 0)
                {
                    Num++;
                    Users user = db.Users.FirstOrDefault(m => m.Id == userid);
                    if (user != null)
                    {
                        if (user.AuthFlag == 1)
                        {
                            if (Num == 1)
                            {
                                RedisDbconn.Instance.AddInt($"TotalUser:{userid}", 1);

                                RedisDbconn.Instance.AddInt($"AddUser:{userid}:{strDateNo}", 1);
                                RedisDbconn.Instance.AddInt($"AddUser:{userid}:{strMN}", 1);
                            }
                            RedisDbconn.Instance.AddInt($"TeamTotalUser:{userid}", 1);

                            RedisDbconn.Instance.AddInt($"TeamAddUser:{userid}:{strDateNo}", 1);
                            RedisDbconn.Instance.AddInt($"TeamAddUser:{userid}:{strMN}", 1);
                        }
                        userid = user.ParentUserId;
                    }
                    else
                    {
                        userid = 0;
                    }
                }
            }
            db.Dispose();
        }
        /// <summary>
        /// Adds the same counters as ResetUserData for one user only, without clearing them first;
        /// it does nothing if the user is missing or not authorised.
        /// </summary>
        public void SetUserData(int uid)
        {
            var db = new WebCMSEntities();
            // The Id and AuthFlag filter return at most the one row read below.
            string sql = $"select Id,AuthDate from Users where Id={uid} and AuthFlag=1 order by Id";
            var dt = Library.dbconn.dtable(sql);
            if (dt.Rows.Count > 0)
            {
                var dr = dt.Rows[0];
                int userid = int.Parse(dr["Id"].ToString());
                DateTime AuthFlag = DateTime.Parse(dr["AuthDate"].ToString());
                string strMN = AuthFlag.ToString("yyyyMM");
                string strDateNo = AuthFlag.ToString("yyyyMMdd");
                int Num = 0;
                while (userid > 0)
                {
                    Num++;
                    Users user = db.Users.FirstOrDefault(m => m.Id == userid);
                    if (user != null)
                    {
                        if (user.AuthFlag == 1)
                        {
                            if (Num == 1)
                            {
                                RedisDbconn.Instance.AddInt($"TotalUser:{userid}", 1);

                                RedisDbconn.Instance.AddInt($"AddUser:{userid}:{strDateNo}", 1);
                                RedisDbconn.Instance.AddInt($"AddUser:{userid}:{strMN}", 1);
                            }
                            RedisDbconn.Instance.AddInt($"TeamTotalUser:{userid}", 1);

                            RedisDbconn.Instance.AddInt($"TeamAddUser:{userid}:{strDateNo}", 1);
                            RedisDbconn.Instance.AddInt($"TeamAddUser:{userid}:{strMN}", 1);
                        }
                        userid = user.ParentUserId;
                    }
                    else
                    {
                        userid = 0;
                    }
                }
            }
            db.Dispose();
        }
    }
}
