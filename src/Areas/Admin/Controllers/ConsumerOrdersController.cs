/*
 * Serves the admin pages for consumer orders: a filtered list, an Excel export, create and edit of
 * three SEO text fields, status changes, sort order and row import. The list and export build the
 * same SQL condition string from optional filters and pass it to Library.AdminContent.IndexData.
 * Each returned row is then rewritten so that merchant, consumer and pay mode carry readable
 * values instead of ids. Delete, Open and Close write Status -1, 1 or 0 through AdminContent.Edit,
 * and the list condition hides Status -1. The write actions and the export record a system log
 * entry, and the write actions return the plain string "success".
 */
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ConsumerOrdersController : BaseController
    {
      /// <summary>
      /// _accessor, db, RightInfo and AddSysLog are used below but not declared in this class body,
      /// so they come from BaseController.
      /// </summary>
      public ConsumerOrdersController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting) { }

      /// <summary>
      /// Passes the caller's rights info and the right value to the view; no order rows are read
      /// here.
      /// </summary>
      public IActionResult Index(ConsumerOrders data, string right)
      {
        ViewBag.RightInfo = RightInfo;
        ViewBag.right = right;


        return View();
      }

      public JsonResult IndexData(ConsumerOrders data, string MerchantIdSelect, string ConsumerIdNickName, string ConsumerIdMobile, string PayModeSelect, int page = 1, int limit = 30)
      {
        

        // Passed to IndexData along with the "Id desc" fallback; the "3" and "1" codes are
        // interpreted there.
        Dictionary<string, string> orderBy = new Dictionary<string, string>();
        orderBy.Add("CreateDate", "3");
        orderBy.Add("OrderNo", "1");
        orderBy.Add("SnNo", "1");

        // Starts with Status>-1 so rows soft-deleted by Delete (Status -1) never appear; each
        // filter below appends its own leading " and ".
        string tj = " and Status>-1";
        
        if (!string.IsNullOrEmpty(MerchantIdSelect))
        {
          // SqlInt turns non-numeric input into 0, so "12a" becomes "MerchantId=0".
          tj += " and MerchantId=" + SqlInt(MerchantIdSelect);
        }
        
        if (!string.IsNullOrEmpty(ConsumerIdNickName))
        {
          // An exact match on NickName through a subquery; SqlText doubles quotes, so O'Neil is
          // sent as O''Neil inside the literal.
          tj += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + SqlText(ConsumerIdNickName) + "')";
        }
        
        if (!string.IsNullOrEmpty(ConsumerIdMobile))
        {
          tj += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + SqlText(ConsumerIdMobile) + "')";
        }
        
        if (!string.IsNullOrEmpty(PayModeSelect))
        {
          tj += " and PayMode=" + SqlInt(PayModeSelect);
        }
        
        Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
        // The result's "data" entry holds a list of row dictionaries, which the loop below
        // rewrites in place before they are serialised.
        Dictionary<string, object> dicList = ac.IndexData("ConsumerOrders", orderBy, "Id desc", "0", page, limit, tj, "*", true);

        List<Dictionary<string, object>> listObj = dicList["data"] as List<Dictionary<string, object>>;
        foreach (Dictionary<string, object> d in listObj)
        {
          // int.Parse throws if a row's MerchantId is not numeric, which fails the whole request.
          d["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(d["MerchantId"].ToString()));
          int ConsumerId = int.Parse(Library.function.CheckInt(d["ConsumerId"].ToString()));
          // One Consumers query per row; an unknown id yields a blank Consumers, so nickname and
          // mobile come out as that object's default values.
          var dataConsumerId = db.Consumers.FirstOrDefault(m => m.Id == ConsumerId) ?? new Consumers();
          d["ConsumerIdNickName"] = dataConsumerId.NickName; d["ConsumerIdMobile"] = dataConsumerId.Mobile;
          // The raw id is dropped so the response carries the consumer's nickname and mobile
          // instead.
          d.Remove("ConsumerId");
          int pm = int.Parse(d["PayMode"].ToString());
          // Three separate checks: 1 and 2 map to the two payment channel labels, 0 to empty, and
          // any other value stays as the number.
          if (pm == 1) d["PayMode"] = "支付宝"; if (pm == 2) d["PayMode"] = "微信"; if (pm == 0) d["PayMode"] = "";
        }

        return Json(dicList);

      }
 

      public IActionResult Add(string right)
      {
        ViewBag.RightInfo = RightInfo;
        ViewBag.right = right;

        
        return View();
      }

      /// <summary>
      /// Only the three SEO fields are inserted through ac.Add; db.SaveChanges afterwards commits
      /// whatever the context is tracking.
      /// </summary>
      [HttpPost]
      public string Add(ConsumerOrders data)
      {
        
        Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
        Dictionary<string, object> dic = new Dictionary<string, object>();

        dic.Add("SeoTitle", data.SeoTitle);
        dic.Add("SeoKeyword", data.SeoKeyword);
        dic.Add("SeoDescription", data.SeoDescription);

        int adminId = ac.Add("ConsumerOrders", dic, 0, true);

        AddSysLog(data.Id.ToString(), "ConsumerOrders", "add");

        db.SaveChanges();

        return "success";
      }

      public IActionResult Edit(string right,int Id = 0)
      {
        ViewBag.RightInfo = RightInfo;
        ViewBag.right = right;

        // An unknown or missing Id gives an empty order, so the view shows a blank form.
        ConsumerOrders data = db.ConsumerOrders.FirstOrDefault(m => m.Id == Id) ?? new ConsumerOrders();
        
        ViewBag.data = data;
        
        return View();
      }

      [HttpPost]
      public string Edit(ConsumerOrders data)
      {
        
        Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
        Dictionary<string, object> dic = new Dictionary<string, object>();

        dic.Add("SeoTitle", data.SeoTitle);
        dic.Add("SeoKeyword", data.SeoKeyword);
        dic.Add("SeoDescription", data.SeoDescription);

        ac.Edit("ConsumerOrders", dic, data.Id);

        AddSysLog(data.Id.ToString(), "ConsumerOrders", "update");

        db.SaveChanges();

        return "success";
      }

      public string Delete(string Id)
      {
        // The log entry is written with the raw id list before any row changes. int.Parse throws
        // on an empty or non-numeric piece, so "3,,4" updates row 3 and then fails.
        var Ids = Id.Split(',');
        AddSysLog(Id, "ConsumerOrders", "del");
        foreach (var d in Ids)
        {
          int num = int.Parse(d);
          Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
          Dictionary<string, object> dic = new Dictionary<string, object>();
          // Soft delete: the row stays in the table but the list condition Status>-1 hides it.
          dic.Add("Status", -1);
          ac.Edit("ConsumerOrders", dic, num);
        }

        db.SaveChanges();

        return "success";
      }

      public string Open(string Id)
      {
        var Ids = Id.Split(',');
        AddSysLog(Id, "ConsumerOrders", "open");
        foreach (var d in Ids)
        {
          // Same parsing rules as Delete; Status 1 is written to each listed id.
          int num = int.Parse(d);
          Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
          Dictionary<string, object> dic = new Dictionary<string, object>();
          dic.Add("Status", 1);
          ac.Edit("ConsumerOrders", dic, num);
        }

        db.SaveChanges();
        return "success";
      }

      public string Close(string Id)
      {

        var Ids = Id.Split(',');
        AddSysLog(Id, "ConsumerOrders", "close");
        foreach (var d in Ids)
        {
          // Same parsing rules as Delete; Status 0 is written to each listed id.
          int num = int.Parse(d);
          Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
          Dictionary<string, object> dic = new Dictionary<string, object>();
          dic.Add("Status", 0);
          ac.Edit("ConsumerOrders", dic, num);
        }

        db.SaveChanges();

        return "success";
      }

      public string Sort(int Id, int Sort)
      {
        Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
        // The new sort value is written by ac.Sort; no db.SaveChanges follows here.
        ac.Sort("ConsumerOrders", Sort, Id);

        AddSysLog(Id.ToString(), "ConsumerOrders", "sort");

        return "success";
      }

      public string Import(string ExcelData)
      {
        // The payload arrives URL-encoded and must be decoded before LitJson can parse it as a
        // JSON array.
        ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

        JsonData data = JsonMapper.ToObject(ExcelData);
        // Starts at index 1, so the first element is never imported; an array of zero or one
        // elements adds nothing.
        for (int i = 1; i < data.Count; i++)
        {
          JsonData v = data[i];

          // Each new row gets only its two timestamps and is saved on its own, so rows added
          // before an exception stay in the table.
          db.ConsumerOrders.Add(new ConsumerOrders() {
            CreateDate = DateTime.Now,
            UpdateDate = DateTime.Now
          });
          db.SaveChanges();
        }

        AddSysLog("0", "ConsumerOrders", "Import");

        return "success";

      }

      /// <summary>
      /// Uses the same filters and row rewriting as IndexData, but reads a single page of up to
      /// 20000 rows.
      /// </summary>
      public JsonResult ExportExcel(ConsumerOrders data, string MerchantIdSelect, string ConsumerIdNickName, string ConsumerIdMobile, string PayModeSelect)
      {
        

        Dictionary<string, string> orderBy = new Dictionary<string, string>();
        orderBy.Add("CreateDate", "3");
        orderBy.Add("OrderNo", "1");
        orderBy.Add("SnNo", "1");

        string tj = " and Status>-1";
        
        if (!string.IsNullOrEmpty(MerchantIdSelect))
        {
          tj += " and MerchantId=" + SqlInt(MerchantIdSelect);
        }
        
        if (!string.IsNullOrEmpty(ConsumerIdNickName))
        {
          tj += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + SqlText(ConsumerIdNickName) + "')";
        }
        
        if (!string.IsNullOrEmpty(ConsumerIdMobile))
        {
          tj += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + SqlText(ConsumerIdMobile) + "')";
        }
        
        if (!string.IsNullOrEmpty(PayModeSelect))
        {
          tj += " and PayMode=" + SqlInt(PayModeSelect);
        }
        
        Library.AdminContent ac = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
        Dictionary<string, object> dicList = ac.IndexData("ConsumerOrders", orderBy, "Id desc", "0", 1, 20000, tj, "", false);
        List<Dictionary<string, object>> listObj = dicList["data"] as List<Dictionary<string, object>>;
        foreach (Dictionary<string, object> d in listObj)
        {
          d["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(d["MerchantId"].ToString()));
          int ConsumerId = int.Parse(Library.function.CheckInt(d["ConsumerId"].ToString()));
          var dataConsumerId = db.Consumers.FirstOrDefault(m => m.Id == ConsumerId) ?? new Consumers();
          d["ConsumerIdNickName"] = dataConsumerId.NickName; d["ConsumerIdMobile"] = dataConsumerId.Mobile;
          d.Remove("ConsumerId");
          int pm = int.Parse(d["PayMode"].ToString());
          if (pm == 1) d["PayMode"] = "支付宝"; if (pm == 2) d["PayMode"] = "微信"; if (pm == 0) d["PayMode"] = "";
        }

        Dictionary<string, object> dicListExcel = new Dictionary<string, object>();
        // Response shape: Status "1", Info as a file name stamped with the current time, Obj as
        // the rewritten rows and Fields as an empty dictionary.
        dicListExcel.Add("Status", "1");
        dicListExcel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
        dicListExcel.Add("Obj", listObj);
        var dicListFields = new Dictionary<string, object>();
        dicListExcel.Add("Fields", dicListFields);
        AddSysLog("0", "ConsumerOrders", "ExportExcel");
        return Json(dicListExcel);

      }

      private static string SqlText(string value)
      {
        // Doubles backslashes and then single quotes so the value fits inside a quoted SQL
        // literal: a\b'c becomes a\\b''c. Callers only pass non-empty strings.
        return value.Replace("\\", "\\\\").Replace("'", "''");
      }

      private static string SqlInt(string value)
      {
        int number;
        // Emits the parsed number rather than the input text: " 42" becomes "42", while "abc" or
        // an out-of-range "99999999999" becomes "0".
        return int.TryParse(value, out number) ? number.ToString() : "0";
      }


    }
}
