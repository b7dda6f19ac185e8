/*
 * Admin back-office controller for the UserRebateDetail table. Listing and Excel export both query
 * through AdminContentOther.IndexData with the same keyword map, then replace each row's UserId
 * and MerchantId with lookups from RelationClass. Add, Edit and the status actions write through
 * AdminContentOther and record an entry with AddSysLog. Delete, Open and Close share one Status
 * column: -1, 1 and 0 respectively, and the listing filter "Status>-1" hides only the deleted
 * rows.
 */
using System.Collections.Generic;
using Library;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;
using System;

namespace MySystem.Areas.Admin.Controllers
{
  [Area("Admin")]
  [Route("Admin/[controller]/[action]")]
  public class UserRebateDetailController : BaseController
  {
    public UserRebateDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
      : base(accessor, logger, setting)
    {
            // The connection string is set on every controller construction, for the current
            // request only; it is not shared with other requests.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
    }

    /// <summary>
    /// Builds a filter fragment for the view from the bound query fields. For MgrNo "A1" and
    /// RebateType 2 the result looks like `, where:
    /// {MgrNo:"A1",ProductType:"…",ChannelMerNo:"…",RebateType:"2",RebateRewardNo:"…"}`. Each value
    /// is escaped with JavaScriptStringEncode so quotes cannot break out of the literal.
    /// </summary>
    public IActionResult Index(MySystem.Models.UserRebateDetail data,string right)
    {
      ViewBag.RightInfo = RightInfo;
      ViewBag.right = right;
            string strWhere = "";
            strWhere += "MgrNo:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.MgrNo) + "\",";
            strWhere += "ProductType:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ProductType.ToString()) + "\",";
            strWhere += "ChannelMerNo:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ChannelMerNo) + "\",";
            strWhere += "RebateType:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.RebateType.ToString()) + "\",";
            strWhere += "RebateRewardNo:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.RebateRewardNo) + "\",";
            if (!string.IsNullOrEmpty(strWhere))
            {
                // Drops the trailing comma left by the last field before wrapping the list in
                // braces.
                strWhere = strWhere.TrimEnd(',');
                strWhere = ", where: {" + strWhere + "}";
            }
            ViewBag.Condition = strWhere;
            return View();
    }

    public JsonResult IndexData(MySystem.Models.UserRebateDetail data, int page = 1, int limit = 30)
    {
      // Maps each searchable column to a code string that IndexData uses to decide how that column
      // is matched.
      Dictionary<string, string> keywordDic = new Dictionary<string, string>();
      keywordDic.Add("CreateDate", "3");
      keywordDic.Add("MgrNo", "2");
      keywordDic.Add("ProductType", "1");
      keywordDic.Add("ChannelMerNo", "2");
      keywordDic.Add("RebateType", "1");
      keywordDic.Add("RebateRewardNo", "2");
      AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
      // Sorts newest Id first and excludes rows with Status -1, so soft-deleted records never
      // appear in the grid.
      Dictionary<string, object> dic = adminContent.IndexData("UserRebateDetail", keywordDic, "Id desc", "0", page, limit, " and Status>-1", "*", true);
      var dataList = dic["data"] as List<Dictionary<string, object>>;
      // Each row must hold numeric UserId and MerchantId values. Otherwise int.Parse throws and
      // the whole page request fails.
      foreach (var item in dataList)
      {
        item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
        item["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(item["MerchantId"].ToString()));
      }
      return Json(dic);
    }

    public IActionResult Add(string right)
    {
      ViewBag.RightInfo = RightInfo;
      ViewBag.right = right;
      return View();
    }

       /// <summary> 数据添加操作
        /// </summary>
        [HttpPost]
    public string Add(MySystem.Models.UserRebateDetail data)
    {
      // Only these four fields reach the insert. Other posted properties of data are not written.
      Dictionary<string, object> dic = new Dictionary<string, object>();
      dic.Add("Remark", data.Remark);
      dic.Add("SeoTitle", data.SeoTitle);
      dic.Add("SeoKeyword", data.SeoKeyword);
      dic.Add("SeoDescription", data.SeoDescription);
      AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
      var Id = adminContent.Add("UserRebateDetail", dic, 0, true);
      AddSysLog(data.Id.ToString(), "UserRebateDetail", "add");
      db.SaveChanges();
      return "success";
    }

    public IActionResult Edit(string right,int Id = 0)
    {
      ViewBag.RightInfo = RightInfo;
      ViewBag.right = right;
      // An unknown or zero Id yields a blank entity, so the view renders an empty form instead of
      // failing on null.
      MySystem.Models.UserRebateDetail data = db.UserRebateDetail.Where(m => m.Id == Id).FirstOrDefault();
      if (data == null)
      {
        data = new MySystem.Models.UserRebateDetail();
      }
      ViewBag.data = data;
      return View();
    }

           /// <summary> 数据更新操作
        /// </summary>
        [HttpPost]
    public string Edit(MySystem.Models.UserRebateDetail data)
    {
      Dictionary<string, object> dic = new Dictionary<string, object>();
      dic.Add("Remark", data.Remark);
      dic.Add("SeoTitle", data.SeoTitle);
      dic.Add("SeoKeyword", data.SeoKeyword);
      dic.Add("SeoDescription", data.SeoDescription);
      AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
      // The update is keyed by the posted Id and touches only the four fields in dic.
      adminContent.Edit("UserRebateDetail", dic, data.Id);
      AddSysLog(data.Id.ToString(), "UserRebateDetail", "update");
      db.SaveChanges();
      return "success";
    }

    public string Delete(string Id)
    {
      // Id is a comma-separated list such as "3,7", giving two Edit calls that set Status to -1.
      // The log entry is written once, with the whole list, before the loop.
      string[] IdArray = Id.Split(',');
      AddSysLog(Id, "UserRebateDetail", "del");
      foreach (string tempId in IdArray)
      {
        // A non-numeric piece makes int.Parse throw. With "3,x", Id 3 has already been passed to
        // Edit before the exception.
        int TempIntId = (int.Parse(tempId));
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Status", -1);
        AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
        adminContent.Edit("UserRebateDetail", dic, TempIntId);
      }
      db.SaveChanges();
      return "success";
    }

    public string Open(string Id)
    {
      // Same batch pattern as Delete, but sets Status to 1, which makes the rows visible to the
      // listing filter again.
      string[] IdArray = Id.Split(',');
      AddSysLog(Id, "UserRebateDetail", "open");
      foreach (string tempId in IdArray)
      {
        int TempIntId = (int.Parse(tempId));
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Status", 1);
        AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
        adminContent.Edit("UserRebateDetail", dic, TempIntId);
      }
      db.SaveChanges();
      return "success";
    }

    public string Close(string Id)
    {
      // Same batch pattern, setting Status to 0. Closed rows still pass "Status>-1", so they stay
      // in the listing.
      string[] IdArray = Id.Split(',');
      AddSysLog(Id, "UserRebateDetail", "close");
      foreach (string tempId in IdArray)
      {
        int TempIntId = (int.Parse(tempId));
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Status", 0);
        AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
        adminContent.Edit("UserRebateDetail", dic, TempIntId);
      }
      db.SaveChanges();
      return "success";
    }

    public string Sort(int Id,int Sort)
    {
      AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
      // Unlike the other write actions, this one calls no db.SaveChanges afterwards.
      adminContent.Sort("UserRebateDetail", Sort, Id);
      AddSysLog(Id.ToString(), "UserRebateDetail", "sort");
      return "success";
     }

    public string Import(string ExcelData)
    {
      // ExcelData arrives URL-encoded and must decode to a JSON array for LitJson.
      ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
      var dt = LitJson.JsonMapper.ToObject(ExcelData);
      // Starts at index 1, so the first array element is never turned into a record.
      for (var i = 1; i < dt.Count; i++)
      {
        var rw = dt[i];
        // Each element yields a new entity with only its timestamps set, saved one by one inside
        // the loop.
        db.UserRebateDetail.Add(new MySystem.Models.UserRebateDetail() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now});
        db.SaveChanges();
      }
      AddSysLog("0", "UserRebateDetail", "Import");
      return "success";
    }

    public JsonResult ExportExcel(MySystem.Models.UserRebateDetail data)
    {
      Dictionary<string, string> keywordDic = new Dictionary<string, string>();
      keywordDic.Add("CreateDate", "3");
      keywordDic.Add("MgrNo", "2");
      keywordDic.Add("ProductType", "1");
      keywordDic.Add("ChannelMerNo", "2");
      keywordDic.Add("RebateType", "1");
      keywordDic.Add("RebateRewardNo", "2");
      AdminContentOther adminContent = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
      // The export takes page 1 with a limit of 20000, so at most 20000 rows. Like IndexData, it
      // passes the Status condition.
      Dictionary<string, object> dic = adminContent.IndexData("UserRebateDetail", keywordDic, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
      var dataList = dic["data"] as List<Dictionary<string, object>>;
      foreach (var item in dataList)
      {
        item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
        item["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(item["MerchantId"].ToString()));
      }
      // The response carries Status "1", a file name stamped in yyyy-MM-ddTHH:mm:ss format, the
      // row list as Obj, and an empty Fields map.
      Dictionary<string, object> dicData = new Dictionary<string, object>();
      dicData.Add("Status", "1");
      dicData.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+ ".xlsx");
      dicData.Add("Obj", dataList);
      Dictionary<string, object> dicFields = new Dictionary<string, object>();
      dicData.Add("Fields", dicFields);
      AddSysLog("0", "UserRebateDetail", "ExportExcel");
      return this.Json(dicData);
     }
  }
}
