/*
 * Wraps the native node API in two entry points: static functions that need no node, such as
 * building a default config, deriving a seed or connecting, and BlockingBralatraServices, the
 * handle that Connect returns. Each method lowers its arguments through the matching FfiConverter,
 * runs the native function inside RustCallWithError with the error converter that decides which
 * exception a failed call status becomes, and lifts the result back into a C# type. Node methods
 * get the native pointer through CallPointer at call time, so the handle's disposed state is
 * checked on every call.
 */
#pragma warning disable 8625

using System;
using System.Collections.Generic;
using System.Threading;

namespace Bralatra.Sdk {

/// <summary>
/// A connected node. The native object stays alive until Dispose, which frees it exactly once; a
/// call after that throws ObjectDisposedException.
/// </summary>
public class BlockingBralatraServices: IDisposable {
    /// <summary>
    /// The native object's handle, passed to every method and to the free function.
    /// </summary>
    protected IntPtr pointer;
    /// <summary>
    /// 0 while the node is live and 1 once Destroy has claimed the free; the shown code changes it
    /// only through Interlocked.
    /// </summary>
    private int _wasDestroyed = 0;

    public BlockingBralatraServices(IntPtr pointer) {
        this.pointer = pointer;
    }

    /// <summary>
    /// Runs on the finalizer thread when Dispose was never called; Destroy's flag stops it from
    /// freeing a second time.
    /// </summary>
    ~BlockingBralatraServices() {
        Destroy();
    }

    public void Dispose() {
        // If the free throws, SuppressFinalize is skipped, but the flag is already set, so the
        // finalizer will do nothing.
        Destroy();
        GC.SuppressFinalize(this);
    }

    void Destroy() {
        // CompareExchange sets the flag from 0 to 1 and returns the old value. Only the caller
        // that saw 0 frees, so a Dispose racing the finalizer still frees once.
        if (Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0) {
            // The free goes through RustCall with no error converter, unlike the methods below.
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) => {
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_free_blockingbreezservices(this.pointer, ref status);
            });
        }
    }

    IntPtr CallPointer() {
        // Checked each time a method's lambda runs, just before the native function receives the
        // pointer.
        if (_wasDestroyed != 0) {
            throw new ObjectDisposedException(nameof(BlockingBralatraServices));
        }
        return this.pointer;
    }

    public void Disconnect() {
        // Uses the SdkException converter; BralatraLightningClient.Dispose calls this just before
        // Dispose.
        _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_disconnect(CallPointer(), ref _status));
    }

    public NodeState NodeInfo() {
        // Returns a fresh NodeState on every call; the info page calls it together with LspInfo.
        return FfiConverterTypeNodeState.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_node_info(CallPointer(), ref _status)));
    }

    public LspInformation LspInfo() {
        return FfiConverterTypeLspInformation.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_lsp_info(CallPointer(), ref _status)));
    }

    public SignMessageResponse SignMessage(SignMessageRequest req) {
        // Lowers the request and lifts the native reply into a SignMessageResponse; failures come
        // back as SdkException.
        return FfiConverterTypeSignMessageResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_sign_message(CallPointer(), FfiConverterTypeSignMessageRequest.INSTANCE.Lower(req), ref _status)));
    }

    public SendPaymentResponse SendPayment(SendPaymentRequest req) {
        // Failures use the SendPaymentError converter, so they arrive as a SendPaymentException
        // subclass rather than SdkException, and a catch for SdkException alone does not see them.
        return FfiConverterTypeSendPaymentResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSendPaymentError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_send_payment(CallPointer(), FfiConverterTypeSendPaymentRequest.INSTANCE.Lower(req), ref _status)));
    }

    public SendPaymentResponse SendSpontaneousPayment(SendSpontaneousPaymentRequest req) {
        // Same error type as SendPayment and the same response record, built from a spontaneous
        // payment request instead.
        return FfiConverterTypeSendPaymentResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSendPaymentError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_send_spontaneous_payment(CallPointer(), FfiConverterTypeSendSpontaneousPaymentRequest.INSTANCE.Lower(req), ref _status)));
    }

    /// <summary>
    /// metadata is a JSON string; ListPayments' MetadataFilter matches against it.
    /// </summary>
    public void SetPaymentMetadata(string hash, string metadata) {
        // Both strings are lowered with the plain string converter, and nothing is returned.
        _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_set_payment_metadata(CallPointer(), FfiConverterString.INSTANCE.Lower(hash), FfiConverterString.INSTANCE.Lower(metadata), ref _status));
    }

    public List<Payment> ListPayments(ListPaymentsRequest req) {
        // The request's filter list decides which payments come back; the payments page passes
        // none.
        return FfiConverterSequenceTypePayment.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_list_payments(CallPointer(), FfiConverterTypeListPaymentsRequest.INSTANCE.Lower(req), ref _status)));
    }

    public SwapInfo ReceiveOnchain(ReceiveOnchainRequest req) {
        // With the default request the opening fee params are absent; the swap-in page makes this
        // call on every load.
        return FfiConverterTypeSwapInfo.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_receive_onchain(CallPointer(), FfiConverterTypeReceiveOnchainRequest.INSTANCE.Lower(req), ref _status)));
    }

    public PayOnchainResponse PayOnchain(PayOnchainRequest req) {
        // Its errors are SdkException, so the swap-out page's SdkException catch covers them.
        return FfiConverterTypePayOnchainResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_pay_onchain(CallPointer(), FfiConverterTypePayOnchainRequest.INSTANCE.Lower(req), ref _status)));
    }

    public LnUrlPayResult PayLnurl(LnUrlPayRequest req) {
        // Failures use the LnUrlPay error converter, an exception family separate from
        // SendPaymentException.
        return FfiConverterTypeLnUrlPayResult.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeLnUrlPayError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_pay_lnurl(CallPointer(), FfiConverterTypeLnUrlPayRequest.INSTANCE.Lower(req), ref _status)));
    }

    public LnUrlWithdrawResult WithdrawLnurl(LnUrlWithdrawRequest request) {
        // Besides the thrown error type, the result itself can be the ErrorStatus variant, so
        // callers check both.
        return FfiConverterTypeLnUrlWithdrawResult.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeLnUrlWithdrawError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_withdraw_lnurl(CallPointer(), FfiConverterTypeLnUrlWithdrawRequest.INSTANCE.Lower(request), ref _status)));
    }

    public LnUrlCallbackStatus LnurlAuth(LnUrlAuthRequestData reqData) {
        // Lifts a callback status; failures use the LnUrlAuth error converter.
        return FfiConverterTypeLnUrlCallbackStatus.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeLnUrlAuthError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_method_blockingbreezservices_lnurl_auth(CallPointer(), FfiConverterTypeLnUrlAuthRequestData.INSTANCE.Lower(reqData), ref _status)));
    }
}

/// <summary>
/// The SDK's free functions.
/// </summary>
public static class BralatraSdkMethods {
    public static Config DefaultConfig(EnvironmentType envType, string apiKey, NodeConfig nodeConfig) {
        // The config comes back from the native side; the service then replaces its workingDir
        // through a with expression.
        return FfiConverterTypeConfig.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_default_config(FfiConverterTypeEnvironmentType.INSTANCE.Lower(envType), FfiConverterString.INSTANCE.Lower(apiKey), FfiConverterTypeNodeConfig.INSTANCE.Lower(nodeConfig), ref _status)));
    }

    /// <summary>
    /// The BIP39 seed of a mnemonic phrase.
    /// </summary>
    public static List<byte> MnemonicToSeed(string phrase) {
        // Lifts the native byte sequence into a List<byte>, which the service passes unchanged as
        // the ConnectRequest seed.
        return FfiConverterSequenceUInt8.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_mnemonic_to_seed(FfiConverterString.INSTANCE.Lower(phrase), ref _status)));
    }

    /// <summary>
    /// The listener is kept by handle until the returned node is disposed; it receives the node's
    /// events on the native side's thread.
    /// </summary>
    public static BlockingBralatraServices Connect(ConnectRequest req, EventListener listener) {
        // The returned pointer is wrapped at once, so the caller owns the native node and must
        // dispose it.
        return new BlockingBralatraServices(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_connect(FfiConverterTypeConnectRequest.INSTANCE.Lower(req), FfiConverterTypeEventListener.INSTANCE.Lower(listener), ref _status)));
    }

    /// <summary>
    /// Replaces any earlier log stream for the whole process.
    /// </summary>
    public static void SetLogStream(LogStream logStream) {
        // The service sets this once on start; a second call here replaces the first stream for
        // every node in the process.
        _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_set_log_stream(FfiConverterTypeLogStream.INSTANCE.Lower(logStream), ref _status));
    }

    public static ServiceHealthCheckResponse ServiceHealthCheck(string apiKey) {
        // Needs only an API key and no connected node.
        return FfiConverterTypeServiceHealthCheckResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_service_health_check(FfiConverterString.INSTANCE.Lower(apiKey), ref _status)));
    }

    public static StaticBackupResponse StaticBackup(StaticBackupRequest req) {
        // Takes its own request and needs no connected node; the response's backup list may be
        // null.
        return FfiConverterTypeStaticBackupResponse.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_static_backup(FfiConverterTypeStaticBackupRequest.INSTANCE.Lower(req), ref _status)));
    }

    public static InputType ParseInput(string s) {
        // Classifies a free-form string into an InputType variant; failures surface as
        // SdkException.
        return FfiConverterTypeInputType.INSTANCE.Lift(
            _UniffiHelpers.RustCallWithError(FfiConverterTypeSdkError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_bralatra_sdk_bindings_fn_func_parse_input(FfiConverterString.INSTANCE.Lower(s), ref _status)));
    }
}
}
