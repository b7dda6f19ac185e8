/*
 * Serves the admin pages for OpenSnSnapshot records. It provides a filtered, paged list that joins
 * in user and merchant details and adds column totals, and an Excel export of the same rows. It
 * also has form views and posts for add and edit, and status changes by comma-separated ids.
 * IndexData and ExportExcel build the same WHERE fragment from the filter text, escaping each
 * value with EscapeSql, and pass it to AdminContentOther.IndexData. IndexData also appends that
 * fragment to a raw sum query run through OtherMySqlConn, whose connection string the constructor
 * sets. Writes go through AdminContentOther.Add, Edit and Sort, each logged with AddSysLog, and
 * every action except Sort then calls db.SaveChanges. Status -1 marks a deleted row, which both
 * list queries exclude.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OpenSnSnapshotController : BaseController
    {
        /// <summary>
        /// Reads the SqlConnStr app setting into OtherMySqlConn.connstr before any action runs,
        /// because IndexData's totals query goes through OtherMySqlConn rather than db.
        /// </summary>
        public OpenSnSnapshotController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {

            // The connection string is kept per request, so every new controller instance
            // sets it for its own request's OtherMySqlConn calls only.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        //列表
        public IActionResult Index(OpenSnSnapshot data, string right, string MerchantNo)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // The incoming MerchantNo is handed to the view as is, so the page can open already
            // filtered to one merchant.
            ViewBag.MerchantNo = MerchantNo;
            return View();
        }

        //列表数据
        public JsonResult IndexData(OpenSnSnapshot data, string MakerCode, string RealName, string MerchantNo, string MerchantName, int page = 1, int limit = 30)
        {
            // Field names paired with the codes AdminContentOther.IndexData expects for them; what
            // each code means is decided inside that helper.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("TradeDate", "3");
            fields.Add("BrandId", "0");
            fields.Add("SnNo", "1");
            fields.Add("MerNo", "1");
            fields.Add("TopUserId", "0");
            fields.Add("OpenDetailRec", "2");


            // The fragment always starts with " and Status>-1", so rows soft-deleted by Delete
            // never appear, and it can be appended after any existing condition. For example,
            // MakerCode K'1 adds " and UserId in (select UserId from UserForMakerCode where
            // MakerCode='K''1')".
            string strwhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                strwhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strwhere += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                strwhere += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(MerchantNo) + "')";
            }

            if (!string.IsNullOrEmpty(MerchantName))
            {
                strwhere += " and MerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(MerchantName) + "')";
            }

            // Sorted newest id first and paged by page and limit. The same strwhere is reused
            // below for the totals, so the sums cover every matching row, not just this page.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OpenSnSnapshot", fields, "Id desc", "0", page, limit, strwhere, "*",true);
            List<Dictionary<string, object>> rs = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in rs)
            {
                // Each row triggers four separate lookups, for user, top user, direct user and
                // merchant, so a page of 30 rows runs 120 extra queries. int.Parse throws if any
                // of these id columns comes back empty.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int UserId = int.Parse(item["UserId"].ToString());
                // A missing user falls back to an empty Users, so MakerCode and RealName become
                // null instead of throwing.
                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = user.MakerCode;
                item["RealName"] = user.RealName;

                int TopUserId = int.Parse(item["TopUserId"].ToString());
                Users HighUser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = HighUser.MakerCode;
                item["TopRealName"] = HighUser.RealName;

                int DirectUserId = int.Parse(item["DirectUserId"].ToString());
                Users DirectUser = db.Users.Where(m => m.Id == DirectUserId).FirstOrDefault() ?? new Users();
                item["DirectMakerCode"] = DirectUser.MakerCode;
                item["DirectRealName"] = DirectUser.RealName;

                int MerchantId = int.Parse(item["MerchantId"].ToString());
                MerchantInfo Merchant = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new MerchantInfo();
                // MerchantNo is always blanked here, and only the merchant name is filled from
                // MerchantInfo.
                item["MerchantNo"] = "";
                item["MerchantName"] = Merchant.Name;
                int RewardType = int.Parse(item["RewardType"].ToString());
                // Only reward types 0, 1 and 2 are replaced by labels; any other value stays as
                // the raw number.
                if (RewardType == 0)
                    item["RewardType"] = "无开机奖励";
                if (RewardType == 1)
                    item["RewardType"] = "开机直接奖励";
                if (RewardType == 2)
                    item["RewardType"] = "开机间接奖励";
                // The list already excludes -1, so only 0 and 1 are relabelled, and any other
                // status stays numeric.
                int Status = int.Parse(item["Status"].ToString());
                if (Status == 0)
                    item["Status"] = "失败";
                if (Status == 1)
                    item["Status"] = "成功";
            }

            Dictionary<string, object> other = new Dictionary<string, object>();
            string PrizeAmtSum = "0.00";
            string PayAmtSum = "0.00";
            string FeeAmtSum = "0.00";
            // One aggregate row over the same filter as the list. When no row matches, SUM yields
            // NULL, and DBNull.ToString gives an empty string, so the "0.00" defaults are kept
            // only if dt has no rows at all.
            DataTable dt = OtherMySqlConn.dtable("select sum(PrizeAmt),sum(BuyPosCount),sum(StadardBuyPosCount) from OpenSnSnapshot where 1=1"+strwhere);
            if (dt.Rows.Count > 0)
            {
                PrizeAmtSum = dt.Rows[0][0].ToString();
                PayAmtSum = dt.Rows[0][1].ToString();
                FeeAmtSum = dt.Rows[0][2].ToString();
            }
            // The three sums come back under "other" as PrizeAmt, BuyPosCount and
            // StadardBuyPosCount, in that column order.
            other.Add("PrizeAmt", PrizeAmtSum);
            other.Add("BuyPosCount", PayAmtSum);
            other.Add("StadardBuyPosCount", FeeAmtSum);
            result.Add("other", other);

            JsonResult jsonResult = Json(result);
            return jsonResult;
        }

        //添加窗口
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        //添加方法
        [HttpPost]
        public string Add(OpenSnSnapshot data)
        {
            Dictionary<string, object> keys = new Dictionary<string, object>();

            // Only the three Seo fields are written. The trailing 0 and true are passed straight
            // to AdminContentOther.Add, which decides what they do.
            keys.Add("SeoTitle", data.SeoTitle);
            keys.Add("SeoKeyword", data.SeoKeyword);
            keys.Add("SeoDescription", data.SeoDescription);
            int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("OpenSnSnapshot", keys, 0, true);
            // The log uses data.Id from the posted form, not the result returned by Add.
            AddSysLog(data.Id.ToString(), nameof(OpenSnSnapshot), "add");
            db.SaveChanges();
            return "success";
        }

        //编辑窗口
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An Id of 0 or an unknown Id gives a blank OpenSnSnapshot, so the edit view always
            // receives an object.
            OpenSnSnapshot data = db.OpenSnSnapshot.Where(m => m.Id == Id).FirstOrDefault() ?? new OpenSnSnapshot();

            ViewBag.data = data;
            return View();
        }

        //编辑方法
        [HttpPost]
        public string Edit(OpenSnSnapshot data)
        {
            Dictionary<string, object> keys = new Dictionary<string, object>();

            keys.Add("SeoTitle", data.SeoTitle);
            keys.Add("SeoKeyword", data.SeoKeyword);
            keys.Add("SeoDescription", data.SeoDescription);
            // Updates only the three Seo fields of the row with data.Id and leaves every other
            // column as it is.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenSnSnapshot", keys, data.Id);
            AddSysLog(data.Id.ToString(), nameof(OpenSnSnapshot), "update");
            db.SaveChanges();
            return "success";
        }

        //删除方法
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9". One log entry covers the whole list
            // and is written before any row changes.
            string[] idArr = Id.Split(',');
            AddSysLog(Id, nameof(OpenSnSnapshot), "del");
            foreach (string tid in idArr)
            {
                // A blank or non-numeric entry, for example in "3,,9", makes int.Parse throw
                // midway; entries before it have already been passed to Edit.
                int intTid = int.Parse(tid);
                Dictionary<string, object> keys = new Dictionary<string, object>();
                // Deletion is a status change to -1, which the " and Status>-1" filter then hides,
                // and Open can set it back.
                keys.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenSnSnapshot", keys, intTid);

            }
            db.SaveChanges();
            return "success";
        }


        //恢复删除
        public string Open(string Id)
        {
            string[] idArr = Id.Split(',');
            AddSysLog(Id, nameof(OpenSnSnapshot), "open");
            foreach (string tid in idArr)
            {
                int intTid = int.Parse(tid);
                Dictionary<string, object> keys = new Dictionary<string, object>();
                // Status 1 shows as the success label in the list.
                keys.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenSnSnapshot", keys, intTid);
            }
            db.SaveChanges();
            return "success";
        }

        //禁用删除
        public string Close(string Id)
        {
            string[] idArr = Id.Split(',');
            AddSysLog(Id, nameof(OpenSnSnapshot), "close");
            foreach (string tid in idArr)
            {
                int intTid = int.Parse(tid);
                Dictionary<string, object> keys = new Dictionary<string, object>();
                // Status 0 shows as the failure label in the list, and the row stays visible
                // because only -1 is filtered out.
                keys.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenSnSnapshot", keys, intTid);
            }
            db.SaveChanges();
            return "success";
        }

        //属性方法
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value for this Id to AdminContentOther.Sort. No db.SaveChanges
            // follows, so any saving is left to that helper.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("OpenSnSnapshot", Sort, Id);
            AddSysLog(Id.ToString(), nameof(OpenSnSnapshot), "sort");
            return "success";

        }

        //Excel导入
        public string Import(string ExcelData)
        {

            // The posted text arrives URL-encoded and is decoded before LitJson parses it as an
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 of the array is never read.
            for (int i = 1; i < data.Count; i++)
            {
                LitJson.JsonData jd = data[i];
                db.OpenSnSnapshot.Add(new OpenSnSnapshot
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // SaveChanges runs inside the loop, so each record is committed on its own, and a
                // failure partway keeps the records already saved.
                db.SaveChanges();
            }
            AddSysLog("0", nameof(OpenSnSnapshot), "Import");
            return "success";
        }

        //报表导出
        public JsonResult ExportExcel(OpenSnSnapshot data, string MakerCode, string RealName, string MerchantNo, string MerchantName)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("TradeDate", "3");
            fields.Add("BrandId", "0");
            fields.Add("SnNo", "1");
            fields.Add("MerNo", "1");
            fields.Add("TopUserId", "0");
            fields.Add("OpenDetailRec", "2");


            // Built exactly as in IndexData, so the export holds the same rows the filtered list
            // shows.
            string strwhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                strwhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strwhere += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                strwhere += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(MerchantNo) + "')";
            }

            if (!string.IsNullOrEmpty(MerchantName))
            {
                strwhere += " and MerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(MerchantName) + "')";
            }

            // Fetches page 1 with a limit of 20000, so the export holds at most 20000 rows. Only
            // the named columns are selected, and the final false is passed straight to IndexData.
            Dictionary<string, object> dtObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OpenSnSnapshot", fields, "Id desc", "0", 1, 20000, strwhere, "TradeDate,UserId,TopUserId,BrandId,MerchantId,DirectUserId,SnNo,MerNo,StandardDate,RewardType,RewardTips,OpenRewardNo,BuySnNum,StdBuySnNum,RewardAmount,FailReason,Status",false);
            List<Dictionary<string, object>> obj = dtObj["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in obj)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int UserId = int.Parse(item["UserId"].ToString());
                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = user.MakerCode;
                item["RealName"] = user.RealName;

                int TopUserId = int.Parse(item["TopUserId"].ToString());
                Users HighUser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = HighUser.MakerCode;
                item["TopRealName"] = HighUser.RealName;

                int DirectUserId = int.Parse(item["DirectUserId"].ToString());
                Users DirectUser = db.Users.Where(m => m.Id == DirectUserId).FirstOrDefault() ?? new Users();
                item["DirectMakerCode"] = DirectUser.MakerCode;
                item["DirectRealName"] = DirectUser.RealName;

                int MerchantId = int.Parse(item["MerchantId"].ToString());
                MerchantInfo Merchant = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new MerchantInfo();
                item["MerchantNo"] = "";
                item["MerchantName"] = Merchant.Name;
                int RewardType = int.Parse(item["RewardType"].ToString());
                if (RewardType == 0)
                    item["RewardType"] = "无开机奖励";
                if (RewardType == 1)
                    item["RewardType"] = "开机直接奖励";
                if (RewardType == 2)
                    item["RewardType"] = "开机间接奖励";
                int Status = int.Parse(item["Status"].ToString());
                if (Status == 0)
                    item["Status"] = "失败";
                if (Status == 1)
                    item["Status"] = "成功";

                // The raw id columns are removed after the lookups have used them, so the sheet
                // shows codes and names instead of ids.
                item.Remove("UserId");
                item.Remove("TopUserId");
                item.Remove("DirectUserId");
                item.Remove("MerchantId");
            }

            result.Add("Status", "1");
            // The file name embeds the current time, for example
            // "Excel报表-2000-01-31T09:05:00.xlsx".
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", obj);

            // Maps each row key to its column header. The sheet builder receives this alongside
            // Obj, so these keys have to match the keys left in each row.
            Dictionary<string, object> Fields = new Dictionary<string, object>();

            Fields.Add("OpenRewardNo", "开机奖励明细单号");
            Fields.Add("MakerCode", "奖励创客编号");
            Fields.Add("RealName", "奖励创客名称");
            Fields.Add("TradeDate", "达标日期");
            Fields.Add("TopMakerCode", "顶级创客编号");
            Fields.Add("TopRealName", "顶级创客名称");
            Fields.Add("BrandId", "产品名称");
            Fields.Add("BuySnNum", "购买机数量");
            Fields.Add("StdBuySnNum", "标准购买机数量");
            Fields.Add("RewardAmount", "奖励金额");
            Fields.Add("MerchantNo", "商户编号");
            Fields.Add("MerchantName", "商户名称");
            Fields.Add("DirectMakerCode", "商户直属创客编号");
            Fields.Add("DirectRealName", "商户直属创客名称");
            Fields.Add("MerNo", "快钱商户编号");
            Fields.Add("SnNo", "快钱SN号");
            Fields.Add("StandardDate", "商户的激活日期");
            Fields.Add("RewardType", "奖励类型");
            Fields.Add("RewardTips", "奖励描述");
            Fields.Add("Status", "状态");
            Fields.Add("FailReason", "失败原因");
            Fields.Add("CreateDate", "创建时间");
            result.Add("Fields", Fields);
            AddSysLog("0", nameof(OpenSnSnapshot), "ExportExcel");
            JsonResult jsonResult = Json(result);
            return jsonResult;
        }

        /// <summary>
        /// Doubles every backslash and every single quote so the value stays inside its quoted SQL
        /// literal: O'Neil becomes O''Neil and a\b becomes a\\b. Callers check for null or empty
        /// first, because Replace on null would throw.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


    }
}
