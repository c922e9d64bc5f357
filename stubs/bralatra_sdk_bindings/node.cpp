// A plain stand-in for the SDK core's node and its services: a per-node ledger (balance, payments,
// metadata, invoices) in <workingDir>/node.json, a static backup file beside it, an LSP whose key and
// fee menu are derived from the server URL, and swaps in and out computed from the node's key and
// ledger. New nodes open with BRALATRA_OPENING_BALANCE_MSAT (default 1000000000 msat) in their channel.
// Not a Lightning node: nothing leaves the machine.
#include "stub.h"
#include <algorithm>
#include <cstdlib>
#include <ctime>
#include <filesystem>
#include <fstream>
#include <sstream>
#include <openssl/evp.h>

namespace fs = std::filesystem;

namespace {
enum { PAY_SENT = 1, PAY_RECEIVED = 2 };                         // PaymentType wire tags
enum { STATUS_COMPLETE = 2 };                                    // PaymentStatus wire tag
enum { EV_SYNCED = 1, EV_INVOICE_PAID = 2, EV_PAYMENT_SUCCEED = 3 };  // BralatraEvent tags
const char* NETWORK_NAMES[] = {"bitcoin", "testnet", "signet", "regtest"};
const char* ADDRESS_HRPS[] = {"bc", "tb", "tb", "bcrt"};
const uint64_t SWAP_OUT_MIN_SAT = 50000, SWAP_OUT_MAX_SAT = 10000000;
const int64_t SWAP_IN_MIN_SAT = 10000, SWAP_IN_MAX_SAT = 4000000;

int64_t now() { return (int64_t)std::time(nullptr); }

Node& live(void* ptr, int generic_tag) {
    Node& n = *(Node*)ptr;
    if (!n.connected) throw FfiError{generic_tag, "the node is disconnected"};
    return n;
}

Bytes str_bytes(const std::string& s) { return Bytes(s.begin(), s.end()); }

// The LSP of a server URL: its key, and its host.
Bytes lsp_priv(const Node& n) { return sha256(str_bytes("lsp:" + n.serverUrl)); }
std::string url_host(const std::string& url) {
    size_t s = url.find("://");
    s = s == std::string::npos ? 0 : s + 3;
    return url.substr(s, url.find_first_of("/?#", s) - s);
}

std::string iso_time(int64_t t) {
    time_t tt = (time_t)t;
    tm g{};
    gmtime_r(&tt, &g);
    char buf[32];
    std::strftime(buf, sizeof buf, "%Y-%m-%dT%H:%M:%S.000Z", &g);
    return buf;
}

struct FeeParams { uint64_t minMsat; uint32_t proportional; std::string validUntil; uint32_t maxIdleTime, maxClientToSelfDelay; std::string promise; };
std::string promise_of(const Node& n, const FeeParams& p) {
    std::ostringstream o;
    o << p.minMsat << '|' << p.proportional << '|' << p.validUntil << '|' << p.maxIdleTime << '|' << p.maxClientToSelfDelay;
    return to_hex(hmac_sha256(lsp_priv(n), str_bytes(o.str())));
}
void write_fee_params(Writer& w, const FeeParams& p) {
    w.u64(p.minMsat); w.u32(p.proportional); w.str(p.validUntil); w.u32(p.maxIdleTime); w.u32(p.maxClientToSelfDelay); w.str(p.promise);
}

json new_payment(const std::string& id, int type, uint64_t amount, uint64_t fee, const std::optional<std::string>& desc,
                 const std::optional<std::string>& label) {
    json p = {{"id", id}, {"type", type}, {"time", now()}, {"amountMsat", amount}, {"feeMsat", fee}, {"status", STATUS_COMPLETE}};
    if (desc) p["description"] = *desc;
    if (label) p["label"] = *label;
    return p;
}

Writer event(int tag, const json* payment) {
    Writer w;
    w.i32(tag);
    if (payment) write_payment(w, *payment);
    return w;
}

// Debits amount + fee for a sent payment (node.mu held); refusals carry the given error tags.
json debit(Node& n, json p, int insufficient_tag, int too_expensive_tag) {
    uint64_t amount = p["amountMsat"], fee = p["feeMsat"], balance = n.state["balanceMsat"];
    if ((double)fee > (double)amount * n.maxfeePercent / 100.0)
        throw FfiError{too_expensive_tag, "the fee of " + std::to_string(fee) + " msat is over " + std::to_string(n.maxfeePercent) +
                                              "% of " + std::to_string(amount) + " msat"};
    if (amount + fee > balance)
        throw FfiError{insufficient_tag, "insufficient balance: " + std::to_string(amount + fee) + " msat needed, " +
                                             std::to_string(balance) + " msat available"};
    n.state["balanceMsat"] = balance - amount - fee;
    n.state["payments"].push_back(p);
    n.save();
    return p;
}

// Whether a JSON path ("a.b", "$.a.b", "[*]" over arrays) reaches the value somewhere in doc.
bool path_matches(const json& doc, std::string path, const json& value) {
    if (path.rfind("$.", 0) == 0) path = path.substr(2);
    else if (path.rfind("$", 0) == 0) path = path.substr(1);
    std::vector<const json*> cur{&doc};
    std::stringstream ss(path);
    for (std::string seg; std::getline(ss, seg, '.');) {
        size_t br = seg.find('[');
        std::string name = seg.substr(0, br), rest = br == std::string::npos ? "" : seg.substr(br);
        std::vector<const json*> next;
        for (const json* j : cur) {
            if (name.empty()) next.push_back(j);
            else if (j->is_object() && j->contains(name)) next.push_back(&(*j)[name]);
        }
        for (; !rest.empty(); rest = rest.substr(3)) {
            if (rest.rfind("[*]", 0) != 0) throw FfiError{SDK_GENERIC, "unsupported JSON path: " + path};
            std::vector<const json*> items;
            for (const json* j : next) if (j->is_array()) for (const auto& e : *j) items.push_back(&e);
            next = items;
        }
        cur = next;
    }
    return std::any_of(cur.begin(), cur.end(), [&](const json* j) { return *j == value; });
}

bool segwit_address_ok(const std::string& addr, int network) {
    std::string hrp;
    Bytes d, prog;
    if (!bech32_decode(addr, hrp, d) || d.empty() || hrp != ADDRESS_HRPS[network] || d[0] > 16) return false;
    if (!convert_bits(Bytes(d.begin() + 1, d.end()), 5, 8, false, prog) || prog.size() < 2 || prog.size() > 40) return false;
    if (d[0] == 0 && prog.size() != 20 && prog.size() != 32) return false;
    return bech32_encode(hrp, d, d[0] > 0) == lower(addr);  // v0 uses bech32, v1+ bech32m
}

std::string zbase32(const Bytes& b) {
    static const char* alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";
    Bytes w;
    convert_bits(b, 8, 5, true, w);
    std::string s;
    for (uint8_t x : w) s += alphabet[x];
    return s;
}

uint64_t opening_balance() {
    const char* v = std::getenv("BRALATRA_OPENING_BALANCE_MSAT");
    return v && *v ? std::stoull(v) : 1000000000ULL;
}
}  // namespace

void Node::save() {
    fs::path p = fs::path(workingDir) / "node.json", tmp = p.string() + ".tmp";
    { std::ofstream(tmp) << state.dump(2); }
    fs::rename(tmp, p);
}

void write_payment(Writer& w, const json& p) {
    w.str(p["id"]);
    w.i32(p["type"]);
    w.i64(p["time"]);
    w.u64(p["amountMsat"]);
    w.u64(p["feeMsat"]);
    w.i32(p["status"]);
    w.opt_str(p.contains("description") ? std::optional<std::string>(p["description"]) : std::nullopt);
    w.opt_str(p.contains("metadata") ? std::optional<std::string>(p["metadata"]) : std::nullopt);
    w.u8(p.contains("tlvs") ? 1 : 0);
    if (p.contains("tlvs")) {
        w.i32((int32_t)p["tlvs"].size());
        for (const auto& t : p["tlvs"]) { w.u64(t["fieldNumber"]); w.bytes(from_hex(t["value"])); }
    }
}

json node_pay_invoice(Node& node, const Invoice& inv, std::optional<uint64_t> amountMsat, std::optional<std::string> label) {
    json p;
    {
        std::lock_guard<std::mutex> l(node.mu);
        if (!node.connected) throw FfiError{SEND_GENERIC, "the node is disconnected"};
        if (inv.network != node.network)
            throw FfiError{SEND_INVALID_NETWORK, std::string("the invoice is for ") + NETWORK_NAMES[inv.network] + ", the node runs on " + NETWORK_NAMES[node.network]};
        uint64_t amount = inv.amountMsat.value_or(amountMsat.value_or(0));
        if (amount == 0) throw FfiError{SEND_INVALID_AMOUNT, "the invoice has no amount and no amountMsat was given"};
        if ((int64_t)(inv.timestamp + inv.expiry) < now())
            throw FfiError{SEND_INVOICE_EXPIRED, "the invoice expired at " + iso_time((int64_t)(inv.timestamp + inv.expiry))};
        for (const auto& q : node.state["payments"])
            if (q["id"] == inv.paymentHash && q["type"] == PAY_SENT)
                throw FfiError{SEND_ALREADY_PAID, "the invoice " + inv.paymentHash + " is already paid"};
        // Fee: 0.1% of the amount, plus the hop fees of the cheapest routing hint.
        uint64_t hint_fee = 0;
        for (size_t i = 0; i < inv.routingHints.size(); i++) {
            uint64_t f = 0;
            for (const auto& h : inv.routingHints[i]) f += h.feesBaseMsat + amount * h.feesProportionalMillionths / 1000000;
            hint_fee = i == 0 ? f : std::min(hint_fee, f);
        }
        p = debit(node, new_payment(inv.paymentHash, PAY_SENT, amount, amount / 1000 + hint_fee, inv.description, label),
                  SEND_INSUFFICIENT_BALANCE, SEND_ROUTE_TOO_EXPENSIVE);
    }
    node.emit(event(EV_PAYMENT_SUCCEED, &p));
    return p;
}

Invoice node_create_invoice(Node& node, uint64_t amountMsat, const std::string& description) {
    std::lock_guard<std::mutex> l(node.mu);
    Bytes preimage = random_bytes(32);
    Invoice inv;
    inv.network = node.network;
    inv.paymentHash = to_hex(sha256(preimage));
    inv.description = description;
    inv.amountMsat = amountMsat;
    bolt11_encode(inv, node.priv);
    node.state["invoices"].push_back({{"paymentHash", inv.paymentHash}, {"preimage", to_hex(preimage)}, {"amountMsat", amountMsat},
                                      {"bolt11", inv.bolt11}, {"paid", false}});
    node.save();
    return inv;
}

json node_receive(Node& node, const Invoice& inv) {
    json p;
    {
        std::lock_guard<std::mutex> l(node.mu);
        auto& invoices = node.state["invoices"];
        auto it = std::find_if(invoices.begin(), invoices.end(), [&](const json& i) { return i["paymentHash"] == inv.paymentHash; });
        if (it == invoices.end() || (*it)["paid"]) throw FfiError{SDK_GENERIC, "no unpaid invoice of this node with hash " + inv.paymentHash};
        uint64_t amount = inv.amountMsat.value_or((*it)["amountMsat"].get<uint64_t>());
        (*it)["paid"] = true;
        p = new_payment(inv.paymentHash, PAY_RECEIVED, amount, 0, inv.description, std::nullopt);
        node.state["balanceMsat"] = node.state["balanceMsat"].get<uint64_t>() + amount;
        node.state["payments"].push_back(p);
        node.save();
    }
    node.emit(event(EV_INVOICE_PAID, &p));
    return p;
}

extern "C" {

RustBuffer uniffi_bralatra_sdk_bindings_fn_func_default_config(RustBuffer envType, RustBuffer apiKey, RustBuffer nodeConfig, RustCallStatus* st) {
    Bytes env = take_bytes(envType), nc = take_bytes(nodeConfig);
    std::string key = take_string(apiKey);
    return served(st, "default_config", [&] {
        Reader re{env.data(), env.size()}, rn{nc.data(), nc.size()};
        int32_t e = re.i32();
        if (e != 1 && e != 2) throw FfiError{SDK_GENERIC, "unknown environment type " + std::to_string(e)};
        Writer w;
        w.str(e == 2 ? "https://api.staging.bralatra.invalid" : "https://api.bralatra.invalid");
        w.str(".");
        w.i32(NET_BITCOIN + 1);
        w.u32(60);
        w.opt_str(key);
        w.f64(1.0);
        w.opt_str(rn.opt_str());
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_func_mnemonic_to_seed(RustBuffer phrase, RustCallStatus* st) {
    std::string text = take_string(phrase);
    return served(st, "mnemonic_to_seed", [&] {
        std::istringstream in(text);
        std::string words, word;
        size_t count = 0;
        for (; in >> word; count++) words += (count ? " " : "") + word;
        if (count < 12 || count > 24 || count % 3)
            throw FfiError{SDK_GENERIC, "a mnemonic has 12, 15, 18, 21 or 24 words, this one has " + std::to_string(count)};
        Bytes seed(64);
        PKCS5_PBKDF2_HMAC(words.data(), (int)words.size(), (const unsigned char*)"mnemonic", 8, 2048, EVP_sha512(), 64, seed.data());
        Writer w;
        w.bytes(seed);
        return to_buffer(w.b);
    });
}

void* uniffi_bralatra_sdk_bindings_fn_func_connect(RustBuffer req, uint64_t listener, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "connect", [&]() -> void* {
        auto n = std::make_unique<Node>();
        try {
            Reader r{b.data(), b.size()};
            n->serverUrl = r.str();
            n->workingDir = r.str();
            n->network = r.i32() - 1;
            r.u32();  // paymentTimeoutSec: payments complete at once here
            n->apiKey = r.opt_str().value_or("");
            n->maxfeePercent = r.f64();
            r.opt_str();  // nodeConfig.inviteCode: no node registration here
            n->seed = r.bytes();
            if (n->network < NET_BITCOIN || n->network > NET_REGTEST) throw FfiError{SDK_GENERIC, "unknown network"};
            if (n->seed.size() < 16) throw FfiError{SDK_GENERIC, "the seed has " + std::to_string(n->seed.size()) + " bytes, at least 16 are needed"};
            if (n->workingDir.empty()) n->workingDir = ".";
            std::error_code ec;
            fs::create_directories(n->workingDir, ec);
            if (!fs::is_directory(n->workingDir)) throw FfiError{SDK_GENERIC, "cannot create the working directory " + n->workingDir};
            n->priv = sha256(n->seed);
            n->id = to_hex(pubkey_of(n->priv));
            fs::path file = fs::path(n->workingDir) / "node.json";
            if (fs::exists(file)) {
                std::ifstream in(file);
                n->state = json::parse(in);
                if (n->state["id"] != n->id) throw FfiError{SDK_GENERIC, "the working directory holds another node's state"};
            } else {
                n->state = {{"id", n->id}, {"balanceMsat", opening_balance()}, {"capacityMsat", 2 * opening_balance()},
                            {"swapCounter", 0}, {"payments", json::array()}, {"invoices", json::array()}};
            }
            n->save();
            // Static backup: the node's channel with its LSP.
            std::string lsp = to_hex(pubkey_of(lsp_priv(*n)));
            std::ofstream(fs::path(n->workingDir) / "static_backup")
                << "channel node=" << n->id << " lsp=" << lsp << " outpoint=" << to_hex(sha256(str_bytes(n->id + lsp))) << ":0\n";
        } catch (...) {
            free_listener(listener);
            throw;
        }
        n->listener = listener;
        Node* node = n.release();
        node_retain(node);
        node->emit(event(EV_SYNCED, nullptr));
        return node;
    });
}

void uniffi_bralatra_sdk_bindings_fn_func_set_log_stream(uint64_t logStream, RustCallStatus* st) {
    served(st, "set_log_stream", [&] { set_log_handle(logStream); });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_func_service_health_check(RustBuffer apiKey, RustCallStatus* st) {
    std::string key = take_string(apiKey);
    return served(st, "service_health_check", [&] {
        if (key.find_first_not_of(" \t\r\n") == std::string::npos) throw FfiError{SDK_GENERIC, "an API key is required"};
        Writer w;
        w.i32(1);  // Operational
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_func_static_backup(RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "static_backup", [&] {
        Reader r{b.data(), b.size()};
        fs::path file = fs::path(r.str()) / "static_backup";
        Writer w;
        std::ifstream in(file);
        w.u8(in ? 1 : 0);
        if (in) {
            std::vector<std::string> lines;
            for (std::string line; std::getline(in, line);) if (!line.empty()) lines.push_back(line);
            w.i32((int32_t)lines.size());
            for (const auto& l : lines) w.str(l);
        }
        return to_buffer(w.b);
    });
}

void uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_disconnect(void* ptr, RustCallStatus* st) {
    served(st, "disconnect", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        std::lock_guard<std::mutex> l(n.mu);
        n.save();
        n.connected = false;
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_node_info(void* ptr, RustCallStatus* st) {
    return served(st, "node_info", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        std::lock_guard<std::mutex> l(n.mu);
        uint64_t balance = n.state["balanceMsat"], capacity = n.state["capacityMsat"];
        Writer w;
        w.str(n.id);
        w.u32((uint32_t)(840000 + (now() - 1713571767) / 600));  // one block per 10 minutes since block 840000
        w.u64(balance);
        w.u64(0);
        w.u64(balance * 1000 / 1001);  // the most that leaves room for the 0.1% fee
        w.u64(capacity > balance ? capacity - balance : 0);
        w.i32(1);
        w.str(to_hex(pubkey_of(lsp_priv(n))));
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_lsp_info(void* ptr, RustCallStatus* st) {
    return served(st, "lsp_info", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        Bytes pub = pubkey_of(lsp_priv(n));
        std::string host = url_host(n.serverUrl);
        Writer w;
        w.str(to_hex(Bytes(pub.begin() + 1, pub.begin() + 17)));
        w.str("LSP of " + host);
        w.str("");
        w.str(to_hex(pub));
        w.str(host + ":9735");
        w.i64(1000);
        w.f64(0.000001);
        w.u32(144);
        w.i64(600);
        w.bytes(pub);
        // The menu: a cheaper offer valid for an hour, a dearer one valid for a day.
        w.i32(2);
        for (int i = 1; i <= 2; i++) {
            FeeParams p{2000000ULL * i, 4000u * i, iso_time(now() + (i == 1 ? 3600 : 86400)), 4320, 2016, ""};
            p.promise = promise_of(n, p);
            write_fee_params(w, p);
        }
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_sign_message(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "sign_message", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        Reader r{b.data(), b.size()};
        Bytes digest = sha256(sha256(str_bytes("Lightning Signed Message:" + r.str())));
        Bytes sig = sign_recoverable(n.priv, digest);  // r s recid -> header(31 + recid) r s
        sig.insert(sig.begin(), (uint8_t)(31 + sig.back()));
        sig.pop_back();
        Writer w;
        w.str(zbase32(sig));
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_send_payment(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "send_payment", [&] {
        Node& n = live(ptr, SEND_GENERIC);
        Reader r{b.data(), b.size()};
        std::string bolt11 = r.str();
        r.boolean();  // useTrampoline: there is one route here
        auto amount = r.opt_u64();
        auto label = r.opt_str();
        Invoice inv;
        std::string err;
        if (!bolt11_decode(bolt11, inv, err)) throw FfiError{SEND_INVALID_INVOICE, "invalid invoice: " + err};
        Writer w;
        write_payment(w, node_pay_invoice(n, inv, amount, label));
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_send_spontaneous_payment(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "send_spontaneous_payment", [&] {
        Node& n = live(ptr, SEND_GENERIC);
        Reader r{b.data(), b.size()};
        std::string nodeId = r.str();
        uint64_t amount = r.u64();
        std::optional<json> tlvs;
        if (r.u8()) {
            tlvs = json::array();
            for (int32_t i = 0, c = r.i32(); i < c; i++) {
                uint64_t num = r.u64();
                tlvs->push_back({{"fieldNumber", num}, {"value", to_hex(r.bytes())}});
            }
        }
        auto label = r.opt_str();
        Bytes key = from_hex(nodeId);
        if (key.size() != 33 || (key[0] != 2 && key[0] != 3)) throw FfiError{SEND_GENERIC, "invalid node id: " + nodeId};
        if (amount == 0) throw FfiError{SEND_INVALID_AMOUNT, "the amount must be more than 0 msat"};
        json p;
        {
            std::lock_guard<std::mutex> l(n.mu);
            p = new_payment(to_hex(sha256(random_bytes(32))), PAY_SENT, amount, amount / 1000, std::nullopt, label);
            if (tlvs) p["tlvs"] = *tlvs;
            p = debit(n, p, SEND_INSUFFICIENT_BALANCE, SEND_ROUTE_TOO_EXPENSIVE);
        }
        n.emit(event(EV_PAYMENT_SUCCEED, &p));
        Writer w;
        write_payment(w, p);
        return to_buffer(w.b);
    });
}

void uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_set_payment_metadata(void* ptr, RustBuffer hash, RustBuffer metadata, RustCallStatus* st) {
    std::string h = take_string(hash), m = take_string(metadata);
    served(st, "set_payment_metadata", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        if (!json::accept(m)) throw FfiError{SDK_GENERIC, "the metadata is not valid JSON"};
        std::lock_guard<std::mutex> l(n.mu);
        for (auto& p : n.state["payments"])
            if (p["id"] == h) { p["metadata"] = m; n.save(); return; }
        throw FfiError{SDK_GENERIC, "no payment with hash " + h};
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_list_payments(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "list_payments", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        Reader r{b.data(), b.size()};
        std::vector<std::pair<std::string, json>> filters;
        if (r.u8()) {
            for (int32_t i = 0, c = r.i32(); i < c; i++) {
                std::string path = r.str(), value = r.str();
                if (!json::accept(value)) throw FfiError{SDK_GENERIC, "the filter value of " + path + " is not valid JSON"};
                filters.emplace_back(path, json::parse(value));
            }
        }
        std::lock_guard<std::mutex> l(n.mu);
        std::vector<json> list;
        for (const auto& p : n.state["payments"]) {
            bool ok = true;
            if (!filters.empty()) {
                json meta = p.contains("metadata") ? json::parse(p["metadata"].get<std::string>()) : json();
                for (const auto& f : filters) ok = ok && p.contains("metadata") && path_matches(meta, f.first, f.second);
            }
            if (ok) list.push_back(p);
        }
        std::reverse(list.begin(), list.end());  // newest first
        std::stable_sort(list.begin(), list.end(), [](const json& a, const json& c) { return a["time"] > c["time"]; });
        Writer w;
        w.i32((int32_t)list.size());
        for (const auto& p : list) write_payment(w, p);
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_receive_onchain(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "receive_onchain", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        Reader r{b.data(), b.size()};
        int64_t min_sat = SWAP_IN_MIN_SAT;
        if (r.u8()) {  // the deposit must cover the opening fee the LSP promised
            FeeParams p;
            p.minMsat = r.u64(); p.proportional = r.u32(); p.validUntil = r.str();
            p.maxIdleTime = r.u32(); p.maxClientToSelfDelay = r.u32(); p.promise = r.str();
            if (p.promise != promise_of(n, p)) throw FfiError{SDK_GENERIC, "the opening fee params were not promised by the LSP"};
            if (p.validUntil < iso_time(now())) throw FfiError{SDK_GENERIC, "the opening fee params expired at " + p.validUntil};
            min_sat = std::max(min_sat, (int64_t)((p.minMsat + 999) / 1000));
        }
        std::lock_guard<std::mutex> l(n.mu);
        uint64_t counter = n.state["swapCounter"];
        n.state["swapCounter"] = counter + 1;
        n.save();
        // P2WSH of <key> OP_CHECKSIG, the key derived from the node key and the counter.
        Bytes script{0x21};
        Bytes key = pubkey_of(hmac_sha256(n.priv, str_bytes("swap-in/" + std::to_string(counter))));
        script.insert(script.end(), key.begin(), key.end());
        script.push_back(0xac);
        Bytes prog, words{0};
        convert_bits(sha256(script), 8, 5, true, prog);
        words.insert(words.end(), prog.begin(), prog.end());
        Writer w;
        w.str(bech32_encode(ADDRESS_HRPS[n.network], words));
        w.i64(now());
        w.i64(min_sat);
        w.i64(SWAP_IN_MAX_SAT);
        return to_buffer(w.b);
    });
}

RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_pay_onchain(void* ptr, RustBuffer req, RustCallStatus* st) {
    Bytes b = take_bytes(req);
    return served(st, "pay_onchain", [&] {
        Node& n = live(ptr, SDK_GENERIC);
        Reader r{b.data(), b.size()};
        std::string address = r.str();
        uint64_t amount = r.u64();
        int32_t preset = r.i32();
        if (!segwit_address_ok(address, n.network))
            throw FfiError{SDK_GENERIC, "'" + address + "' is not a segwit address on " + NETWORK_NAMES[n.network]};
        if (amount < SWAP_OUT_MIN_SAT || amount > SWAP_OUT_MAX_SAT)
            throw FfiError{SDK_GENERIC, "the amount " + std::to_string(amount) + " sat is outside the swap-out limits " +
                                            std::to_string(SWAP_OUT_MIN_SAT) + ".." + std::to_string(SWAP_OUT_MAX_SAT) + " sat"};
        const uint64_t rates[] = {5, 2, 10};  // sat/vbyte for Regular, Economy, Priority
        if (preset < 1 || preset > 3) throw FfiError{SDK_GENERIC, "unknown fee rate preset"};
        uint64_t fee = amount / 200 + rates[preset - 1] * 150;  // 0.5% service fee + a 150 vbyte claim
        json p;
        {
            std::lock_guard<std::mutex> l(n.mu);
            p = new_payment(to_hex(sha256(random_bytes(32))), PAY_SENT, amount * 1000, fee * 1000, "Swap out to " + address, std::nullopt);
            uint64_t balance = n.state["balanceMsat"];
            if ((amount + fee) * 1000 > balance)
                throw FfiError{SDK_GENERIC, "insufficient balance: " + std::to_string(amount + fee) + " sat needed, " +
                                                std::to_string(balance / 1000) + " sat available"};
            n.state["balanceMsat"] = balance - (amount + fee) * 1000;
            n.state["payments"].push_back(p);
            n.save();
        }
        n.emit(event(EV_PAYMENT_SUCCEED, &p));
        Writer w;
        w.str(p["id"]);
        w.str(address);
        w.u64(amount + fee);
        w.u64(amount);
        w.u64(fee);
        return to_buffer(w.b);
    });
}
}
