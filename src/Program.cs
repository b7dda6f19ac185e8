using System.IO;
using CSRedis;
using Library;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Serialization;

namespace MySystem
{
    public class Program
    {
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
            foreach (var item in config.GetSection("AppSettings").GetChildren())
            {
                Library.ConfigurationManager.AppSettings[item.Key] = item.Value;
            }
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"];
            RedisDbconn.csredis = new CSRedisClient(Library.ConfigurationManager.AppSettings["RedisConnStr"]);

            var services = builder.Services;
            services.Configure<Setting>(config.GetSection("Setting"));
            services.AddHttpContextAccessor();
            services.AddDistributedMemoryCache();
            services.AddSession();
            services.AddControllersWithViews(options => options.Filters.Add<GlobalExceptions>())
                .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());

            var app = builder.Build();
            function.WebRootPath = app.Environment.WebRootPath ?? Path.Combine(app.Environment.ContentRootPath, "wwwroot");
            OssHelper.Instance.Start();
            app.UseStaticFiles();
            app.UseRouting();
            app.UseSession();
            app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}", new { area = "Admin" });
            return app;
        }
    }
}
