using System;
using System.Data;
using System.Linq;
using Library;
using MySql.Data.MySqlClient;
using MySystem.Models;
using Newtonsoft.Json;

namespace MySystem
{
    /// <summary>
    /// Statistics jobs from the PosTradeStat and ActiveReward lists. Each job names the rows to
    /// count by Id, from StartId to FinishId inclusive, and is reported to the PublicBack queue.
    /// </summary>
    public class StatService
    {
        public static readonly StatService Instance = new StatService();

        private StatService()
        {
        }

        /// <summary>
        /// Adds the job's TradeRecord rows to the merchants' day totals in PosMerchantTradeSummay,
        /// the table ResetMerchantTradeService rebuilds, then drops the cached merchant amounts.
        /// </summary>
        public void Start(JobMqMsg jobInfo)
        {
            try
            {
                string connstr = ConfigurationManager.AppSettings["SqlConnStr"];
                DataTable dt = dbconn.dtable("select MerchantId,BrandId,DATE_FORMAT(CreateDate,'%Y%m%d') as TradeDate,sum(TradeAmount) as TradeAmount from TradeRecord where Id>=@StartId and Id<=@FinishId group by MerchantId,BrandId,DATE_FORMAT(CreateDate,'%Y%m%d')", connstr, new MySqlParameter("@StartId", jobInfo.StartId), new MySqlParameter("@FinishId", jobInfo.FinishId));
                foreach (DataRow dr in dt.Rows)
                {
                    string TradeDate = dr["TradeDate"].ToString();
                    MySqlParameter[] values() => new[] { new MySqlParameter("@MerchantId", dr["MerchantId"]), new MySqlParameter("@BrandId", dr["BrandId"]), new MySqlParameter("@TradeDate", TradeDate), new MySqlParameter("@TradeMonth", TradeDate.Substring(0, 6)), new MySqlParameter("@TradeAmount", dr["TradeAmount"]) };
                    if (dbconn.op("update PosMerchantTradeSummay set TradeAmount=TradeAmount+@TradeAmount where MerchantId=@MerchantId and BrandId=@BrandId and TradeDate=@TradeDate", connstr, values()) == 0)
                    {
                        dbconn.op("insert into PosMerchantTradeSummay (MerchantId,BrandId,TradeDate,TradeMonth,TradeAmount,CreateDate) values (@MerchantId,@BrandId,@TradeDate,@TradeMonth,@TradeAmount,now())", connstr, values());
                    }
                }
                RedisDbconn.Instance.Clear("PosMerchantAmount:*");
                SendBack(jobInfo);
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
            }
        }

        /// <summary>
        /// Adds the job's valid ActiveReward rows to the same Redis reward statistics the admin's
        /// activation tool keeps: day and month lists, day and month amounts, the merchants of each
        /// day and the merchant's day amount.
        /// </summary>
        public void ActiveReward(JobMqMsg jobInfo)
        {
            try
            {
                using (var db = new WebCMSEntities())
                {
                    // Status 1502 marks an invalid reward (see the ActiveReward entity).
                    var rewards = db.ActiveReward.Where(m => m.Id >= jobInfo.StartId && m.Id <= jobInfo.FinishId && m.Status != 1502).ToList();
                    foreach (var reward in rewards)
                    {
                        DateTime date = reward.ActDate ?? reward.CreateDate ?? DateTime.Now;
                        string dayKey = date.ToString("yyyyMMdd");
                        string monthKey = date.ToString("yyyyMM");
                        string userBrand = reward.UserId + ":" + reward.BrandId;
                        AddOnce("ActiveRewardDay:" + userBrand, dayKey);
                        RedisDbconn.Instance.AddNumber("ActiveRewardAmt:" + userBrand + ":" + dayKey, reward.RewardAmount);
                        AddOnce("ActiveRewardMonth:" + userBrand, monthKey);
                        RedisDbconn.Instance.AddNumber("ActiveRewardAmt:" + userBrand + ":" + monthKey, reward.RewardAmount);
                        AddOnce("ActiveRewardDetail:" + userBrand + ":" + dayKey, reward.MerchantId.ToString());
                        RedisDbconn.Instance.AddNumber("ActiveRewardAmt:mer:" + reward.MerchantId + ":" + reward.BrandId + ":" + dayKey, reward.RewardAmount);
                    }
                }
                SendBack(jobInfo);
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + ":" + ex.ToString(), "public_service");
            }
        }

        /// <summary>
        /// Pushes the value unless it is among the list's ten newest items, as the admin tool does.
        /// </summary>
        private void AddOnce(string key, string value)
        {
            if (!RedisDbconn.Instance.GetList<string>(key, 1, 10).Contains(value))
            {
                RedisDbconn.Instance.AddList(key, value);
            }
        }

        private void SendBack(JobMqMsg jobInfo)
        {
            jobInfo.Status = 1;
            jobInfo.Msg = "执行完成";
            RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(jobInfo), "PublicBack");
        }
    }
}
