// A plain stand-in for an LNURL service: LNURL-pay, LNURL-withdraw and LNURL-auth endpoints,
// issued k1 values kept in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text.Json;

namespace LnurlService;

public static class LnurlServer
{
    const ulong MinSendable = 1000, MaxSendable = 1_000_000_000, MinWithdrawable = 1000, MaxWithdrawable = 500_000_000;
    const int CommentAllowed = 64;

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var app = builder.Build();
        var issued = new ConcurrentDictionary<string, string>(); // k1 -> "withdraw" | "login", removed once used

        static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
        static IResult Error(string reason) => Results.Json(new { status = "ERROR", reason });
        string Issue(string kind)
        {
            var k1 = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
            issued[k1] = kind;
            return k1;
        }

        IResult PayRequest(HttpRequest r, string user) => Results.Json(new
        {
            tag = "payRequest",
            callback = $"{Base(r)}/lnurlp/{user}/callback",
            minSendable = MinSendable,
            maxSendable = MaxSendable,
            metadata = JsonSerializer.Serialize(new[] { new[] { "text/plain", $"Payment to {user}" } }),
            commentAllowed = CommentAllowed,
        });
        app.MapGet("/lnurlp/{user}", PayRequest);
        app.MapGet("/.well-known/lnurlp/{user}", PayRequest);

        app.MapGet("/lnurlp/{user}/callback", (string user, string? amount, string? comment) =>
        {
            if (!ulong.TryParse(amount, out var msat) || msat < MinSendable || msat > MaxSendable)
                return Error($"Amount must be between {MinSendable} and {MaxSendable} msat");
            // The comment is only length-checked and is otherwise dropped.
            if (comment != null && comment.Length > CommentAllowed)
                return Error($"Comment longer than {CommentAllowed} characters");
            var hash = SHA256.HashData(RandomNumberGenerator.GetBytes(32));
            return Results.Json(new
            {
                pr = Bolt11.Encode(msat, $"Payment to {user}", hash),
                successAction = new { tag = "message", message = $"Thanks, {user} got {msat} msat" },
                routes = Array.Empty<object>(),
            });
        });

        app.MapGet("/lnurlw", (HttpRequest r) => Results.Json(new
        {
            tag = "withdrawRequest",
            callback = $"{Base(r)}/lnurlw/callback",
            k1 = Issue("withdraw"),
            defaultDescription = "Withdrawal",
            minWithdrawable = MinWithdrawable,
            maxWithdrawable = MaxWithdrawable,
        }));

        app.MapGet("/lnurlw/callback", (string? k1, string? pr) =>
        {
            if (k1 == null || !issued.TryGetValue(k1, out var kind) || kind != "withdraw")
                return Error("Unknown or used k1");
            if (pr == null || Bolt11.AmountMsat(pr) is not ulong msat)
                return Error("Invoice without amount");
            if (msat < MinWithdrawable || msat > MaxWithdrawable)
                return Error($"Amount must be between {MinWithdrawable} and {MaxWithdrawable} msat");
            // Unlike a real withdraw service, an accepted callback only consumes k1 and answers
            // OK, and the invoice is never paid.
            return issued.TryRemove(new KeyValuePair<string, string>(k1, "withdraw"))
                ? Results.Json(new { status = "OK" }) : Error("Unknown or used k1");
        });

        app.MapGet("/login/new", (HttpRequest r) =>
            Results.Text($"{Base(r)}/login?tag=login&k1={Issue("login")}&action=login"));

        app.MapGet("/login", (string? k1, string? sig, string? key) =>
        {
            if (string.IsNullOrEmpty(sig) || string.IsNullOrEmpty(key)) return Error("Missing sig or key");
            if (k1 == null || !issued.TryGetValue(k1, out var kind) || kind != "login") return Error("Unknown or used k1");
            if (!SignedBy(k1, sig, key)) return Error("The signature of k1 does not verify with the key");
            return issued.TryRemove(new KeyValuePair<string, string>(k1, "login"))
                ? Results.Json(new { status = "OK" }) : Error("Unknown or used k1");
        });

        app.MapGet("/error", () => Error("This LNURL is not available"));
        return app;
    }

    // LUD-04: sig is the DER-encoded ECDSA signature of k1's 32 bytes by key, a compressed secp256k1 public key.
    static bool SignedBy(string k1, string sig, string key)
    {
        try
        {
            using var ec = ECDsa.Create(new ECParameters { Curve = ECCurve.CreateFromFriendlyName("secp256k1"), Q = Decompress(Convert.FromHexString(key)) });
            return ec.VerifyHash(Convert.FromHexString(k1), Convert.FromHexString(sig), DSASignatureFormat.Rfc3279DerSequence);
        }
        catch (Exception e) when (e is FormatException or CryptographicException) { return false; }
    }

    /// <summary>The point of a compressed secp256k1 key: y from y² = x³ + 7 mod p, its parity from the 02/03 prefix.</summary>
    public static ECPoint Decompress(byte[] key)
    {
        if (key.Length != 33 || key[0] is not (2 or 3)) throw new FormatException("not a compressed public key");
        var p = BigInteger.Parse("0FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFC2F", NumberStyles.HexNumber);
        var x = new BigInteger(key.AsSpan(1), isUnsigned: true, isBigEndian: true);
        var y = BigInteger.ModPow((BigInteger.ModPow(x, 3, p) + 7) % p, (p + 1) / 4, p);
        if (y.IsEven != (key[0] == 2)) y = p - y;
        var yb = y.ToByteArray(isUnsigned: true, isBigEndian: true);
        return new ECPoint { X = key[1..], Y = [.. new byte[32 - yb.Length], .. yb] };
    }
}
