using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The shared list screen (Views/Shared/Index): what its page carries and what its export, import and edit reach.
    /// </summary>
    [Collection("program")]
    public class ListScreenTests
    {
        private readonly HttpClient admin;

        public ListScreenTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        [Fact]
        public void OrdersExportAnswersTheServedPathOfTheFileItMade()
        {
            string answer = admin.GetStringAsync("/Admin/Orders/ExportExcel").Result;
            Assert.StartsWith("success|/static/export/", answer);
            var file = admin.GetAsync(answer.Split('|')[1]).Result;
            Assert.True(file.IsSuccessStatusCode);
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(file.Content.ReadAsByteArrayAsync().Result, 0, 2));
        }

        /// <summary>
        /// The page sends the sheet's rows keyed by the header, the header row itself first; Coupons reads its cells
        /// by label (jd["名称"]), SysRechargeRecord by position (rows[0]).
        /// </summary>
        [Theory]
        [InlineData("Coupons", "名称,说明,新创客使用,是否公开领取,库存,优惠券类型,商家,商品分类,商品,创客最高等级,创客最低等级,开始使用时间,结束使用时间,是否重复,重复类型,是否一次性使用,公开领取开始时间,公开领取结束时间,公开每人领取数量,公开每人每天领取数量,是否叠加使用,是否与促销活动同时使用,满多少可用,满减数据,过期开始时间,过期结束时间",
            "{0},x,0,1,100,1,1,1,1,3,1,2025-01-01,2025-12-31,0,0,1,2025-01-01,2025-12-31,1,1,0,0,100,10,2025-01-01,2025-12-31")]
        [InlineData("SysRechargeRecord", "批次,单号,创客编号,空,类型,产品,金额,备注,操作人", "B1,{0},M001,,1,2,12.5,remark,op")]
        public void ImportTakesRowsKeyedByTheHeader(string controller, string header, string row)
        {
            string value = ProgramFixture.Unique("imp");
            string[] labels = header.Split(','), cells = string.Format(row, value).Split(',');
            var rows = new[] { labels.ToDictionary(l => l, l => l), labels.Select((l, i) => (l, i)).ToDictionary(c => c.l, c => cells[c.i]) };
            string excel = Uri.EscapeDataString(JsonConvert.SerializeObject(rows));
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Import", new Dictionary<string, string> { { "ExcelData", excel } }));
            using (var db = new MySystem.Models.WebCMSEntities())
            {
                Assert.True(controller == "Coupons" ? db.Coupons.Any(m => m.Name == value) : db.SysRechargeRecord.Any(m => m.RechargeRecNo == value && m.BatchCode == "B1" && m.Amount == 12.5m));
            }
        }

        /// <summary>
        /// Import reads each row's fields under the names the screen's export gives them: its titles, or, where it
        /// writes every column untitled, the names of the fields that Add saves. The row's value lands in the column.
        /// </summary>
        [Theory]
        [InlineData("ActivityEnrolRecord", "EnrolMonth", "活动,创客,报名有效月份,报名有效开始时间,报名有效结束时间", "a,u,{0},2026-01-01,")]
        [InlineData("IndexIconList", "Title", "Icon,Title,Url,SeoTitle,SeoKeyword,SeoDescription", "i.png,{0},/u,t,k,d")]
        [InlineData("MachineChangeDetail", "Remark", "ChangeId,BackProductType,Remark,SeoTitle,SeoKeyword,SeoDescription", "5,1,{0},t,k,d")]
        [InlineData("MerchantClass", "ColName", "MerchantId,ColName,SeoTitle,SeoKeyword,SeoDescription", "7,{0},t,k,d")]
        [InlineData("MerchantParamSet", "IsAll", "IsAll,MinPayMoney,GetPercent,ProfitDays,DiviPercent,DiviPersons,SeoTitle,SeoKeyword,SeoDescription", "{0},10,5,7,3,2,t,k,d")]
        [InlineData("MsgPush", "Title", "ClientType,Url,Title,Details,IsSilent,Devices,TemplateId,AutoPushDate,Mobiles,SeoTitle,SeoKeyword,SeoDescription", "1,/u,{0},x,0,d,模板,,138,t,k,d")]
        [InlineData("MsgTemplate", "Content", "内容,注释", "{0},r")]
        [InlineData("OpenReward", "RewardMerCount", "奖励创客编号,达标日期,贷记卡交易总金额(元),借记卡交易总金额(元),贷记卡交易奖励金额(元),借记记卡交易奖励金额(元),达标商户数", "M1,2026-01-01,1,2,3,4,{0}")]
        [InlineData("OrderProduct", "ProductName", "ProductName,ProductPrice,ProductCount,TotalPrice,TotalIntegral,ProductPhoto,NormDetail,SeoTitle,SeoKeyword,SeoDescription", "{0},9.9,2,19.8,,p.png,n,t,k,d")]
        [InlineData("ProductFareAreas", "Areas", "Areas,FirstAmount,FirstFee,MoreAmount,MoreFee,SeoTitle,SeoKeyword,SeoDescription", "{0},1,10,1,5,t,k,d")]
        [InlineData("ProfitObjectLevels", "Name", "KindId,LevelNumber,Name,Percents,AddProfitVal,LevelDiff,SeoTitle,SeoKeyword,SeoDescription", "3,1,{0},0.5,1,0,t,k,d")]
        [InlineData("ProfitReceiveRecord", "OutOrderNo", "MerchantId,SubMchid,AppId,SubAppId,Account,Name,CustomRelation,TransactionId,OutOrderNo,Amount,Description,UnfreezeUnsplit,SeoTitle,SeoKeyword,SeoDescription", "7,s,a,sa,acc,n,c,tx,{0},9.9,x,1,t,k,d")]
        [InlineData("ServiceCenter", "Title", "Title,SubTitle,Content,SeoTitle,SeoKeyword,SeoDescription", "{0},s,c,t,k,d")]
        [InlineData("UserBack", "SeoTitle", "SeoTitle,SeoKeyword,SeoDescription", "{0},k,d")]
        [InlineData("UserCenterIconList", "Title", "Icon,Title,Url,SeoTitle,SeoKeyword,SeoDescription", "i.png,{0},/u,t,k,d")]
        [InlineData("UserRank", "TradeAmt", "创客编号,创客名称,当前等级名称,统计月份,团队交易总额（万）,修改时间", "M1,n,L1,202601,{0},2026-01-01")]
        [InlineData("MainCol", "ColEnName", "英文名", "{0}")]
        [InlineData("SystemSet", "WebName", "WebUrl,WebName,IndexKeyword,IndexDescription,UploadExt,UploadMaxSize,UploadAutoZoom,UploadAutoZoomWidth,UploadAutoZoomHeight,UploadAutoWater,UploadWaterPosition,UploadWaterPath,RightInfo,Address,Phone,WebStatCode,Logo", "/u,{0},k,d,jpg,2,0,0,0,0,p,w,r,a,1,s,l")]
        [InlineData("UserProfitSubsidySummary", "TradeMonth", "补贴创客编码,补贴创客姓名,交易月份,产品类型,商户,下级创客直属商户,直营商户,验证和同步", "M1,n,{0},b,1.5,2.5,3.5,初始")]
        public void ImportStoresTheColumnsThatTheExportWrites(string controller, string column, string header, string row)
        {
            string value = ProgramFixture.UniqueNumber();
            string[] labels = header.Split(','), cells = string.Format(row, value).Split(',');
            var rows = new[] { labels.ToDictionary(l => l, l => l), labels.Select((l, i) => (l, i)).ToDictionary(c => c.l, c => cells[c.i]) };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Import", new Dictionary<string, string> { { "ExcelData", Uri.EscapeDataString(JsonConvert.SerializeObject(rows)) } }));
            string connection = Library.ConfigurationManager.AppSettings[controller.StartsWith("Msg") || controller == "SystemSet" ? "BsSqlConnStr" : "SqlConnStr"];
            Assert.Equal(1, Library.dbconn.dtable("select Id from " + (controller == "MainCol" ? "Col" : controller) + " where " + column + "=@v", connection, new MySql.Data.MySqlClient.MySqlParameter("@v", value)).Rows.Count);
        }

        /// <summary>
        /// A child list carries the id it was opened with into its where (and so into Add), whether or not its
        /// Index action put it into ViewBag; a 0 is no parent.
        /// </summary>
        [Theory]
        [InlineData("ProfitObjectLevelKinds/Index?right=c_4&ObjectId=29", "var parents = {\"ObjectId\":\"29\"}")]
        [InlineData("ProfitObjectsRule/Index?right=c_9&ObjectId=29", "var parents = {\"ObjectId\":\"29\"}")]
        [InlineData("UserAccount/Index?right=1", "var parents = {}")]
        public void ListCarriesItsParentIds(string url, string parents)
        {
            Assert.Contains(parents, admin.GetStringAsync("/Admin/" + url).Result);
        }

        [Fact]
        public void HelpProfitExchangeDetailListsOnlyItsRecordsRows()
        {
            string record = new Random().Next(1, int.MaxValue).ToString(), other = new Random().Next(1, int.MaxValue).ToString();
            foreach (string id in new[] { record, other })
                Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/HelpProfitExchangeDetail/Add", new Dictionary<string, string> { { "RecordId", id } }));
            var rows = JObject.Parse(admin.GetStringAsync("/Admin/HelpProfitExchangeDetail/IndexData?RecordId=" + record).Result)["data"];
            Assert.Equal(record, (string)rows.Single()["RecordId"]);
        }

        /// <summary>
        /// IndexData's answer names the columns it searches and their modes; the page gives each one it lacks an
        /// input, and a full name typed into AppVideo's Name lists just that row.
        /// </summary>
        [Fact]
        public void ListSearchesTheColumnsItsIndexDataNames()
        {
            string name = ProgramFixture.Unique("video ");
            foreach (string n in new[] { name, name + "x" })
                Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/AppVideo/Add", new Dictionary<string, string> { { "Name", n } }));
            var answer = JObject.Parse(admin.GetStringAsync("/Admin/AppVideo/IndexData?Name=" + Uri.EscapeDataString(name)).Result);
            Assert.Equal("1", (string)answer["search"]["Name"]);
            Assert.Equal(name, (string)answer["data"].Single()["Name"]);
            Assert.Contains("$.each(res.search || {}, function (k, mode) { input(k, '', mode); });", admin.GetStringAsync("/Admin/AppVideo/Index?right=1").Result);
        }

        /// <summary>
        /// Col's rows carry their Id as id: the page's Delete/Open/Close post it, and Close closes the row.
        /// </summary>
        [Fact]
        public void ColRowButtonsPostTheRowsLowerCaseId()
        {
            Assert.Contains("function rowId(r) { return r.Id === undefined ? r.id : r.Id; }", admin.GetStringAsync("/Admin/Col/Index?right=1").Result);
            string name = ProgramFixture.Unique("Lanmu ");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Col/Add", new Dictionary<string, string> { { "ColName", name }, { "PColId", "001" } }));
            Func<JToken> row = () => JArray.Parse(admin.GetStringAsync("/Admin/Col/IndexData?ColName=" + Uri.EscapeDataString(name)).Result).Single();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Col/Close", new Dictionary<string, string> { { "Id", (string)row()["id"] } }));
            Assert.Equal("关闭", (string)row()["Status"]);
        }

        [Fact]
        public void ListHasAnInputForEachValueParameterOfIndexData()
        {
            Assert.Contains("inputs = [\"MakerCode\",\"RealName\",\"TradeMonthSelect\",\"CreateDateData\"]", admin.GetStringAsync("/Admin/TradeDaySummary/Index?right=e_1").Result);
        }

        /// <summary>
        /// Col answers a bare array of rows and its Edit finds the row by ColId, MerchantCol's by ColId and MerchantId:
        /// the page sends the Edit GET's parameters from the selected row and the parent ids, and the form opens filled.
        /// </summary>
        [Theory]
        [InlineData("Col", "", "[\"ColId\",\"PColId\",\"CurColId\",\"Id\"]")]
        [InlineData("MerchantCol", "MerchantId", "[\"ColId\",\"PColId\",\"MerchantId\",\"Id\"]")]
        public void EditOfAColumnOpensFilledFromTheSelectedRow(string controller, string parent, string editKeys)
        {
            string name = ProgramFixture.Unique("Lanmu "), merchant = new Random().Next(100000, 999999).ToString();
            var parents = parent == "" ? new Dictionary<string, string>() : new Dictionary<string, string> { { parent, merchant } };
            string query = string.Join("", parents.Select(p => "&" + p.Key + "=" + p.Value));
            Assert.Contains("editKeys = " + editKeys, admin.GetStringAsync("/Admin/" + controller + "/Index?right=1" + query).Result);

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Add", new Dictionary<string, string>(parents) { { "ColName", name }, { "PColId", "001" } }));
            var answer = JToken.Parse(admin.GetStringAsync("/Admin/" + controller + "/IndexData?ColName=" + Uri.EscapeDataString(name) + query).Result);
            var row = (JObject)(answer is JArray ? answer : answer["data"]).Single();
            string edit = string.Concat(JsonConvert.DeserializeObject<string[]>(editKeys).Where(k => parents.ContainsKey(k) || row[k] != null).Select(k => "&" + k + "=" + (parents.ContainsKey(k) ? parents[k] : (string)row[k])));
            Assert.Contains("value=\"" + name + "\"", admin.GetStringAsync("/Admin/" + controller + "/Edit?right=1" + edit).Result);
        }
    }
}
