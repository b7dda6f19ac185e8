/*
 * Shared helpers for an admin site. The permission-tree builder reads RightDic and MenuRight
 * through bsdb and emits nested {title, id, children} object literals for a tree control, with
 * ForOperateRight supplying the leaf entries. Other instance methods read the first SystemSet row,
 * from db or bsdb, for an SMS counter, an OSS flag and upload limits; the upload methods take a
 * Redis entry first when present. The rest turn HTML embed tags into video or audio tags, read the
 * first sheet of an .xlsx file into a DataTable, load a two-column table as a dictionary, compute
 * great-circle distances and recount a customer's machines.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
namespace MySystem
{
    public class PublicFunction
    {
        /// <summary>
        /// Walks three levels: level-1 entries are roots, and a level-2 or level-3 entry goes under
        /// every parent whose Id is a prefix of its own. A node without children gets
        /// ForOperateRight's entries for its Id, or one '基本权限' entry with id Id + "_base" when that
        /// returns empty. For example, root "01" with no level-2 entries and no rights gives
        /// {title: 'N', id: '01', spread: false, children: [{title: '基本权限', id: '01_base'}]}. With
        /// no RightDic rows the result is "[]".
        /// </summary>
        public string GetRightJson()
        {
            string jsonstr = "[";
            // All rows are loaded once, then filtered in memory for each level.
            List<BsModels.RightDic> alldics = bsdb.RightDic.ToList();
            List<BsModels.RightDic> sub1s = alldics.Where(m => m.RightLevel == 1).ToList();
            foreach (BsModels.RightDic sub1 in sub1s)
            {
                jsonstr += "{title: '" + sub1.Name + "', id: '" + sub1.Id + "', spread: false, children: [";
                List<BsModels.RightDic> sub2s = alldics.Where(m => m.RightLevel == 2 && m.Id.StartsWith(sub1.Id)).ToList();
                if (sub2s.Count > 0)
                {
                    foreach (BsModels.RightDic sub2 in sub2s)
                    {
                        jsonstr += "{title: '" + sub2.Name + "', id: '" + sub2.Id + "', spread: false, children: [";
                        List<BsModels.RightDic> sub3s = alldics.Where(m => m.RightLevel == 3 && m.Id.StartsWith(sub2.Id)).ToList();
                        if (sub3s.Count > 0)
                        {
                            foreach (BsModels.RightDic sub3 in sub3s)
                            {
                                jsonstr += "{title: '" + sub3.Name + "', id: '" + sub3.Id + "', spread: false, children: [";
                                string operaterightstr = ForOperateRight(sub3.Id);
                                if (!string.IsNullOrEmpty(operaterightstr))
                                {
                                    jsonstr += operaterightstr;
                                }
                                else
                                {
                                    jsonstr += "{title: '基本权限', id: '" + sub3.Id + "_base'}";
                                }
                                jsonstr += "]},";
                            }
                            // Drops the comma after the last child before the enclosing "]}," is
                            // added; the same trim follows each level's loop.
                            jsonstr = jsonstr.TrimEnd(',');
                        }
                        else
                        {
                            string operaterightstr = ForOperateRight(sub2.Id);
                            if (!string.IsNullOrEmpty(operaterightstr))
                            {
                                jsonstr += operaterightstr;
                            }
                            else
                            {
                                jsonstr += "{title: '基本权限', id: '" + sub2.Id + "_base'}";
                            }
                        }
                        jsonstr += "]},";
                    }
                    jsonstr = jsonstr.TrimEnd(',');
                }
                else
                {
                    string operaterightstr = ForOperateRight(sub1.Id);
                    if (!string.IsNullOrEmpty(operaterightstr))
                    {
                        jsonstr += operaterightstr;
                    }
                    else
                    {
                        jsonstr += "{title: '基本权限', id: '" + sub1.Id + "_base'}";
                    }
                }
                jsonstr += "]},";
            }
            jsonstr = jsonstr.TrimEnd(',');
            jsonstr += "]";
            return jsonstr;
        }
        /// <summary>
        /// Collects the MenuRight rows whose MenuId starts with Id, sorted by MenuId, each as
        /// {title: Name, id: MenuId}, then the OtherRight entries of the RightDic with exactly this
        /// Id. Returns "" when neither yields anything, which GetRightJson takes as the cue for a
        /// "_base" entry.
        /// </summary>
        public string ForOperateRight(string Id)
        {
            string jsonstr = "";
            List<BsModels.MenuRight> operaterights = bsdb.MenuRight.Where(m => m.MenuId.StartsWith(Id)).OrderBy(m => m.MenuId).ToList();
            foreach (BsModels.MenuRight m in operaterights)
            {
                jsonstr += "{title: '" + m.Name + "', id: '" + m.MenuId + "'},";
            }
            // A missing row becomes a new RightDic instead of null.
            BsModels.RightDic rightdic = bsdb.RightDic.Where(m => m.Id == Id).FirstOrDefault() ?? new BsModels.RightDic();
            if (!string.IsNullOrEmpty(rightdic.OtherRight))
            {
                // Each OtherRight line is "code_title". For example, Id "0101" with the line
                // "export_Export" gives id "0101_export" and title "Export". Blank lines are
                // skipped; any other line without '_' throws.
                string[] othervalues = rightdic.OtherRight.Split('\n');
                foreach (string id in othervalues)
                {
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        continue;
                    }
                    // Only the first two parts count: "a_b_c" yields code "a" and title "b".
                    string[] sm = id.Split('_');
                    jsonstr += "{title: '" + sm[1] + "', id: '" + Id + "_" + sm[0] + "'},";
                }
            }
            jsonstr = jsonstr.TrimEnd(',');
            return jsonstr;
        }
        /// <summary>
        /// Keeps each comma-separated entry whose text after its last '_' (the whole entry when
        /// there is none) is longer than one character and not an integer according to
        /// function.IsInt. For example, "0101_view,0101_1" gives "0101_view", because the suffix
        /// "1" is too short. Null or empty input gives "".
        /// </summary>
        public string TranslateRightString(string RightString)
        {
            string str = "";
            if (!string.IsNullOrEmpty(RightString))//菜单权限转换 ////_view //_以下权限ID长度小于=2
            {
                string[] RightStrs = RightString.Split(',');
                foreach (string r in RightStrs)
                {
                    string lastStr = r.Substring(r.LastIndexOf("_") + 1);
                    if (lastStr.Length > 1)
                    {
                        if (!function.IsInt(lastStr))
                        {
                            str += r + ",";
                        }
                    }
                }
            }
            return str.TrimEnd(',');
        }
        /// <summary>
        /// 翻译 自动翻译
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public string TranslateZHToEn(string Source)
        {
            string srcresualt = function.GetWebRequest(Library.ConfigurationManager.AppSettings["TranslateUrl"].ToString() + "?&doctype=json&type=ZH_CN2EN&i=" + Source);
            // The response is searched as text: the first "tgt":"..." pair, ending at the next
            // quote, is taken, so ..."tgt":"Hello"... returns Hello, and no match returns "".
            Match m = Regex.Match(srcresualt, "\"tgt\":\".*?\"");
            if (m.Success)
            {
                string resualt = m.Value.Replace("\"tgt\":", "").Trim('"');
                return resualt;
            }
            return "";
        }
        /// <summary>
        /// Both contexts live as long as this PublicFunction instance and are shared by its
        /// methods; db serves the SMS and upload settings, bsdb the rights tables and the OSS flag.
        /// </summary>
        public MySystem.Models.WebCMSEntities db = new Models.WebCMSEntities();
        public MySystem.BsModels.WebCMSEntities bsdb = new MySystem.BsModels.WebCMSEntities();
        public static int[] testids = { };
        //外链媒体文件换成自定义标签
        public string CheckMediaFromHtml(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return "";
            }
            string NewContent = content;
            MatchCollection ms = Regex.Matches(content, "<embed.*?/>");
            foreach (Match m in ms)
            {
                string embedstr = m.Value;
                Match m1 = Regex.Match(embedstr, "src=\".*?\"");
                if (m1.Success)
                {
                    string src = m1.Value;
                    src = src.Replace("src=\"", "");
                    src = src.TrimEnd('"');
                    string htmlstr = "";
                    string width = "600";
                    string height = "300";
                    Match wm = Regex.Match(embedstr, "width=\".*?\"");
                    if (wm.Success)
                    {
                        width = wm.Value.Replace("width=", "").Trim('"');
                    }
                    Match hm = Regex.Match(embedstr, "height=\".*?\"");
                    if (hm.Success)
                    {
                        height = hm.Value.Replace("height=", "").Trim('"');
                    }
                    if (src.EndsWith(".mp4"))
                    {
                        if (string.IsNullOrEmpty(htmlstr))
                        {
                            htmlstr = "<video controls=\"controls\" autoplay=\"autoplay\" poster=\"\" onplay=\"true\" width=\"" + width + "\" height=\"" + height + "\" onclick=\"this.play();\"><source src=\"" + src + "\"><source src=\"" + src + "\" type=\"video/mp4\"><source src=\"" + src + "\" type=\"video/webm\"><source src=\"" + src + "\" type=\"video/ogg\"></video>";
                        }
                    }
                    else if (src.EndsWith(".mp3"))
                    {
                        htmlstr = "<audio controls=\"controls\" width=\"" + width + "\" height=\"" + height + "\" onclick=\"this.play();\"><source src=\"" + src + "\" type=\"audio/mp3\" /><embed src=\"" + src + "\" height=\"100\" width=\"100\" /></audio>";
                    }
                    // Replace swaps every identical copy of this embed in the output at once.
                    NewContent = NewContent.Replace(embedstr, htmlstr);
                }
            }
            return NewContent;
        }
        /// <summary>
        /// Static, so each map is one process-wide object shared by every PublicFunction instance
        /// and thread.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> MainTables = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> CashTables = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> BsTables = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> JobTables = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// 转换对象为JSON字符串
        /// </summary>
        /// <param name="obj">要转换的对象</param>
        /// <returns></returns>
        public static string ObjectToJsonString(object obj)
        {
            // Uses Newtonsoft.Json with default settings, as DeserializeJSON below does.
            string jsonText = JsonConvert.SerializeObject(obj);
            return jsonText;
        }
        /// <summary>
        /// 转换JSON字符串为对象
        /// </summary>
        /// <typeparam name="T">要转换成的实体类</typeparam>
        /// <param name="json">JSON字符串</param>
        /// <returns></returns>
        public static T DeserializeJSON<T>(string json)
        {
            T m = JsonConvert.DeserializeObject<T>(json);
            return m;
        }
        /// <summary>
        /// Returns true only if a file existed at the mapped path and was deleted; a missing file
        /// gives false.
        /// </summary>
        public static bool DeleteFile(string VirtualPath)
        {
            string LocalPath = function.getPath(VirtualPath);
            if (File.Exists(LocalPath))
            {
                File.Delete(LocalPath);
                return true;
            }
            return false;
        }
        private static double EARTH_RADIUS = 6378.137;//地球半径
        /// <summary>
        /// Both inputs are "longitude,latitude" in degrees. The haversine formula gives the central
        /// angle, which EARTH_RADIUS scales to kilometres, rounded to four decimals: "0,0" to "1,0"
        /// gives 6378.137 × 0.0174533 = 111.3195. If either input is null or empty the result is
        /// 10000000. Text that double.Parse rejects, or that lacks a comma, throws.
        /// </summary>
        public static double GetDistanceNumber(string start, string end)
        {
            if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
            {
                string[] sss = start.Split(',');
                string[] eee = end.Split(',');
                double longitude1 = double.Parse(sss[0]);
                double latitude1 = double.Parse(sss[1]);
                double longitude2 = double.Parse(eee[0]);
                double latitude2 = double.Parse(eee[1]);
                double radLat1 = rad(latitude1);
                double radLat2 = rad(latitude2);
                double a = radLat1 - radLat2;
                double b = rad(longitude1) - rad(longitude2);
                double s = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));
                s = s * EARTH_RADIUS;
                s = Math.Round(s * 10000) / 10000;
                return s;
            }
            return 10000000;
        }
        private static double rad(double d)
        {
            return d * Math.PI / 180.0;
        }
        /// <summary>
        /// 返回短信剩余条数
        /// </summary>
        /// <returns></returns>
        public int SMSCount()
        {
            // With no SystemSet row, the count is a new SystemSet's default QueryCount.
            MySystem.Models.SystemSet systemSet = db.SystemSet.FirstOrDefault() ?? new MySystem.Models.SystemSet();
            return systemSet.QueryCount;
        }
        /// <summary>
        /// 使用一条短信
        /// </summary>
        public void UseSMS()
        {
            // Takes one from QueryCount on the first row and saves at once; with no row it does
            // nothing.
            MySystem.Models.SystemSet systemSet = db.SystemSet.FirstOrDefault();
            if (systemSet != null)
            {
                systemSet.QueryCount = systemSet.QueryCount - 1;
                db.SaveChanges();
            }
        }
        /// <summary>
        /// 返回OSS是否启用
        /// </summary>
        /// <returns></returns>
        public string GetOssStatus()
        {
            // Reads bsdb, not db. The result is "-oss" only when UploadOss is 1, and "" otherwise
            // or when there is no row.
            MySystem.BsModels.SystemSet systemSet = bsdb.SystemSet.FirstOrDefault() ?? new MySystem.BsModels.SystemSet();
            if (systemSet.UploadOss == 1)
            {
                return "-oss";
            }
            return "";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="buttonId"></param>
        /// <returns></returns>
        public string GetUploadParam(string buttonId)
        {
            // The Redis key is "btn:" plus MD5_16 of the button id. A non-empty cached value is
            // returned unchanged. Otherwise the value is built from db's first SystemSet row as
            // "{width:W,height:H,quality:Q},{max_file_size:S}" and is not stored back.
            string key = function.MD5_16(buttonId);
            string Str = RedisDbconn.Instance.Get<string>("btn:" + key);
            if (!string.IsNullOrEmpty(Str))
            {

                return Str;

            }
            MySystem.Models.SystemSet systemSet = db.SystemSet.FirstOrDefault() ?? new MySystem.Models.SystemSet();
            return "{width:" + systemSet.UploadAutoZoomWidth.ToString() + ",height:" + systemSet.UploadAutoZoomHeight.ToString()
                + ",quality:" + systemSet.UploadAutoZoomQuality.ToString() + "},{max_file_size:" + systemSet.UploadMaxSize + "}";
        }
        /// <summary>
        /// 获取图片上传提示
        /// </summary>
        /// <param name="buttonId"></param>
        /// <param name="ispic"></param>
        /// <returns></returns>
        public string GetUploadHint(string buttonId, bool ispic = true)
        {
            string key = function.MD5_16(buttonId);
            string Str = RedisDbconn.Instance.Get<string>("btn:" + key);

            if (string.IsNullOrEmpty(Str))
            {


                MySystem.Models.SystemSet systemSet = db.SystemSet.FirstOrDefault() ?? new MySystem.Models.SystemSet();
                Str = "{width:" + systemSet.UploadAutoZoomWidth.ToString() + ",height:" + systemSet.UploadAutoZoomHeight.ToString() + ",quality:" + systemSet.UploadAutoZoomQuality.ToString() + "},{max_file_size:" + systemSet.UploadMaxSize + "}";
            }


            // Removes spaces and splits at "},{" into the two objects; a value without that
            // separator leaves one part, and Strs[1] then throws. Newtonsoft reads the unquoted
            // keys and numeric values into the string dictionaries.
            string[] Strs = Str.Replace(" ", "").Replace("},{", "}#cut#{").Split(new string[] { "#cut#" }, StringSplitOptions.None);
            Dictionary<string, string> dic1 = JsonConvert.DeserializeObject<Dictionary<string, string>>(Strs[0]);
            Dictionary<string, string> dic2 = JsonConvert.DeserializeObject<Dictionary<string, string>>(Strs[1]);
            // max_file_size is in bytes. Integer division steps it to KB, then to MB and GB while
            // at least 1024 remain, so 5242880 gives 5 MB and 1572864 gives 1 MB.
            int kb = int.Parse(dic2["max_file_size"]) / 1024;
            string unit = "KB";
            if (kb / 1024 > 0)
            {
                kb = kb / 1024;
                unit = "MB";
            }
            if (kb / 1024 > 0)
            {
                kb = kb / 1024;
                unit = "GB";
            }
            if (ispic)
            {
                return "建议尺寸" + dic1["width"] + "x" + dic1["height"] + "," + kb + unit + "以内";
            }
            return "建议" + kb + "以内";
        }
        /// <summary>
        /// 根据表英文名称获得表字段注释信息集（KeyValue格式） 主要适用于对应下拉列表
        /// </summary>
        /// <param name="tableEnName"></param>
        /// <param name="Text"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDictionaryByTableName(string tableEnName, string Text, string Value)
        {
            // Only the part before the first '_' names a column, so Text "Name_cn" selects the
            // column Name.
            Text = Text.Split('_')[0];
            Value = Value.Split('_')[0];

            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The names are spliced into the SQL. A table name with anything but word characters
            // and dots, or a column name with anything but word characters, returns the empty
            // dictionary without a query.
            if (!Regex.IsMatch(tableEnName ?? "", @"^[\w.]+$") || !Regex.IsMatch(Text, @"^\w+$") || !Regex.IsMatch(Value, @"^\w+$"))
            {
                return dic;
            }
            // The table must have Sort and Id columns for this ordering.
            DataTable dt = dbconn.dtable("select " + Text + "," + Value + " from " + tableEnName + " order by Sort desc,Id asc");
            foreach (DataRow dr in dt.Rows)
            {
                // Keyed by the Value column, with the Text column as the value; a repeated Value
                // makes Add throw.
                dic.Add(dr[1].ToString(), dr[0].ToString());
            }
            return dic;
        }
        /// <summary>
        /// 读取Excel文件内容到DataTable 第一行必须是列头部 便于添加列
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public DataTable ExcelToDataTable(string filepath)
        {
            List<string> columns = new List<string>();
            DataTable dt = new DataTable();
            List<string> cs = new List<string>();
            // Any exception, such as a repeated header name or a missing file, is logged, and the
            // columns and rows read so far are returned.
            try
            {
                using (FileStream fs = new FileStream(filepath, FileMode.Open))
                {
                    fs.Position = 0;
                    // XSSFWorkbook reads the .xlsx format. Only the first sheet is used, and its
                    // row 0 names the columns.
                    XSSFWorkbook hssfworkbook = new XSSFWorkbook(fs);
                    ISheet sheet = hssfworkbook.GetSheetAt(0);
                    var firstRow = sheet.GetRow(0);
                    //一行最后一个cell的编号 即总的列数
                    var celllength = firstRow.LastCellNum;
                    // LastCellNum is one past the last cell index, so i < celllength covers every
                    // header cell; blank headers add no column.
                    for (int i = 0; i < celllength; i++)
                    {
                        ICell cell = firstRow.GetCell(i);
                        if (cell == null || string.IsNullOrWhiteSpace(cell.ToString()))
                        {
                            continue;
                        }
                        dt.Columns.Add(cell.ToString());
                    }
                    //最后一行的标号
                    for (int i = (sheet.FirstRowNum + 1); i <= sheet.LastRowNum; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row == null)
                        {
                            continue;
                        }

                        // A row with no cells also passes All, so it is skipped too.
                        if (row.Cells.All(d => d.CellType == CellType.Blank))
                        {
                            continue;
                        }

                        // Each cell under a named header fills that header's column, and a blank
                        // cell gives "", so a row with gaps keeps its values in their columns.
                        for (int j = 0; j < celllength; j++)
                        {
                            if (firstRow.GetCell(j) == null || string.IsNullOrWhiteSpace(firstRow.GetCell(j).ToString()))
                            {
                                continue;
                            }
                            if (row.GetCell(j) != null && !string.IsNullOrWhiteSpace(row.GetCell(j).ToString()))
                            {
                                cs.Add(row.GetCell(j).ToString());
                            }
                            else
                            {
                                cs.Add("");
                            }
                        }
                        // A row whose cells under named headers are all empty is dropped, even
                        // when cells under blank headers hold data.
                        if (cs.Any(c => c != ""))
                        {
                            dt.Rows.Add(cs.ToArray());
                        }
                        // cs is reused for every row, so it is cleared after each one.
                        cs.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                function.WriteLog(DateTime.Now.ToString() + "\r\n" + ex.ToString(), "获取Excel文件内容异常");
            }
            return dt;
        }
        ///<summary>
        ///同步设备数量
        /// </summary>
        ///<param name="Id"></param> 客户Id   
        /// <param name="BrandId"></param> 品牌Id
        public static void SycnMachineCount(int Id = 0,int BrandId = 0)
        {
            // Creates and disposes its own context, so it works without a PublicFunction instance.
            MySystem.Models.WebCMSEntities db = new MySystem.Models.WebCMSEntities() { };
            // The stats row is keyed by "Id_BrandId"; Id 12 and BrandId 3 give "12_3".
            string IdBrand = Id.ToString() + "_" + BrandId.ToString();
            MySystem.Models.UserMachineData machineData =  db.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
            if (machineData == null)
            {
                // A missing row is created and saved first, then filled and saved again below.
                machineData = db.UserMachineData.Add(new Models.UserMachineData() { IdBrand= IdBrand }).Entity;
                db.SaveChanges();
            }
            // Counts machines with Status above -1 bought by this user for this brand.
            // BindingState 1 counts as bound and 0 as unbound; machines in any other state are in
            // neither count nor the total.
            machineData.BindCount = db.PosMachinesTwo.Where(m => m.Status > -1 && m.BuyUserId == Id && m.BrandId == BrandId && m.BindingState == 1).Count();
            machineData.UnBindCount = db.PosMachinesTwo.Where(m => m.Status > -1 && m.BuyUserId == Id && m.BrandId == BrandId && m.BindingState == 0).Count();
            machineData.TotalMachineCount = machineData.BindCount + machineData.UnBindCount;
            db.SaveChanges();
            db.Dispose();
        }
    }
}
