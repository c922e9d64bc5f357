/*
 * Keeps one connected node client per store in memory and one settings file per store on disk,
 * under the data directory's Plugins/Bralatra folder, where each store's folder is also its node's
 * working directory. Hosted start scans those folders and connects every store that has a settings
 * file, and hosted stop disposes every client. SetSettings swaps a store's client under a lock and
 * writes the file only after the new connection has succeeded.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Bralatra.Sdk;
using BTCPayServer.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BTCPayServer.Plugins.Bralatra;

/// <summary>A store's settings: the API key, the mnemonic, and what NodeConfig holds.</summary>
public record BralatraSettings(string ApiKey, string Mnemonic, string? InviteCode);

/// <summary>
/// Keeps each store's settings as JSON in &lt;datadir&gt;/Plugins/Bralatra/&lt;storeId&gt;/ (the node's
/// working directory too) and the store's connected client; reconnects every store when the host starts.
/// </summary>
public class BralatraService : IHostedService
{
    readonly string _root;
    readonly ILogger<BralatraService> _logger;
    /// <summary>
    /// Keyed by store id; an entry is added only after Connect has returned a client.
    /// </summary>
    readonly ConcurrentDictionary<string, BralatraLightningClient> _clients = new();

    public BralatraService(IOptions<DataDirectories> dataDirectories, ILogger<BralatraService> logger)
    {
        _root = Path.Combine(dataDirectories.Value.DataDir, "Plugins", "Bralatra");
        _logger = logger;
    }

    /// <summary>The store's connected client, or null.</summary>
    public BralatraLightningClient? GetClient(string? storeId) =>
        storeId != null && _clients.TryGetValue(storeId, out var client) ? client : null;

    public BralatraSettings? GetSettings(string storeId)
    {
        var file = SettingsFile(storeId);
        // A store with no settings file gets null; the JSON maps back onto the record's
        // constructor parameters.
        return File.Exists(file) ? JsonSerializer.Deserialize<BralatraSettings>(File.ReadAllText(file)) : null;
    }

    /// <summary>Connects the store's client with the settings, then saves them.</summary>
    public void SetSettings(string storeId, BralatraSettings settings)
    {
        // The lock covers the whole replacement, so two saves, even for different stores, never
        // interleave their dispose, connect and write steps.
        lock (_clients)
        {
            // The old node is freed before the new one connects in the same working directory.
            if (_clients.TryRemove(storeId, out var old))
                old.Dispose();
            // The filter reconnects only when a client existed and a settings file can be read. On
            // a first configuration the exception passes straight up and nothing is saved, and if
            // the reconnect throws too, its exception replaces the original.
            try { Connect(storeId, settings); }
            catch (SdkException) when (old != null && GetSettings(storeId) is { } saved)
            {
                Connect(storeId, saved); // refused settings leave the store connected with its saved ones
                throw;
            }
            // Reached only after Connect returned. Connect has already created the store's folder,
            // so the write has a directory to go into.
            File.WriteAllText(SettingsFile(storeId), JsonSerializer.Serialize(settings));
        }
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The log stream is process-wide, so the native logs of every store go to this one logger.
        BralatraSdkMethods.SetLogStream(new LoggerLogStream(_logger));
        // Each subfolder name is taken as a store id, and folders without a settings.json are
        // skipped.
        if (Directory.Exists(_root))
            foreach (var dir in Directory.GetDirectories(_root))
                if (GetSettings(Path.GetFileName(dir)) is { } settings)
                    Connect(Path.GetFileName(dir), settings);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Keys is a snapshot, and TryRemove lets only one caller dispose a given client.
        foreach (var storeId in _clients.Keys)
            if (_clients.TryRemove(storeId, out var client))
                client.Dispose();
        return Task.CompletedTask;
    }

    void Connect(string storeId, BralatraSettings settings)
    {
        var workingDir = Directory.CreateDirectory(Path.Combine(_root, storeId)).FullName;
        // The with expression copies the default config and replaces only workingDir, so every
        // store's node works in its own folder.
        var config = BralatraSdkMethods.DefaultConfig(EnvironmentType.Production, settings.ApiKey, new NodeConfig(settings.InviteCode))
            with { workingDir = workingDir };
        // The seed is derived before connecting; an SdkException from either call reaches
        // SetSettings' filter.
        var seed = BralatraSdkMethods.MnemonicToSeed(settings.Mnemonic);
        _clients[storeId] = BralatraLightningClient.Connect(new ConnectRequest(config, seed));
    }

    /// <summary>
    /// For store abc this is the file settings.json inside the abc folder under the root.
    /// </summary>
    string SettingsFile(string storeId) => Path.Combine(_root, storeId, "settings.json");

    class LoggerLogStream(ILogger logger) : LogStream
    {
        /// <summary>
        /// Every native entry is logged at Information level; the native level appears only as a
        /// message field.
        /// </summary>
        public void Log(LogEntry l) => logger.LogInformation("{Level} {Line}", l.level, l.line);
    }
}

/// <summary>A store's connected node: the SDK's services and the events its listener received.</summary>
public class BralatraLightningClient : EventListener, IDisposable
{
    /// <summary>
    /// OnEvent appends to this list from the native side's thread while the logs page reads it, so
    /// every access takes the list's lock.
    /// </summary>
    readonly List<BralatraEvent> _events = new();

    public BlockingBralatraServices Sdk { get; private set; } = null!;

    /// <summary>
    /// Returns a copy made under the lock, so callers can enumerate it while new events keep
    /// arriving.
    /// </summary>
    public IReadOnlyList<BralatraEvent> Events { get { lock (_events) return _events.ToList(); } }

    public static BralatraLightningClient Connect(ConnectRequest request)
    {
        // The client is created before connecting because it is itself the listener handed to the
        // SDK; Sdk is assigned right after.
        var client = new BralatraLightningClient();
        client.Sdk = BralatraSdkMethods.Connect(request, client);
        return client;
    }

    public void OnEvent(BralatraEvent e)
    {
        lock (_events) _events.Add(e);
    }

    public void Dispose()
    {
        // Disconnect comes first because after Dispose every call, Disconnect included, throws
        // ObjectDisposedException.
        Sdk.Disconnect();
        Sdk.Dispose();
    }
}
