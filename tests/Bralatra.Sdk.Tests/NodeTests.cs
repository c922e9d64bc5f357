/*
 * Exercises a node through the SDK's static calls and the BlockingBralatraServices they return:
 * configuration and seed derivation, connecting and reconnecting, logging, backups, node and LSP
 * information, signing, Lightning and on-chain payments, and payment metadata. Each test connects
 * with a fixed mnemonic in a new temporary working directory unless it passes one in, so balances
 * and payment lists start fresh. Listeners record events and log lines for later assertions.
 * Verifies checks signatures with .NET's ECDsa, independently of the SDK.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Bralatra.Sdk;
using LnurlService;
using Xunit;

namespace Bralatra.Sdk.Tests;

/// Each call of a node through the SDK's public calls and the native stand-in, each test in its own
/// working directory.
public class NodeTests
{
    const string Words = "abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon abandon about";
    const string MainnetAddress = "bc1qw508d6qejxtdg4y5r3zarvary0c5xw7kv8f3t4";

    class Events : EventListener
    {
        public readonly List<BralatraEvent> Got = new();
        public void OnEvent(BralatraEvent e) { lock (Got) Got.Add(e); }
    }

    class Lines : LogStream
    {
        /// <summary>
        /// Got is locked both when a line is added and when Has searches it.
        /// </summary>
        public readonly List<LogEntry> Got = new();
        public void Log(LogEntry l) { lock (Got) Got.Add(l); }
        public bool Has(string text) { lock (Got) return Got.Any(l => l.line.Contains(text)); }
    }

    /// <summary>
    /// Throws from every event, to show that a failing listener does not fail the call that raised
    /// the event.
    /// </summary>
    class Throwing : EventListener
    {
        public void OnEvent(BralatraEvent e) => throw new InvalidOperationException("listener broke");
    }

    static string TempDir() => Directory.CreateTempSubdirectory("bralatra-node-").FullName;

    static BlockingBralatraServices Connect(EventListener listener, string? dir = null, string words = Words)
    {
        var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Production, "key", new NodeConfig()) with { workingDir = dir ?? TempDir() };
        return BralatraSdkMethods.Connect(new ConnectRequest(config, BralatraSdkMethods.MnemonicToSeed(words)), listener);
    }

    /// <summary>
    /// Each call uses a random 32-byte payment hash, so two invoices with the same amount and
    /// description are still different payments.
    /// </summary>
    static string Invoice(ulong? msat, string description = "coffee", IReadOnlyList<HintHop>? hint = null) =>
        Bolt11.Encode(msat, description, RandomNumberGenerator.GetBytes(32), hint);

    [Fact]
    public void DefaultConfigAndMnemonicSeed()
    {
        var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Staging, "my-key", new NodeConfig("invite-1"));
        Assert.Equal("https://api.staging.bralatra.invalid", config.serverUrl);
        Assert.Equal(("my-key", "invite-1", Network.Bitcoin), (config.apiKey, config.nodeConfig.inviteCode, config.network));

        var seed = BralatraSdkMethods.MnemonicToSeed(Words);   // the BIP39 test vector, no passphrase
        Assert.Equal("5eb00bbddcf069084889a8ab9155568165f5c453ccb85e70811aaed6f6da5fc19a5ac40b389cd370d086206dec8aa6c43daea6690f20ad3d8d48b2d2ce9e38e4",
            Convert.ToHexString(seed.ToArray()).ToLowerInvariant());
        // A two-word phrase is refused by its word count, which the message reports.
        var e = Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.MnemonicToSeed("abandon about"));
        Assert.Equal("a mnemonic has 12, 15, 18, 21 or 24 words, this one has 2", e.Message);
    }

    [Fact]
    public void ConnectSyncsKeepsTheLedgerAndDisconnects()
    {
        var dir = TempDir();
        var events = new Events();
        string id;
        using (var node = Connect(events, dir))
        {
            // Connect has already raised exactly one event, Synced, by the time it returns.
            Assert.IsType<BralatraEvent.Synced>(Assert.Single(events.Got));
            id = node.NodeInfo().id;
            // Paying its own id puts one payment in the ledger, which the reconnect below must
            // find again.
            node.SendSpontaneousPayment(new SendSpontaneousPaymentRequest(id, 5000, null, null));
            node.Disconnect();
            // After Disconnect the same object refuses calls with a Generic error instead of
            // reconnecting.
            Assert.Equal("the node is disconnected", Assert.Throws<SdkException.Generic>(() => node.NodeInfo()).Message);
        }
        // Reconnecting on the same working directory restores the same node id and the stored
        // payment.
        using var again = Connect(new Events(), dir);
        Assert.Equal(id, again.NodeInfo().id);
        Assert.Single(again.ListPayments(new ListPaymentsRequest()));

        var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Production, "key", new NodeConfig()) with { workingDir = TempDir() };
        // Three bytes is below the 16-byte minimum the message names, so Connect refuses the seed.
        var e = Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.Connect(new ConnectRequest(config, new List<byte> { 1, 2, 3 }), new Events()));
        Assert.Equal("the seed has 3 bytes, at least 16 are needed", e.Message);
    }

    [Fact]
    public void LogLinesReachTheLogStreamAndHealthCheckNeedsAKey()
    {
        var lines = new Lines();
        // The log stream is set through a static call, not per node. The health check logs both
        // its success and its refusal to it.
        BralatraSdkMethods.SetLogStream(lines);
        Assert.Equal(HealthCheckStatus.Operational, BralatraSdkMethods.ServiceHealthCheck("key").status);
        Assert.True(lines.Has("service_health_check: ok"));

        // A key made only of whitespace counts as missing.
        var e = Assert.Throws<SdkException.Generic>(() => BralatraSdkMethods.ServiceHealthCheck(" "));
        Assert.Equal("an API key is required", e.Message);
        Assert.True(lines.Has("service_health_check refused: an API key is required"));
    }

    [Fact]
    public void AThrowingListenerDoesNotStopTheNode()
    {
        using var node = Connect(new Throwing());
        var id = node.NodeInfo().id;
        var paid = node.SendSpontaneousPayment(new SendSpontaneousPaymentRequest(id, 2000, null, null)).payment;
        Assert.Equal(PaymentStatus.Complete, paid.status);
    }

    [Fact]
    public void StaticBackupReadsWhatTheNodeWrote()
    {
        var dir = TempDir();
        using var node = Connect(new Events(), dir);
        // The backup read from the working directory is a single line holding the node id. A
        // directory no node has used gives a null backup.
        var line = Assert.Single(BralatraSdkMethods.StaticBackup(new StaticBackupRequest(dir)).backup!);
        Assert.Contains(node.NodeInfo().id, line);
        Assert.Null(BralatraSdkMethods.StaticBackup(new StaticBackupRequest(TempDir())).backup);
    }

    [Fact]
    public void NodeInfoAndLspInfo()
    {
        using var node = Connect(new Events());
        var state = node.NodeInfo();
        var lsp = node.LspInfo();
        // The id is a compressed public key in lowercase hex: prefix 02 or 03 followed by 64 more
        // hex characters.
        Assert.Matches("^0[23][0-9a-f]{64}$", state.id);
        Assert.Equal(lsp.pubkey, Assert.Single(state.connectedPeers));
        // Max payable leaves room for a 0.1% fee. For example, 1,000,000 msat payable needs at
        // least 1,001,000 msat of channel balance, the same reserve SendPaymentRefusals expects.
        Assert.True(state.maxPayableMsat + state.maxPayableMsat / 1000 <= state.channelsBalanceMsat);
        Assert.Equal(lsp.pubkey, Convert.ToHexString(lsp.lspPubkey.ToArray()).ToLowerInvariant());
        // The LSP offers two fee parameter sets, cheaper minMsat first. Each is valid until a
        // future time and carries a 64-hex-character promise.
        Assert.Equal(2, lsp.openingFeeParamsList.values.Count);
        var cheap = lsp.openingFeeParamsList.values[0];
        Assert.True(cheap.minMsat < lsp.openingFeeParamsList.values[1].minMsat);
        Assert.True(DateTime.Parse(cheap.validUntil, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) > DateTime.UtcNow);
        Assert.Matches("^[0-9a-f]{64}$", cheap.promise);
    }

    [Fact]
    public void SignMessageVerifiesWithTheNodeKey()
    {
        using var node = Connect(new Events());
        var sig = node.SignMessage(new SignMessageRequest("hello")).signature;
        var id = node.NodeInfo().id;
        Assert.True(Verifies(sig, "hello", id));
        Assert.False(Verifies(sig, "hello!", id));
    }

    [Fact]
    public void SendPaymentPaysAmountAndHintFees()
    {
        var events = new Events();
        using var node = Connect(events);
        var before = node.NodeInfo().channelsBalanceMsat;
        // The short channel id packs block 700123, transaction 45 and output 1 into its top 24,
        // middle 24 and low 16 bits.
        var hop = new HintHop("02" + new string('a', 64), (700_123UL << 40) | (45UL << 16) | 1, 1, 100, 40);
        var invoice = Invoice(1_000_000, "coffee", new[] { hop });

        var paid = node.SendPayment(new SendPaymentRequest(invoice, false, null, "cafe")).payment;
        // The fee of 1101 msat is 1000 (0.1% of 1,000,000), plus the hop's 1 msat base, plus 100
        // (100 per million of the amount). The balance therefore falls by 1,001,101.
        Assert.Equal((1_000_000UL, 1000UL + 1 + 100), (paid.amountMsat, paid.feeMsat));
        Assert.Equal(("coffee", PaymentType.Sent, PaymentStatus.Complete), (paid.description, paid.paymentType, paid.status));
        Assert.Equal(before - 1_001_101, node.NodeInfo().channelsBalanceMsat);
        // The last event carries a payment equal to the one returned.
        Assert.Equal(paid, Assert.IsType<BralatraEvent.PaymentSucceed>(events.Got.Last()).details);
    }

    [Fact]
    public void SendPaymentRefusals()
    {
        using var node = Connect(new Events());
        // A string with the invoice prefix but no valid content is refused as InvalidInvoice.
        var bad = Assert.Throws<SendPaymentException.InvalidInvoice>(() => node.SendPayment(new SendPaymentRequest("lnbc1qqqqqqqqqqqqqqq", false, null, null)));
        Assert.StartsWith("invalid invoice: ", bad.Message);

        var open = Invoice(null);
        var noAmount = Assert.Throws<SendPaymentException.InvalidAmount>(() => node.SendPayment(new SendPaymentRequest(open, false, null, null)));
        Assert.Equal("the invoice has no amount and no amountMsat was given", noAmount.Message);

        var balance = node.NodeInfo().channelsBalanceMsat;
        // Sending the whole balance fails because the 0.1% reserve is added on top. For a balance
        // of 1,000,000 msat the message asks for 1,001,000.
        var poor = Assert.Throws<SendPaymentException.InsufficientBalance>(() => node.SendPayment(new SendPaymentRequest(open, false, balance, null)));
        Assert.Equal($"insufficient balance: {balance + balance / 1000} msat needed, {balance} msat available", poor.Message);

        var once = Invoice(5000);
        node.SendPayment(new SendPaymentRequest(once, false, null, null));
        // A second payment of the same invoice is refused as AlreadyPaid.
        var twice = Assert.Throws<SendPaymentException.AlreadyPaid>(() => node.SendPayment(new SendPaymentRequest(once, false, null, null)));
        Assert.EndsWith(" is already paid", twice.Message);
    }

    [Fact]
    public void SpontaneousPaymentKeepsItsTlvs()
    {
        using var node = Connect(new Events());
        var tlvs = new List<TlvEntry> { new(5482373484, new List<byte> { 1, 2, 3 }) };
        var target = "03" + new string('b', 64);
        var paid = node.SendSpontaneousPayment(new SendSpontaneousPaymentRequest(target, 10_000, tlvs, null)).payment;
        // 10 msat on 10,000 is the same 0.1% fee, with no hint hops to add.
        Assert.Equal(10UL, paid.feeMsat);
        // The TLVs come back from the stored payment unchanged, including the type above the
        // 32-bit range.
        Assert.Equivalent(tlvs, Assert.Single(node.ListPayments(new ListPaymentsRequest())).extraTlvs, strict: true);

        // A node id of only two hex bytes is refused as Generic, with the id in the message.
        var e = Assert.Throws<SendPaymentException.Generic>(() => node.SendSpontaneousPayment(new SendSpontaneousPaymentRequest("02ab", 1000, null, null)));
        Assert.Equal("invalid node id: 02ab", e.Message);
    }

    [Fact]
    public void ListPaymentsFiltersOnMetadata()
    {
        using var node = Connect(new Events());
        var target = node.NodeInfo().id;
        string Pay() => node.SendSpontaneousPayment(new SendSpontaneousPaymentRequest(target, 1000, null, null)).payment.id;
        var (a, b, plain) = (Pay(), Pay(), Pay());
        node.SetPaymentMetadata(a, """{"order":{"id":"A1","tags":["x","y"]}}""");
        node.SetPaymentMetadata(b, """{"order":{"id":"B2","tags":["z"],"n":7}}""");

        List<string> Ids(params MetadataFilter[] f) => node.ListPayments(new ListPaymentsRequest(f.ToList())).Select(p => p.id).ToList();
        // Payments are listed newest first.
        Assert.Equal(new[] { plain, b, a }, node.ListPayments(new ListPaymentsRequest()).Select(p => p.id));
        // The filter value is JSON, so a string must be quoted. A dotted path is accepted without
        // the leading $.
        Assert.Equal(new[] { a }, Ids(new MetadataFilter("order.id", "\"A1\"")));
        // Several filters must all match, and [*] matches any element of an array.
        Assert.Equal(new[] { b }, Ids(new MetadataFilter("$.order.tags[*]", "\"z\""), new MetadataFilter("order.n", "7")));
        // The number 7 and the string "7" are different JSON values, so this filter matches
        // nothing.
        Assert.Empty(Ids(new MetadataFilter("order.n", "\"7\"")));

        Assert.Equal("the metadata is not valid JSON", Assert.Throws<SdkException.Generic>(() => node.SetPaymentMetadata(a, "{oops")).Message);
        // Payments are addressed by their hash, so an unknown hash is refused.
        Assert.Equal("no payment with hash ff", Assert.Throws<SdkException.Generic>(() => node.SetPaymentMetadata("ff", "{}")).Message);
    }

    [Fact]
    public void ReceiveOnchainGivesFreshDepositAddresses()
    {
        using var node = Connect(new Events());
        var offer = node.LspInfo().openingFeeParamsList.values[0];
        var first = node.ReceiveOnchain(new ReceiveOnchainRequest(offer));
        // The fee parameters are optional, and each call gives a different address.
        var second = node.ReceiveOnchain(new ReceiveOnchainRequest());
        Assert.Matches("^bc1q[02-9ac-hj-np-z]{58}$", first.bitcoinAddress);  // P2WSH on mainnet
        Assert.NotEqual(first.bitcoinAddress, second.bitcoinAddress);
        // The deposit limits are 10,000 to 4,000,000 sat.
        Assert.Equal((10_000L, 4_000_000L), (first.minAllowedDeposit, first.maxAllowedDeposit));

        // Changing any field of an offered parameter set makes it one the LSP never promised, so
        // it is refused.
        var e = Assert.Throws<SdkException.Generic>(() => node.ReceiveOnchain(new ReceiveOnchainRequest(offer with { minMsat = 1 })));
        Assert.Equal("the opening fee params were not promised by the LSP", e.Message);
    }

    [Fact]
    public void PayOnchainChargesThePresetFee()
    {
        var events = new Events();
        using var node = Connect(events);
        var before = node.NodeInfo().channelsBalanceMsat;
        var swap = node.PayOnchain(new PayOnchainRequest(MainnetAddress, 100_000, FeeratePreset.Priority));
        // Priority adds 2,000 sat (2%) to 100,000, and the sender pays both, so the channel
        // balance falls by 102,000,000 msat. Economy below costs 800 sat on the same amount.
        Assert.Equal((102_000UL, 100_000UL, 2_000UL), (swap.senderAmountSat, swap.recipientAmountSat, swap.totalFeesSat));
        Assert.Equal(before - 102_000_000, node.NodeInfo().channelsBalanceMsat);
        Assert.Equal(swap.id, Assert.IsType<BralatraEvent.PaymentSucceed>(events.Got.Last()).details.id);
        Assert.Equal(800UL, node.PayOnchain(new PayOnchainRequest(MainnetAddress, 100_000, FeeratePreset.Economy)).totalFeesSat);
    }

    [Fact]
    public void PayOnchainRefusals()
    {
        using var node = Connect(new Events());
        // A testnet address is refused on a node on the bitcoin network.
        var net = Assert.Throws<SdkException.Generic>(() => node.PayOnchain(new PayOnchainRequest("tb1qw508d6qejxtdg4y5r3zarvary0c5xw7kxpjzsx", 100_000, FeeratePreset.Regular)));
        Assert.Equal("'tb1qw508d6qejxtdg4y5r3zarvary0c5xw7kxpjzsx' is not a segwit address on bitcoin", net.Message);
        var small = Assert.Throws<SdkException.Generic>(() => node.PayOnchain(new PayOnchainRequest(MainnetAddress, 1_000, FeeratePreset.Regular)));
        Assert.Equal("the amount 1000 sat is outside the swap-out limits 50000..10000000 sat", small.Message);
        var balance = node.NodeInfo().channelsBalanceMsat / 1000;
        // The whole balance in sat leaves nothing for the swap fee, so it is refused.
        var poor = Assert.Throws<SdkException.Generic>(() => node.PayOnchain(new PayOnchainRequest(MainnetAddress, balance, FeeratePreset.Regular)));
        Assert.StartsWith("insufficient balance: ", poor.Message);
    }

    // The signature is zbase32 of header(31 + recid) r s over sha256d("Lightning Signed Message:" + message).
    static bool Verifies(string zbase32, string message, string nodeId)
    {
        // The zbase32 alphabet. Each character's index in it supplies five bits.
        const string Z = "ybndrfg8ejkmcpqxot1uwisza345h769";
        var sig = new List<byte>();
        int acc = 0, bits = 0;
        foreach (var c in zbase32)
        {
            // Bits are shifted into acc, and a byte is taken off the top whenever eight are held.
            // For example, a 65-byte signature is 520 bits, which is 104 characters.
            acc = acc << 5 | Z.IndexOf(c); bits += 5;
            if (bits >= 8) { bits -= 8; sig.Add((byte)(acc >> bits)); acc &= (1 << bits) - 1; }
        }
        // The node id is the compressed key. LnurlServer.Decompress yields the point form that
        // ECParameters needs.
        using var ec = ECDsa.Create(new ECParameters
        {
            Curve = ECCurve.CreateFromValue("1.3.132.0.10"),
            Q = LnurlServer.Decompress(Convert.FromHexString(nodeId)),
        });
        var digest = SHA256.HashData(SHA256.HashData(Encoding.UTF8.GetBytes("Lightning Signed Message:" + message)));
        // The header byte is skipped, and r and s, 32 bytes each, are checked against the double
        // SHA-256 digest.
        return ec.VerifyHash(digest, sig.Skip(1).Take(64).ToArray());
    }
}
