using DwSyncCore;
using DwSyncUi;
using DwSyncUi.Services;

// The Windows host shows SyncPage in a WebView window; here ASP.NET Core serves it on 127.0.0.1
// (start with --urls http://127.0.0.1:PORT) and a browser shows it.
var builder = WebApplication.CreateBuilder(args);
// Serves the framework's scripts (blazor.web.js) from the build output in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddDwSync(args);

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

namespace DwSyncUi
{
    public static class DwSyncServices
    {
        /// <summary>The page's services; the tests register them through this too.</summary>
        public static IServiceCollection AddDwSync(this IServiceCollection services, string[] args)
        {
            services.AddSingleton(_ => SettingsStore.Load());
            services.AddSingleton(StartupState.FromArgs(args));
            services.AddScoped<RunState>();
            services.AddScoped<ToolRunner>();
            services.AddScoped<IFilePicker, BrowserFilePicker>();
            services.AddScoped<IClipboard, BrowserClipboard>();
            return services;
        }
    }
}
