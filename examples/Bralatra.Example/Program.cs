// Connects a node with a mnemonic and a working directory from the arguments, and prints what a few
// of the SDK's calls return.
using Bralatra.Sdk;

// Both the mnemonic and the working directory are required; the API key is the only optional
// argument, and it is also used for the health check below.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Bralatra.Example \"<mnemonic words>\" <working dir> [api key]");
    return 1;
}
var apiKey = args.Length > 2 ? args[2] : "example-key";

BralatraSdkMethods.SetLogStream(new ConsoleLog());
// The with expression keeps every other default and replaces only workingDir, so the node keeps
// its state in the directory given as the second argument.
var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Production, apiKey, new NodeConfig()) with { workingDir = args[1] };
var seed = BralatraSdkMethods.MnemonicToSeed(args[0]);
// The using declaration disposes the node when the program ends, after the explicit Disconnect
// below.
using var node = BralatraSdkMethods.Connect(new ConnectRequest(config, seed), new ConsoleEvents());

Console.WriteLine($"health: {BralatraSdkMethods.ServiceHealthCheck(apiKey).status}");
var state = node.NodeInfo();
Console.WriteLine($"node {state.id}: {state.channelsBalanceMsat} msat in channels, can pay {state.maxPayableMsat} msat");
var lsp = node.LspInfo();
Console.WriteLine($"lsp {lsp.name} at {lsp.host}, {lsp.openingFeeParamsList.values.Count} opening fee offers");
Console.WriteLine($"swap in to {node.ReceiveOnchain(new ReceiveOnchainRequest()).bitcoinAddress}");
Console.WriteLine($"payments: {node.ListPayments(new ListPaymentsRequest()).Count}");
var backup = BralatraSdkMethods.StaticBackup(new StaticBackupRequest(args[1])).backup;
// backup can be null, and the line count then prints as 0.
Console.WriteLine($"static backup: {backup?.Count ?? 0} lines");
node.Disconnect();
return 0;

class ConsoleEvents : EventListener
{
    public void OnEvent(BralatraEvent e) => Console.WriteLine($"event: {e}");
}

class ConsoleLog : LogStream
{
    public void Log(LogEntry l) => Console.WriteLine($"[{l.level}] {l.line}");
}
