// A plain stand-in for an LNURL service's invoice side: BOLT11 invoices signed with the service's own
// key, bech32 "lnurl1..." strings, and the amount read back from an invoice's human-readable part.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace LnurlService;

public record HintHop(string NodeId, ulong ShortChannelId, uint FeeBaseMsat, uint FeeProportionalMillionths, ushort CltvExpiryDelta);

public static class Bolt11
{
    const string Charset = "qpzry9x8gf2tvdw0s3jn54khce6mua7l";
    static readonly ECDsa Key = CreateKey();

    /// <summary>The service's compressed public key (33 bytes), the invoices' payee.</summary>
    public static byte[] PubKey { get; } = Compress(Key.ExportParameters(false).Q);

    public static string Encode(ulong? amountMsat, string description, byte[] paymentHash,
        IReadOnlyList<HintHop>? hint = null, string currency = "bc")
    {
        var hrp = "ln" + currency + (amountMsat is ulong a ? AmountText(a) : "");
        var words = new List<byte>();
        var ts = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        for (var i = 6; i >= 0; i--) words.Add((byte)((ts >> (5 * i)) & 31));
        Field(words, 1, ToWords(paymentHash));
        Field(words, 13, ToWords(Encoding.UTF8.GetBytes(description)));
        Field(words, 19, ToWords(PubKey));
        Field(words, 6, IntWords(3600));
        // Expiry is always 3600 seconds and the final CLTV delta always 18, whatever the caller
        // needs, and no payment secret (s field) is written, though BOLT11 requires a writer to
        // include one.
        Field(words, 24, IntWords(18));
        if (hint is { Count: > 0 })
        {
            var r = new byte[51 * hint.Count];
            for (var i = 0; i < hint.Count; i++)
            {
                var hop = r.AsSpan(51 * i, 51);
                Convert.FromHexString(hint[i].NodeId).CopyTo(hop);
                BinaryPrimitives.WriteUInt64BigEndian(hop[33..], hint[i].ShortChannelId);
                BinaryPrimitives.WriteUInt32BigEndian(hop[41..], hint[i].FeeBaseMsat);
                BinaryPrimitives.WriteUInt32BigEndian(hop[45..], hint[i].FeeProportionalMillionths);
                BinaryPrimitives.WriteUInt16BigEndian(hop[49..], hint[i].CltvExpiryDelta);
            }
            Field(words, 3, ToWords(r));
        }
        var signed = Encoding.ASCII.GetBytes(hrp).Concat(FromWords(words)).ToArray();
        var sig = Key.SignHash(SHA256.HashData(signed)); // r || s, 64 bytes
        // Unlike BOLT11, where this byte must let a reader recover the payee key from the
        // signature, it is fixed at 0, so a reader that recovers the key instead of reading field
        // 19 may get a different key.
        words.AddRange(ToWords([.. sig, 0])); // recovery id 0: 104 words
        return Bech32(hrp, words);
    }

    public static string EncodeLnurl(string url) => Bech32("lnurl", ToWords(Encoding.UTF8.GetBytes(url)));

    /// <summary>The amount an invoice asks for, from its human-readable part; null when it has none.</summary>
    public static ulong? AmountMsat(string invoice)
    {
        var s = invoice.Trim().ToLowerInvariant();
        var sep = s.LastIndexOf('1');
        var m = Regex.Match(sep > 0 ? s[..sep] : s, "^ln[a-z]+?([0-9]+)([munp]?)$");
        if (!m.Success || !ulong.TryParse(m.Groups[1].Value, out var n)) return null;
        return m.Groups[2].Value switch
        {
            "m" => n * 100_000_000,
            "u" => n * 100_000,
            "n" => n * 100,
            "p" => n % 10 == 0 ? n / 10 : null,
            _ => n * 100_000_000_000,
        };
    }

    static string AmountText(ulong msat) =>
        msat % 100_000_000 == 0 ? $"{msat / 100_000_000}m"
        : msat % 100_000 == 0 ? $"{msat / 100_000}u"
        : msat % 100 == 0 ? $"{msat / 100}n"
        : $"{msat * 10}p";

    static void Field(List<byte> words, int type, List<byte> data)
    {
        words.Add((byte)type);
        words.Add((byte)(data.Count >> 5));
        words.Add((byte)(data.Count & 31));
        words.AddRange(data);
    }

    static List<byte> IntWords(ulong v)
    {
        var w = new List<byte>();
        do { w.Insert(0, (byte)(v & 31)); v >>= 5; } while (v > 0);
        return w;
    }

    static List<byte> ToWords(byte[] bytes)
    {
        var w = new List<byte>();
        int acc = 0, bits = 0;
        foreach (var b in bytes)
        {
            acc = (acc << 8) | b;
            for (bits += 8; bits >= 5; bits -= 5) w.Add((byte)((acc >> (bits - 5)) & 31));
        }
        if (bits > 0) w.Add((byte)((acc << (5 - bits)) & 31));
        return w;
    }

    static byte[] FromWords(List<byte> words)
    {
        var b = new List<byte>();
        int acc = 0, bits = 0;
        foreach (var w in words)
        {
            acc = (acc << 5) | w;
            bits += 5;
            if (bits >= 8) { bits -= 8; b.Add((byte)((acc >> bits) & 255)); }
        }
        if (bits > 0) b.Add((byte)((acc << (8 - bits)) & 255)); // padded
        return [.. b];
    }

    static string Bech32(string hrp, List<byte> data)
    {
        var values = hrp.Select(c => (byte)(c >> 5)).Append((byte)0).Concat(hrp.Select(c => (byte)(c & 31)))
            .Concat(data).Concat(new byte[6]);
        var mod = Polymod(values) ^ 1;
        var sb = new StringBuilder(hrp).Append('1');
        foreach (var w in data) sb.Append(Charset[w]);
        for (var i = 0; i < 6; i++) sb.Append(Charset[(int)((mod >> (5 * (5 - i))) & 31)]);
        return sb.ToString();
    }

    static uint Polymod(IEnumerable<byte> values)
    {
        uint[] gen = [0x3b6a57b2, 0x26508e6d, 0x1ea119fa, 0x3d4233dd, 0x2a1462b3];
        uint chk = 1;
        foreach (var v in values)
        {
            var top = chk >> 25;
            chk = ((chk & 0x1ffffff) << 5) ^ v;
            for (var i = 0; i < 5; i++) if (((top >> i) & 1) != 0) chk ^= gen[i];
        }
        return chk;
    }

    static ECDsa CreateKey()
    {
        // Where the platform has no secp256k1, the key falls back to P-256, so PubKey and every
        // signature are on a curve BOLT11 does not use.
        try { return ECDsa.Create(ECCurve.CreateFromFriendlyName("secp256k1")); }
        catch (Exception e) when (e is PlatformNotSupportedException or CryptographicException)
        { return ECDsa.Create(ECCurve.NamedCurves.nistP256); }
    }

    static byte[] Compress(ECPoint q) => [(byte)(2 + (q.Y![^1] & 1)), .. q.X!];
}
