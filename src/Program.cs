/*
 * Starts the web host with controllers and views, and maps a one-segment route so that "/" runs
 * ForkPlayer and "/Name" runs MainController's action Name, with query values binding to its
 * parameters.
 */
[assembly: Microsoft.AspNetCore.Mvc.ApplicationParts.ProvideApplicationPartFactory("Microsoft.AspNetCore.Mvc.ApplicationParts.ConsolidatedAssemblyApplicationPartFactory, Microsoft.AspNetCore.Mvc.Razor")]

namespace RemoteForkCP
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllersWithViews();
            var app = builder.Build();
            app.MapControllerRoute("default", "{action=ForkPlayer}", new { controller = "Main" });
            app.Run();
        }
    }
}
