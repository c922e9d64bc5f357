// A plain stand-in for the SDK's native Lightning core (bralatra_sdk_bindings): a per-node ledger kept
// in the config's working directory, and plain HTTP to LNURL services. Not a Lightning node.
// This header is what the stand-in's source files share.
#pragma once
#include <cstdint>
#include <map>
#include <mutex>
#include <optional>
#include <string>
#include <type_traits>
#include <vector>
#include <nlohmann/json.hpp>

using json = nlohmann::json;
using Bytes = std::vector<uint8_t>;
struct Node;

extern "C" {
struct RustBuffer { uint64_t capacity; uint64_t len; uint8_t* data; };
struct ForeignBytes { int32_t len; uint8_t* data; };
struct RustCallStatus { int8_t code; RustBuffer error_buf; };
}

// Error reported through the call status as code 1: i32 tag (from 1) + string message.
struct FfiError { int32_t tag; std::string message; };
// Tags of the error types (see the C# converters).
enum SdkErr { SDK_GENERIC = 1, SDK_SERVICE_CONNECTIVITY = 2 };
enum SendErr { SEND_ALREADY_PAID = 1, SEND_GENERIC, SEND_INVALID_AMOUNT, SEND_INVALID_INVOICE, SEND_INVALID_NETWORK,
    SEND_INVOICE_EXPIRED, SEND_PAYMENT_FAILED, SEND_PAYMENT_TIMEOUT, SEND_ROUTE_NOT_FOUND, SEND_ROUTE_TOO_EXPENSIVE,
    SEND_SERVICE_CONNECTIVITY, SEND_INSUFFICIENT_BALANCE };

// Big-endian serialization in the converters' wire format.
struct Writer {
    Bytes b;
    void u8(uint8_t v);
    void u16(uint16_t v);
    void u32(uint32_t v);
    void i32(int32_t v) { u32((uint32_t)v); }
    void u64(uint64_t v);
    void i64(int64_t v) { u64((uint64_t)v); }
    void f64(double v);
    void boolean(bool v) { u8(v ? 1 : 0); }
    void str(const std::string& s);
    void bytes(const Bytes& v);
    void opt_str(const std::optional<std::string>& s);
    void opt_u64(const std::optional<uint64_t>& v);
};
struct Reader {
    const uint8_t* p; size_t n; size_t pos = 0;
    uint8_t u8();
    uint16_t u16();
    uint32_t u32();
    int32_t i32() { return (int32_t)u32(); }
    uint64_t u64();
    int64_t i64() { return (int64_t)u64(); }
    double f64();
    bool boolean() { return u8() != 0; }
    std::string str();
    Bytes bytes();
    std::optional<std::string> opt_str();
    std::optional<uint64_t> opt_u64();
};
RustBuffer to_buffer(const Bytes& b);        // malloc'd, handed to the managed side
Bytes take_bytes(RustBuffer buf);            // copies and frees a buffer given to native code
std::string take_string(RustBuffer buf);     // a top-level string argument (raw UTF-8), freed

// Logs a line to the registered LogStream, if any.
void log_line(const std::string& line, const std::string& level = "INFO");

inline std::string lower(std::string s) {
    for (auto& c : s) c = (char)std::tolower((unsigned char)c);
    return s;
}

// Runs a call body: FfiError -> status 1 (tag + message), other exceptions -> status 2; logs a line.
template <class F> auto served(RustCallStatus* st, const char* name, F body) -> decltype(body()) {
    using R = decltype(body());
    try {
        if constexpr (std::is_void_v<R>) { body(); log_line(std::string(name) + ": ok"); return; }
        else { R r = body(); log_line(std::string(name) + ": ok"); return r; }
    } catch (const FfiError& e) {
        log_line(std::string(name) + " refused: " + e.message, "WARN");
        Writer w;
        w.i32(e.tag);
        w.str(e.message);
        st->code = 1;
        st->error_buf = to_buffer(w.b);
    } catch (const std::exception& e) {
        log_line(std::string(name) + " failed: " + e.what(), "ERROR");
        std::string m = e.what();
        st->code = 2;
        st->error_buf = to_buffer(Bytes(m.begin(), m.end()));
    }
    if constexpr (!std::is_void_v<R>) return R{};
}

void set_log_handle(uint64_t handle);        // frees the previous LogStream handle
void free_listener(uint64_t handle);         // the EventListener's uniffiFree
void node_retain(Node* n);                   // one more reference to a node object (connect, clone)

// Hex and hashing (libcrypto).
std::string to_hex(const Bytes& b);
Bytes from_hex(const std::string& s);        // empty on bad input
Bytes sha256(const Bytes& b);
Bytes hmac_sha256(const Bytes& key, const Bytes& msg);
Bytes random_bytes(size_t n);
// secp256k1 keys: a 32-byte private key gives its 33-byte compressed public key; DER ECDSA signature
// of a 32-byte digest.
Bytes pubkey_of(const Bytes& priv);
Bytes sign_digest(const Bytes& priv, const Bytes& digest32);
// Compact recoverable signature of a 32-byte digest: r(32) s(32) recid(1).
Bytes sign_recoverable(const Bytes& priv, const Bytes& digest32);

// bech32 / bech32m; data is 5-bit groups. decode accepts any length (LNURL and BOLT11 are long).
bool bech32_decode(const std::string& s, std::string& hrp, Bytes& data5);
std::string bech32_encode(const std::string& hrp, const Bytes& data5, bool bech32m = false);
bool convert_bits(const Bytes& in, int from, int to, bool pad, Bytes& out);

// Networks, as the C# enum Network: 0 Bitcoin, 1 Testnet, 2 Signet, 3 Regtest.
enum NetworkId { NET_BITCOIN = 0, NET_TESTNET = 1, NET_SIGNET = 2, NET_REGTEST = 3 };

// BOLT11.
struct Hop { std::string srcNodeId; std::string shortChannelId; uint32_t feesBaseMsat; uint32_t feesProportionalMillionths; uint64_t cltvExpiryDelta; };
struct Invoice {
    std::string bolt11; int network = NET_BITCOIN; std::string payeePubkey; std::string paymentHash;
    std::optional<std::string> description; std::optional<uint64_t> amountMsat;
    uint64_t timestamp = 0; uint64_t expiry = 3600; std::vector<std::vector<Hop>> routingHints; uint64_t minFinalCltvExpiryDelta = 18;
};
bool bolt11_decode(const std::string& s, Invoice& inv, std::string& err);
// Fills inv.bolt11; signs with priv (no one checks the signature).
std::string bolt11_encode(Invoice& inv, const Bytes& priv);
void write_invoice(Writer& w, const Invoice& inv);  // LnInvoice

// Plain HTTP/1.0 GET to the host and port of an http(s) URL (https is fetched as plain HTTP).
struct HttpResponse { int status = 0; std::string body; };
bool http_get(const std::string& url, HttpResponse& out, std::string& err);
std::string url_encode(const std::string& s);

// A connected node: its ledger lives in <workingDir>/node.json.
struct Node {
    std::mutex mu;
    std::string workingDir; std::string serverUrl; int network = NET_BITCOIN; std::string apiKey;
    double maxfeePercent = 1.0;
    Bytes seed; Bytes priv; std::string id;   // id = hex of the compressed public key
    uint64_t listener = 0;
    json state;                               // {"balanceMsat":..,"payments":[..]}
    bool connected = true;                    // false after disconnect
    void save();
    void emit(const Writer& event);           // serialized BralatraEvent to the listener
};
// The node_* functions below lock node.mu themselves (call them without holding it) and raise their
// events after unlocking, so a listener may call back into the node.
// Pays a decoded invoice as send_payment does; returns the serialized Payment's json record.
// Throws FfiError with a SendErr tag on refusal.
json node_pay_invoice(Node& node, const Invoice& inv, std::optional<uint64_t> amountMsat, std::optional<std::string> label);
// Creates an invoice of the node for amountMsat, unpaid.
Invoice node_create_invoice(Node& node, uint64_t amountMsat, const std::string& description);
// Credits a received payment for an invoice of the node and raises InvoicePaid.
json node_receive(Node& node, const Invoice& inv);
void write_payment(Writer& w, const json& payment);  // Payment
