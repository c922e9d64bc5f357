/*
 * Runs the host application in memory through WebApplicationFactory, with the datadir setting
 * pointing it at a fresh temporary directory, and gives tests HTTP helpers plus the plugin's
 * BralatraService from the host's container. Connect posts the configure form with a fixed API key
 * and mnemonic, then reads the store's client back from the service, so it only works once the
 * host has started.
 */
using System.Net;
using BTCPayServer.Plugins.Bralatra;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bralatra.Plugin.Tests;

/// <summary>The host stand-in with the plugin loaded, on its own data directory.</summary>
public sealed class TestHost(string dataDir) : WebApplicationFactory<Program>
{
    public const string Mnemonic = "abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon about";
    public string DataDir { get; } = dataDir;
    HttpClient? _http;

    public static TestHost New() => new(Directory.CreateTempSubdirectory("bralatra-plugin-").FullName);

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("datadir", DataDir);

    public BralatraService Service => Services.GetRequiredService<BralatraService>();

    /// <summary>
    /// Created once on first use. Redirects are not followed, so Connect can see the Redirect
    /// status that the configure post answers with.
    /// </summary>
    HttpClient Http => _http ??= CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public Task<string> Get(string path) => Http.GetStringAsync(path);

    public Task<HttpResponseMessage> Send(string path) => Http.GetAsync(path);

    public Task<HttpResponseMessage> Post(string path, Dictionary<string, string> form) =>
        Http.PostAsync(path, new FormUrlEncodedContent(form));

    /// <summary>Saves the store's settings through Configure and returns its connected client.</summary>
    public async Task<BralatraLightningClient> Connect(string storeId)
    {
        var response = await Post($"/stores/{storeId}/plugins/bralatra/configure", new() { ["ApiKey"] = "key", ["Mnemonic"] = Mnemonic });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return Service.GetClient(storeId)!;
    }
}
