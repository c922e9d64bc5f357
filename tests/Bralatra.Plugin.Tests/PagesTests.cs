/*
 * Drives the plugin controller's pages through TestHost. Send returns the raw response with
 * redirects left unfollowed, Get returns the page body, and Post submits a form. Connect gives a
 * store a client, and Service exposes the saved clients and settings. Most tests compare the page
 * with what the SDK returns for the same call, so they do not depend on the SDK's fixed values.
 * Each test builds its own host, except Restart, which shares one directory between two hosts.
 */
using System.Net;
using System.Text.Encodings.Web;
using Bralatra.Sdk;
using Xunit;

namespace Bralatra.Plugin.Tests;

/// <summary>The Bralatra controller's pages, through the host stand-in and the native stand-in.</summary>
public class PagesTests
{
    const string Base = "/stores/s1/plugins/bralatra";

    /// <summary>
    /// Asserts a 302 and returns the Location as written, so relative paths compare as plain
    /// strings against Base.
    /// </summary>
    static async Task<string> RedirectOf(TestHost host, string path)
    {
        var response = await host.Send(path);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return response.Headers.Location!.OriginalString;
    }

    [Fact]
    public async Task Index_ToConfigureWithoutClient_ToInfoWithClient()
    {
        using var host = TestHost.New();
        Assert.Equal($"{Base}/configure", await RedirectOf(host, Base));
        await host.Connect("s1");
        Assert.Equal($"{Base}/info", await RedirectOf(host, Base));
    }

    [Fact]
    public async Task Configure_SavesConnectsAndShowsSavedValues()
    {
        using var host = TestHost.New();
        // A successful save redirects to info and leaves a client for s1. The form then shows the
        // saved API key and invite code; the mnemonic is not checked.
        var response = await host.Post($"{Base}/configure", new() { ["ApiKey"] = "key-1", ["Mnemonic"] = TestHost.Mnemonic, ["InviteCode"] = "invite-1" });
        Assert.Equal($"{Base}/info", response.Headers.Location!.OriginalString);
        Assert.NotNull(host.Service.GetClient("s1"));
        var form = await host.Get($"{Base}/configure");
        Assert.Contains("value=\"key-1\"", form);
        Assert.Contains("value=\"invite-1\"", form);
    }

    [Fact]
    public async Task Configure_EmptyApiKeyOrRefusedMnemonic_ShowsMessageAndSavesNothing()
    {
        using var host = TestHost.New();
        const string refused = "abandon ability able about above absent absorb abstract absurd abuse access";
        // The refusal message is taken from the SDK itself, so the page assertion does not depend
        // on its wording; it is HTML-encoded because the page shows it encoded.
        var message = Assert.ThrowsAny<SdkException>(() => BralatraSdkMethods.MnemonicToSeed(refused)).Message;
        foreach (var (apiKey, mnemonic, shown) in new[] { ("", TestHost.Mnemonic, "The API key is required."), ("key-1", refused, HtmlEncoder.Default.Encode(message)) })
        {
            var response = await host.Post($"{Base}/configure", new() { ["ApiKey"] = apiKey, ["Mnemonic"] = mnemonic });
            // 200 rather than a redirect means the form was shown again with its message.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(shown, await response.Content.ReadAsStringAsync());
            Assert.Null(host.Service.GetClient("s1"));
            Assert.Null(host.Service.GetSettings("s1"));
        }
        Assert.NotNull(await host.Connect("s1"));
        await host.Post($"{Base}/configure", new() { ["ApiKey"] = "key-1", ["Mnemonic"] = refused });
        // The refusal message is taken from the SDK itself, so the page assertion does not depend
        // on its wording; it is HTML-encoded because the page shows it encoded.
        Assert.NotNull(host.Service.GetClient("s1")); // a refused save keeps the connected client
    }

    [Fact]
    public async Task Restart_ReconnectsSavedStore()
    {
        // Both hosts share dir, and the first is disposed before the second starts, so the second
        // can show the node id only by reconnecting from what the first saved there.
        var dir = Directory.CreateTempSubdirectory("bralatra-plugin-").FullName;
        string nodeId;
        using (var first = new TestHost(dir))
            nodeId = (await first.Connect("s1")).Sdk.NodeInfo().id;
        using var second = new TestHost(dir);
        Assert.Contains(nodeId, await second.Get($"{Base}/info"));
    }

    [Fact]
    public async Task StoreWithoutClient_SentToConfigure()
    {
        using var host = TestHost.New();
        // configure is left out because it is where these pages redirect to; logs is included,
        // unlike the nav tests' sub-pages.
        foreach (var page in new[] { "info", "payments", "swapin", "swapout", "logs" })
            Assert.Equal($"{Base}/configure", await RedirectOf(host, $"{Base}/{page}"));
    }

    [Fact]
    public async Task Info_ShowsNodeAndLsp()
    {
        using var host = TestHost.New();
        var sdk = (await host.Connect("s1")).Sdk;
        var html = await host.Get($"{Base}/info");
        var node = sdk.NodeInfo();
        var lsp = sdk.LspInfo();
        Assert.Contains($"<dd>{node.id}</dd>", html);
        Assert.Contains($"<dd>{node.channelsBalanceMsat}</dd>", html);
        Assert.Contains($"LSP {lsp.name}", html);
        foreach (var fee in lsp.openingFeeParamsList.values)
            Assert.Contains($"<td>{fee.minMsat}</td><td>{fee.proportional}</td>", html);
    }

    [Fact]
    public async Task Payments_AndLogs_ShowThePaymentNewestFirst()
    {
        using var host = TestHost.New();
        var client = await host.Connect("s1");
        var payee = (await host.Connect("s2")).Sdk.NodeInfo().id;
        client.Sdk.SendSpontaneousPayment(new SendSpontaneousPaymentRequest(payee, 21000, null, "tip"));
        var payments = await host.Get($"{Base}/payments");
        // The row's cells are matched as one string, so the column order and the absence of
        // whitespace between cells matter.
        Assert.Contains("<td>Sent</td><td>21000</td><td>21</td><td>Complete</td>", payments);
        var logs = await host.Get($"{Base}/logs");
        // Newest first means the payment's log line must come before the Synced event raised while
        // connecting; the whole page is the assertion's message if it fails.
        Assert.True(logs.IndexOf("Sent 21000 msat") < logs.IndexOf("<li>Synced</li>"), logs);
    }

    [Fact]
    public async Task SwapIn_ShowsAddressAndLimits()
    {
        using var host = TestHost.New();
        var sdk = (await host.Connect("s1")).Sdk;
        var html = await host.Get($"{Base}/swapin");
        var swap = sdk.ReceiveOnchain(new ReceiveOnchainRequest());
        // Only the bc1 prefix of the address is checked, not the value from this second
        // ReceiveOnchain call, while the deposit limits must match exactly.
        Assert.Contains("<code>bc1", html);
        Assert.Contains($"Minimum: {swap.minAllowedDeposit} sat, maximum: {swap.maxAllowedDeposit} sat", html);
    }

    [Fact]
    public async Task SwapOut_ShowsResult_OrRefusalOnForm()
    {
        using var host = TestHost.New();
        var sdk = (await host.Connect("s1")).Sdk;
        var ok = await host.Post($"{Base}/swapout", new() { ["Address"] = Address, ["AmountSat"] = "50000", ["FeeratePreset"] = "1" });
        Assert.Contains($"to {Address}: sent", await ok.Content.ReadAsStringAsync());
        Assert.Contains("received 50000 sat", await ok.Content.ReadAsStringAsync());
        // The refused post sends preset 0 and the direct call below uses FeeratePreset.Regular,
        // and the test expects the same refusal message from both.
        var refused = await host.Post($"{Base}/swapout", new() { ["Address"] = Address, ["AmountSat"] = "900000000", ["FeeratePreset"] = "0" });
        var message = Assert.ThrowsAny<SdkException>(() => sdk.PayOnchain(new PayOnchainRequest(Address, 900000000, FeeratePreset.Regular))).Message;
        // The refusal appears as a list item on the form, HTML-encoded like any text the page
        // shows.
        Assert.Contains($"<li>{HtmlEncoder.Default.Encode(message)}</li>", await refused.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Shared by both posts and the direct PayOnchain call, so the messages they produce can be
    /// compared.
    /// </summary>
    const string Address = "bc1qw508d6qejxtdg4y5r3zarvary0c5xw7kv8f3t4";
}
