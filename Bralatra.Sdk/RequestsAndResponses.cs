/*
 * Converts a route hint hop and several payment, signing, health-check and backup request and
 * response records to and from a big-endian byte stream. Each converter class exposes one shared
 * INSTANCE and provides Read, AllocationSize and Write for its record type. Read rebuilds a record
 * by decoding fields in a fixed order. AllocationSize adds up the sizes reported by the same
 * per-field converters that Write uses, and Write encodes the fields in that same order. Nested,
 * optional and list-valued fields are handed to other converters, such as the payment,
 * health-status, optional and sequence converters.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bralatra.Sdk {
    /// <summary>
    /// Encodes a route hint hop as seven consecutive fields: two strings, two 32-bit unsigned
    /// integers, one 64-bit unsigned integer, then two optional 64-bit values for the HTLC minimum
    /// and maximum.
    /// </summary>
    class FfiConverterTypeRouteHintHop: FfiConverterRustBuffer<RouteHintHop> {
        /// <summary>
        /// Shared instance used wherever a route hint hop has to be read, sized or written; the
        /// converter keeps no state of its own.
        /// </summary>
        public static FfiConverterTypeRouteHintHop INSTANCE = new FfiConverterTypeRouteHintHop();

        /// <summary>
        /// C# evaluates arguments in the order they are written, even when they are named, so the
        /// stream is consumed from srcNodeId down to htlcMaximumMsat; reordering these arguments
        /// changes which bytes each field receives.
        /// </summary>
        override public RouteHintHop Read(BigEndianStream stream) {
            return new RouteHintHop(
                srcNodeId: FfiConverterString.INSTANCE.Read(stream),
                shortChannelId: FfiConverterString.INSTANCE.Read(stream),
                feesBaseMsat: FfiConverterUInt32.INSTANCE.Read(stream),
                feesProportionalMillionths: FfiConverterUInt32.INSTANCE.Read(stream),
                cltvExpiryDelta: FfiConverterUInt64.INSTANCE.Read(stream),
                htlcMinimumMsat: FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                htlcMaximumMsat: FfiConverterOptionalUInt64.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Sums each field's encoded size; for the two optional fields the optional converter
        /// decides how many bytes a null or a present value takes.
        /// </summary>
        override public int AllocationSize(RouteHintHop value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.srcNodeId) +
                FfiConverterString.INSTANCE.AllocationSize(value.shortChannelId) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.feesBaseMsat) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.feesProportionalMillionths) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.cltvExpiryDelta) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.htlcMinimumMsat) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.htlcMaximumMsat);
        }

        /// <summary>
        /// Must mirror the order in Read exactly. If the two 32-bit fee writes were swapped,
        /// nothing would fail, because both fields have the same width, but a later Read would
        /// silently exchange the base fee and the proportional fee.
        /// </summary>
        override public void Write(RouteHintHop value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.srcNodeId, stream);
            FfiConverterString.INSTANCE.Write(value.shortChannelId, stream);
            FfiConverterUInt32.INSTANCE.Write(value.feesBaseMsat, stream);
            FfiConverterUInt32.INSTANCE.Write(value.feesProportionalMillionths, stream);
            FfiConverterUInt64.INSTANCE.Write(value.cltvExpiryDelta, stream);
            // The optional minimum and maximum come last, so their variable size cannot shift the
            // offsets of the fixed fields before them.
            FfiConverterOptionalUInt64.INSTANCE.Write(value.htlcMinimumMsat, stream);
            FfiConverterOptionalUInt64.INSTANCE.Write(value.htlcMaximumMsat, stream);
        }
    }




    /**
     * Request to pay an invoice
     */
    public record SendPaymentRequest(
        string bolt11, 
        bool useTrampoline, 
        ulong? amountMsat = null, 
        string? label = null
    ) {
    }

    /// <summary>
    /// Converts a pay-invoice request encoded as bolt11, useTrampoline, amountMsat and label; the
    /// last two go through optional converters, so a null amount or label is preserved on a round
    /// trip.
    /// </summary>
    class FfiConverterTypeSendPaymentRequest: FfiConverterRustBuffer<SendPaymentRequest> {
        public static FfiConverterTypeSendPaymentRequest INSTANCE = new FfiConverterTypeSendPaymentRequest();

        /// <summary>
        /// Decodes in the same order that Write emits, and the named arguments only map each
        /// decoded value to its record parameter.
        /// </summary>
        override public SendPaymentRequest Read(BigEndianStream stream) {
            return new SendPaymentRequest(
                bolt11: FfiConverterString.INSTANCE.Read(stream),
                useTrampoline: FfiConverterBoolean.INSTANCE.Read(stream),
                amountMsat: FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                label: FfiConverterOptionalString.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// The boolean and the string each contribute their converter's size, and the optional
        /// fields contribute whatever their null or present form needs.
        /// </summary>
        override public int AllocationSize(SendPaymentRequest value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.bolt11) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.useTrampoline) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.amountMsat) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.label);
        }

        /// <summary>
        /// The field order here forms the wire layout for this request, and Read depends on it
        /// matching.
        /// </summary>
        override public void Write(SendPaymentRequest value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.bolt11, stream);
            FfiConverterBoolean.INSTANCE.Write(value.useTrampoline, stream);
            FfiConverterOptionalUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.label, stream);
        }
    }



    /// <summary>
    /// The response after sending an off-chain payment
    /// </summary>
    public record SendPaymentResponse(
        Payment payment
    ) {
    }

    /// <summary>
    /// Wraps a single payment, so reading, sizing and writing are all passed straight to the
    /// payment converter.
    /// </summary>
    class FfiConverterTypeSendPaymentResponse: FfiConverterRustBuffer<SendPaymentResponse> {
        public static FfiConverterTypeSendPaymentResponse INSTANCE = new FfiConverterTypeSendPaymentResponse();

        /// <summary>
        /// Consumes exactly the bytes the payment converter reads; nothing surrounds the payment in
        /// this encoding.
        /// </summary>
        override public SendPaymentResponse Read(BigEndianStream stream) {
            return new SendPaymentResponse(
                payment: FfiConverterTypePayment.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// The size equals the payment's own encoded size, because no extra bytes are added.
        /// </summary>
        override public int AllocationSize(SendPaymentResponse value) {
            return 
                FfiConverterTypePayment.INSTANCE.AllocationSize(value.payment);
        }

        override public void Write(SendPaymentResponse value, BigEndianStream stream) {
            FfiConverterTypePayment.INSTANCE.Write(value.payment, stream);
        }
    }



    /**
     * Request to pay via "keysend".
     */
    public record SendSpontaneousPaymentRequest(
        string nodeId, 
        ulong amountMsat, 
        List<TlvEntry>? extraTlvs = null, 
        string? label = null
    ) {
    }

    /// <summary>
    /// Converts a keysend request: a node id string, a required 64-bit amount, an optional list of
    /// TLV entries, and an optional label.
    /// </summary>
    class FfiConverterTypeSendSpontaneousPaymentRequest: FfiConverterRustBuffer<SendSpontaneousPaymentRequest> {
        public static FfiConverterTypeSendSpontaneousPaymentRequest INSTANCE = new FfiConverterTypeSendSpontaneousPaymentRequest();

        /// <summary>
        /// The TLV list comes back as null or as a list, depending on what the optional sequence
        /// converter finds in the stream.
        /// </summary>
        override public SendSpontaneousPaymentRequest Read(BigEndianStream stream) {
            return new SendSpontaneousPaymentRequest(
                nodeId: FfiConverterString.INSTANCE.Read(stream),
                amountMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                extraTlvs: FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.Read(stream),
                label: FfiConverterOptionalString.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// The size of extraTlvs depends on how many entries are present, so this total grows with
        /// the list length.
        /// </summary>
        override public int AllocationSize(SendSpontaneousPaymentRequest value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.nodeId) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.amountMsat) +
                FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.AllocationSize(value.extraTlvs) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.label);
        }

        /// <summary>
        /// The required amount is written as a plain 64-bit value, unlike amountMsat in
        /// SendPaymentRequest, which is optional.
        /// </summary>
        override public void Write(SendSpontaneousPaymentRequest value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.nodeId, stream);
            FfiConverterUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.Write(value.extraTlvs, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.label, stream);
        }
    }



    /// <summary>
    /// The health check response.
    /// </summary>
    public record ServiceHealthCheckResponse(
        HealthCheckStatus status
    ) {
    }

    /// <summary>
    /// Carries only a health status, whose encoding is left to the HealthCheckStatus converter.
    /// </summary>
    class FfiConverterTypeServiceHealthCheckResponse: FfiConverterRustBuffer<ServiceHealthCheckResponse> {
        public static FfiConverterTypeServiceHealthCheckResponse INSTANCE = new FfiConverterTypeServiceHealthCheckResponse();

        /// <summary>
        /// Reads the status and nothing else.
        /// </summary>
        override public ServiceHealthCheckResponse Read(BigEndianStream stream) {
            return new ServiceHealthCheckResponse(
                status: FfiConverterTypeHealthCheckStatus.INSTANCE.Read(stream)
            );
        }

        override public int AllocationSize(ServiceHealthCheckResponse value) {
            return 
                FfiConverterTypeHealthCheckStatus.INSTANCE.AllocationSize(value.status);
        }

        override public void Write(ServiceHealthCheckResponse value, BigEndianStream stream) {
            FfiConverterTypeHealthCheckStatus.INSTANCE.Write(value.status, stream);
        }
    }



    /// <summary>
    /// Wrapper around the message sign request.
    /// </summary>
    public record SignMessageRequest(
        string message
    ) {
    }

    /// <summary>
    /// Single-string wrapper, so the encoding is just the message string as the string converter
    /// writes it.
    /// </summary>
    class FfiConverterTypeSignMessageRequest: FfiConverterRustBuffer<SignMessageRequest> {
        public static FfiConverterTypeSignMessageRequest INSTANCE = new FfiConverterTypeSignMessageRequest();

        override public SignMessageRequest Read(BigEndianStream stream) {
            return new SignMessageRequest(
                message: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        override public int AllocationSize(SignMessageRequest value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.message);
        }

        override public void Write(SignMessageRequest value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.message, stream);
        }
    }



    /// <summary>
    /// Wrapper around the message signature.
    /// </summary>
    public record SignMessageResponse(
        string signature
    ) {
    }

    /// <summary>
    /// Same shape as the sign request converter, but it carries the signature string.
    /// </summary>
    class FfiConverterTypeSignMessageResponse: FfiConverterRustBuffer<SignMessageResponse> {
        public static FfiConverterTypeSignMessageResponse INSTANCE = new FfiConverterTypeSignMessageResponse();

        /// <summary>
        /// Builds the response from one decoded string.
        /// </summary>
        override public SignMessageResponse Read(BigEndianStream stream) {
            return new SignMessageResponse(
                signature: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        override public int AllocationSize(SignMessageResponse value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.signature);
        }

        override public void Write(SignMessageResponse value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.signature, stream);
        }
    }



    /// <summary>
    /// Wrapper around the static backup request.
    /// </summary>
    public record StaticBackupRequest(
        string workingDir
    ) {
    }

    /// <summary>
    /// Single-string wrapper around the working directory path, encoded with the string converter.
    /// </summary>
    class FfiConverterTypeStaticBackupRequest: FfiConverterRustBuffer<StaticBackupRequest> {
        public static FfiConverterTypeStaticBackupRequest INSTANCE = new FfiConverterTypeStaticBackupRequest();

        override public StaticBackupRequest Read(BigEndianStream stream) {
            return new StaticBackupRequest(
                workingDir: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        override public int AllocationSize(StaticBackupRequest value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.workingDir);
        }

        /// <summary>
        /// Writes only the path; Read expects exactly one string.
        /// </summary>
        override public void Write(StaticBackupRequest value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.workingDir, stream);
        }
    }


}
