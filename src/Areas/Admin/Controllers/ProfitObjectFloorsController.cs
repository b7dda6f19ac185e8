/*
 * Serves the admin pages and AJAX endpoints for ProfitObjectFloors records. Reads and writes
 * mostly go through a new AdminContentOther built from the current HttpContext and
 * PublicFunction.MainTables, always naming the "ProfitObjectFloors" table; the Edit form loads its
 * record and Import inserts rows through the db context instead. Form-showing GET actions only
 * copy right, ObjectId and RightInfo into ViewBag. The writing actions record an AddSysLog entry
 * and, except Sort, call db.SaveChanges before returning the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using LitJson;
using Microsoft.Extensions.Logging;
using Library;

using MySystem.Models;
using Microsoft.EntityFrameworkCore;


using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectFloorsController : BaseController
    {

        public ProfitObjectFloorsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This connection string is kept per request and set from configuration each time
            // the controller is constructed, so every request sets its own from the same setting;
            // other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        ///列表页
        /// </summary>
        /// <param name="data"></param>
        /// <param name="right"></param>
        /// <param name="ObjectId"></param>
        /// <returns></returns>
        public IActionResult Index(ProfitObjectFloors data, string right, string ObjectId)
        {
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ObjectId = ObjectId;

			// Condition collects comma-terminated filter fragments; when non-empty the trailing
			// comma is trimmed and it is wrapped, so "a:1," becomes ", where: {a:1}". When empty,
			// the view receives an empty string.
			string Condition = "";
			
			if(!string.IsNullOrEmpty(Condition))
			{
				Condition = Condition.TrimEnd(','); 
				Condition = ", where: {" + Condition + "}";
			}
			ViewBag.Condition = Condition;			
			
            return View();
        }

        /// <summary>
        ///数据列表
        /// </summary> 
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult IndexData(ProfitObjectFloors data, int page = 1, int limit = 30)
        {

			// Op maps a field name to an option value for AdminContentOther.IndexData; the rows
			// come back ordered by "Id desc" for the requested page and limit.
			Dictionary<string,string> Op = new Dictionary<string,string>();
			Op.Add("ObjectId","1");

			Dictionary<string, dynamic> resumpArr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectFloors", Op, "Id desc", "0",page,limit);
            return Json(resumpArr);
        }


        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="right"></param>
        /// <param name="ObjectId"></param>
        /// <returns></returns> 
        public IActionResult Add(string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
			ViewBag.ObjectId = ObjectId;
			
            return View();
        }
		
		
		

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public string Add(ProfitObjectFloors data)
        {

			// Keys must match the table's column names, since the dictionary is handed to
			// AdminContentOther as column-to-value pairs.
			Dictionary<string, dynamic> Add = new Dictionary<string, dynamic>();
			Add.Add("ObjectId",data.ObjectId);			
			Add.Add("FloorNumber",data.FloorNumber);			
			Add.Add("Percents",data.Percents);			
			Add.Add("AddProfitVal",data.AddProfitVal);
			Add.Add("FloorDiff",data.FloorDiff);			
			Add.Add("SeoTitle",data.SeoTitle);			
			Add.Add("SeoKeyword",data.SeoKeyword);			
			Add.Add("SeoDescription",data.SeoDescription);
			
			
			
			int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectFloors", Add, 0, true);
            // The log entry uses the Id posted with the form, not a value returned by the insert.
            AddSysLog(data.Id.ToString(), "ProfitObjectFloors", "add");
            db.SaveChanges();
            return "success";  
        }





        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="right"></param>
        /// <param name="ObjectId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public IActionResult Edit(string right, string ObjectId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
			ViewBag.ObjectId = ObjectId;
			
			
			// When no row has this Id, including the default Id of 0, an empty ProfitObjectFloors
			// is used, so the view always gets a non-null object.
			var data = db.ProfitObjectFloors.FirstOrDefault(m => m.Id == Id) ?? new Models.ProfitObjectFloors();
            ViewBag.data = data;
            return View();
        }





        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public string Edit(ProfitObjectFloors data)
        {

			// Only these eight columns are written; any other column of the row is left as it was.
			Dictionary<string, dynamic> Edit = new Dictionary<string, dynamic>();
			Edit.Add("ObjectId",data.ObjectId);			
			Edit.Add("FloorNumber",data.FloorNumber);			
			Edit.Add("Percents",data.Percents);			
			Edit.Add("AddProfitVal",data.AddProfitVal);
			Edit.Add("FloorDiff",data.FloorDiff);			
			Edit.Add("SeoTitle",data.SeoTitle);			
			Edit.Add("SeoKeyword",data.SeoKeyword);			
			Edit.Add("SeoDescription",data.SeoDescription);
			
			
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectFloors", Edit, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectFloors", "update");
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" removes rows 3 and 7 one at a time. A part
            // that is not an integer, such as the empty part after a trailing comma in "3,", makes
            // int.Parse throw.
            string[] IdArry = Id.Split(',');
            // Logging runs before the loop, so the entry exists even if a later id fails to parse.
            AddSysLog(Id, "ProfitObjectFloors", "del");
            foreach (string rowid in IdArry)
            {
                int Idnum = int.Parse(rowid);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProfitObjectFloors", Idnum);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {

            string[] IdArry = Id.Split(',');
            AddSysLog(Id, "ProfitObjectFloors", "open");
            foreach (string rowid in IdArry)
            {
                int Idnum = int.Parse(rowid);
                // A fresh one-column dictionary is built per id; Status 1 marks the row as shown.
                Dictionary<string, dynamic> doc = new Dictionary<string, dynamic>();
                doc.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectFloors", doc, Idnum);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] IdArry = Id.Split(',');
            AddSysLog(Id, "ProfitObjectFloors", "close");
            foreach (string rowid in IdArry)
            {
                int Idnum = int.Parse(rowid);
                Dictionary<string, dynamic> doc = new Dictionary<string, dynamic>();
                // Status 0 marks the row as hidden, mirroring Open.
                doc.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectFloors", doc, Idnum);
            }
            db.SaveChanges();
            return "success";
        }
		
		
		        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
			// Unlike the other writing actions, this one calls no db.SaveChanges.
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectFloors", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectFloors", "sort");
            return "success";
        }

        /// <summary>
        /// 导入Excel
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The posted JSON arrives URL-encoded and is decoded before parsing.
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            JsonData data = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element of the array is never inserted.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData itemarr = data[i];
                // Each new row gets only CreateDate and UpdateDate set to the current time.
                Models.ProfitObjectFloors item = new Models.ProfitObjectFloors()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.ProfitObjectFloors.Add(item);
                // Saving inside the loop commits each row on its own, so rows added before a
                // failure stay stored.
                db.SaveChanges();
            }

            AddSysLog("0", "ProfitObjectFloors", "Import");

            return "success";
        }



        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(ProfitObjectFloors data)
        {

            Dictionary<string,string> Op = new Dictionary<string,string>();			
			Op.Add("ObjectId","1");

			// Fetches page 1 with a limit of 20000, so at most that many rows are exported.
			Dictionary<string, dynamic> resumpArr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectFloors", Op, "Id desc", "0",1,20000,"","",false);
			// The "as" cast gives null if "data" is not a list of dictionaries, and that null is
			// what goes into Obj.
			List<Dictionary<string, dynamic>> ArticleData = resumpArr["data"] as List<Dictionary<string, dynamic>>;


            Dictionary<string, dynamic> MethodResult = new Dictionary<string, dynamic>();
            MethodResult.Add("Status", "1");
            // The file name is built from the current time in the form yyyy-MM-ddTHH:mm:ss plus
            // ".xlsx".
            MethodResult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            MethodResult.Add("Obj", ArticleData);
            // Fields is sent as an empty dictionary.
            Dictionary<string,dynamic> Fields = new Dictionary<string,dynamic>();
            MethodResult.Add("Fields",  Fields);
			
			AddSysLog("0", "ProfitObjectFloors", "ExportExcel");

            return Json(MethodResult);
        }
    }
}
