using BTCPayServer.Abstractions.Models;
using BTCPayServer.Abstractions.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BTCPayServer.Plugins.Bralatra;

/// <summary>The plugin's start: the host calls Execute while it sets up its services.</summary>
public class BralatraPlugin : BaseBTCPayServerPlugin
{
    public override void Execute(IServiceCollection services)
    {
        services.AddSingleton<BralatraService>();
        services.AddHostedService(provider => provider.GetRequiredService<BralatraService>());
        services.AddUIExtension("store-integrations-nav", "Bralatra/BralatraNav");
    }
}
