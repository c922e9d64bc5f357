// A plain stand-in for the BTCPay Server host: only the host types the Bralatra plugin's files use.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace BTCPayServer.Models.StoreViewModels
{
    /// <summary>The model of a store's page.</summary>
    public class StoreDashboardViewModel
    {
        public string StoreId { get; set; } = "";
    }
}

namespace BTCPayServer.Security
{
    public static class HttpContextExtensions
    {
        /// <summary>The store the request is about: its storeId route value.</summary>
        public static string? GetImplicitStoreId(this HttpContext context) => context.GetRouteValue("storeId") as string;
    }
}

namespace BTCPayServer.Abstractions.Contracts
{
    /// <summary>The scope (store) of the current request, injected by the host's views.</summary>
    public interface IScopeProvider { }

    public class ScopeProvider : IScopeProvider { }
}

namespace BTCPayServer.Abstractions.Services
{
    /// <summary>The host's HTML sanitizer, injected by its views.</summary>
    public class Safe { }

    /// <summary>A partial view the host renders at a named place of its pages.</summary>
    public record UIExtension(string Location, string PartialName);

    public static class UIExtensionServiceCollectionExtensions
    {
        public static IServiceCollection AddUIExtension(this IServiceCollection services, string location, string partialName) =>
            services.AddSingleton(new UIExtension(location, partialName));
    }
}

namespace BTCPayServer.Abstractions.Models
{
    /// <summary>A plugin: the host finds its subclasses and calls Execute while it sets up its services.</summary>
    public abstract class BaseBTCPayServerPlugin
    {
        public abstract void Execute(IServiceCollection services);
    }
}

namespace BTCPayServer.Abstractions.Extensions
{
    public static class ViewDataExtensions
    {
        /// <summary>Marks a page as the one shown: its menu category, its page (action) name and title.</summary>
        public static void SetActivePage(this ViewDataDictionary viewData, string category, string page, string title, object? id = null)
        {
            viewData["ActiveCategory"] = category;
            viewData["ActivePage"] = page;
            viewData["ActiveId"] = id;
            viewData["Title"] = title;
        }

        /// <summary>"active" on every page of the category, else null.</summary>
        public static string? IsActivePage(this ViewDataDictionary viewData, string category) =>
            category == viewData["ActiveCategory"] as string ? "active" : null;

        /// <summary>"active" on the page of the category set with that id, else null.</summary>
        public static string? IsActivePage(this ViewDataDictionary viewData, string category, object? id, string page) =>
            IsActivePage(viewData, category) != null && page == viewData["ActivePage"] as string && Equals(id, viewData["ActiveId"]) ? "active" : null;
    }
}

namespace BTCPayServer.Configuration
{
    /// <summary>Where the host keeps its data (setting "datadir").</summary>
    public class DataDirectories
    {
        public string DataDir { get; set; } = "data";
    }
}
