// A plain stand-in for the SDK core's BOLT11 codec: decodes network and amount from the prefix and the
// tagged fields p, d, x, r, n, c (others skipped, signature not checked); encodes the node's own invoices.
#include "stub.h"
#include <cctype>
#include <ctime>

namespace {
const char* CURRENCIES[] = {"bc", "tb", "tbs", "bcrt"};  // by NetworkId

uint64_t words_int(const Bytes& w) {
    uint64_t v = 0;
    for (uint8_t x : w) v = v << 5 | x;
    return v;
}
Bytes int_words(uint64_t v, size_t min_len = 1) {
    Bytes w;
    for (; v; v >>= 5) w.insert(w.begin(), (uint8_t)(v & 31));
    while (w.size() < min_len) w.insert(w.begin(), 0);
    return w;
}
void field(Bytes& w, uint8_t type, const Bytes& data5) {
    w.push_back(type);
    w.push_back((uint8_t)(data5.size() >> 5));
    w.push_back((uint8_t)(data5.size() & 31));
    w.insert(w.end(), data5.begin(), data5.end());
}
Bytes words_of(const Bytes& bytes) { Bytes w; convert_bits(bytes, 8, 5, true, w); return w; }

bool parse_amount(const std::string& a, uint64_t& msat, std::string& err) {
    std::string digits = a;
    uint64_t mul = 100000000000ULL;  // msat per BTC
    bool pico = false;
    char last = a.empty() ? 0 : a.back();
    if (std::isalpha((unsigned char)last)) {
        digits.pop_back();
        if (last == 'm') mul = 100000000ULL;
        else if (last == 'u') mul = 100000ULL;
        else if (last == 'n') mul = 100ULL;
        else if (last == 'p') pico = true;
        else { err = std::string("unknown amount multiplier '") + last + "'"; return false; }
    }
    if (digits.empty() || digits.size() > 18 || digits.find_first_not_of("0123456789") != std::string::npos) {
        err = "bad amount '" + a + "'";
        return false;
    }
    uint64_t n = std::stoull(digits);
    if (pico) {
        if (n % 10) { err = "amount is not a whole number of millisatoshis"; return false; }
        msat = n / 10;
    } else {
        if (n > UINT64_MAX / mul) { err = "amount too large"; return false; }
        msat = n * mul;
    }
    return true;
}
}  // namespace

bool bolt11_decode(const std::string& input, Invoice& inv, std::string& err) {
    std::string s;
    for (char c : input) if (!std::isspace((unsigned char)c)) s += (char)std::tolower((unsigned char)c);
    if (s.rfind("lightning:", 0) == 0) s = s.substr(10);
    std::string hrp;
    Bytes d;
    if (!bech32_decode(s, hrp, d)) { err = "not valid bech32"; return false; }
    if (hrp.rfind("ln", 0) != 0) { err = "prefix '" + hrp + "' is not a lightning invoice"; return false; }
    size_t i = 2;
    while (i < hrp.size() && !std::isdigit((unsigned char)hrp[i])) i++;
    std::string cur = hrp.substr(2, i - 2);
    inv = Invoice{};
    inv.network = -1;
    for (int n = 0; n < 4; n++) if (cur == CURRENCIES[n]) inv.network = n;
    if (inv.network < 0) { err = "unknown currency prefix 'ln" + cur + "'"; return false; }
    if (i < hrp.size()) {
        uint64_t msat;
        if (!parse_amount(hrp.substr(i), msat, err)) return false;
        inv.amountMsat = msat;
    }
    if (d.size() < 7 + 104) { err = "invoice too short"; return false; }
    inv.timestamp = words_int(Bytes(d.begin(), d.begin() + 7));
    size_t pos = 7, end = d.size() - 104;
    while (pos < end) {
        if (pos + 3 > end) { err = "truncated tagged field"; return false; }
        uint8_t type = d[pos];
        size_t len = (size_t)d[pos + 1] * 32 + d[pos + 2];
        pos += 3;
        if (pos + len > end) { err = "tagged field runs past the signature"; return false; }
        Bytes f(d.begin() + pos, d.begin() + pos + len), b;
        pos += len;
        if (type == 1 && len == 52 && convert_bits(f, 5, 8, false, b)) inv.paymentHash = to_hex(b);
        else if (type == 19 && len == 53 && convert_bits(f, 5, 8, false, b)) inv.payeePubkey = to_hex(b);
        else if (type == 6) inv.expiry = words_int(f);
        else if (type == 24) inv.minFinalCltvExpiryDelta = words_int(f);
        else if (type == 13) {
            if (!convert_bits(f, 5, 8, false, b)) { err = "bad description field"; return false; }
            inv.description = std::string(b.begin(), b.end());
        } else if (type == 3) {
            if (!convert_bits(f, 5, 8, false, b) || b.empty() || b.size() % 51) { err = "bad routing hint field"; return false; }
            std::vector<Hop> hint;
            for (size_t h = 0; h < b.size(); h += 51) {
                auto be = [&](size_t off, int n) { uint64_t v = 0; for (int k = 0; k < n; k++) v = v << 8 | b[h + off + k]; return v; };
                uint64_t scid = be(33, 8);
                hint.push_back(Hop{to_hex(Bytes(b.begin() + h, b.begin() + h + 33)),
                    std::to_string(scid >> 40) + "x" + std::to_string(scid >> 16 & 0xffffff) + "x" + std::to_string(scid & 0xffff),
                    (uint32_t)be(41, 4), (uint32_t)be(45, 4), be(49, 2)});
            }
            inv.routingHints.push_back(hint);
        }
    }
    if (inv.paymentHash.empty()) { err = "no payment hash (p)"; return false; }
    inv.bolt11 = s;
    return true;
}

std::string bolt11_encode(Invoice& inv, const Bytes& priv) {
    std::string hrp = std::string("ln") + CURRENCIES[inv.network];
    if (inv.amountMsat) {
        uint64_t a = *inv.amountMsat;
        hrp += a % 100000000 == 0 ? std::to_string(a / 100000000) + "m"
             : a % 100000 == 0   ? std::to_string(a / 100000) + "u"
             : a % 100 == 0      ? std::to_string(a / 100) + "n"
                                 : std::to_string(a * 10) + "p";
    }
    if (!inv.timestamp) inv.timestamp = (uint64_t)std::time(nullptr);
    Bytes pub = pubkey_of(priv);
    inv.payeePubkey = to_hex(pub);
    Bytes w = int_words(inv.timestamp, 7);
    field(w, 1, words_of(from_hex(inv.paymentHash)));
    if (inv.description) field(w, 13, words_of(Bytes(inv.description->begin(), inv.description->end())));
    field(w, 19, words_of(pub));
    field(w, 6, int_words(inv.expiry));
    field(w, 24, int_words(inv.minFinalCltvExpiryDelta));
    Bytes signed_data(hrp.begin(), hrp.end()), body;
    convert_bits(w, 5, 8, true, body);
    signed_data.insert(signed_data.end(), body.begin(), body.end());
    Bytes sig = words_of(sign_recoverable(priv, sha256(signed_data)));
    w.insert(w.end(), sig.begin(), sig.end());
    inv.bolt11 = bech32_encode(hrp, w);
    return inv.bolt11;
}

void write_invoice(Writer& w, const Invoice& inv) {
    w.str(inv.bolt11);
    w.i32(inv.network + 1);
    w.str(inv.payeePubkey);
    w.str(inv.paymentHash);
    w.opt_str(inv.description);
    w.opt_u64(inv.amountMsat);
    w.u64(inv.timestamp);
    w.u64(inv.expiry);
    w.i32((int32_t)inv.routingHints.size());
    for (const auto& hint : inv.routingHints) {
        w.i32((int32_t)hint.size());
        for (const auto& h : hint) {
            w.str(h.srcNodeId);
            w.str(h.shortChannelId);
            w.u32(h.feesBaseMsat);
            w.u32(h.feesProportionalMillionths);
            w.u64(h.cltvExpiryDelta);
            w.opt_u64(std::nullopt);
            w.opt_u64(std::nullopt);
        }
    }
    w.u64(inv.minFinalCltvExpiryDelta);
}
