/*
 * Drives ParseInput and the LNURL pay, withdraw and auth calls of connected nodes against an
 * LnurlServer application started in the same process. The class fixture starts that server once
 * and hands its bound address to every test. The helper methods parse fresh request data from it,
 * and each test connects its own node in a new temporary working directory. Success paths are
 * checked against balance changes and events, error paths against the exception type or the error
 * status the service returns.
 */
using System.Security.Cryptography;
using Bralatra.Sdk;
using LnurlService;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Bralatra.Sdk.Tests;

/// The LNURL service stand-in, started once on a loopback port for all LNURL tests.
public sealed class LnurlServiceFixture : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the operating system choose a free loopback port. Base and Authority read the
    /// address actually bound, so they only mean something after InitializeAsync has started the
    /// app.
    /// </summary>
    public readonly WebApplication App = LnurlServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
    public string Base => App.Urls.First();
    public string Authority => new Uri(Base).Authority;
    public Task InitializeAsync() => App.StartAsync();
    public Task DisposeAsync() => App.DisposeAsync().AsTask();
}

/// ParseInput and the LNURL pay, withdraw and auth calls against the LNURL service stand-in.
public class LnurlTests : IClassFixture<LnurlServiceFixture>
{
    const string Words = "abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon about";
    /// <summary>
    /// Port 1 on loopback is expected to refuse connections, which the calls report as
    /// ServiceConnectivity.
    /// </summary>
    const string Unreachable = "http://127.0.0.1:1/callback";
    readonly LnurlServiceFixture service;

    public LnurlTests(LnurlServiceFixture service) => this.service = service;

    class Events : EventListener
    {
        /// <summary>
        /// Got is locked both when an event is added and on every read in the tests.
        /// </summary>
        public readonly List<BralatraEvent> Got = new();
        public void OnEvent(BralatraEvent e) { lock (Got) Got.Add(e); }
    }

    /// <summary>
    /// Each node gets a new temporary working directory, so balances and payment lists never carry
    /// over between tests. maxfeePercent goes into the config to cap routing fees.
    /// </summary>
    static BlockingBralatraServices Connect(EventListener listener, double maxfeePercent = 1.0)
    {
        var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Production, "key", new NodeConfig()) with
        {
            workingDir = Directory.CreateTempSubdirectory("bralatra-lnurl-").FullName,
            maxfeePercent = maxfeePercent,
        };
        return BralatraSdkMethods.Connect(new ConnectRequest(config, BralatraSdkMethods.MnemonicToSeed(Words)), listener);
    }

    LnUrlPayRequestData PayData(string user = "alice") =>
        Assert.IsType<InputType.LnUrlPay>(BralatraSdkMethods.ParseInput($"{user}@{service.Authority}")).data;

    LnUrlWithdrawRequestData WithdrawData() =>
        Assert.IsType<InputType.LnUrlWithdraw>(BralatraSdkMethods.ParseInput(Bolt11.EncodeLnurl(service.Base + "/lnurlw"))).data;

    /// <summary>
    /// Asks the service for a new login URL on every call, so each caller gets its own k1, which
    /// the service accepts only once.
    /// </summary>
    async Task<LnUrlAuthRequestData> AuthData()
    {
        using var http = new HttpClient();
        var url = await http.GetStringAsync(service.Base + "/login/new");
        return Assert.IsType<InputType.LnUrlAuth>(BralatraSdkMethods.ParseInput(url)).data;
    }

    [Fact]
    public async Task ParseInputGivesEachVariant()
    {
        var uri = Assert.IsType<InputType.BitcoinAddress>(BralatraSdkMethods.ParseInput(
            "bitcoin:bc1qw508d6qejxtdg4y5r3zarvary0c5xw7kv8f3t4?amount=0.0015&label=Shop&message=Order%2042")).address;
        Assert.Equal(new BitcoinAddressData("bc1qw508d6qejxtdg4y5r3zarvary0c5xw7kv8f3t4", Network.Bitcoin, 150_000, "Shop", "Order 42"), uri);
        var p2sh = Assert.IsType<InputType.BitcoinAddress>(BralatraSdkMethods.ParseInput("2MwPVsLRgMMNAAJez6wjqYQjAopz5Wm6yLg")).address;
        Assert.Equal(Network.Testnet, p2sh.network);

        var hash = RandomNumberGenerator.GetBytes(32);
        var hop = new HintHop(Convert.ToHexStringLower(Bolt11.PubKey), 0x0102030004000005, 1000, 100, 40);
        var invoice = Assert.IsType<InputType.Bolt11>(BralatraSdkMethods.ParseInput(
            "LIGHTNING:" + Bolt11.Encode(25_000, "tea", hash, new[] { hop }).ToUpperInvariant())).invoice;
        Assert.Equal((Convert.ToHexStringLower(hash), (ulong?)25_000, "tea"), (invoice.paymentHash, invoice.amountMsat, invoice.description));
        Assert.Equal(1000u, Assert.Single(Assert.Single(invoice.routingHints).hops).feesBaseMsat);

        var nodeId = Convert.ToHexStringLower(Bolt11.PubKey);
        Assert.Equal(nodeId, Assert.IsType<InputType.NodeId>(BralatraSdkMethods.ParseInput(nodeId)).nodeId);
        Assert.Equal("https://example.com/shop?item=1",
            Assert.IsType<InputType.Url>(BralatraSdkMethods.ParseInput("https://example.com/shop?item=1")).url);

        var pay = Assert.IsType<InputType.LnUrlPay>(BralatraSdkMethods.ParseInput($"alice@{service.Authority}"));
        Assert.Equal((service.Base + "/lnurlp/alice/callback", (ushort)64, "127.0.0.1", $"alice@{service.Authority}"),
            (pay.data.callback, pay.data.commentAllowed, pay.data.domain, pay.data.lnAddress));
        Assert.Null(pay.bip353Address);
        Assert.Equal(service.Base + "/lnurlp/lnbits/callback", PayData("lnbits").callback);  // an address whose user starts with "ln"

        var withdraw = Assert.IsType<InputType.LnUrlWithdraw>(
            BralatraSdkMethods.ParseInput("lightning:" + Bolt11.EncodeLnurl(service.Base + "/lnurlw"))).data;
        // k1 is checked as 64 characters and maxWithdrawable as 500,000,000 msat, the bound that
        // WithdrawLnurlErrorPaths exceeds by one.
        Assert.Equal((service.Base + "/lnurlw/callback", 64, 500_000_000ul), (withdraw.callback, withdraw.k1.Length, withdraw.maxWithdrawable));

        var auth = await AuthData();
        Assert.Equal(("login", "127.0.0.1"), (auth.action, auth.domain));
        // The auth URL must carry the same k1 that was parsed out of it.
        Assert.Contains("k1=" + auth.k1, auth.url);

        var error = Assert.IsType<InputType.LnUrlError>(BralatraSdkMethods.ParseInput($"lnurlp://{service.Authority}/error"));
        Assert.Equal("This LNURL is not available", error.data.reason);
    }

    [Fact]
    public void ParseInputRefusesWhatItCannotRead()
    {
        Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.ParseInput("2MwPVsLRgMMNAAJez6wjqYQjAopz5Wm6yLh"));  // bad checksum
        Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.ParseInput("lnbc1notaninvoice"));
        Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.ParseInput("bitcoin:bc1qw508d6qejxtdg4y5r3zarvary0c5xw7kv8f3t4?amount=1.5.0"));
        // A lightning address whose host does not answer is reported as ServiceConnectivity, not
        // as a parse failure.
        Assert.Throws<SdkException.ServiceConnectivity>(() => BralatraSdkMethods.ParseInput("bob@127.0.0.1:1"));
    }

    [Fact]
    public void PayLnurlPaysTheCallbacksInvoice()
    {
        var events = new Events();
        using var node = Connect(events);
        var before = node.NodeInfo().channelsBalanceMsat;

        var result = node.PayLnurl(new LnUrlPayRequest(PayData(), 50_000, false, "for the tea & cake"));

        var success = Assert.IsType<LnUrlPayResult.EndpointSuccess>(result).data;
        var message = Assert.IsType<SuccessActionProcessed.Message>(success.successAction);
        Assert.Equal("Thanks, alice got 50000 msat", message.data.message);
        Assert.Equal((PaymentType.Sent, 50_000ul, "Payment to alice"), (success.payment.paymentType, success.payment.amountMsat, success.payment.description));
        // The balance drops by the paid amount plus the fee reported on the payment: 50,000 msat
        // plus feeMsat.
        Assert.Equal(before - 50_000 - success.payment.feeMsat, node.NodeInfo().channelsBalanceMsat);
        lock (events.Got) Assert.Contains(events.Got, e => e is BralatraEvent.PaymentSucceed);
    }

    [Fact]
    public void PayLnurlErrorPaths()
    {
        using var node = Connect(new Events());
        var data = PayData();
        // 999 msat is refused as InvalidAmount while 5000 passes with the same data, so the lower
        // bound of the pay data lies between them.
        Assert.Throws<LnUrlPayException.InvalidAmount>(() => node.PayLnurl(new LnUrlPayRequest(data, 999, false)));
        // A 65-character comment is one over the commentAllowed of 64 that
        // ParseInputGivesEachVariant reads from the same service.
        Assert.Throws<LnUrlPayException.Generic>(() => node.PayLnurl(new LnUrlPayRequest(data, 5000, false, new string('x', 65))));
        Assert.Throws<LnUrlPayException.ServiceConnectivity>(() => node.PayLnurl(new LnUrlPayRequest(data with { callback = Unreachable }, 5000, false)));
        // The service pays out at most 1,000,000,000 msat; its fee takes the node's opening balance over the edge.
        Assert.Throws<LnUrlPayException.InsufficientBalance>(() => node.PayLnurl(new LnUrlPayRequest(data, 1_000_000_000, false)));

        // Raising maxSendable in the local copy lets the amount through the client-side check. The
        // service's own limit then answers, and this comes back as an EndpointError result rather
        // than an exception.
        var refused = node.PayLnurl(new LnUrlPayRequest(data with { maxSendable = 2_000_000_000 }, 1_500_000_000, false));
        Assert.StartsWith("Amount must be between", Assert.IsType<LnUrlPayResult.EndpointError>(refused).data.reason);

        // With maxfeePercent at 0.01 the route fee is not allowed. The payment ends as a PayError
        // result carrying the 64-hex-character payment hash, and nothing is added to the payment
        // list.
        using var stingy = Connect(new Events(), maxfeePercent: 0.01);
        var failed = Assert.IsType<LnUrlPayResult.PayError>(stingy.PayLnurl(new LnUrlPayRequest(data, 100_000, false))).data;
        Assert.Equal(64, failed.paymentHash.Length);
        Assert.Empty(stingy.ListPayments(new ListPaymentsRequest()));
    }

    [Fact]
    public void WithdrawLnurlReceivesOnce()
    {
        var events = new Events();
        using var node = Connect(events);
        var before = node.NodeInfo().channelsBalanceMsat;
        var data = WithdrawData();

        var ok = Assert.IsType<LnUrlWithdrawResult.Ok>(node.WithdrawLnurl(new LnUrlWithdrawRequest(data, 20_000, "refund")));
        Assert.Equal(((ulong?)20_000, "refund"), (ok.data.invoice.amountMsat, ok.data.invoice.description));
        // The withdraw pays an invoice this node issued, so the balance rises by exactly the
        // amount and one InvoicePaid event is raised.
        Assert.Equal(before + 20_000, node.NodeInfo().channelsBalanceMsat);
        lock (events.Got)
            Assert.Equal(20_000ul, Assert.Single(events.Got.OfType<BralatraEvent.InvoicePaid>()).details.amountMsat);

        // The same data reuses its k1, which the service refuses with an error status. The
        // unchanged balance shows that no second payment arrived.
        var again = Assert.IsType<LnUrlWithdrawResult.ErrorStatus>(node.WithdrawLnurl(new LnUrlWithdrawRequest(data, 20_000)));
        Assert.Equal("Unknown or used k1", again.data.reason);
        Assert.Equal(before + 20_000, node.NodeInfo().channelsBalanceMsat);
    }

    [Fact]
    public void WithdrawLnurlErrorPaths()
    {
        using var node = Connect(new Events());
        var data = WithdrawData();
        Assert.Throws<LnUrlWithdrawException.InvalidAmount>(() => node.WithdrawLnurl(new LnUrlWithdrawRequest(data, 500_000_001)));
        // A 640-character description is refused as Generic.
        Assert.Throws<LnUrlWithdrawException.Generic>(() => node.WithdrawLnurl(new LnUrlWithdrawRequest(data, 5000, new string('x', 640))));
        Assert.Throws<LnUrlWithdrawException.ServiceConnectivity>(() => node.WithdrawLnurl(new LnUrlWithdrawRequest(data with { callback = Unreachable }, 5000)));
    }

    [Fact]
    public async Task LnurlAuthSignsAnIssuedK1Once()
    {
        using var node = Connect(new Events());
        var data = await AuthData();

        // The first call spends the k1, so the second call with identical data gets the service's
        // error status.
        Assert.IsType<LnUrlCallbackStatus.Ok>(node.LnurlAuth(data));
        var used = Assert.IsType<LnUrlCallbackStatus.ErrorStatus>(node.LnurlAuth(data));
        Assert.Equal("Unknown or used k1", used.data.reason);

        // Only the URL differs between these two calls. A non-HTTP scheme gives InvalidUri, while
        // an HTTP URL to a closed port gives ServiceConnectivity.
        Assert.Throws<LnUrlAuthException.InvalidUri>(() => node.LnurlAuth(data with { url = "ftp://127.0.0.1/login" }));
        Assert.Throws<LnUrlAuthException.ServiceConnectivity>(() => node.LnurlAuth(data with { url = Unreachable + "?tag=login" }));
    }
}
