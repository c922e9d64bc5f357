/*
 * Defines the records, enums, tagged unions and exception families the SDK exchanges with native
 * code, each paired with a converter that reads, sizes and writes it in one fixed field order.
 * Read and Write walk the fields in the same order, and AllocationSize sums the sizes of those
 * same fields, so the three must change together; a mismatch misreads every field after the first
 * difference. Enums travel as an int one above the C# member value, unions and errors as an int
 * tag from 1 followed by the variant's data. Sequence and optional wrappers reuse an element
 * converter's three methods through delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralatra.Sdk {
    /// <summary>
    /// Receives the node's events. Connect keeps the listener until the node object is freed.
    /// </summary>
    public interface EventListener {
        /// <summary>
        /// Called by the native side for each event; BralatraLightningClient only appends the event
        /// under a lock here.
        /// </summary>
        void OnEvent(BralatraEvent e);
    }

    /// <summary>
    /// Receives the SDK's log lines once set through SetLogStream.
    /// </summary>
    public interface LogStream {
        /// <summary>
        /// Every native log line arrives here; the service's implementation forwards each one to an
        /// ILogger.
        /// </summary>
        void Log(LogEntry l);
    }

    // The converters of the first three enums live in EnumsInputTypeAndAuthError.cs; the member
    // order here gives their wire values (first member = 1).
    public enum EnvironmentType {
        /// <summary>
        /// Production goes on the wire as 1 and Staging as 2; the service always connects with
        /// Production.
        /// </summary>
        Production,
        Staging
    }

    public enum FeeratePreset {
        /// <summary>
        /// Regular is the C# default value 0, so a swap-out form that binds no preset sends
        /// Regular.
        /// </summary>
        Regular,
        Economy,
        Priority
    }

    public enum HealthCheckStatus {
        /// <summary>
        /// Operational goes on the wire as 1, Maintenance as 2 and ServiceDisruption as 3.
        /// </summary>
        Operational,
        Maintenance,
        ServiceDisruption
    }

    public enum Network {
        /// <summary>
        /// Bitcoin is 1, Testnet 2, Signet 3 and Regtest 4 on the wire; a member added anywhere but
        /// at the end shifts the numbers of every member after it.
        /// </summary>
        Bitcoin,
        Testnet,
        Signet,
        Regtest
    }
    /// <summary>
    /// Converts Network as a single int; LnInvoice, BitcoinAddressData and Config all write their
    /// network through this converter.
    /// </summary>
    class FfiConverterTypeNetwork: FfiConverterRustBuffer<Network> {
        public static FfiConverterTypeNetwork INSTANCE = new FfiConverterTypeNetwork();

        // Same 1-based encoding as FfiConverterTypeEnvironmentType.Read.
        public override Network Read(BigEndianStream stream) {
            // Wire 3 gives index 2, Signet. Wire 0 gives -1 and wire 5 gives 4, both undefined,
            // and the exception reports that shifted index rather than the wire value, so a wire 5
            // shows up as '4'.
            var index = stream.ReadInt() - 1;
            // Enum.IsDefined checks the int against the declared members, so an out-of-range value
            // throws instead of casting into an unnamed Network.
            if (Enum.IsDefined(typeof(Network), index)) {
                return (Network)index;
            }

            throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeNetwork.Read()", index));
        }

        public override int AllocationSize(Network value) {
            // Fixed at 4 for every member, matching the single WriteInt below.
            return 4;
        }

        public override void Write(Network value, BigEndianStream stream) {
            // Regtest, member value 3, is written as 4, the inverse of Read's minus one.
            stream.WriteInt((int)value + 1);
        }
    }

    public enum PaymentType {
        /// <summary>
        /// Sent is wire 1 and Received wire 2.
        /// </summary>
        Sent,
        Received
    }
    class FfiConverterTypePaymentType: FfiConverterRustBuffer<PaymentType> {
        public static FfiConverterTypePaymentType INSTANCE = new FfiConverterTypePaymentType();

        // Same 1-based encoding as FfiConverterTypeEnvironmentType.Read.
        public override PaymentType Read(BigEndianStream stream) {
            // Wire 2 gives index 1, Received; any wire value outside 1 to 2 throws
            // InternalException.
            var index = stream.ReadInt() - 1;
            if (Enum.IsDefined(typeof(PaymentType), index)) {
                return (PaymentType)index;
            }

            throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypePaymentType.Read()", index));
        }

        public override int AllocationSize(PaymentType value) {
            return 4;
        }

        public override void Write(PaymentType value, BigEndianStream stream) {
            // Sent, member value 0, goes out as 1 and Received as 2.
            stream.WriteInt((int)value + 1);
        }
    }

    public enum PaymentStatus {
        /// <summary>
        /// Pending is wire 1, Complete 2 and Failed 3.
        /// </summary>
        Pending,
        Complete,
        Failed
    }
    class FfiConverterTypePaymentStatus: FfiConverterRustBuffer<PaymentStatus> {
        public static FfiConverterTypePaymentStatus INSTANCE = new FfiConverterTypePaymentStatus();

        // Same 1-based encoding as FfiConverterTypeEnvironmentType.Read.
        public override PaymentStatus Read(BigEndianStream stream) {
            // Wire 3 lands on Failed; wire 4 gives index 3, which is undefined and throws.
            var index = stream.ReadInt() - 1;
            if (Enum.IsDefined(typeof(PaymentStatus), index)) {
                return (PaymentStatus)index;
            }

            throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypePaymentStatus.Read()", index));
        }

        public override int AllocationSize(PaymentStatus value) {
            return 4;
        }

        public override void Write(PaymentStatus value, BigEndianStream stream) {
            // Written one above the member value, which Read undoes.
            stream.WriteInt((int)value + 1);
        }
    }

    /// <summary>
    /// Its converter is in RequestsAndResponses.cs and fixes the field order.
    /// </summary>
    public record RouteHintHop(
        string srcNodeId,
        string shortChannelId,
        uint feesBaseMsat,
        uint feesProportionalMillionths,
        ulong cltvExpiryDelta,
        ulong? htlcMinimumMsat,
        ulong? htlcMaximumMsat
    ) {}

    /// <summary>
    /// Wraps the hop converter for a list of hops; the private constructor leaves INSTANCE as the
    /// only instance.
    /// </summary>
    class FfiConverterSequenceTypeRouteHintHop: FfiConverterSequence<RouteHintHop> {
        public static FfiConverterSequenceTypeRouteHintHop INSTANCE = new FfiConverterSequenceTypeRouteHintHop();
        /// <summary>
        /// The three delegates bind to FfiConverterTypeRouteHintHop.INSTANCE while this INSTANCE is
        /// created, which initializes that converter first.
        /// </summary>
        FfiConverterSequenceTypeRouteHintHop(): base(FfiConverterTypeRouteHintHop.INSTANCE.Read, FfiConverterTypeRouteHintHop.INSTANCE.AllocationSize, FfiConverterTypeRouteHintHop.INSTANCE.Write) {}
    }

    /// <summary>
    /// Record equality compares hops as a List reference, so two hints with equal hops are unequal
    /// unless they share the same list.
    /// </summary>
    public record RouteHint(List<RouteHintHop> hops) {}
    /// <summary>
    /// A route hint has a single field, so its encoding is exactly its hop sequence and nothing
    /// more.
    /// </summary>
    class FfiConverterTypeRouteHint: FfiConverterRustBuffer<RouteHint> {
        public static FfiConverterTypeRouteHint INSTANCE = new FfiConverterTypeRouteHint();

        public override RouteHint Read(BigEndianStream stream) {
            return new RouteHint(
                hops: FfiConverterSequenceTypeRouteHintHop.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(RouteHint value) {
            // Sums the sequence's size and nothing else, since hops is the only field Write emits.
            return
                FfiConverterSequenceTypeRouteHintHop.INSTANCE.AllocationSize(value.hops);
        }

        public override void Write(RouteHint value, BigEndianStream stream) {
            FfiConverterSequenceTypeRouteHintHop.INSTANCE.Write(value.hops, stream);
        }
    }

    /// <summary>
    /// Lists of hints, used for LnInvoice.routingHints; each element is itself a hop sequence, so
    /// the encoding nests two levels deep.
    /// </summary>
    class FfiConverterSequenceTypeRouteHint: FfiConverterSequence<RouteHint> {
        public static FfiConverterSequenceTypeRouteHint INSTANCE = new FfiConverterSequenceTypeRouteHint();
        FfiConverterSequenceTypeRouteHint(): base(FfiConverterTypeRouteHint.INSTANCE.Read, FfiConverterTypeRouteHint.INSTANCE.AllocationSize, FfiConverterTypeRouteHint.INSTANCE.Write) {}
    }

    /// <summary>
    /// description and amountMsat are the only nullable fields; routingHints is a list of hint
    /// lists and compares by reference.
    /// </summary>
    public record LnInvoice(
        string bolt11,
        Network network,
        string payeePubkey,
        string paymentHash,
        string? description,
        ulong? amountMsat,
        ulong timestamp,
        ulong expiry,
        List<RouteHint> routingHints,
        ulong minFinalCltvExpiryDelta
    ) {}
    /// <summary>
    /// Named FfiConverterTypeLNInvoice, the name FfiConverterTypeInputType calls. The optional
    /// description and amount sit between the hash and the timestamp, not at the end.
    /// </summary>
    class FfiConverterTypeLNInvoice: FfiConverterRustBuffer<LnInvoice> {
        public static FfiConverterTypeLNInvoice INSTANCE = new FfiConverterTypeLNInvoice();

        /// <summary>
        /// Reads ten fields in the declared order; the ten-term size sum and the ten writes below
        /// follow that same order.
        /// </summary>
        public override LnInvoice Read(BigEndianStream stream) {
            return new LnInvoice(
                bolt11: FfiConverterString.INSTANCE.Read(stream),
                network: FfiConverterTypeNetwork.INSTANCE.Read(stream),
                payeePubkey: FfiConverterString.INSTANCE.Read(stream),
                paymentHash: FfiConverterString.INSTANCE.Read(stream),
                description: FfiConverterOptionalString.INSTANCE.Read(stream),
                amountMsat: FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                timestamp: FfiConverterUInt64.INSTANCE.Read(stream),
                expiry: FfiConverterUInt64.INSTANCE.Read(stream),
                routingHints: FfiConverterSequenceTypeRouteHint.INSTANCE.Read(stream),
                minFinalCltvExpiryDelta: FfiConverterUInt64.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Each term matches one Write call, so a field added to Read and Write must also gain a
        /// term here.
        /// </summary>
        public override int AllocationSize(LnInvoice value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.bolt11) +
                FfiConverterTypeNetwork.INSTANCE.AllocationSize(value.network) +
                FfiConverterString.INSTANCE.AllocationSize(value.payeePubkey) +
                FfiConverterString.INSTANCE.AllocationSize(value.paymentHash) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.description) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.amountMsat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.timestamp) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.expiry) +
                FfiConverterSequenceTypeRouteHint.INSTANCE.AllocationSize(value.routingHints) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.minFinalCltvExpiryDelta);
        }

        public override void Write(LnInvoice value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.bolt11, stream);
            // The invoice's network goes through its enum converter, so a Testnet invoice writes
            // 2.
            FfiConverterTypeNetwork.INSTANCE.Write(value.network, stream);
            FfiConverterString.INSTANCE.Write(value.payeePubkey, stream);
            FfiConverterString.INSTANCE.Write(value.paymentHash, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.description, stream);
            FfiConverterOptionalUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.timestamp, stream);
            FfiConverterUInt64.INSTANCE.Write(value.expiry, stream);
            // The hint list is written whole before the final CLTV delta, which Read also takes
            // last.
            FfiConverterSequenceTypeRouteHint.INSTANCE.Write(value.routingHints, stream);
            FfiConverterUInt64.INSTANCE.Write(value.minFinalCltvExpiryDelta, stream);
        }
    }

    /// <summary>
    /// A BIP21 address. label and message are both optional strings, so their order must match the
    /// native side or they swap silently.
    /// </summary>
    public record BitcoinAddressData(
        string address,
        Network network,
        ulong? amountSat,
        string? label,
        string? message
    ) {}
    /// <summary>
    /// address and network come first and are required; the three optionals follow in the declared
    /// order.
    /// </summary>
    class FfiConverterTypeBitcoinAddressData: FfiConverterRustBuffer<BitcoinAddressData> {
        public static FfiConverterTypeBitcoinAddressData INSTANCE = new FfiConverterTypeBitcoinAddressData();

        /// <summary>
        /// A null amountSat, label or message reads back as null through the optional converters.
        /// </summary>
        public override BitcoinAddressData Read(BigEndianStream stream) {
            return new BitcoinAddressData(
                address: FfiConverterString.INSTANCE.Read(stream),
                network: FfiConverterTypeNetwork.INSTANCE.Read(stream),
                amountSat: FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                label: FfiConverterOptionalString.INSTANCE.Read(stream),
                message: FfiConverterOptionalString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(BitcoinAddressData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.address) +
                FfiConverterTypeNetwork.INSTANCE.AllocationSize(value.network) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.amountSat) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.label) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.message);
        }

        /// <summary>
        /// Writes the same five fields in the order Read takes them.
        /// </summary>
        public override void Write(BitcoinAddressData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.address, stream);
            FfiConverterTypeNetwork.INSTANCE.Write(value.network, stream);
            FfiConverterOptionalUInt64.INSTANCE.Write(value.amountSat, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.label, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.message, stream);
        }
    }

    /// <summary>
    /// All five fields are required, and the two amounts are unsigned 64-bit values.
    /// </summary>
    public record LnUrlWithdrawRequestData(
        string callback,
        string k1,
        string defaultDescription,
        ulong minWithdrawable,
        ulong maxWithdrawable
    ) {}
    class FfiConverterTypeLnUrlWithdrawRequestData: FfiConverterRustBuffer<LnUrlWithdrawRequestData> {
        public static FfiConverterTypeLnUrlWithdrawRequestData INSTANCE = new FfiConverterTypeLnUrlWithdrawRequestData();

        /// <summary>
        /// Three strings, then two UInt64 values; the two amounts sit back to back, so their order
        /// must match the native side or they swap without error.
        /// </summary>
        public override LnUrlWithdrawRequestData Read(BigEndianStream stream) {
            return new LnUrlWithdrawRequestData(
                callback: FfiConverterString.INSTANCE.Read(stream),
                k1: FfiConverterString.INSTANCE.Read(stream),
                defaultDescription: FfiConverterString.INSTANCE.Read(stream),
                minWithdrawable: FfiConverterUInt64.INSTANCE.Read(stream),
                maxWithdrawable: FfiConverterUInt64.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(LnUrlWithdrawRequestData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.callback) +
                FfiConverterString.INSTANCE.AllocationSize(value.k1) +
                FfiConverterString.INSTANCE.AllocationSize(value.defaultDescription) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.minWithdrawable) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.maxWithdrawable);
        }

        /// <summary>
        /// minWithdrawable is written before maxWithdrawable, the order Read restores.
        /// </summary>
        public override void Write(LnUrlWithdrawRequestData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.callback, stream);
            FfiConverterString.INSTANCE.Write(value.k1, stream);
            FfiConverterString.INSTANCE.Write(value.defaultDescription, stream);
            FfiConverterUInt64.INSTANCE.Write(value.minWithdrawable, stream);
            FfiConverterUInt64.INSTANCE.Write(value.maxWithdrawable, stream);
        }
    }

    public record LnUrlAuthRequestData(string k1, string? action, string domain, string url) {}
    /// <summary>
    /// The optional action comes between k1 and domain.
    /// </summary>
    class FfiConverterTypeLnUrlAuthRequestData: FfiConverterRustBuffer<LnUrlAuthRequestData> {
        public static FfiConverterTypeLnUrlAuthRequestData INSTANCE = new FfiConverterTypeLnUrlAuthRequestData();

        public override LnUrlAuthRequestData Read(BigEndianStream stream) {
            return new LnUrlAuthRequestData(
                k1: FfiConverterString.INSTANCE.Read(stream),
                action: FfiConverterOptionalString.INSTANCE.Read(stream),
                domain: FfiConverterString.INSTANCE.Read(stream),
                url: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(LnUrlAuthRequestData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.k1) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.action) +
                FfiConverterString.INSTANCE.AllocationSize(value.domain) +
                FfiConverterString.INSTANCE.AllocationSize(value.url);
        }

        /// <summary>
        /// Writes the three required strings and the one optional in the same positions Read reads
        /// them.
        /// </summary>
        public override void Write(LnUrlAuthRequestData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.k1, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.action, stream);
            FfiConverterString.INSTANCE.Write(value.domain, stream);
            FfiConverterString.INSTANCE.Write(value.url, stream);
        }
    }

    /// <summary>
    /// A bare reason string; it is the payload of LnUrlWithdrawResult.ErrorStatus.
    /// </summary>
    public record LnUrlErrorData(string reason) {}
    class FfiConverterTypeLnUrlErrorData: FfiConverterRustBuffer<LnUrlErrorData> {
        public static FfiConverterTypeLnUrlErrorData INSTANCE = new FfiConverterTypeLnUrlErrorData();

        public override LnUrlErrorData Read(BigEndianStream stream) {
            return new LnUrlErrorData(
                reason: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// The whole size is the size of the one string.
        /// </summary>
        public override int AllocationSize(LnUrlErrorData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.reason);
        }

        public override void Write(LnUrlErrorData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.reason, stream);
        }
    }

    /// <summary>
    /// Two required strings, paymentHash first and reason second.
    /// </summary>
    public record LnUrlPayErrorData(string paymentHash, string reason) {}
    class FfiConverterTypeLnUrlPayErrorData: FfiConverterRustBuffer<LnUrlPayErrorData> {
        public static FfiConverterTypeLnUrlPayErrorData INSTANCE = new FfiConverterTypeLnUrlPayErrorData();

        /// <summary>
        /// Both fields are strings, so swapping their order would not fail and would silently swap
        /// hash and reason.
        /// </summary>
        public override LnUrlPayErrorData Read(BigEndianStream stream) {
            return new LnUrlPayErrorData(
                paymentHash: FfiConverterString.INSTANCE.Read(stream),
                reason: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(LnUrlPayErrorData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.paymentHash) +
                FfiConverterString.INSTANCE.AllocationSize(value.reason);
        }

        public override void Write(LnUrlPayErrorData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.paymentHash, stream);
            FfiConverterString.INSTANCE.Write(value.reason, stream);
        }
    }

    /// <summary>
    /// The payload of SuccessActionProcessed.Url.
    /// </summary>
    public record UrlSuccessActionData(string description, string url) {}
    class FfiConverterTypeUrlSuccessActionData: FfiConverterRustBuffer<UrlSuccessActionData> {
        public static FfiConverterTypeUrlSuccessActionData INSTANCE = new FfiConverterTypeUrlSuccessActionData();

        /// <summary>
        /// description is read before url; both are required strings.
        /// </summary>
        public override UrlSuccessActionData Read(BigEndianStream stream) {
            return new UrlSuccessActionData(
                description: FfiConverterString.INSTANCE.Read(stream),
                url: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(UrlSuccessActionData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.description) +
                FfiConverterString.INSTANCE.AllocationSize(value.url);
        }

        public override void Write(UrlSuccessActionData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.description, stream);
            FfiConverterString.INSTANCE.Write(value.url, stream);
        }
    }

    /// <summary>
    /// Tags 1 Message and 2 Url, in declaration order.
    /// </summary>
    public record SuccessActionProcessed {
        public record Message(MessageSuccessActionData data) : SuccessActionProcessed {}
        public record Url(UrlSuccessActionData data) : SuccessActionProcessed {}
    }
    /// <summary>
    /// Converts the SuccessActionProcessed union as an int tag followed by the variant's data.
    /// </summary>
    class FfiConverterTypeSuccessActionProcessed: FfiConverterRustBuffer<SuccessActionProcessed> {
        /// <summary>
        /// INSTANCE is typed as the base converter, so callers reach only the base converter's
        /// members.
        /// </summary>
        public static FfiConverterRustBuffer<SuccessActionProcessed> INSTANCE = new FfiConverterTypeSuccessActionProcessed();

        public override SuccessActionProcessed Read(BigEndianStream stream) {
            // The tag is read before the payload; tag 2 reads a UrlSuccessActionData next, while
            // tag 0 or 3 throws.
            var value = stream.ReadInt();
            switch(value) {
                case 1: return new SuccessActionProcessed.Message(FfiConverterTypeMessageSuccessActionData.INSTANCE.Read(stream));
                case 2: return new SuccessActionProcessed.Url(FfiConverterTypeUrlSuccessActionData.INSTANCE.Read(stream));
                // Unlike the enum converters, this message shows the raw tag exactly as read.
                default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSuccessActionProcessed.Read()", value));
            }
        }

        public override int AllocationSize(SuccessActionProcessed value) {
            switch(value) {
                // 4 covers the tag, plus the payload's own size.
                case SuccessActionProcessed.Message variant_value:
                    return 4
                        + FfiConverterTypeMessageSuccessActionData.INSTANCE.AllocationSize(variant_value.data);
                case SuccessActionProcessed.Url variant_value:
                    return 4
                        + FfiConverterTypeUrlSuccessActionData.INSTANCE.AllocationSize(variant_value.data);
                default:
                    // Reached for null as well, since type patterns never match null, and for any
                    // subclass other than the two variants.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSuccessActionProcessed.AllocationSize()", value));
            }
        }

        public override void Write(SuccessActionProcessed value, BigEndianStream stream) {
            switch(value) {
                case SuccessActionProcessed.Message variant_value:
                    // Tag 1 is written before the message payload, the pairing Read expects.
                    stream.WriteInt(1);
                    FfiConverterTypeMessageSuccessActionData.INSTANCE.Write(variant_value.data, stream);
                    break;
                case SuccessActionProcessed.Url variant_value:
                    stream.WriteInt(2);
                    FfiConverterTypeUrlSuccessActionData.INSTANCE.Write(variant_value.data, stream);
                    break;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSuccessActionProcessed.Write()", value));
            }
        }
    }

    /// <summary>
    /// Wraps the union converter for an optional success action; its three delegates are the union
    /// converter's.
    /// </summary>
    class FfiConverterOptionalTypeSuccessActionProcessed: FfiConverterOptional<SuccessActionProcessed> {
        public static FfiConverterOptionalTypeSuccessActionProcessed INSTANCE = new FfiConverterOptionalTypeSuccessActionProcessed();
        /// <summary>
        /// Binds to FfiConverterTypeSuccessActionProcessed.INSTANCE, whose declared type is the
        /// base converter; the method groups still dispatch to the union's overrides.
        /// </summary>
        FfiConverterOptionalTypeSuccessActionProcessed(): base(FfiConverterTypeSuccessActionProcessed.INSTANCE.Read, FfiConverterTypeSuccessActionProcessed.INSTANCE.AllocationSize, FfiConverterTypeSuccessActionProcessed.INSTANCE.Write) {}
    }

    /// <summary>
    /// value is a byte sequence (i32 count then bytes). Record equality compares the List by
    /// reference.
    /// </summary>
    public record TlvEntry(ulong fieldNumber, List<byte> value) {}
    class FfiConverterTypeTlvEntry: FfiConverterRustBuffer<TlvEntry> {
        public static FfiConverterTypeTlvEntry INSTANCE = new FfiConverterTypeTlvEntry();

        /// <summary>
        /// fieldNumber is read as a UInt64 before the byte sequence.
        /// </summary>
        public override TlvEntry Read(BigEndianStream stream) {
            return new TlvEntry(
                fieldNumber: FfiConverterUInt64.INSTANCE.Read(stream),
                value: FfiConverterSequenceUInt8.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(TlvEntry value) {
            return
                FfiConverterUInt64.INSTANCE.AllocationSize(value.fieldNumber) +
                FfiConverterSequenceUInt8.INSTANCE.AllocationSize(value.value);
        }

        public override void Write(TlvEntry value, BigEndianStream stream) {
            FfiConverterUInt64.INSTANCE.Write(value.fieldNumber, stream);
            FfiConverterSequenceUInt8.INSTANCE.Write(value.value, stream);
        }
    }

    class FfiConverterSequenceTypeTlvEntry: FfiConverterSequence<TlvEntry> {
        public static FfiConverterSequenceTypeTlvEntry INSTANCE = new FfiConverterSequenceTypeTlvEntry();
        FfiConverterSequenceTypeTlvEntry(): base(FfiConverterTypeTlvEntry.INSTANCE.Read, FfiConverterTypeTlvEntry.INSTANCE.AllocationSize, FfiConverterTypeTlvEntry.INSTANCE.Write) {}
    }

    /// <summary>
    /// Optional list of TLV entries, used for Payment.extraTlvs.
    /// </summary>
    class FfiConverterOptionalSequenceTypeTlvEntry: FfiConverterOptional<List<TlvEntry>> {
        public static FfiConverterOptionalSequenceTypeTlvEntry INSTANCE = new FfiConverterOptionalSequenceTypeTlvEntry();
        FfiConverterOptionalSequenceTypeTlvEntry(): base(FfiConverterSequenceTypeTlvEntry.INSTANCE.Read, FfiConverterSequenceTypeTlvEntry.INSTANCE.AllocationSize, FfiConverterSequenceTypeTlvEntry.INSTANCE.Write) {}
    }

    /// <summary>
    /// minMsat is a UInt64 and the other three numbers UInt32; validUntil and promise are strings,
    /// passed as given.
    /// </summary>
    public record OpeningFeeParams(
        ulong minMsat,
        uint proportional,
        string validUntil,
        uint maxIdleTime,
        uint maxClientToSelfDelay,
        string promise
    ) {}
    class FfiConverterTypeOpeningFeeParams: FfiConverterRustBuffer<OpeningFeeParams> {
        public static FfiConverterTypeOpeningFeeParams INSTANCE = new FfiConverterTypeOpeningFeeParams();

        /// <summary>
        /// Six fields in the order minMsat, proportional, validUntil, maxIdleTime,
        /// maxClientToSelfDelay, promise; Write and the size sum use the same order.
        /// </summary>
        public override OpeningFeeParams Read(BigEndianStream stream) {
            return new OpeningFeeParams(
                minMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                proportional: FfiConverterUInt32.INSTANCE.Read(stream),
                validUntil: FfiConverterString.INSTANCE.Read(stream),
                maxIdleTime: FfiConverterUInt32.INSTANCE.Read(stream),
                maxClientToSelfDelay: FfiConverterUInt32.INSTANCE.Read(stream),
                promise: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(OpeningFeeParams value) {
            return
                FfiConverterUInt64.INSTANCE.AllocationSize(value.minMsat) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.proportional) +
                FfiConverterString.INSTANCE.AllocationSize(value.validUntil) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.maxIdleTime) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.maxClientToSelfDelay) +
                FfiConverterString.INSTANCE.AllocationSize(value.promise);
        }

        public override void Write(OpeningFeeParams value, BigEndianStream stream) {
            FfiConverterUInt64.INSTANCE.Write(value.minMsat, stream);
            // proportional and the two numbers after validUntil go through the 32-bit converter,
            // the width Read expects.
            FfiConverterUInt32.INSTANCE.Write(value.proportional, stream);
            FfiConverterString.INSTANCE.Write(value.validUntil, stream);
            FfiConverterUInt32.INSTANCE.Write(value.maxIdleTime, stream);
            FfiConverterUInt32.INSTANCE.Write(value.maxClientToSelfDelay, stream);
            FfiConverterString.INSTANCE.Write(value.promise, stream);
        }
    }

    /// <summary>
    /// Optional params for ReceiveOnchainRequest; the swap-in page leaves them null.
    /// </summary>
    class FfiConverterOptionalTypeOpeningFeeParams: FfiConverterOptional<OpeningFeeParams> {
        public static FfiConverterOptionalTypeOpeningFeeParams INSTANCE = new FfiConverterOptionalTypeOpeningFeeParams();
        FfiConverterOptionalTypeOpeningFeeParams(): base(FfiConverterTypeOpeningFeeParams.INSTANCE.Read, FfiConverterTypeOpeningFeeParams.INSTANCE.AllocationSize, FfiConverterTypeOpeningFeeParams.INSTANCE.Write) {}
    }

    /// <summary>
    /// The element converter for OpeningFeeParamsMenu.values.
    /// </summary>
    class FfiConverterSequenceTypeOpeningFeeParams: FfiConverterSequence<OpeningFeeParams> {
        public static FfiConverterSequenceTypeOpeningFeeParams INSTANCE = new FfiConverterSequenceTypeOpeningFeeParams();
        FfiConverterSequenceTypeOpeningFeeParams(): base(FfiConverterTypeOpeningFeeParams.INSTANCE.Read, FfiConverterTypeOpeningFeeParams.INSTANCE.AllocationSize, FfiConverterTypeOpeningFeeParams.INSTANCE.Write) {}
    }

    /// <summary>
    /// A menu is just its list of params; equality compares that list by reference.
    /// </summary>
    public record OpeningFeeParamsMenu(List<OpeningFeeParams> values) {}
    class FfiConverterTypeOpeningFeeParamsMenu: FfiConverterRustBuffer<OpeningFeeParamsMenu> {
        public static FfiConverterTypeOpeningFeeParamsMenu INSTANCE = new FfiConverterTypeOpeningFeeParamsMenu();

        /// <summary>
        /// Reads only the params sequence, the single field of the record.
        /// </summary>
        public override OpeningFeeParamsMenu Read(BigEndianStream stream) {
            return new OpeningFeeParamsMenu(
                values: FfiConverterSequenceTypeOpeningFeeParams.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(OpeningFeeParamsMenu value) {
            return
                FfiConverterSequenceTypeOpeningFeeParams.INSTANCE.AllocationSize(value.values);
        }

        public override void Write(OpeningFeeParamsMenu value, BigEndianStream stream) {
            FfiConverterSequenceTypeOpeningFeeParams.INSTANCE.Write(value.values, stream);
        }
    }

    /// <summary>
    /// id is the payment hash in hex; paymentTime is unix seconds, signed 64-bit.
    /// </summary>
    public record Payment(
        string id,
        PaymentType paymentType,
        long paymentTime,
        ulong amountMsat,
        ulong feeMsat,
        PaymentStatus status,
        string? description,
        string? metadata,
        List<TlvEntry>? extraTlvs
    ) {}
    /// <summary>
    /// The Payment converter, used for ListPayments results and inside the InvoicePaid and
    /// PaymentSucceed events.
    /// </summary>
    class FfiConverterTypePayment: FfiConverterRustBuffer<Payment> {
        public static FfiConverterTypePayment INSTANCE = new FfiConverterTypePayment();

        /// <summary>
        /// Nine fields: id, type, time, amount, fee and status, then the three optionals.
        /// </summary>
        public override Payment Read(BigEndianStream stream) {
            return new Payment(
                id: FfiConverterString.INSTANCE.Read(stream),
                paymentType: FfiConverterTypePaymentType.INSTANCE.Read(stream),
                paymentTime: FfiConverterInt64.INSTANCE.Read(stream),
                amountMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                feeMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                status: FfiConverterTypePaymentStatus.INSTANCE.Read(stream),
                description: FfiConverterOptionalString.INSTANCE.Read(stream),
                metadata: FfiConverterOptionalString.INSTANCE.Read(stream),
                extraTlvs: FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// paymentTime is sized and written with the Int64 converter, amountMsat and feeMsat with
        /// UInt64.
        /// </summary>
        public override int AllocationSize(Payment value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.id) +
                FfiConverterTypePaymentType.INSTANCE.AllocationSize(value.paymentType) +
                FfiConverterInt64.INSTANCE.AllocationSize(value.paymentTime) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.amountMsat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.feeMsat) +
                FfiConverterTypePaymentStatus.INSTANCE.AllocationSize(value.status) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.description) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.metadata) +
                FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.AllocationSize(value.extraTlvs);
        }

        public override void Write(Payment value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.id, stream);
            // Type and status go through their enum converters, so a received payment writes 2 and
            // a failed one writes 3.
            FfiConverterTypePaymentType.INSTANCE.Write(value.paymentType, stream);
            FfiConverterInt64.INSTANCE.Write(value.paymentTime, stream);
            FfiConverterUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.feeMsat, stream);
            FfiConverterTypePaymentStatus.INSTANCE.Write(value.status, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.description, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.metadata, stream);
            // The optional TLV list comes last, so a Payment's encoding ends with it.
            FfiConverterOptionalSequenceTypeTlvEntry.INSTANCE.Write(value.extraTlvs, stream);
        }
    }

    /// <summary>
    /// The element converter for the list ListPayments returns.
    /// </summary>
    class FfiConverterSequenceTypePayment: FfiConverterSequence<Payment> {
        public static FfiConverterSequenceTypePayment INSTANCE = new FfiConverterSequenceTypePayment();
        FfiConverterSequenceTypePayment(): base(FfiConverterTypePayment.INSTANCE.Read, FfiConverterTypePayment.INSTANCE.AllocationSize, FfiConverterTypePayment.INSTANCE.Write) {}
    }

    /// <summary>
    /// line comes before level, both in the record and on the wire.
    /// </summary>
    public record LogEntry(string line, string level) {}
    class FfiConverterTypeLogEntry: FfiConverterRustBuffer<LogEntry> {
        public static FfiConverterTypeLogEntry INSTANCE = new FfiConverterTypeLogEntry();

        /// <summary>
        /// Reads line, then level; both are strings, so a swap would not fail and would silently
        /// swap text and level.
        /// </summary>
        public override LogEntry Read(BigEndianStream stream) {
            return new LogEntry(
                line: FfiConverterString.INSTANCE.Read(stream),
                level: FfiConverterString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(LogEntry value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.line) +
                FfiConverterString.INSTANCE.AllocationSize(value.level);
        }

        public override void Write(LogEntry value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.line, stream);
            FfiConverterString.INSTANCE.Write(value.level, stream);
        }
    }

    /// <summary>
    /// The invite code is the only field and defaults to null, which is what the service passes
    /// when the form field was left empty.
    /// </summary>
    public record NodeConfig(string? inviteCode = null) {}
    class FfiConverterTypeNodeConfig: FfiConverterRustBuffer<NodeConfig> {
        public static FfiConverterTypeNodeConfig INSTANCE = new FfiConverterTypeNodeConfig();

        /// <summary>
        /// An absent invite code reads back as null.
        /// </summary>
        public override NodeConfig Read(BigEndianStream stream) {
            return new NodeConfig(
                inviteCode: FfiConverterOptionalString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(NodeConfig value) {
            return
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.inviteCode);
        }

        public override void Write(NodeConfig value, BigEndianStream stream) {
            FfiConverterOptionalString.INSTANCE.Write(value.inviteCode, stream);
        }
    }

    /// <summary>
    /// paymentTimeoutSec is a UInt32 and maxfeePercent a double; network is a Network enum written
    /// one above its member value.
    /// </summary>
    public record Config(
        string serverUrl,
        string workingDir,
        Network network,
        uint paymentTimeoutSec,
        string? apiKey,
        double maxfeePercent,
        NodeConfig nodeConfig
    ) {}
    /// <summary>
    /// apiKey is an optional in the middle of the record; nodeConfig is written inline last.
    /// </summary>
    class FfiConverterTypeConfig: FfiConverterRustBuffer<Config> {
        public static FfiConverterTypeConfig INSTANCE = new FfiConverterTypeConfig();

        /// <summary>
        /// Seven fields in record order; nodeConfig is read by its own converter, so its single
        /// optional field comes last.
        /// </summary>
        public override Config Read(BigEndianStream stream) {
            return new Config(
                serverUrl: FfiConverterString.INSTANCE.Read(stream),
                workingDir: FfiConverterString.INSTANCE.Read(stream),
                network: FfiConverterTypeNetwork.INSTANCE.Read(stream),
                paymentTimeoutSec: FfiConverterUInt32.INSTANCE.Read(stream),
                apiKey: FfiConverterOptionalString.INSTANCE.Read(stream),
                maxfeePercent: FfiConverterDouble.INSTANCE.Read(stream),
                nodeConfig: FfiConverterTypeNodeConfig.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(Config value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.serverUrl) +
                FfiConverterString.INSTANCE.AllocationSize(value.workingDir) +
                FfiConverterTypeNetwork.INSTANCE.AllocationSize(value.network) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.paymentTimeoutSec) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.apiKey) +
                FfiConverterDouble.INSTANCE.AllocationSize(value.maxfeePercent) +
                FfiConverterTypeNodeConfig.INSTANCE.AllocationSize(value.nodeConfig);
        }

        public override void Write(Config value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.serverUrl, stream);
            FfiConverterString.INSTANCE.Write(value.workingDir, stream);
            FfiConverterTypeNetwork.INSTANCE.Write(value.network, stream);
            FfiConverterUInt32.INSTANCE.Write(value.paymentTimeoutSec, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.apiKey, stream);
            // maxfeePercent goes through the double converter, between the optional apiKey and
            // nodeConfig.
            FfiConverterDouble.INSTANCE.Write(value.maxfeePercent, stream);
            FfiConverterTypeNodeConfig.INSTANCE.Write(value.nodeConfig, stream);
        }
    }

    /// <summary>
    /// The full config followed by the seed bytes from MnemonicToSeed; seed equality compares the
    /// List by reference.
    /// </summary>
    public record ConnectRequest(Config config, List<byte> seed) {}
    class FfiConverterTypeConnectRequest: FfiConverterRustBuffer<ConnectRequest> {
        public static FfiConverterTypeConnectRequest INSTANCE = new FfiConverterTypeConnectRequest();

        /// <summary>
        /// config is read whole before the seed, so the seed bytes start where the config's last
        /// field ends.
        /// </summary>
        public override ConnectRequest Read(BigEndianStream stream) {
            return new ConnectRequest(
                config: FfiConverterTypeConfig.INSTANCE.Read(stream),
                seed: FfiConverterSequenceUInt8.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(ConnectRequest value) {
            return
                FfiConverterTypeConfig.INSTANCE.AllocationSize(value.config) +
                FfiConverterSequenceUInt8.INSTANCE.AllocationSize(value.seed);
        }

        /// <summary>
        /// Writes the config, then the seed, the order Read takes them.
        /// </summary>
        public override void Write(ConnectRequest value, BigEndianStream stream) {
            FfiConverterTypeConfig.INSTANCE.Write(value.config, stream);
            FfiConverterSequenceUInt8.INSTANCE.Write(value.seed, stream);
        }
    }

    /// <summary>
    /// backup is nullable and is read through the optional string-sequence converter.
    /// </summary>
    public record StaticBackupResponse(List<string>? backup) {}
    class FfiConverterTypeStaticBackupResponse: FfiConverterRustBuffer<StaticBackupResponse> {
        public static FfiConverterTypeStaticBackupResponse INSTANCE = new FfiConverterTypeStaticBackupResponse();

        public override StaticBackupResponse Read(BigEndianStream stream) {
            return new StaticBackupResponse(
                backup: FfiConverterOptionalSequenceString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(StaticBackupResponse value) {
            return
                FfiConverterOptionalSequenceString.INSTANCE.AllocationSize(value.backup);
        }

        public override void Write(StaticBackupResponse value, BigEndianStream stream) {
            FfiConverterOptionalSequenceString.INSTANCE.Write(value.backup, stream);
        }
    }

    /// <summary>
    /// The node's id, a UInt32 block height, four UInt64 msat amounts and the list of connected
    /// peers.
    /// </summary>
    public record NodeState(
        string id,
        uint blockHeight,
        ulong channelsBalanceMsat,
        ulong onchainBalanceMsat,
        ulong maxPayableMsat,
        ulong maxReceivableMsat,
        List<string> connectedPeers
    ) {}
    class FfiConverterTypeNodeState: FfiConverterRustBuffer<NodeState> {
        public static FfiConverterTypeNodeState INSTANCE = new FfiConverterTypeNodeState();

        /// <summary>
        /// The four msat amounts are consecutive UInt64 fields in the order channels, on-chain, max
        /// payable, max receivable; a mismatch would swap balances without error.
        /// </summary>
        public override NodeState Read(BigEndianStream stream) {
            return new NodeState(
                id: FfiConverterString.INSTANCE.Read(stream),
                blockHeight: FfiConverterUInt32.INSTANCE.Read(stream),
                channelsBalanceMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                onchainBalanceMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                maxPayableMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                maxReceivableMsat: FfiConverterUInt64.INSTANCE.Read(stream),
                connectedPeers: FfiConverterSequenceString.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(NodeState value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.id) +
                FfiConverterUInt32.INSTANCE.AllocationSize(value.blockHeight) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.channelsBalanceMsat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.onchainBalanceMsat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.maxPayableMsat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.maxReceivableMsat) +
                FfiConverterSequenceString.INSTANCE.AllocationSize(value.connectedPeers);
        }

        public override void Write(NodeState value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.id, stream);
            FfiConverterUInt32.INSTANCE.Write(value.blockHeight, stream);
            FfiConverterUInt64.INSTANCE.Write(value.channelsBalanceMsat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.onchainBalanceMsat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.maxPayableMsat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.maxReceivableMsat, stream);
            // connectedPeers is written last, as a string sequence.
            FfiConverterSequenceString.INSTANCE.Write(value.connectedPeers, stream);
        }
    }

    /// <summary>
    /// A list converter built on FfiConverterTypeMetadataFilter's three methods.
    /// </summary>
    class FfiConverterSequenceTypeMetadataFilter: FfiConverterSequence<MetadataFilter> {
        public static FfiConverterSequenceTypeMetadataFilter INSTANCE = new FfiConverterSequenceTypeMetadataFilter();
        FfiConverterSequenceTypeMetadataFilter(): base(FfiConverterTypeMetadataFilter.INSTANCE.Read, FfiConverterTypeMetadataFilter.INSTANCE.AllocationSize, FfiConverterTypeMetadataFilter.INSTANCE.Write) {}
    }

    /// <summary>
    /// The optional wrapper around that list, used by ListPaymentsRequest.
    /// </summary>
    class FfiConverterOptionalSequenceTypeMetadataFilter: FfiConverterOptional<List<MetadataFilter>> {
        public static FfiConverterOptionalSequenceTypeMetadataFilter INSTANCE = new FfiConverterOptionalSequenceTypeMetadataFilter();
        FfiConverterOptionalSequenceTypeMetadataFilter(): base(FfiConverterSequenceTypeMetadataFilter.INSTANCE.Read, FfiConverterSequenceTypeMetadataFilter.INSTANCE.AllocationSize, FfiConverterSequenceTypeMetadataFilter.INSTANCE.Write) {}
    }

    /// <summary>
    /// The default null filters are what the payments page sends.
    /// </summary>
    public record ListPaymentsRequest(List<MetadataFilter>? metadataFilters = null) {}
    /// <summary>
    /// A null filter list is an absent optional and lists every payment; an empty list is present
    /// with no entries.
    /// </summary>
    class FfiConverterTypeListPaymentsRequest: FfiConverterRustBuffer<ListPaymentsRequest> {
        public static FfiConverterTypeListPaymentsRequest INSTANCE = new FfiConverterTypeListPaymentsRequest();

        /// <summary>
        /// The request has one field, so it reads and writes as just the optional filter list.
        /// </summary>
        public override ListPaymentsRequest Read(BigEndianStream stream) {
            return new ListPaymentsRequest(
                metadataFilters: FfiConverterOptionalSequenceTypeMetadataFilter.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(ListPaymentsRequest value) {
            return
                FfiConverterOptionalSequenceTypeMetadataFilter.INSTANCE.AllocationSize(value.metadataFilters);
        }

        public override void Write(ListPaymentsRequest value, BigEndianStream stream) {
            FfiConverterOptionalSequenceTypeMetadataFilter.INSTANCE.Write(value.metadataFilters, stream);
        }
    }

    /// <summary>
    /// Carries one LnInvoice, encoded with FfiConverterTypeLNInvoice.
    /// </summary>
    public record LnUrlWithdrawSuccessData(LnInvoice invoice) {}
    class FfiConverterTypeLnUrlWithdrawSuccessData: FfiConverterRustBuffer<LnUrlWithdrawSuccessData> {
        public static FfiConverterTypeLnUrlWithdrawSuccessData INSTANCE = new FfiConverterTypeLnUrlWithdrawSuccessData();

        /// <summary>
        /// Reads the whole ten-field invoice through FfiConverterTypeLNInvoice.
        /// </summary>
        public override LnUrlWithdrawSuccessData Read(BigEndianStream stream) {
            return new LnUrlWithdrawSuccessData(
                invoice: FfiConverterTypeLNInvoice.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(LnUrlWithdrawSuccessData value) {
            return
                FfiConverterTypeLNInvoice.INSTANCE.AllocationSize(value.invoice);
        }

        public override void Write(LnUrlWithdrawSuccessData value, BigEndianStream stream) {
            FfiConverterTypeLNInvoice.INSTANCE.Write(value.invoice, stream);
        }
    }

    /// <summary>
    /// Tags 1 Ok and 2 ErrorStatus, in declaration order.
    /// </summary>
    public record LnUrlWithdrawResult {
        public record Ok(LnUrlWithdrawSuccessData data) : LnUrlWithdrawResult {}
        public record ErrorStatus(LnUrlErrorData data) : LnUrlWithdrawResult {}
    }
    /// <summary>
    /// Tag 1 is followed by an LnInvoice wrapper and tag 2 by a reason string.
    /// </summary>
    class FfiConverterTypeLnUrlWithdrawResult: FfiConverterRustBuffer<LnUrlWithdrawResult> {
        public static FfiConverterRustBuffer<LnUrlWithdrawResult> INSTANCE = new FfiConverterTypeLnUrlWithdrawResult();

        public override LnUrlWithdrawResult Read(BigEndianStream stream) {
            // Tag 2 reads one string as LnUrlErrorData; tag 0 or 3 throws InternalException with
            // the raw tag.
            var value = stream.ReadInt();
            switch(value) {
                case 1: return new LnUrlWithdrawResult.Ok(FfiConverterTypeLnUrlWithdrawSuccessData.INSTANCE.Read(stream));
                case 2: return new LnUrlWithdrawResult.ErrorStatus(FfiConverterTypeLnUrlErrorData.INSTANCE.Read(stream));
                default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlWithdrawResult.Read()", value));
            }
        }

        public override int AllocationSize(LnUrlWithdrawResult value) {
            switch(value) {
                case LnUrlWithdrawResult.Ok variant_value:
                    // An Ok result sizes as 4 plus the full invoice size.
                    return 4
                        + FfiConverterTypeLnUrlWithdrawSuccessData.INSTANCE.AllocationSize(variant_value.data);
                case LnUrlWithdrawResult.ErrorStatus variant_value:
                    return 4
                        + FfiConverterTypeLnUrlErrorData.INSTANCE.AllocationSize(variant_value.data);
                default:
                    // Null also lands here, since type patterns never match null.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlWithdrawResult.AllocationSize()", value));
            }
        }

        public override void Write(LnUrlWithdrawResult value, BigEndianStream stream) {
            switch(value) {
                case LnUrlWithdrawResult.Ok variant_value:
                    // The tag goes first so that Read can choose the payload converter.
                    stream.WriteInt(1);
                    FfiConverterTypeLnUrlWithdrawSuccessData.INSTANCE.Write(variant_value.data, stream);
                    break;
                case LnUrlWithdrawResult.ErrorStatus variant_value:
                    stream.WriteInt(2);
                    FfiConverterTypeLnUrlErrorData.INSTANCE.Write(variant_value.data, stream);
                    break;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlWithdrawResult.Write()", value));
            }
        }
    }

    /// <summary>
    /// openingFeeParams defaults to null, as in the swap-in page's call.
    /// </summary>
    public record ReceiveOnchainRequest(OpeningFeeParams? openingFeeParams = null) {}
    class FfiConverterTypeReceiveOnchainRequest: FfiConverterRustBuffer<ReceiveOnchainRequest> {
        public static FfiConverterTypeReceiveOnchainRequest INSTANCE = new FfiConverterTypeReceiveOnchainRequest();

        /// <summary>
        /// Reads the one optional field; absent params come back as null.
        /// </summary>
        public override ReceiveOnchainRequest Read(BigEndianStream stream) {
            return new ReceiveOnchainRequest(
                openingFeeParams: FfiConverterOptionalTypeOpeningFeeParams.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(ReceiveOnchainRequest value) {
            return
                FfiConverterOptionalTypeOpeningFeeParams.INSTANCE.AllocationSize(value.openingFeeParams);
        }

        public override void Write(ReceiveOnchainRequest value, BigEndianStream stream) {
            FfiConverterOptionalTypeOpeningFeeParams.INSTANCE.Write(value.openingFeeParams, stream);
        }
    }

    /// <summary>
    /// The deposit address plus three signed 64-bit numbers; the swap-in page shows what
    /// ReceiveOnchain returns.
    /// </summary>
    public record SwapInfo(
        string bitcoinAddress,
        long createdAt,
        long minAllowedDeposit,
        long maxAllowedDeposit
    ) {}
    class FfiConverterTypeSwapInfo: FfiConverterRustBuffer<SwapInfo> {
        public static FfiConverterTypeSwapInfo INSTANCE = new FfiConverterTypeSwapInfo();

        /// <summary>
        /// createdAt, minAllowedDeposit and maxAllowedDeposit are read in that order with the Int64
        /// converter.
        /// </summary>
        public override SwapInfo Read(BigEndianStream stream) {
            return new SwapInfo(
                bitcoinAddress: FfiConverterString.INSTANCE.Read(stream),
                createdAt: FfiConverterInt64.INSTANCE.Read(stream),
                minAllowedDeposit: FfiConverterInt64.INSTANCE.Read(stream),
                maxAllowedDeposit: FfiConverterInt64.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(SwapInfo value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.bitcoinAddress) +
                FfiConverterInt64.INSTANCE.AllocationSize(value.createdAt) +
                FfiConverterInt64.INSTANCE.AllocationSize(value.minAllowedDeposit) +
                FfiConverterInt64.INSTANCE.AllocationSize(value.maxAllowedDeposit);
        }

        public override void Write(SwapInfo value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.bitcoinAddress, stream);
            FfiConverterInt64.INSTANCE.Write(value.createdAt, stream);
            FfiConverterInt64.INSTANCE.Write(value.minAllowedDeposit, stream);
            FfiConverterInt64.INSTANCE.Write(value.maxAllowedDeposit, stream);
        }
    }

    /// <summary>
    /// The swap-out page builds this from the form, with an empty string for a missing address.
    /// </summary>
    public record PayOnchainRequest(string recipientAddress, ulong amountSat, FeeratePreset feeratePreset) {}
    class FfiConverterTypePayOnchainRequest: FfiConverterRustBuffer<PayOnchainRequest> {
        public static FfiConverterTypePayOnchainRequest INSTANCE = new FfiConverterTypePayOnchainRequest();

        /// <summary>
        /// Address, amount and preset in that order; the preset goes through
        /// FfiConverterTypeFeeratePreset.
        /// </summary>
        public override PayOnchainRequest Read(BigEndianStream stream) {
            return new PayOnchainRequest(
                recipientAddress: FfiConverterString.INSTANCE.Read(stream),
                amountSat: FfiConverterUInt64.INSTANCE.Read(stream),
                feeratePreset: FfiConverterTypeFeeratePreset.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(PayOnchainRequest value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.recipientAddress) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.amountSat) +
                FfiConverterTypeFeeratePreset.INSTANCE.AllocationSize(value.feeratePreset);
        }

        public override void Write(PayOnchainRequest value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.recipientAddress, stream);
            FfiConverterUInt64.INSTANCE.Write(value.amountSat, stream);
            FfiConverterTypeFeeratePreset.INSTANCE.Write(value.feeratePreset, stream);
        }
    }

    /// <summary>
    /// The id and recipient address, then three UInt64 amounts.
    /// </summary>
    public record PayOnchainResponse(
        string id,
        string recipientAddress,
        ulong senderAmountSat,
        ulong recipientAmountSat,
        ulong totalFeesSat
    ) {}
    /// <summary>
    /// The three u64 amounts are back to back, so an order slip would swap them without error.
    /// </summary>
    class FfiConverterTypePayOnchainResponse: FfiConverterRustBuffer<PayOnchainResponse> {
        public static FfiConverterTypePayOnchainResponse INSTANCE = new FfiConverterTypePayOnchainResponse();

        /// <summary>
        /// Reads id and recipientAddress before the three amounts, the order Write uses.
        /// </summary>
        public override PayOnchainResponse Read(BigEndianStream stream) {
            return new PayOnchainResponse(
                id: FfiConverterString.INSTANCE.Read(stream),
                recipientAddress: FfiConverterString.INSTANCE.Read(stream),
                senderAmountSat: FfiConverterUInt64.INSTANCE.Read(stream),
                recipientAmountSat: FfiConverterUInt64.INSTANCE.Read(stream),
                totalFeesSat: FfiConverterUInt64.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(PayOnchainResponse value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.id) +
                FfiConverterString.INSTANCE.AllocationSize(value.recipientAddress) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.senderAmountSat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.recipientAmountSat) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.totalFeesSat);
        }

        public override void Write(PayOnchainResponse value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.id, stream);
            FfiConverterString.INSTANCE.Write(value.recipientAddress, stream);
            FfiConverterUInt64.INSTANCE.Write(value.senderAmountSat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.recipientAmountSat, stream);
            FfiConverterUInt64.INSTANCE.Write(value.totalFeesSat, stream);
        }
    }

    /// <summary>
    /// Tags 1 Synced (tag only), 2 InvoicePaid (a payment received), 3 PaymentSucceed (a payment
    /// sent).
    /// </summary>
    public record BralatraEvent {
        /// <summary>
        /// Synced has no payload, so its size is the tag alone.
        /// </summary>
        public record Synced() : BralatraEvent {}
        public record InvoicePaid(Payment details) : BralatraEvent {}
        public record PaymentSucceed(Payment details) : BralatraEvent {}
    }
    /// <summary>
    /// Converts node events as a tag plus, for the two payment variants, a Payment.
    /// </summary>
    class FfiConverterTypeBralatraEvent: FfiConverterRustBuffer<BralatraEvent> {
        public static FfiConverterRustBuffer<BralatraEvent> INSTANCE = new FfiConverterTypeBralatraEvent();

        public override BralatraEvent Read(BigEndianStream stream) {
            // Tags 2 and 3 both read a Payment; only the tag tells a received payment from a sent
            // one.
            var value = stream.ReadInt();
            switch(value) {
                case 1: return new BralatraEvent.Synced();
                case 2: return new BralatraEvent.InvoicePaid(FfiConverterTypePayment.INSTANCE.Read(stream));
                case 3: return new BralatraEvent.PaymentSucceed(FfiConverterTypePayment.INSTANCE.Read(stream));
                // An unknown tag throws InternalException, with the raw tag in the message.
                default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeBralatraEvent.Read()", value));
            }
        }

        public override int AllocationSize(BralatraEvent value) {
            switch(value) {
                // Matches Synced by type alone, with no variable, since it carries no data.
                case BralatraEvent.Synced:
                    return 4;
                case BralatraEvent.InvoicePaid variant_value:
                    // A payment event costs 4 for the tag plus the Payment's size.
                    return 4
                        + FfiConverterTypePayment.INSTANCE.AllocationSize(variant_value.details);
                case BralatraEvent.PaymentSucceed variant_value:
                    return 4
                        + FfiConverterTypePayment.INSTANCE.AllocationSize(variant_value.details);
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeBralatraEvent.AllocationSize()", value));
            }
        }

        public override void Write(BralatraEvent value, BigEndianStream stream) {
            switch(value) {
                case BralatraEvent.Synced:
                    stream.WriteInt(1);
                    break;
                case BralatraEvent.InvoicePaid variant_value:
                    stream.WriteInt(2);
                    FfiConverterTypePayment.INSTANCE.Write(variant_value.details, stream);
                    break;
                case BralatraEvent.PaymentSucceed variant_value:
                    // PaymentSucceed and InvoicePaid write the same Payment layout after different
                    // tags.
                    stream.WriteInt(3);
                    FfiConverterTypePayment.INSTANCE.Write(variant_value.details, stream);
                    break;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeBralatraEvent.Write()", value));
            }
        }
    }

    /// <summary>
    /// Tags 1 to 12 in the order listed, each followed by the message string. Numbered apart from
    /// LnUrlPayException, which has InvalidUri as 6.
    /// </summary>
    public class SendPaymentException: UniffiException {
        /// <summary>
        /// Private, so only the nested subclasses can derive from it and every SendPaymentException
        /// is one of the twelve variants.
        /// </summary>
        SendPaymentException(string message): base(message) {}
        /// <summary>
        /// Each variant carries only the message string read after its tag.
        /// </summary>
        public class AlreadyPaid : SendPaymentException {
            public AlreadyPaid(string message): base(message) {}
        }
        public class Generic : SendPaymentException {
            public Generic(string message): base(message) {}
        }
        public class InvalidAmount : SendPaymentException {
            public InvalidAmount(string message): base(message) {}
        }
        public class InvalidInvoice : SendPaymentException {
            public InvalidInvoice(string message): base(message) {}
        }
        public class InvalidNetwork : SendPaymentException {
            public InvalidNetwork(string message): base(message) {}
        }
        public class InvoiceExpired : SendPaymentException {
            public InvoiceExpired(string message): base(message) {}
        }
        public class PaymentFailed : SendPaymentException {
            public PaymentFailed(string message): base(message) {}
        }
        public class PaymentTimeout : SendPaymentException {
            public PaymentTimeout(string message): base(message) {}
        }
        public class RouteNotFound : SendPaymentException {
            public RouteNotFound(string message): base(message) {}
        }
        public class RouteTooExpensive : SendPaymentException {
            public RouteTooExpensive(string message): base(message) {}
        }
        public class ServiceConnectivity : SendPaymentException {
            public ServiceConnectivity(string message): base(message) {}
        }
        public class InsufficientBalance : SendPaymentException {
            public InsufficientBalance(string message): base(message) {}
        }
    }
    /// <summary>
    /// Both a buffer converter and the call-status error handler, so SendPayment and
    /// SendSpontaneousPayment hand it to RustCallWithError to build the thrown exception.
    /// </summary>
    class FfiConverterTypeSendPaymentError: FfiConverterRustBuffer<SendPaymentException>, CallStatusErrorHandler<SendPaymentException> {
        public static FfiConverterTypeSendPaymentError INSTANCE = new FfiConverterTypeSendPaymentError();

        public override SendPaymentException Read(BigEndianStream stream) {
            // Tag 9 reads a RouteNotFound with the following string as its Message; tag 13 throws
            // InternalException.
            var value = stream.ReadInt();
            switch(value) {
                case 1: return new SendPaymentException.AlreadyPaid(FfiConverterString.INSTANCE.Read(stream));
                case 2: return new SendPaymentException.Generic(FfiConverterString.INSTANCE.Read(stream));
                case 3: return new SendPaymentException.InvalidAmount(FfiConverterString.INSTANCE.Read(stream));
                case 4: return new SendPaymentException.InvalidInvoice(FfiConverterString.INSTANCE.Read(stream));
                case 5: return new SendPaymentException.InvalidNetwork(FfiConverterString.INSTANCE.Read(stream));
                case 6: return new SendPaymentException.InvoiceExpired(FfiConverterString.INSTANCE.Read(stream));
                case 7: return new SendPaymentException.PaymentFailed(FfiConverterString.INSTANCE.Read(stream));
                case 8: return new SendPaymentException.PaymentTimeout(FfiConverterString.INSTANCE.Read(stream));
                case 9: return new SendPaymentException.RouteNotFound(FfiConverterString.INSTANCE.Read(stream));
                case 10: return new SendPaymentException.RouteTooExpensive(FfiConverterString.INSTANCE.Read(stream));
                case 11: return new SendPaymentException.ServiceConnectivity(FfiConverterString.INSTANCE.Read(stream));
                case 12: return new SendPaymentException.InsufficientBalance(FfiConverterString.INSTANCE.Read(stream));
                // Unknown tags do not fall back to Generic; they throw InternalException instead.
                default: throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeSendPaymentError.Read()", value));
            }
        }

        /// <summary>
        /// The size is the same for every variant: 4 for the tag plus the message.
        /// </summary>
        public override int AllocationSize(SendPaymentException value) {
            return 4
                + FfiConverterString.INSTANCE.AllocationSize(value.Message);
        }

        public override void Write(SendPaymentException value, BigEndianStream stream) {
            // Picks the tag by variant type; the numbers must mirror Read's cases.
            switch(value) {
                case SendPaymentException.AlreadyPaid:
                    stream.WriteInt(1);
                    break;
                case SendPaymentException.Generic:
                    stream.WriteInt(2);
                    break;
                case SendPaymentException.InvalidAmount:
                    stream.WriteInt(3);
                    break;
                case SendPaymentException.InvalidInvoice:
                    stream.WriteInt(4);
                    break;
                case SendPaymentException.InvalidNetwork:
                    stream.WriteInt(5);
                    break;
                case SendPaymentException.InvoiceExpired:
                    stream.WriteInt(6);
                    break;
                case SendPaymentException.PaymentFailed:
                    stream.WriteInt(7);
                    break;
                case SendPaymentException.PaymentTimeout:
                    stream.WriteInt(8);
                    break;
                case SendPaymentException.RouteNotFound:
                    stream.WriteInt(9);
                    break;
                case SendPaymentException.RouteTooExpensive:
                    stream.WriteInt(10);
                    break;
                case SendPaymentException.ServiceConnectivity:
                    stream.WriteInt(11);
                    break;
                case SendPaymentException.InsufficientBalance:
                    stream.WriteInt(12);
                    break;
                default:
                    // Null, or a variant not listed above, throws before any bytes are written.
                    throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeSendPaymentError.Write()", value));
            }
            // The message follows the tag, as Read and AllocationSize expect.
            FfiConverterString.INSTANCE.Write(value.Message, stream);
        }
    }

    /// <summary>
    /// The error type of every call that has no specific one. Tags 1 Generic, 2 ServiceConnectivity.
    /// </summary>
    public class SdkException: UniffiException {
        /// <summary>
        /// Private, so only Generic and ServiceConnectivity can derive; a catch for SdkException
        /// covers both.
        /// </summary>
        SdkException(string message): base(message) {}
        public class Generic : SdkException {
            public Generic(string message): base(message) {}
        }
        public class ServiceConnectivity : SdkException {
            public ServiceConnectivity(string message): base(message) {}
        }
    }
    /// <summary>
    /// The error converter for every SDK call that throws SdkException; RustCallWithError uses it
    /// to build the exception from the call status.
    /// </summary>
    class FfiConverterTypeSdkError: FfiConverterRustBuffer<SdkException>, CallStatusErrorHandler<SdkException> {
        public static FfiConverterTypeSdkError INSTANCE = new FfiConverterTypeSdkError();

        public override SdkException Read(BigEndianStream stream) {
            // The string read here becomes the exception's Message, which the controller shows as
            // a form error.
            var value = stream.ReadInt();
            switch(value) {
                case 1: return new SdkException.Generic(FfiConverterString.INSTANCE.Read(stream));
                case 2: return new SdkException.ServiceConnectivity(FfiConverterString.INSTANCE.Read(stream));
                // Any other tag throws InternalException, which the controller's SdkException
                // catches do not cover.
                default: throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeSdkError.Read()", value));
            }
        }

        /// <summary>
        /// Same sizing for both variants: the tag plus the message.
        /// </summary>
        public override int AllocationSize(SdkException value) {
            return 4
                + FfiConverterString.INSTANCE.AllocationSize(value.Message);
        }

        public override void Write(SdkException value, BigEndianStream stream) {
            // Picks the tag from the runtime type, the reverse of Read's switch.
            switch(value) {
                case SdkException.Generic:
                    stream.WriteInt(1);
                    break;
                case SdkException.ServiceConnectivity:
                    stream.WriteInt(2);
                    break;
                default:
                    throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeSdkError.Write()", value));
            }
            // The message follows the tag, as Read and AllocationSize expect.
            FfiConverterString.INSTANCE.Write(value.Message, stream);
        }
    }
}
