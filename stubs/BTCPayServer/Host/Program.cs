// A plain stand-in for the BTCPay Server host: loads the plugins from its folder through their start
// class, keeps its data in the "datadir" setting's folder, and serves a store page at /stores/{storeId}.
using System.Reflection;
using BTCPayServer.Abstractions.Contracts;
using BTCPayServer.Abstractions.Models;
using BTCPayServer.Abstractions.Services;
using BTCPayServer.Configuration;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddOptions<DataDirectories>().Configure<IConfiguration>((d, c) => d.DataDir = c["datadir"] ?? "data");
builder.Services.AddSingleton<IScopeProvider, ScopeProvider>();
builder.Services.AddSingleton<Safe>();
var mvc = builder.Services.AddControllersWithViews();
foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "BTCPayServer.Plugins.*.dll"))
{
    var assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
    foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseBTCPayServerPlugin)) && !t.IsAbstract))
        ((BaseBTCPayServerPlugin)Activator.CreateInstance(type)!).Execute(builder.Services);
    mvc.AddApplicationPart(assembly);
}
var app = builder.Build();
app.MapControllers();
app.Run();

public partial class Program;
