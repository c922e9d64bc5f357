/*
 * Renders the store menu partial through TestHost, either as part of a full page fetched with Get
 * or on its own through RenderNav. The tests check three things: which link carries the active
 * class, which store id the links name (from the route, the connected store or a string model),
 * and when the plugin's sub-page links appear. Sub-page links appear only once host.Connect has
 * given the store a client. The expected attribute strings are matched exactly, so their order and
 * spacing matter.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Bralatra.Plugin.Tests;

/// <summary>The store menu (BralatraNav) as the host's layout renders it.</summary>
public class NavTests
{
    const string Base = "/stores/s1/plugins/bralatra";
    /// <summary>
    /// logs is left out here and checked on its own in the connected-store test.
    /// </summary>
    static readonly string[] SubPages = ["info", "payments", "swapin", "swapout", "configure"];

    [Fact]
    public async Task StorePage_DashboardModel_LinksIndexWithoutSubLinks()
    {
        using var host = TestHost.New();
        await host.Connect("s1");
        // /stores/s1 is a host page rather than a plugin page, so even with s1 connected the item
        // is not active and no sub-links are rendered.
        var html = await host.Get("/stores/s1");
        Assert.Contains($"class=\"nav-link\" permission=\"btcpay.store.canviewstoresettings\" id=\"Nav-Bralatra\" href=\"{Base}\"", html);
        Assert.DoesNotContain($"{Base}/info", html);
    }

    [Fact]
    public async Task BralatraPage_StoreWithoutClient_StoreFromRoute_NoSubLinks()
    {
        using var host = TestHost.New();
        // No Connect here, so the store id can come only from the route, and no sub-links appear;
        // the item is active because the page is under Base.
        var html = await host.Get($"{Base}/configure");
        Assert.Contains($"class=\"nav-link active\" permission=\"btcpay.store.canviewstoresettings\" id=\"Nav-Bralatra\" href=\"{Base}\"", html);
        Assert.DoesNotContain($"href=\"{Base}/info\"", html);
    }

    [Fact]
    public async Task StringModel_NamesTheStore()
    {
        using var host = TestHost.New();
        // A plain string model is taken as the store id, so the link names "other" although no
        // such store was connected.
        var html = await RenderNav(host.Services, "other");
        Assert.Contains("href=\"/stores/other/plugins/bralatra\"", html);
    }

    [Fact]
    public async Task BralatraPage_ConnectedStore_SubLinksWithCurrentActive()
    {
        using var host = TestHost.New();
        var client = await host.Connect("s1");
        var html = await host.Get($"{Base}/payments");
        foreach (var page in SubPages)
            Assert.Contains($"href=\"{Base}/{page}\"", html);
        // Only the current page, payments, gets the active class; the info link below stays plain.
        Assert.Contains($"class=\"nav-link active\" permission=\"btcpay.store.canviewstoresettings\" href=\"{Base}/payments\"", html);
        Assert.Contains($"class=\"nav-link\" permission=\"btcpay.store.canviewstoresettings\" href=\"{Base}/info\"", html);
        // The stand-in raises Synced while connecting, so a connected client always has events.
        Assert.NotEmpty(client.Events);
        Assert.Contains($"href=\"{Base}/logs\"", html);
    }

    /// <summary>Renders the nav partial with a model, outside any page (no route values).</summary>
    static async Task<string> RenderNav(IServiceProvider services, object model)
    {
        using var scope = services.CreateScope();
        var http = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        http.SetEndpoint(new Endpoint(null, null, null));
        var view = scope.ServiceProvider.GetRequiredService<ICompositeViewEngine>()
            .GetView(null, "/Views/Shared/Bralatra/BralatraNav.cshtml", false).EnsureSuccessful(null).View!;
        var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
        var tempData = scope.ServiceProvider.GetRequiredService<ITempDataDictionaryFactory>().GetTempData(http);
        var writer = new StringWriter();
        // The RouteData is empty, so the model is the only place the partial can get a store id
        // from.
        await view.RenderAsync(new ViewContext(new ActionContext(http, new RouteData(), new ActionDescriptor()),
            view, viewData, tempData, writer, new HtmlHelperOptions()));
        return writer.ToString();
    }
}
