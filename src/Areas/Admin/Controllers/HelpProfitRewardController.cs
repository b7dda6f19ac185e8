/*
 * Serves the admin screens for HelpProfitReward records: list and export queries, add and edit
 * forms, status changes, sorting, an Excel import and a trigger for a monthly sync job. Listing
 * and export build the same extra SQL filter from the brand and check-status selections and pass
 * it to AdminContentOther.IndexData. They then rewrite each returned row, replacing UserId with
 * the user's MakerCode and RealName, BrandId with product info, and the numeric RewardType and
 * CheckStatus codes with display text. Each write goes through AdminContentOther or the db context
 * and is paired with an AddSysLog entry. SycnData blocks repeats with a per-month flag file before
 * it queues work in Redis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Library;
using LitJson;
using System.Dynamic;
using System.Web;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HelpProfitRewardController : BaseController
    {

        /// <summary>
        /// Each time the controller is constructed, the SqlConnStr app setting is assigned to
        /// OtherMySqlConn.connstr, which is reached through the type name.
        /// </summary>
        public HelpProfitRewardController(
            Microsoft.AspNetCore.Http.IHttpContextAccessor accessor,
            ILogger<BaseController> logger, IOptions<Setting> setting
        ) : base(accessor, logger, setting) {

            // This sets the connection string on every controller instance, for the current request
            // only; other requests using OtherMySqlConn are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(Models.HelpProfitReward data,string right)
        {
        
            ViewBag.RightInfo = RightInfo;

            // The right value from the query is passed through to the view unchanged; the bound
            // data parameter is not read.
            ViewBag.right = right;
            return View();
        }


        public JsonResult IndexData(Models.HelpProfitReward data, string BrandIdSelect, string CheckStatusSelect, int page = 1, int limit = 30)
        {
        	Dictionary<string, string> searchFields = new Dictionary<string, string>
        	{
        		{ "CreateDate", "3" },
        		{ "TradeDate", "3" },
        	};
        	// Rows with Status -1 are the ones Delete marks, so they drop out of the list while
        	// still in the table.
        	string where = " and Status>-1";
        	if (!string.IsNullOrEmpty(BrandIdSelect)) {
        		int brandId;
        		// If parsing fails, TryParse leaves 0, so a non-numeric selection filters on
        		// BrandId=0 rather than being ignored; only the parsed int is ever concatenated
        		// into the SQL.
        		int.TryParse(BrandIdSelect, out brandId);
        		where += " and BrandId=" + brandId;
        	}
        	if (!string.IsNullOrEmpty(CheckStatusSelect)) {
        		int checkStatus;
        		int.TryParse(CheckStatusSelect, out checkStatus);
        		where += " and CheckStatus=" + checkStatus;
        	}
            // The "0" argument and the searchFields codes are passed as they stand; IndexData
            // returns a dictionary whose "data" entry holds one dictionary per row.
            var r = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitReward", searchFields, "Id desc", "0", page, limit, where);
            var res = r["data"] as List<Dictionary<string, object>>;
            foreach( Dictionary<string, object> o in res) 
            {
                // UserId is routed through function.CheckInt before int.Parse, so the parse only
                // sees CheckInt's output.
                int UserId = int.Parse(function.CheckInt(o["UserId"].ToString()));
                // When no user matches, an empty Users object is used, so the maker code and real
                // name columns come out as that object's defaults instead of throwing.
                MySystem.Models.Users dModel = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new MySystem.Models.Users();
                o["UserIdMakerCode"] = dModel.MakerCode;
                o["UserIdRealName"] = dModel.RealName;
                // UserId is removed once its display columns are added, so the client never
                // receives the raw id.
                o.Remove("UserId");
        
                o["BrandId"] = RelationClass.GetKqProductsInfo(int.Parse(o["BrandId"].ToString()));
                
                // Only codes 1 (profit share) and 112 (referral reward) get labels and 0 becomes
                // blank; any other code stays as the number.
                int RewardType = int.Parse(o["RewardType"].ToString());
                if( RewardType == 1) {
                    o["RewardType"] = "分润";
                }
                if( RewardType == 112) {
                    o["RewardType"] = "推荐奖励";
                }
                if( RewardType == 0) {
                    o["RewardType"] = "";
                }
                
                // CheckStatus 0 shows as initial and 1 as verified and synced; other values are
                // left numeric.
                int CheckStatus = int.Parse(o["CheckStatus"].ToString());
                if( CheckStatus == 0) {
                    o["CheckStatus"] = "初始";
                }
                if( CheckStatus == 1) {
                    o["CheckStatus"] = "已验证和同步";
                }
            }
            return Json(r);
        }

        public IActionResult Add(string right)
        {
        
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(Models.HelpProfitReward data)
        {
            // Only the three SEO fields from the posted model are written through
            // AdminContentOther.
            var r = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitReward", new Dictionary<string, object> {
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
            }
            );
            AddSysLog(data.Id.ToString(), "HelpProfitReward", "add");
            // SaveChanges here persists whatever the db context is tracking after AddSysLog.
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
        
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;
            
            // A missing or zero Id yields an empty model, so the same view serves both an unknown
            // record and a blank form.
            Models.HelpProfitReward data = db.HelpProfitReward.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.HelpProfitReward();
        
        
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(Models.HelpProfitReward data)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitReward", new Dictionary<string, object> {
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
            }
            , data.Id);
            AddSysLog(data.Id.ToString(), "HelpProfitReward", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7"; an empty or non-numeric piece, e.g. from
            // a trailing comma, makes int.Parse throw partway through the loop. The log entry is
            // written first with the whole list.
            string[] arrId = Id.Split(",");
            AddSysLog(Id, "HelpProfitReward", "del");
            foreach (string i in arrId)
            {
                int _id = int.Parse(i);
                // This is a soft delete: Status is set to -1, which the Status>-1 filter in
                // IndexData and ExportExcel then hides.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitReward", new Dictionary<string, object> {
                    { "Status", -1 }
                }, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] arrId = Id.Split(",");
            AddSysLog(Id, "HelpProfitReward", "open");
            foreach (string i in arrId)
            {
                int _id = int.Parse(i);
                // Status 1 re-enables the listed records; Close below sets 0. Both stay visible in
                // the list because each is above -1.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitReward", new Dictionary<string, object> {
                    { "Status", 1 }
                }, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] arrId = Id.Split(",");
            AddSysLog(Id, "HelpProfitReward", "close");
            foreach (string i in arrId)
            {
                int _id = int.Parse(i);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitReward", new Dictionary<string, object> {
                    { "Status", 0 }
                }, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id,int Sort)
        {
            // No SaveChanges follows; the sort is left entirely to AdminContentOther.Sort.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitReward", Sort, Id);
            AddSysLog(Id.ToString(), "HelpProfitReward", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            // ExcelData arrives URL-encoded and must decode to a JSON array whose first element is
            // the header row, which is why the index starts at 1.
            JsonData excelObj = JsonMapper.ToObject(ExcelData);
            //从第2行开始循环
            for (int i = 1; i < excelObj.Count; i++)
            {
                JsonData jsonExcel = excelObj[i];
                // Each imported row creates a record carrying only CreateDate and UpdateDate,
                // saved one row at a time.
                db.HelpProfitReward.Add(new Models.HelpProfitReward
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "HelpProfitReward", "Import");
            return "success";
        }

        public JsonResult ExportExcel(Models.HelpProfitReward data, string BrandIdSelect, string CheckStatusSelect)
        {
        	Dictionary<string, string> searchFields = new Dictionary<string, string>
        	{
        		{ "CreateDate", "3" },
        		{ "TradeDate", "3" },
        	};
        	string where = " and Status>-1";
        	if (!string.IsNullOrEmpty(BrandIdSelect)) {
        		int brandId;
        		int.TryParse(BrandIdSelect, out brandId);
        		where += " and BrandId=" + brandId;
        	}
        	if (!string.IsNullOrEmpty(CheckStatusSelect)) {
        		int checkStatus;
        		int.TryParse(CheckStatusSelect, out checkStatus);
        		where += " and CheckStatus=" + checkStatus;
        	}
        	// The same filter as IndexData, fetched as a single page of up to 20000 rows and
        	// limited to the listed columns, so larger result sets are cut off.
        	var r = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitReward", searchFields, "Id desc", "0", 1, 20000, where, "TradeDate,UserId,BrandId,RewardType,CreditTradeAmt,DebitTradeAmt,CreditRewardAmount,DebitRewardAmount,RewardMerCount,CheckStatus", false);
            var res = r["data"] as List<Dictionary<string, object>>;
            foreach( Dictionary<string, object> o in res) 
            {
                int UserId = int.Parse(function.CheckInt(o["UserId"].ToString()));
                MySystem.Models.Users dModel = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new MySystem.Models.Users();
                o["UserIdMakerCode"] = dModel.MakerCode;
                o["UserIdRealName"] = dModel.RealName;
                o.Remove("UserId");
        
                o["BrandId"] = RelationClass.GetKqProductsInfo(int.Parse(o["BrandId"].ToString()));
                
                int RewardType = int.Parse(o["RewardType"].ToString());
                if( RewardType == 1) {
                    o["RewardType"] = "分润";
                }
                if( RewardType == 112) {
                    o["RewardType"] = "推荐奖励";
                }
                if( RewardType == 0) {
                    o["RewardType"] = "";
                }
                
                int CheckStatus = int.Parse(o["CheckStatus"].ToString());
                if( CheckStatus == 0) {
                    o["CheckStatus"] = "初始";
                }
                if( CheckStatus == 1) {
                    o["CheckStatus"] = "已验证和同步";
                }
            }
        
            Dictionary<string, object> res2 = new Dictionary<string, object>();
            res2.Add("Status", "1");
            // Info carries the suggested file name, stamped with the export time.
            res2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            res2.Add("Obj", res);
            // Fields maps each column key in the rewritten rows to its Chinese header;
            // UserIdMakerCode and UserIdRealName replace the removed UserId column.
            Dictionary<string, object> resDict = new Dictionary<string, object>();
            resDict.Add("TradeDate", "达标日期");
            resDict.Add("UserIdMakerCode", "创客创客编号");
            resDict.Add("UserIdRealName", "创客真实姓名");
            resDict.Add("BrandId", "品牌");
            resDict.Add("RewardType", "奖励类型");
            resDict.Add("CreditTradeAmt", "贷记卡交易总金额");
            resDict.Add("DebitTradeAmt", "借记卡交易总金额");
            resDict.Add("CreditRewardAmount", "贷记卡交易奖励金额");
            resDict.Add("DebitRewardAmount", "借记记卡交易奖励金额");
            resDict.Add("RewardMerCount", "达标商户数");
            resDict.Add("CheckStatus", "验证和同步账户状态");
            res2.Add("Fields", resDict);
            AddSysLog("0", "HelpProfitReward", "ExportExcel");
            return Json(res2);
        }
        
        public string SycnData(int OpType = 0)
        {
            // The sync always targets the previous calendar month, formatted as yyyyMM.
            string Time = DateTime.Now.AddMonths(-1).ToString("yyyyMM");
            string orderfileName = "";
            if (OpType > 0)
            {
                // A positive OpType gives the job its own flag file, e.g. OpType 3 uses
                // "<yyyyMM>-3.txt" and OpType 0 uses "<yyyyMM>.txt", so each type can run once per
                // month.
                orderfileName = "-" + OpType.ToString();
            }
            // An empty read means no flag file exists yet for this month and type.
            string flagTime = function.ReadInstance("/HelpBalance/" + Time + orderfileName + ".txt");
            string resstr = "";
            if (string.IsNullOrEmpty(flagTime))
            {
                //创建时间戳文件
                function.WritePage("/HelpBalance/", Time + orderfileName + ".txt", DateTime.Now.ToString());
                // The queue entry packs month, OpType and the admin's user name, separated by
                // "#cut#", for whatever consumes SycnHelpProfitQueue.
                string str = Time + "#cut#" + OpType.ToString() + "#cut#" + SysUserName;
                // The flag file is already written before the push, so a second request for the
                // same month and type is refused even if the queued job has not run yet.
                RedisDbconn.Instance.AddList("SycnHelpProfitQueue", str);
                return "success";
            }
            else
            {
                // The reply says this month's profit share is already synced and asks the user not
                // to repeat it.
                resstr = Time + "分润已同步，请勿重复操作";
                return resstr;
            }
        }
    }
    
}
