// A plain stand-in for the SDK core's input parser (parse_input): bitcoin addresses and BIP21 URIs, BOLT11
// invoices, node ids, plain URLs and LNURLs (fetched over plain HTTP). Not the SDK's parser.
#include "stub.h"
#include <cctype>
#include <cstring>

namespace {

bool starts_with(const std::string& s, const char* p) { return s.compare(0, std::strlen(p), p) == 0; }

std::string pct_decode(const std::string& s) {
    std::string out;
    for (size_t i = 0; i < s.size(); i++) {
        if (s[i] == '%' && i + 2 < s.size() && std::isxdigit((unsigned char)s[i + 1]) && std::isxdigit((unsigned char)s[i + 2])) {
            out += (char)std::stoi(s.substr(i + 1, 2), nullptr, 16);
            i += 2;
        } else out += s[i];
    }
    return out;
}

// The value of a query parameter (percent-decoded), if present.
std::optional<std::string> query_param(const std::string& query, const std::string& key) {
    size_t pos = 0;
    while (pos <= query.size()) {
        size_t amp = query.find('&', pos);
        std::string part = query.substr(pos, amp == std::string::npos ? std::string::npos : amp - pos);
        size_t eq = part.find('=');
        if (part.substr(0, eq) == key) return pct_decode(eq == std::string::npos ? "" : part.substr(eq + 1));
        if (amp == std::string::npos) break;
        pos = amp + 1;
    }
    return std::nullopt;
}

struct Url { std::string host, query; };
// An http(s) URL with a host: its host (no port) and query.
bool parse_url(const std::string& u, Url& out) {
    size_t sep = u.find("://");
    if (sep == std::string::npos) return false;
    std::string scheme = lower(u.substr(0, sep));
    if (scheme != "http" && scheme != "https") return false;
    size_t start = sep + 3, end = u.find_first_of("/?#", start);
    std::string authority = u.substr(start, end == std::string::npos ? std::string::npos : end - start);
    out.host = authority.substr(0, authority.rfind(':'));
    if (out.host.empty() || authority.find_first_of(" @") != std::string::npos) return false;
    std::string rest = u.substr(0, u.find('#'));
    size_t q = rest.find('?', start);
    out.query = q == std::string::npos ? "" : rest.substr(q + 1);
    return true;
}

bool base58check(const std::string& s, Bytes& out) {
    static const char* alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
    Bytes num;  // big-endian base-256
    for (char c : s) {
        const char* p = std::strchr(alphabet, c);
        if (!p || !c) return false;
        int carry = (int)(p - alphabet);
        for (auto it = num.rbegin(); it != num.rend(); ++it) {
            carry += *it * 58;
            *it = (uint8_t)carry;
            carry >>= 8;
        }
        for (; carry; carry >>= 8) num.insert(num.begin(), (uint8_t)carry);
    }
    size_t zeros = 0;
    while (zeros < s.size() && s[zeros] == '1') zeros++;
    num.insert(num.begin(), zeros, 0);
    if (num.size() < 5) return false;
    Bytes payload(num.begin(), num.end() - 4);
    Bytes check = sha256(sha256(payload));
    if (!std::equal(check.begin(), check.begin() + 4, num.end() - 4)) return false;
    out = payload;
    return true;
}

// The network of an on-chain address, or -1.
int address_network(const std::string& a) {
    std::string hrp;
    Bytes data5, prog;
    if (bech32_decode(lower(a), hrp, data5)) {
        int net = hrp == "bc" ? NET_BITCOIN : hrp == "tb" ? NET_TESTNET : hrp == "bcrt" ? NET_REGTEST : -1;
        if (net < 0 || data5.empty() || data5[0] > 16) return -1;
        if (!convert_bits(Bytes(data5.begin() + 1, data5.end()), 5, 8, false, prog)) return -1;
        if (prog.size() < 2 || prog.size() > 40 || (data5[0] == 0 && prog.size() != 20 && prog.size() != 32)) return -1;
        return net;
    }
    Bytes payload;
    if (!base58check(a, payload) || payload.size() != 21) return -1;
    if (payload[0] == 0 || payload[0] == 5) return NET_BITCOIN;
    if (payload[0] == 111 || payload[0] == 196) return NET_TESTNET;
    return -1;
}

// A BTC decimal amount in satoshi.
uint64_t btc_to_sat(const std::string& s) {
    size_t dot = s.find('.');
    std::string whole = s.substr(0, dot), frac = dot == std::string::npos ? "" : s.substr(dot + 1);
    if ((whole.empty() && frac.empty()) || whole.size() > 8 || frac.size() > 8 ||
        (whole + frac).find_first_not_of("0123456789") != std::string::npos)
        throw FfiError{SDK_GENERIC, "invalid amount in bitcoin URI: " + s};
    frac.resize(8, '0');
    return std::stoull("0" + whole) * 100000000ULL + std::stoull(frac);
}

Writer bitcoin_uri(const std::string& s) {
    std::string rest = s.substr(s.find(':') + 1);
    size_t q = rest.find('?');
    std::string address = rest.substr(0, q), query = q == std::string::npos ? "" : rest.substr(q + 1);
    int net = address_network(address);
    if (net < 0) throw FfiError{SDK_GENERIC, "not a bitcoin address: " + address};
    Writer w;
    w.i32(1);
    w.str(address);
    w.i32(net + 1);
    auto amount = query_param(query, "amount");
    w.opt_u64(amount ? std::optional<uint64_t>(btc_to_sat(*amount)) : std::nullopt);
    w.opt_str(query_param(query, "label"));
    w.opt_str(query_param(query, "message"));
    return w;
}

// An LNURL given as its URL: tag=login is answered from the URL itself, anything else is fetched.
Writer lnurl(const std::string& url, const std::optional<std::string>& lnAddress) {
    Url u;
    if (!parse_url(url, u)) throw FfiError{SDK_GENERIC, "invalid LNURL: " + url};
    Writer w;
    if (query_param(u.query, "tag") == std::optional<std::string>("login")) {
        auto k1 = query_param(u.query, "k1");
        if (!k1 || from_hex(*k1).size() != 32) throw FfiError{SDK_GENERIC, "LNURL-auth without a valid k1: " + url};
        w.i32(7);
        w.str(*k1);
        w.opt_str(query_param(u.query, "action"));
        w.str(u.host);
        w.str(url);
        return w;
    }
    HttpResponse resp;
    std::string err;
    if (!http_get(url, resp, err)) throw FfiError{SDK_SERVICE_CONNECTIVITY, "LNURL service unreachable: " + err};
    try {
        json j = json::parse(resp.body);
        if (j.value("status", "") == "ERROR") {
            w.i32(8);
            w.str(j.value("reason", "unknown error"));
            return w;
        }
        std::string tag = j.value("tag", "");
        if (tag == "payRequest") {
            w.i32(5);
            w.str(j.at("callback").get<std::string>());
            w.u64(j.at("minSendable").get<uint64_t>());
            w.u64(j.at("maxSendable").get<uint64_t>());
            w.str(j.at("metadata").get<std::string>());
            w.u16(j.value("commentAllowed", (uint16_t)0));
            w.str(u.host);
            w.boolean(j.value("allowsNostr", false));
            w.opt_str(j.contains("nostrPubkey") && j["nostrPubkey"].is_string() ? std::optional<std::string>(j["nostrPubkey"].get<std::string>()) : std::nullopt);
            w.opt_str(lnAddress);
            w.opt_str(std::nullopt);  // bip353Address
            return w;
        }
        if (tag == "withdrawRequest") {
            w.i32(6);
            w.str(j.at("callback").get<std::string>());
            w.str(j.at("k1").get<std::string>());
            w.str(j.value("defaultDescription", ""));
            w.u64(j.at("minWithdrawable").get<uint64_t>());
            w.u64(j.at("maxWithdrawable").get<uint64_t>());
            return w;
        }
        throw FfiError{SDK_GENERIC, "unsupported LNURL tag '" + tag + "' from " + url};
    } catch (const json::exception& e) {
        throw FfiError{SDK_GENERIC, "invalid LNURL answer (HTTP " + std::to_string(resp.status) + ") from " + url + ": " + e.what()};
    }
}

Writer parse(std::string s) {
    s.erase(0, s.find_first_not_of(" \t\r\n"));
    s.erase(s.find_last_not_of(" \t\r\n") + 1);
    if (s.empty()) throw FfiError{SDK_GENERIC, "empty input"};
    std::string l = lower(s);
    if (starts_with(l, "bitcoin:")) return bitcoin_uri(s);
    if (starts_with(l, "lightning:")) {
        s = s.substr(10);
        l = l.substr(10);
    }
    if (starts_with(l, "lnurl1")) {
        std::string hrp;
        Bytes data5, raw;
        if (!bech32_decode(l, hrp, data5) || hrp != "lnurl" || !convert_bits(data5, 5, 8, false, raw))
            throw FfiError{SDK_GENERIC, "invalid bech32 LNURL"};
        return lnurl(std::string(raw.begin(), raw.end()), std::nullopt);
    }
    for (const char* scheme : {"lnurlp://", "lnurlw://", "keyauth://"})
        if (starts_with(l, scheme)) return lnurl("http://" + s.substr(std::strlen(scheme)), std::nullopt);
    if (starts_with(l, "ln") && l.find('@') == std::string::npos) {  // not a lightning address whose user starts with "ln"
        Invoice inv;
        std::string err;
        if (!bolt11_decode(l, inv, err)) throw FfiError{SDK_GENERIC, "invalid BOLT11 invoice: " + err};
        Writer w;
        w.i32(2);
        write_invoice(w, inv);
        return w;
    }
    if (s.size() == 66 && (starts_with(s, "02") || starts_with(s, "03")) && from_hex(s).size() == 33) {
        Writer w;
        w.i32(3);
        w.str(s);
        return w;
    }
    if (address_network(s) >= 0) return bitcoin_uri("bitcoin:" + s);
    Url u;
    if (parse_url(s, u)) {
        if (query_param(u.query, "tag") == std::optional<std::string>("login")) return lnurl(s, std::nullopt);
        Writer w;
        w.i32(4);
        w.str(s);
        return w;
    }
    size_t at = s.find('@');
    if (at != std::string::npos && at > 0 && at + 1 < s.size() && s.find('@', at + 1) == std::string::npos &&
        s.find_first_of("/?# ") == std::string::npos)
        return lnurl("http://" + s.substr(at + 1) + "/.well-known/lnurlp/" + s.substr(0, at), s);
    throw FfiError{SDK_GENERIC, "unrecognized input: " + s};
}

}  // namespace

extern "C" RustBuffer uniffi_bralatra_sdk_bindings_fn_func_parse_input(RustBuffer s, RustCallStatus* st) {
    std::string input = take_string(s);
    return served(st, "parse_input", [&] { return to_buffer(parse(input).b); });
}
