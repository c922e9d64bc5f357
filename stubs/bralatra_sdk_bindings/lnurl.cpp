// A plain stand-in for the SDK core's LNURL calls (pay, withdraw, auth) of a node: the service's callback
// fetched over plain HTTP, the node's ledger paying or receiving. Not the SDK's LNURL client.
#include "stub.h"
#include <cctype>

namespace {

// Error tags of LnUrlPayException, LnUrlWithdrawException and LnUrlAuthException.
enum { PAY_ALREADY_PAID = 1, PAY_GENERIC, PAY_INVALID_AMOUNT, PAY_INVALID_INVOICE, PAY_INVALID_NETWORK,
    PAY_INVOICE_EXPIRED = 7, PAY_SERVICE_CONNECTIVITY = 12, PAY_INSUFFICIENT_BALANCE };
enum { WD_GENERIC = 1, WD_INVALID_AMOUNT, WD_SERVICE_CONNECTIVITY = 5 };
enum { AUTH_GENERIC = 1, AUTH_INVALID_URI, AUTH_SERVICE_CONNECTIVITY };

std::string with_query(const std::string& url, const std::string& params) {
    return url + (url.find('?') == std::string::npos ? "?" : "&") + params;
}

// Fetches a callback and reads its JSON answer; unreachable -> connectivity error, no JSON -> generic.
json fetch(const std::string& url, int connectivityTag, int genericTag) {
    HttpResponse resp;
    std::string err;
    if (!http_get(url, resp, err)) throw FfiError{connectivityTag, "LNURL service unreachable: " + err};
    json j = json::parse(resp.body, nullptr, false);
    if (!j.is_object()) throw FfiError{genericTag, "invalid LNURL answer (HTTP " + std::to_string(resp.status) + ")"};
    return j;
}

std::string reason_of(const json& j) {
    return j.contains("reason") && j["reason"].is_string() ? j["reason"].get<std::string>() : "unknown error";
}

size_t utf8_length(const std::string& s) {
    size_t n = 0;
    for (unsigned char c : s) n += (c & 0xC0) != 0x80;
    return n;
}

Writer pay(Node& node, Reader& r) {
    std::string callback = r.str();
    uint64_t minSendable = r.u64(), maxSendable = r.u64();
    r.str();  // metadataStr
    uint16_t commentAllowed = r.u16();
    r.str();  // domain
    r.boolean();
    r.opt_str();
    r.opt_str();
    uint64_t amountMsat = r.u64();
    r.boolean();  // useTrampoline
    auto comment = r.opt_str();
    auto label = r.opt_str();

    if (amountMsat < minSendable || amountMsat > maxSendable)
        throw FfiError{PAY_INVALID_AMOUNT, "amount " + std::to_string(amountMsat) + " msat is outside " +
                                               std::to_string(minSendable) + ".." + std::to_string(maxSendable)};
    if (comment && utf8_length(*comment) > commentAllowed)
        throw FfiError{PAY_GENERIC, "comment is longer than the " + std::to_string(commentAllowed) + " characters allowed"};
    std::string params = "amount=" + std::to_string(amountMsat);
    if (comment) params += "&comment=" + url_encode(*comment);
    json j = fetch(with_query(callback, params), PAY_SERVICE_CONNECTIVITY, PAY_GENERIC);
    Writer w;
    if (j.value("status", "") == "ERROR") {
        w.i32(2);
        w.str(reason_of(j));
        return w;
    }
    Invoice inv;
    std::string err;
    if (!j.contains("pr") || !j["pr"].is_string()) throw FfiError{PAY_INVALID_INVOICE, "the service sent no invoice"};
    if (!bolt11_decode(j["pr"].get<std::string>(), inv, err)) throw FfiError{PAY_INVALID_INVOICE, "invalid invoice: " + err};
    if (inv.amountMsat != amountMsat)
        throw FfiError{PAY_INVALID_AMOUNT, "the invoice's amount is not the " + std::to_string(amountMsat) + " msat asked"};

    json payment;
    try {
        payment = node_pay_invoice(node, inv, std::nullopt, label);
    } catch (const FfiError& e) {
        static const std::map<int, int> refusals = {{SEND_INSUFFICIENT_BALANCE, PAY_INSUFFICIENT_BALANCE},
            {SEND_ALREADY_PAID, PAY_ALREADY_PAID}, {SEND_INVALID_AMOUNT, PAY_INVALID_AMOUNT},
            {SEND_INVALID_INVOICE, PAY_INVALID_INVOICE}, {SEND_INVALID_NETWORK, PAY_INVALID_NETWORK},
            {SEND_INVOICE_EXPIRED, PAY_INVOICE_EXPIRED}};
        auto it = refusals.find(e.tag);
        if (it != refusals.end()) throw FfiError{it->second, e.message};
        w.i32(3);
        w.str(inv.paymentHash);
        w.str(e.message);
        return w;
    }
    w.i32(1);
    const json action = j.value("successAction", json());
    std::string tag = action.is_object() ? action.value("tag", "") : "";
    if (tag == "message") {
        w.u8(1);
        w.i32(1);
        w.str(action.value("message", ""));
    } else if (tag == "url") {
        w.u8(1);
        w.i32(2);
        w.str(action.value("description", ""));
        w.str(action.value("url", ""));
    } else {
        w.u8(0);
    }
    write_payment(w, payment);
    return w;
}

Writer withdraw(Node& node, Reader& r) {
    std::string callback = r.str(), k1 = r.str(), defaultDescription = r.str();
    uint64_t minWithdrawable = r.u64(), maxWithdrawable = r.u64(), amountMsat = r.u64();
    auto description = r.opt_str();

    if (amountMsat < minWithdrawable || amountMsat > maxWithdrawable)
        throw FfiError{WD_INVALID_AMOUNT, "amount " + std::to_string(amountMsat) + " msat is outside " +
                                              std::to_string(minWithdrawable) + ".." + std::to_string(maxWithdrawable)};
    if (description.value_or(defaultDescription).size() > 639)  // a BOLT11 field's 10-bit length holds at most 1023 words
        throw FfiError{WD_GENERIC, "the description is longer than the 639 bytes an invoice holds"};
    Invoice inv = node_create_invoice(node, amountMsat, description.value_or(defaultDescription));
    json j = fetch(with_query(callback, "k1=" + url_encode(k1) + "&pr=" + url_encode(inv.bolt11)),
                   WD_SERVICE_CONNECTIVITY, WD_GENERIC);
    Writer w;
    std::string status = j.value("status", "");
    if (status == "ERROR") {
        w.i32(2);
        w.str(reason_of(j));
    } else if (status == "OK") {
        node_receive(node, inv);
        w.i32(1);
        write_invoice(w, inv);
    } else {
        throw FfiError{WD_GENERIC, "the service answered no status"};
    }
    return w;
}

Writer auth(Node& node, Reader& r) {
    std::string k1 = r.str();
    r.opt_str();  // action
    r.str();      // domain
    std::string url = r.str();

    size_t sep = url.find("://");
    std::string scheme = lower(url.substr(0, sep));
    if (sep == std::string::npos || (scheme != "http" && scheme != "https"))
        throw FfiError{AUTH_INVALID_URI, "not an http(s) URL: " + url};
    std::string authority = url.substr(sep + 3, url.find_first_of("/?#", sep + 3) - sep - 3);
    std::string domain = authority.substr(0, authority.rfind(':'));
    if (domain.empty()) throw FfiError{AUTH_INVALID_URI, "no host in URL: " + url};
    Bytes challenge = from_hex(k1);
    if (challenge.size() != 32) throw FfiError{AUTH_GENERIC, "k1 is not 32 bytes of hex"};

    Bytes linkingKey = hmac_sha256(node.priv, Bytes(domain.begin(), domain.end()));
    std::string sig = to_hex(sign_digest(linkingKey, challenge)), key = to_hex(pubkey_of(linkingKey));
    json j = fetch(with_query(url, "sig=" + sig + "&key=" + key), AUTH_SERVICE_CONNECTIVITY, AUTH_GENERIC);
    Writer w;
    std::string status = j.value("status", "");
    if (status == "OK") {
        w.i32(1);
    } else if (status == "ERROR") {
        w.i32(2);
        w.str(reason_of(j));
    } else {
        throw FfiError{AUTH_GENERIC, "the service answered no status"};
    }
    return w;
}

template <class F> RustBuffer method(const char* name, void* ptr, RustBuffer arg, RustCallStatus* st, F body) {
    Bytes b = take_bytes(arg);
    return served(st, name, [&] {
        Reader r{b.data(), b.size()};
        return to_buffer(body(*static_cast<Node*>(ptr), r).b);
    });
}

}  // namespace

extern "C" RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_pay_lnurl(void* ptr, RustBuffer req, RustCallStatus* st) {
    return method("pay_lnurl", ptr, req, st, pay);
}

extern "C" RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_withdraw_lnurl(void* ptr, RustBuffer req, RustCallStatus* st) {
    return method("withdraw_lnurl", ptr, req, st, withdraw);
}

extern "C" RustBuffer uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_lnurl_auth(void* ptr, RustBuffer req, RustCallStatus* st) {
    return method("lnurl_auth", ptr, req, st, auth);
}
