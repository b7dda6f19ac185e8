/*
 * Admin CRUD endpoints for profit objects: list and export through AdminContentOther's generic
 * table helpers, add and edit with a fixed field map, bulk delete/open/close from comma-separated
 * id strings, and push all profit-object configuration into Redis. Writes go through
 * AdminContentOther and are then committed with db.SaveChanges, and each action records a system
 * log entry. Adding can also clone an existing object's level kinds, levels, floors, continue
 * floors, actives and activations under the new id. SyncRedis rebuilds the cache keys from the
 * database tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;
using Newtonsoft.Json;
using LitJson;
using System.Net.Mail;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using Microsoft.AspNetCore.Http;

namespace MySystem.Areas.Admin.Controllers
{
     [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectsController : BaseController
    {
        public ProfitObjectsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting):base(accessor,logger,setting)
        {
             // Set this request's MySQL connection string from settings each time a controller is
             // created; other requests are not affected.
             Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
          
 
        }
        /// <summary>
        /// Builds the list page's filter fragment from the posted Name, JavaScript-escaped so
        /// quotes cannot break the literal; for Name ab the view receives `, where: {Name:"ab"}`,
        /// and a null Name still yields `Name:""`.
        /// </summary>
        public IActionResult Index(ProfitObjects data,string right)
        {  
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string where="";
            where = where + "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\"," ;
            // The Name entry is always appended above, so this branch always runs; TrimEnd drops
            // the trailing comma before wrapping.
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }
        /// <summary>
        /// Returns one page of rows for the list grid, newest first ("Id desc"), with the Name
        /// search entry handed to the shared IndexData helper.
        /// </summary>
        public JsonResult IndexData(ProfitObjects data,int page=1, int limit = 30)
        {
           Dictionary<string, string> search = new Dictionary<string, string>();
               search.Add("Name","2");
            Dictionary<string, object> rel = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(nameof(ProfitObjects), search, "Id desc", "0", page, limit);
           
            // Each row's Status value is replaced in place with a display label: "1" becomes the
            // open label, anything else the closed label.
            List<Dictionary<string, object>> objs = rel["data"] as List<Dictionary<string, object>>;
            foreach(var item in objs)
            {
               item["Status"]=item["Status"].ToString()=="1"?"开启":"关闭";
            }   
          

            return Json(rel);
        }
        /// <summary>
        /// Supplies every existing profit object ordered by Id so the add form can offer one as a
        /// copy source (CopyId).
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right; 
             var objs = db.ProfitObjects.OrderBy(m=>m.Id).ToList();
             ViewBag.objs=objs;
            return View();
        }
         /// <summary>
         /// Inserts the new object via AdminContentOther.Add, whose returned id (addid) is the
         /// parent key for any cloned rows; CopyId of 0 or less skips cloning.
         /// </summary>
         [HttpPost]
        public string Add(ProfitObjects data,int CopyId)
        { 
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("Name", data.Name);
             d.Add("MaxFloor", data.MaxFloor);
             d.Add("MaxLevel", data.MaxLevel);
             d.Add("MaxLevelContinue", data.MaxLevelContinue);
             d.Add("MinProfitVal", data.MinProfitVal);
             d.Add("SeoTitle", data.SeoTitle);
             d.Add("SeoKeyword", data.SeoKeyword);
             d.Add("SeoDescription", data.SeoDescription);
            
            

             
            int addid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add(nameof(ProfitObjects),d);
               
            AddSysLog(data.Id.ToString(), "ProfitObjects", "add");

             db.SaveChanges();
             //批量复制与之关联的其它的
             if(CopyId>0)
             {
               //ProfitObjectLevelKinds（级别分类），关联ProfitObjectLevels与之关联的数据
               var objlevelkinds=db.ProfitObjectLevelKinds.Where(m=>m.ObjectId==CopyId).ToList();
               // Each child row is loaded from the source object, has Id reset to 0 and its parent
               // key repointed, and is added again, so the database assigns a fresh key and a new
               // row is inserted alongside the original.
               foreach(var objlevelkind in objlevelkinds)
               {
                 // The kind's levels must be read before its Id is reset to 0 below, because the
                 // query matches on that Id.
                 var objlevels= db.ProfitObjectLevels.Where(m=>m.KindId==objlevelkind.Id).ToList();

                //复制级别分类
                 objlevelkind.Id=0;
                 objlevelkind.CreateDate=DateTime.Now;
                 objlevelkind.ObjectId=addid;
                 var nkindobj=db.ProfitObjectLevelKinds.Add(objlevelkind).Entity;

                // Saving here fills nkindobj.Id with the generated key, which the copied levels
                // need as their KindId.
                db.SaveChanges();
                //复制级别的
                foreach(var objlevel in objlevels)
                {
                   objlevel.Id=0;
                   objlevel.CreateDate=DateTime.Now;
                   objlevel.KindId=nkindobj.Id;
                   db.ProfitObjectLevels.Add(objlevel);
                   db.SaveChanges();
                }
               }
               //ProfitObjectFloors
               var objfloors=db.ProfitObjectFloors.Where(m=>m.ObjectId==CopyId).ToList();
               // Floors, continue floors, actives and activations are copied the same way, each
               // repointed to addid and saved one row at a time.
               foreach(var objfloor in objfloors)
               {
                   objfloor.Id=0;
                   objfloor.CreateDate=DateTime.Now;
                   objfloor.ObjectId=addid;
                   db.ProfitObjectFloors.Add(objfloor);
                 db.SaveChanges();
               }
               //ProfitObjectContinueFloors
               var objconfloors=db.ProfitObjectContinueFloors.Where(m=>m.ObjectId==CopyId).ToList();
               foreach(var objfloor in objconfloors)
               {
                   objfloor.Id=0;
                   objfloor.CreateDate=DateTime.Now;
                   objfloor.ObjectId=addid;
                   db.ProfitObjectContinueFloors.Add(objfloor);
                 db.SaveChanges();
               }
               //ProfitObjectsActives
               var objactives=db.ProfitObjectsActives.Where(m=>m.ObjectId==CopyId).ToList();
               foreach(var objact in objactives)
               {
                   objact.Id=0;
                   objact.CreateDate=DateTime.Now;
                   objact.ObjectId=addid;
                   db.ProfitObjectsActives.Add(objact);
                 db.SaveChanges();
               }
               //ProfitObjectActivations
               var objacts=db.ProfitObjectActivations.Where(m=>m.ObjectId==CopyId).ToList();
               foreach(var objact in objacts)
               {
                   objact.Id=0;
                   objact.CreateDate=DateTime.Now;
                   objact.ObjectId=addid;
                   db.ProfitObjectActivations.Add(objact);
                 db.SaveChanges();
               }

             }




            string success="success";
            return success;
        }
        /// <summary>
        /// Loads the object to edit; an unknown Id gives an empty ProfitObjects so the view still
        /// renders.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
           ProfitObjects data = db.ProfitObjects.Where(m => m.Id == Id).FirstOrDefault()?? new ProfitObjects();
        
            ViewBag.data = data;
            return View();
        }
          /// <summary>
          /// Updates only the eight mapped fields of row data.Id; Status and sort order are left to
          /// Open, Close and Sort.
          /// </summary>
          [HttpPost]
        public string Edit(ProfitObjects data)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("Name", data.Name);
             d.Add("MaxFloor", data.MaxFloor);
             d.Add("MaxLevel", data.MaxLevel);
             d.Add("MaxLevelContinue", data.MaxLevelContinue);
             d.Add("MinProfitVal", data.MinProfitVal);
             d.Add("SeoTitle", data.SeoTitle);
             d.Add("SeoKeyword", data.SeoKeyword);
             d.Add("SeoDescription", data.SeoDescription);
            
            

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(ProfitObjects), d,data.Id);

            AddSysLog(data.Id.ToString(), "ProfitObjects", "update");

            this.db.SaveChanges();
            return "success";
        }
         /// <summary>
         /// Id is a comma-separated list, e.g. "3,7" deletes rows 3 and 7 one by one; the log entry
         /// is written with the raw list before any delete runs.
         /// </summary>
         public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
          
            AddSysLog(Id, "ProfitObjects", "del");
            for (int i = 0; i < ids.Length;i++)
            {
                // int.Parse throws on an empty or non-numeric piece (such as from "3,,7"), which
                // stops the loop part way.
                int did = int.Parse(ids[i]);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete(nameof(ProfitObjects), did); 

 
            }
            db.SaveChanges();
            return "success";
        }
      

        /// <summary>
        /// Sets Status to 1 on each listed id; Close mirrors this with 0, matching the label
        /// mapping in IndexData.
        /// </summary>
        public string Open(string Id)
        {       
             string[] ids = Id.Split(',');
           
            AddSysLog(Id, "ProfitObjects", "open");
            for (int i = 0; i < ids.Length; i++)
            {
                int did = int.Parse(ids[i]);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(ProfitObjects), d,did);
 
            }

            this.db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
             string[] ids = Id.Split(',');
          
            AddSysLog(Id, "ProfitObjects", "close");
            for (int i = 0; i < ids.Length; i++)
            {
                int did = int.Parse(ids[i]);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(ProfitObjects), d,did);
 
            }
           db.SaveChanges();
            return "success";
        }
          /// <summary>
          /// Stores the Sort value for a single row through the shared helper, then logs it.
          /// </summary>
          public string Sort(int Id,int Sort)
        {
          
             new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort(nameof(ProfitObjects), Sort, Id);
            
            AddSysLog(Id.ToString(), "ProfitObjects", "sort");
            return "success";
        }

        /// <summary>
        /// The payload is URL-decoded, then parsed as a JSON array; index 0 is skipped as the
        /// header row.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData=System.Web.HttpUtility.UrlDecode(ExcelData) ;
            JsonData all = JsonMapper.ToObject(ExcelData);
            // Each remaining row creates a ProfitObjects with only its create and update dates
            // set, saved one at a time.
            for (int i = 1; i < all.Count; i++)
            {
                var temobj=all[i];
                ProfitObjects now = new ProfitObjects();
                    now.CreateDate=DateTime.Now;
                    now.UpdateDate=DateTime.Now;
                db.ProfitObjects.Add(now);
                db.SaveChanges();
            }
            AddSysLog("0", nameof(ProfitObjects), "Import");
            return "success";
        }
        /// <summary>
        /// Fetches up to 20000 rows in one page with the same search as the grid and wraps them
        /// with a status, a timestamped .xlsx file name and an empty field map for the client to
        /// build the sheet.
        /// </summary>
        public JsonResult ExportExcel(ProfitObjects data)
        {
             Dictionary<string, string> search = new Dictionary<string, string>();
               search.Add("Name","2");
            Dictionary<string, object> rel = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(nameof(ProfitObjects), search, "Id desc", "0", 1, 20000, "", "",false);
           
            List<Dictionary<string, object>> objs = rel["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> outobj = new Dictionary<string, object>();
            outobj.Add("Status", "1");
            outobj.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            outobj.Add("Obj", objs);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            outobj.Add("Fields", Fields);
            AddSysLog("0", nameof(ProfitObjects), "ExportExcel");
        
            return Json(outobj);
        }


//同步到缓存
  public string SyncRedis()
  {
    // Each object is cached as pobj{Id}, and its continue-floor row count as pobjconc{Id}.
    var profitObjects=db.ProfitObjects.ToList();
    foreach(var obj in profitObjects)
    {
      RedisDbconn.Instance.Set("pobj"+obj.Id.ToString(),obj);
      //所引持续级别
      RedisDbconn.Instance.Set("pobjconc"+obj.Id.ToString(),db.ProfitObjectContinueFloors.Count(m=>m.ObjectId==obj.Id));
      
   
   //规则数据
   var rules=db.ProfitObjectsRule.Where(m=>m.ObjectId==obj.Id).ToList();
   // Rules are keyed by object id and rule code, e.g. pobjrule:5:A for rule A of object 5; each
   // detail's DataValue goes one level deeper, as pobjrule:5:A:B.
   foreach(var rule in rules)
   {
        RedisDbconn.Instance.Set("pobjrule:"+obj.Id.ToString()+":"+rule.Code,rule);
        //明细
        var ruledetails=db.ProfitObjectsRuleDetails.Where(m=>m.RuleId==rule.Id).ToList();
        foreach(var ruledetail in ruledetails)
        {
            RedisDbconn.Instance.Set("pobjrule:"+obj.Id.ToString()+":"+rule.Code+":"+ruledetail.Code,ruledetail.DataValue);
        }
   }
    }
    //产品级别
    var objlevels=db.ProfitObjectLevels.ToList();
    // Levels are keyed by kind and level number, e.g. pobjlv12:3 for level 3 of kind 12.
    foreach(var objlevel in objlevels)
    {
       RedisDbconn.Instance.Set("pobjlv"+objlevel.KindId.ToString()+":"+objlevel.LevelNumber.ToString(),objlevel);
    }
    var objectstylevelkinds=db.ProfitObjectLevelKinds.ToList();
    // Maps object id, IsHelp and BankCardType to a kind id, so a reader can find the KindId first
    // and then fetch pobjlv{KindId}:{LevelNumber}.
    foreach(var kobj in objectstylevelkinds)
    {
       RedisDbconn.Instance.Set("pobjlv:kid:"+kobj.ObjectId.ToString()+":"+kobj.IsHelp.ToString()+":"+kobj.BankCardType.ToString(),kobj.Id);
    }
     //产品云层  
    var objflrs=db.ProfitObjectFloors.ToList();
    // Floors are keyed pobjfl{ObjectId}:{FloorNumber} and continue floors
    // pobjcon{ObjectId}:{FloorNumber}.
    foreach(var objflr in objflrs)
    {
       RedisDbconn.Instance.Set("pobjfl"+objflr.ObjectId.ToString()+":"+objflr.FloorNumber.ToString(),objflr);
    }
    var objcflrs=db.ProfitObjectContinueFloors.ToList();
    foreach(var objflr in objcflrs)
    {
       RedisDbconn.Instance.Set("pobjcon"+objflr.ObjectId.ToString()+":"+objflr.FloorNumber.ToString(),objflr);
    }
    //手工充值配置
     var objecactives=db.ProfitObjectsActives.ToList();
     // Actives are stored as one list per object through AddList, so the pobjact keys are cleared
     // first and then refilled from the table.
     RedisDbconn.Instance.Clear("pobjact*");
    foreach(var objecactiv in objecactives)
    {
       RedisDbconn.Instance.AddList("pobjact"+objecactiv.ObjectId.ToString(),objecactiv);
    }
    //提供帮助级别与之关联的
    var oactis=db.ProfitObjectActivations.ToList();
     // Only one activation value is held per object under pobjacti{ObjectId}; when an object has
     // several rows, the last one set is what remains.
     foreach(var objecactiv in oactis)
    {
       RedisDbconn.Instance.Set("pobjacti"+objecactiv.ObjectId.ToString(),objecactiv);
    }

    string success="success";
            return success;
  }
 
    }
}
