/*
 * Starts the web host and all the work that runs beside it. Build copies settings into the shared
 * Library.ConfigurationManager, points the static SQL, Redis, Tendis and RabbitMQ clients at them,
 * and registers MVC and the hosted services. Once the app exists, it creates missing tables, loads
 * the column maps of three databases, seeds one database when it is empty, starts the thread
 * workers and then wires the request pipeline. The order matters: settings come first because the
 * static clients read them, tables are created before their columns are read, and workers start
 * only after both.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using CSRedis;
using Library;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MySystem.PublicClass.GraphQL;
using Newtonsoft.Json.Serialization;

namespace MySystem
{
    public class Program
    {
        /// <summary>
        /// Run blocks until the host stops. The hosted services start with it, whereas the thread
        /// workers have already started inside Build.
        /// </summary>
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the whole program: settings, Redis, MVC and the background parts.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var config = builder.Configuration;
            // Copies the AppSettings section into the static dictionary that every later lookup by
            // name reads, so this loop must come before the client setup below.
            foreach (var item in config.GetSection("AppSettings").GetChildren())
            {
                Library.ConfigurationManager.AppSettings[item.Key] = item.Value;
            }
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"];
            // Two separate clients, one from each connection setting.
            RedisDbconn.csredis = new CSRedisClient(Library.ConfigurationManager.AppSettings["RedisConnStr"]);
            TendisDbconn.csredis = new CSRedisClient(Library.ConfigurationManager.AppSettings["TendisConnStr"]);
            RabbitMQClient.Config = config.GetSection("RabbitMq").Get<RabbitMqConfigModel>();

            var services = builder.Services;
            services.Configure<Setting>(config.GetSection("Setting"));
            services.AddHttpContextAccessor();
            services.AddDistributedMemoryCache();
            services.AddSession();
            services.AddTransient<IRepository, Repository>();
            // GlobalExceptions wraps every controller action. DefaultContractResolver keeps JSON
            // property names exactly as declared, instead of the camel case AddNewtonsoftJson uses
            // otherwise.
            services.AddControllersWithViews(options => options.Filters.Add<GlobalExceptions>())
                .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());
            // Services registered by type are created and started by the host when Run starts it,
            // not here.
            services.AddHostedService<PosTradeStatTimer>();
            services.AddHostedService<TimerStatTimer>();
            services.AddHostedService<SycnSpTimer>();
            services.AddHostedService<TradeService>();
            services.AddHostedService<TeamTopService>();
            // One loop per Start(JobMqMsg) handler, each on the Redis list named after it; added as
            // instances because AddHostedService keeps only one registration per class.
            services.AddSingleton<IHostedService>(new JobListService("ReceiveTaskService", ReceiveTaskService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("CustomerService", CustomerService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("FluxService", FluxService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("ProfitService", ProfitService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("StandardService", StandardService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("OpenService", OpenService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("AlipayPayBackService", AlipayPayBackService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("AlipayPayBack2Service", AlipayPayBack2Service.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("SycnActiveRewardService", SycnActiveRewardService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("CheckAlipaySignService", CheckAlipaySignService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("CheckWeChatSignService", CheckWeChatSignService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("ConsumerOrdersReturnDoService", ConsumerOrdersReturnDoService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("ReceiveProfitService", ReceiveProfitService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("SycnMerchantInfoService", SycnMerchantInfoService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("SycnTradeRecordService", SycnTradeRecordService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("SycnFluxRecordService", SycnFluxRecordService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("SycnStageRwdService", SycnStageRwdService.Instance.Start));
            services.AddSingleton<IHostedService>(new JobListService("ConsumerOrdersReturnStatService", ConsumerOrdersReturnStatService.Instance.Start));

            // From here on, the steps run once at build time, before any request is served.
            var app = builder.Build();
            // WebRootPath is null when no wwwroot folder exists, so the fallback keeps
            // function.WebRootPath set either way.
            function.WebRootPath = app.Environment.WebRootPath ?? Path.Combine(app.Environment.ContentRootPath, "wwwroot");
            // Runs before ReadTables so that tables created now appear in the column maps.
            CreateTables(Path.Combine(app.Environment.ContentRootPath, "Schema.sql"));
            // Each map is filled from the database named by its own connection setting.
            ReadTables(PublicFunction.MainTables, "SqlConnStr");
            ReadTables(PublicFunction.BsTables, "BsSqlConnStr");
            ReadTables(PublicFunction.CashTables, "CashSqlConnStr");
            function.WritePage("/", "WebRootPath.txt", function.WebRootPath);
            string bs = Library.ConfigurationManager.AppSettings["BsSqlConnStr"];
            // Seeds the database only when RightDic has no rows. The count is compared as the text
            // "0".
            if (dbconn.dtable("select count(*) from RightDic", bs).Rows[0][0].ToString() == "0")
            {
                dbconn.op(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "Seed.sql")), bs);
            }
            // Comes after table creation, so workers start against a complete schema.
            StartWorkers();
            app.UseStaticFiles();
            string modules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
            // Mounts the layui and xlsx dist folders under /lib. Both folders must exist at start,
            // because PhysicalFileProvider rejects a root directory that does not exist.
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(modules, "layui", "dist")), RequestPath = "/lib/layui" });
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(modules, "xlsx", "dist")), RequestPath = "/lib/xlsx" });
            // Runs after static files and before routing and session, so it sees every request
            // that no static file answered.
            app.UseMiddleware<GraphQLMiddleware>();
            app.UseRouting();
            app.UseSession();
            app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
            // With area defaulting to Admin, a path that names no area goes to the Admin area; "/"
            // becomes Admin's Home/Index.
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}", new { area = "Admin" });
            return app;
        }

        /// <summary>
        /// Starts the thread workers once per process, though Build may run again (each test host
        /// builds it): every Start adds one more thread on the same queue.
        /// </summary>
        private static void StartWorkers()
        {
            // Exchange returns the old value: the first call sees 0 and goes on, and every later
            // call sees 1 and returns.
            if (Interlocked.Exchange(ref workersStarted, 1) == 1) return;
            ActiveRewardTimer.Instance.Start();
            TradeStatTimer2.Instance.Start();
            ResetMerchantTradeService.Instance.Start();
            ResetUserTradeService.Instance.Start();
            SycnHelpProfitService.Instance.Start();
            SycnProfitService.Instance.Start();
            SycnProfitServiceV2.Instance.Start();
            SycnSpActiveService.Instance.Start();
            SycnSpBindService.Instance.Start();
            SycnSpMerchantService.Instance.Start();
            StatDataService.Instance.Start();
            StatStoreDataService.Instance.Start();
            ExcelHelper.Instance.Start();
            OssHelper.Instance.Start();
        }
        /// <summary>
        /// Static, so it is shared by every Build in the process.
        /// </summary>
        private static int workersStarted;

        /// <summary>
        /// Creates every context's missing tables, then the tables that only raw SQL touches.
        /// </summary>
        public static void CreateTables(string schemaFile)
        {
            // All six contexts are constructed before the loop, and each is disposed once its
            // script has run.
            foreach (DbContext db in new DbContext[] { new Models.WebCMSEntities(), new BsModels.WebCMSEntities(), new SpModels.WebCMSEntities(), new CashModels.WebCMSEntities(), new PxcModels.WebCMSEntities(), new LannorelModels.WebCMSEntities() })
            {
                using (db)
                {
                    // GenerateCreateScript emits a CREATE TABLE for every table in the model, and
                    // the backtick form matches MySQL quoting. With IF NOT EXISTS, existing tables
                    // are skipped, so a column added to a model later is not added to a table that
                    // already exists.
                    db.Database.ExecuteSqlRaw(db.Database.GenerateCreateScript().Replace("CREATE TABLE `", "CREATE TABLE IF NOT EXISTS `"));
                }
            }
            // Runs the raw schema file on dbconn's default connection, after the model tables
            // exist.
            dbconn.op(File.ReadAllText(schemaFile));
        }

        /// <summary>
        /// Fills a table map (table → column → type) from the schema of the database in that setting.
        /// </summary>
        public static void ReadTables(Dictionary<string, Dictionary<string, string>> tables, string setting)
        {
            string connstr = Library.ConfigurationManager.AppSettings[setting];
            // database() limits the query to the schema that this connection string opens. Rows
            // come ordered by table and then by column position.
            var columns = dbconn.dtable("select TABLE_NAME, COLUMN_NAME, DATA_TYPE from information_schema.COLUMNS where TABLE_SCHEMA=database() order by TABLE_NAME, ORDINAL_POSITION", connstr);
            // Clearing first makes a second Build replace the map, so a dropped table or column
            // disappears from it.
            tables.Clear();
            foreach (DataRow row in columns.Rows)
            {
                string table = row[0].ToString();
                // The first column seen for a table creates that table's inner map.
                if (!tables.ContainsKey(table)) tables[table] = new Dictionary<string, string>();
                tables[table][row[1].ToString()] = row[2].ToString();
            }
        }
    }
}
