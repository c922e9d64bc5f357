// A plain stand-in for the SDK core's FFI scaffolding: buffer allocation, the contract version and
// checksums the bindings check, the callback vtables (events and log lines), and the node object's
// clone and free. Not the real scaffolding.
#include "stub.h"
#include <cstdlib>
#include <cstring>

extern "C" {
struct CallbackVTable {
    void (*method)(uint64_t handle, RustBuffer arg, void* outReturn, RustCallStatus* st);
    void (*uniffiFree)(uint64_t handle);
};
}

namespace {
CallbackVTable g_events{}, g_logs{};
std::mutex g_mu;                      // guards g_log_handle and g_refs
std::optional<uint64_t> g_log_handle;
std::map<Node*, int> g_refs;

// Calls a callback method; a failure reported through the status is returned as its message.
std::optional<std::string> call_back(const CallbackVTable& vt, uint64_t handle, const Writer& w) {
    if (!vt.method) return std::nullopt;
    RustCallStatus st{};
    vt.method(handle, to_buffer(w.b), nullptr, &st);
    if (st.code == 0) return std::nullopt;
    return st.error_buf.data ? take_string(st.error_buf) : std::string("listener failed");
}
}  // namespace

void log_line(const std::string& line, const std::string& level) {
    std::optional<uint64_t> h;
    { std::lock_guard<std::mutex> l(g_mu); h = g_log_handle; }
    if (!h) return;
    Writer w;
    w.str(line);
    w.str(level);
    call_back(g_logs, *h, w);  // a failing log stream is ignored
}

void Node::emit(const Writer& event) {
    if (!listener) return;
    if (auto err = call_back(g_events, listener, event)) log_line("event listener failed: " + *err, "WARN");
}

void node_retain(Node* n) { std::lock_guard<std::mutex> l(g_mu); g_refs[n]++; }

void set_log_handle(uint64_t handle) {
    std::optional<uint64_t> old;
    { std::lock_guard<std::mutex> l(g_mu); old = g_log_handle; g_log_handle = handle; }
    if (old && g_logs.uniffiFree) g_logs.uniffiFree(*old);
}

void free_listener(uint64_t handle) {
    if (handle && g_events.uniffiFree) g_events.uniffiFree(handle);
}

#define CHECKSUMS \
    X(func_connect, 2295) \
    X(func_default_config, 38312) \
    X(func_mnemonic_to_seed, 19340) \
    X(func_parse_input, 46630) \
    X(func_parse_invoice, 4794) \
    X(func_service_health_check, 1079) \
    X(func_set_log_stream, 34756) \
    X(func_static_backup, 34455) \
    X(method_blockingbreezservices_backup, 36004) \
    X(method_blockingbreezservices_backup_status, 51417) \
    X(method_blockingbreezservices_buy_bitcoin, 36346) \
    X(method_blockingbreezservices_check_message, 43483) \
    X(method_blockingbreezservices_claim_reverse_swap, 5979) \
    X(method_blockingbreezservices_close_lsp_channels, 37352) \
    X(method_blockingbreezservices_configure_node, 40371) \
    X(method_blockingbreezservices_connect_lsp, 41822) \
    X(method_blockingbreezservices_disconnect, 25385) \
    X(method_blockingbreezservices_execute_dev_command, 16243) \
    X(method_blockingbreezservices_fetch_fiat_rates, 38513) \
    X(method_blockingbreezservices_fetch_lsp_info, 40985) \
    X(method_blockingbreezservices_fetch_reverse_swap_fees, 56465) \
    X(method_blockingbreezservices_generate_diagnostic_data, 22880) \
    X(method_blockingbreezservices_in_progress_onchain_payments, 39619) \
    X(method_blockingbreezservices_in_progress_swap, 64161) \
    X(method_blockingbreezservices_list_fiat_currencies, 54166) \
    X(method_blockingbreezservices_list_lsps, 30571) \
    X(method_blockingbreezservices_list_payments, 44520) \
    X(method_blockingbreezservices_list_refundables, 53017) \
    X(method_blockingbreezservices_list_swaps, 14075) \
    X(method_blockingbreezservices_lnurl_auth, 23740) \
    X(method_blockingbreezservices_lsp_id, 53031) \
    X(method_blockingbreezservices_lsp_info, 38310) \
    X(method_blockingbreezservices_node_credentials, 5169) \
    X(method_blockingbreezservices_node_info, 17807) \
    X(method_blockingbreezservices_onchain_payment_limits, 58677) \
    X(method_blockingbreezservices_open_channel_fee, 65044) \
    X(method_blockingbreezservices_pay_lnurl, 59900) \
    X(method_blockingbreezservices_pay_onchain, 34167) \
    X(method_blockingbreezservices_payment_by_hash, 8063) \
    X(method_blockingbreezservices_prepare_onchain_payment, 38151) \
    X(method_blockingbreezservices_prepare_redeem_onchain_funds, 23808) \
    X(method_blockingbreezservices_prepare_refund, 19067) \
    X(method_blockingbreezservices_receive_onchain, 38436) \
    X(method_blockingbreezservices_receive_payment, 65361) \
    X(method_blockingbreezservices_recommended_fees, 46238) \
    X(method_blockingbreezservices_redeem_onchain_funds, 25372) \
    X(method_blockingbreezservices_redeem_swap, 31523) \
    X(method_blockingbreezservices_refund, 28853) \
    X(method_blockingbreezservices_register_webhook, 51745) \
    X(method_blockingbreezservices_report_issue, 20233) \
    X(method_blockingbreezservices_rescan_swaps, 30273) \
    X(method_blockingbreezservices_send_payment, 21112) \
    X(method_blockingbreezservices_send_spontaneous_payment, 62139) \
    X(method_blockingbreezservices_set_payment_metadata, 64161) \
    X(method_blockingbreezservices_sign_message, 27140) \
    X(method_blockingbreezservices_sync, 37323) \
    X(method_blockingbreezservices_unregister_webhook, 13931) \
    X(method_blockingbreezservices_withdraw_lnurl, 44837) \
    X(method_eventlistener_on_event, 53633) \
    X(method_logstream_log, 5129)

extern "C" {
uint32_t ffi_bralatra_sdk_bindings_uniffi_contract_version() { return 26; }

#define X(name, value) uint16_t uniffi_bralatra_sdk_bindings_checksum_##name() { return value; }
CHECKSUMS
#undef X

void uniffi_bralatra_sdk_bindings_fn_init_callback_vtable_eventlistener(const CallbackVTable* vt) { g_events = *vt; }
void uniffi_bralatra_sdk_bindings_fn_init_callback_vtable_logstream(const CallbackVTable* vt) { g_logs = *vt; }

RustBuffer ffi_bralatra_sdk_bindings_rustbuffer_alloc(uint64_t size, RustCallStatus*) {
    RustBuffer b{size, 0, (uint8_t*)std::calloc(size ? size : 1, 1)};
    return b;
}
RustBuffer ffi_bralatra_sdk_bindings_rustbuffer_from_bytes(ForeignBytes fb, RustCallStatus*) {
    return to_buffer(Bytes(fb.data, fb.data + (fb.data && fb.len > 0 ? fb.len : 0)));
}
void ffi_bralatra_sdk_bindings_rustbuffer_free(RustBuffer b, RustCallStatus*) { std::free(b.data); }
RustBuffer ffi_bralatra_sdk_bindings_rustbuffer_reserve(RustBuffer b, uint64_t additional, RustCallStatus*) {
    if (b.capacity - b.len < additional) {
        b.capacity = b.len + additional;
        b.data = (uint8_t*)std::realloc(b.data, b.capacity ? b.capacity : 1);
    }
    return b;
}

void* uniffi_bralatra_sdk_bindings_fn_clone_blockingbreezservices(void* ptr, RustCallStatus*) {
    node_retain((Node*)ptr);
    return ptr;
}

void uniffi_bralatra_sdk_bindings_fn_free_blockingbreezservices(void* ptr, RustCallStatus*) {
    Node* n = (Node*)ptr;
    {
        std::lock_guard<std::mutex> l(g_mu);
        auto it = g_refs.find(n);
        if (it == g_refs.end()) return;
        if (--it->second > 0) return;
        g_refs.erase(it);
    }
    free_listener(n->listener);
    delete n;
}
}
