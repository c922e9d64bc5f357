// A plain stand-in for the SDK core's codecs: the big-endian buffer format of the bindings, hex, hashes,
// secp256k1 keys and signatures (libcrypto), and bech32. Not a crypto library.
#include "stub.h"
#include <cstdlib>
#include <cstring>
#include <stdexcept>
#include <openssl/bn.h>
#include <openssl/ec.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/obj_mac.h>
#include <openssl/rand.h>
#include <openssl/sha.h>

void Writer::u8(uint8_t v) { b.push_back(v); }
void Writer::u16(uint16_t v) { u8(v >> 8); u8(v & 0xff); }
void Writer::u32(uint32_t v) { u16(v >> 16); u16(v & 0xffff); }
void Writer::u64(uint64_t v) { u32(v >> 32); u32(v & 0xffffffff); }
void Writer::f64(double v) { uint64_t x; std::memcpy(&x, &v, 8); u64(x); }
void Writer::str(const std::string& s) { i32((int32_t)s.size()); b.insert(b.end(), s.begin(), s.end()); }
void Writer::bytes(const Bytes& v) { i32((int32_t)v.size()); b.insert(b.end(), v.begin(), v.end()); }
void Writer::opt_str(const std::optional<std::string>& s) { u8(s ? 1 : 0); if (s) str(*s); }
void Writer::opt_u64(const std::optional<uint64_t>& v) { u8(v ? 1 : 0); if (v) u64(*v); }

uint8_t Reader::u8() {
    if (pos >= n) throw std::out_of_range("buffer too short");
    return p[pos++];
}
uint16_t Reader::u16() { uint16_t h = u8(); return (uint16_t)(h << 8 | u8()); }
uint32_t Reader::u32() { uint32_t h = u16(); return h << 16 | u16(); }
uint64_t Reader::u64() { uint64_t h = u32(); return h << 32 | u32(); }
double Reader::f64() { uint64_t x = u64(); double v; std::memcpy(&v, &x, 8); return v; }
std::string Reader::str() {
    int32_t len = i32();
    if (len < 0 || (size_t)len > n - pos) throw std::out_of_range("bad string length");
    std::string s((const char*)p + pos, (size_t)len);
    pos += (size_t)len;
    return s;
}
Bytes Reader::bytes() { std::string s = str(); return Bytes(s.begin(), s.end()); }
std::optional<std::string> Reader::opt_str() { if (u8()) return str(); return std::nullopt; }
std::optional<uint64_t> Reader::opt_u64() { if (u8()) return u64(); return std::nullopt; }

RustBuffer to_buffer(const Bytes& b) {
    auto* d = (uint8_t*)std::malloc(b.empty() ? 1 : b.size());
    if (!b.empty()) std::memcpy(d, b.data(), b.size());
    return RustBuffer{b.size(), b.size(), d};
}
Bytes take_bytes(RustBuffer buf) {
    Bytes b(buf.data, buf.data + (buf.data ? buf.len : 0));
    std::free(buf.data);
    return b;
}
std::string take_string(RustBuffer buf) { Bytes b = take_bytes(buf); return std::string(b.begin(), b.end()); }

std::string to_hex(const Bytes& b) {
    static const char* d = "0123456789abcdef";
    std::string s;
    for (uint8_t x : b) { s += d[x >> 4]; s += d[x & 15]; }
    return s;
}
Bytes from_hex(const std::string& s) {
    if (s.size() % 2) return {};
    Bytes b;
    for (size_t i = 0; i < s.size(); i += 2) {
        auto nib = [](char c) { return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1; };
        int h = nib(s[i]), l = nib(s[i + 1]);
        if (h < 0 || l < 0) return {};
        b.push_back((uint8_t)(h << 4 | l));
    }
    return b;
}
Bytes sha256(const Bytes& b) { Bytes h(32); SHA256(b.data(), b.size(), h.data()); return h; }
Bytes hmac_sha256(const Bytes& key, const Bytes& msg) {
    Bytes h(32); unsigned int len = 32;
    HMAC(EVP_sha256(), key.data(), (int)key.size(), msg.data(), msg.size(), h.data(), &len);
    return h;
}
Bytes random_bytes(size_t n) { Bytes b(n); RAND_bytes(b.data(), (int)n); return b; }

namespace {
struct Curve {
    EC_GROUP* g = EC_GROUP_new_by_curve_name(NID_secp256k1);
    BIGNUM* order = BN_new();
    Curve() { EC_GROUP_get_order(g, order, nullptr); }
};
const Curve& curve() { static Curve c; return c; }
Bytes bn32(const BIGNUM* x) { Bytes b(32); BN_bn2binpad(x, b.data(), 32); return b; }

// ECDSA over secp256k1 with a random nonce and low s; returns r, s and the recovery id.
void ecdsa(const Bytes& priv, const Bytes& digest, Bytes& r_out, Bytes& s_out, int& recid) {
    const Curve& c = curve();
    BN_CTX* ctx = BN_CTX_new();
    BIGNUM *d = BN_bin2bn(priv.data(), (int)priv.size(), nullptr), *z = BN_bin2bn(digest.data(), 32, nullptr);
    BIGNUM *k = BN_new(), *x = BN_new(), *y = BN_new(), *r = BN_new(), *s = BN_new(), *half = BN_new();
    EC_POINT* R = EC_POINT_new(c.g);
    do {
        BN_rand_range(k, c.order);
        EC_POINT_mul(c.g, R, k, nullptr, nullptr, ctx);
        EC_POINT_get_affine_coordinates(c.g, R, x, y, ctx);
        BN_nnmod(r, x, c.order, ctx);
        BN_mod_mul(s, r, d, c.order, ctx);        // r*d
        BN_mod_add(s, s, z, c.order, ctx);        // z + r*d
        BN_mod_inverse(k, k, c.order, ctx);
        BN_mod_mul(s, s, k, c.order, ctx);        // k^-1 (z + r*d)
    } while (BN_is_zero(r) || BN_is_zero(s));
    recid = (BN_is_odd(y) ? 1 : 0) | (BN_cmp(x, c.order) >= 0 ? 2 : 0);
    BN_rshift1(half, c.order);
    if (BN_cmp(s, half) > 0) { BN_sub(s, c.order, s); recid ^= 1; }
    r_out = bn32(r); s_out = bn32(s);
    EC_POINT_free(R);
    for (BIGNUM* v : {d, z, k, x, y, r, s, half}) BN_free(v);
    BN_CTX_free(ctx);
}
}  // namespace

Bytes pubkey_of(const Bytes& priv) {
    const Curve& c = curve();
    BIGNUM* d = BN_bin2bn(priv.data(), (int)priv.size(), nullptr);
    EC_POINT* P = EC_POINT_new(c.g);
    EC_POINT_mul(c.g, P, d, nullptr, nullptr, nullptr);
    Bytes out(33);
    EC_POINT_point2oct(c.g, P, POINT_CONVERSION_COMPRESSED, out.data(), out.size(), nullptr);
    EC_POINT_free(P);
    BN_free(d);
    return out;
}

Bytes sign_recoverable(const Bytes& priv, const Bytes& digest32) {
    Bytes r, s; int recid;
    ecdsa(priv, digest32, r, s, recid);
    r.insert(r.end(), s.begin(), s.end());
    r.push_back((uint8_t)recid);
    return r;
}

Bytes sign_digest(const Bytes& priv, const Bytes& digest32) {
    Bytes r, s; int recid;
    ecdsa(priv, digest32, r, s, recid);
    auto der_int = [](Bytes v) {
        while (v.size() > 1 && v[0] == 0 && !(v[1] & 0x80)) v.erase(v.begin());
        if (v[0] & 0x80) v.insert(v.begin(), 0);
        v.insert(v.begin(), (uint8_t)v.size());
        v.insert(v.begin(), 0x02);
        return v;
    };
    Bytes body = der_int(r), si = der_int(s);
    body.insert(body.end(), si.begin(), si.end());
    body.insert(body.begin(), (uint8_t)body.size());
    body.insert(body.begin(), 0x30);
    return body;
}

namespace {
const char* CHARSET = "qpzry9x8gf2tvdw0s3jn54khce6mua7l";
uint32_t polymod(const Bytes& v) {
    static const uint32_t G[5] = {0x3b6a57b2, 0x26508e6d, 0x1ea119fa, 0x3d4233dd, 0x2a1462b3};
    uint32_t chk = 1;
    for (uint8_t x : v) {
        uint8_t top = chk >> 25;
        chk = (chk & 0x1ffffff) << 5 ^ x;
        for (int i = 0; i < 5; i++) if (top >> i & 1) chk ^= G[i];
    }
    return chk;
}
Bytes hrp_expand(const std::string& hrp) {
    Bytes v;
    for (char c : hrp) v.push_back((uint8_t)c >> 5);
    v.push_back(0);
    for (char c : hrp) v.push_back((uint8_t)c & 31);
    return v;
}
}  // namespace

bool bech32_decode(const std::string& in, std::string& hrp, Bytes& data5) {
    bool lower = false, upper = false;
    for (char c : in) { if (c < 33 || c > 126) return false; lower |= c >= 'a' && c <= 'z'; upper |= c >= 'A' && c <= 'Z'; }
    if (lower && upper) return false;
    std::string s = in;
    for (auto& c : s) c = (char)std::tolower((unsigned char)c);
    size_t sep = s.rfind('1');
    if (sep == std::string::npos || sep == 0 || sep + 7 > s.size()) return false;
    Bytes v;
    for (size_t i = sep + 1; i < s.size(); i++) {
        const char* p = std::strchr(CHARSET, s[i]);
        if (!p) return false;
        v.push_back((uint8_t)(p - CHARSET));
    }
    Bytes all = hrp_expand(s.substr(0, sep));
    all.insert(all.end(), v.begin(), v.end());
    uint32_t pm = polymod(all);
    if (pm != 1 && pm != 0x2bc830a3) return false;
    hrp = s.substr(0, sep);
    data5.assign(v.begin(), v.end() - 6);
    return true;
}

std::string bech32_encode(const std::string& hrp, const Bytes& data5, bool bech32m) {
    Bytes all = hrp_expand(hrp);
    all.insert(all.end(), data5.begin(), data5.end());
    all.insert(all.end(), 6, 0);
    uint32_t pm = polymod(all) ^ (bech32m ? 0x2bc830a3 : 1);
    std::string s = hrp + "1";
    for (uint8_t x : data5) s += CHARSET[x];
    for (int i = 0; i < 6; i++) s += CHARSET[(pm >> (5 * (5 - i))) & 31];
    return s;
}

bool convert_bits(const Bytes& in, int from, int to, bool pad, Bytes& out) {
    uint32_t acc = 0; int bits = 0; const uint32_t maxv = (1u << to) - 1;
    out.clear();
    for (uint8_t x : in) {
        if (x >> from) return false;
        acc = acc << from | x; bits += from;
        while (bits >= to) { bits -= to; out.push_back((uint8_t)(acc >> bits & maxv)); }
        acc &= (1u << bits) - 1;
    }
    if (pad) { if (bits) out.push_back((uint8_t)(acc << (to - bits) & maxv)); }
    else if (bits >= from || (acc << (to - bits) & maxv)) return false;
    return true;
}
