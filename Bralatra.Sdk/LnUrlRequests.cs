#pragma warning disable 8625
namespace Bralatra.Sdk {
/// <summary>
/// Init-only properties mean a changed request is made with a with-expression copy, and record
/// equality compares every property, including the nested data record.
/// </summary>
public record LnUrlPayRequest {
    /// <summary>
    /// Only the last three parameters default to null, so callers must always supply data,
    /// amountMsat and useTrampoline; Read passes all six explicitly.
    /// </summary>
    public LnUrlPayRequest(LnUrlPayRequestData data, ulong amountMsat, bool useTrampoline, string? comment = null, string? paymentLabel = null, bool? validateSuccessActionUrl = null) {
        this.data = data;
        this.amountMsat = amountMsat;
        this.useTrampoline = useTrampoline;
        this.comment = comment;
        this.paymentLabel = paymentLabel;
        this.validateSuccessActionUrl = validateSuccessActionUrl;
    }

    public LnUrlPayRequestData data { get; init; }
    public ulong amountMsat { get; init; }
    public bool useTrampoline { get; init; }
    public string? comment { get; init; }
    public string? paymentLabel { get; init; }
    /// <summary>
    /// Three states are kept apart here: null, true and false, and the optional boolean converter
    /// reads and writes each of them.
    /// </summary>
    public bool? validateSuccessActionUrl { get; init; }
}

/// <summary>
/// Fields are encoded one after another with no separators or names, so the stream layout is
/// defined only by the order used in Read and Write.
/// </summary>
class FfiConverterTypeLnUrlPayRequest: FfiConverterRustBuffer<LnUrlPayRequest> {
    public static FfiConverterTypeLnUrlPayRequest INSTANCE = new FfiConverterTypeLnUrlPayRequest();

    public override LnUrlPayRequest Read(BigEndianStream stream) {
        // Named arguments bind by name, but C# evaluates them in the order written, so this order
        // is the order bytes are consumed; swapping comment and paymentLabel here would read each
        // into the other without any error.
        return new LnUrlPayRequest(
            data: FfiConverterTypeLnUrlPayRequestData.INSTANCE.Read(stream),
            amountMsat: FfiConverterUInt64.INSTANCE.Read(stream),
            useTrampoline: FfiConverterBoolean.INSTANCE.Read(stream),
            comment: FfiConverterOptionalString.INSTANCE.Read(stream),
            paymentLabel: FfiConverterOptionalString.INSTANCE.Read(stream),
            validateSuccessActionUrl: FfiConverterOptionalBoolean.INSTANCE.Read(stream)
        );
    }

    /// <summary>
    /// The result is the sum of each field's converter size, using the same converters and order as
    /// Write; if a field is added to Write but not here, the two disagree about how many bytes the
    /// record needs.
    /// </summary>
    public override int AllocationSize(LnUrlPayRequest value) {
        return
            FfiConverterTypeLnUrlPayRequestData.INSTANCE.AllocationSize(value.data) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.amountMsat) +
            FfiConverterBoolean.INSTANCE.AllocationSize(value.useTrampoline) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.comment) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.paymentLabel) +
            FfiConverterOptionalBoolean.INSTANCE.AllocationSize(value.validateSuccessActionUrl);
    }

    /// <summary>
    /// Writes the nested data record first, then amountMsat, then useTrampoline, then the three
    /// optional fields, mirroring Read exactly.
    /// </summary>
    public override void Write(LnUrlPayRequest value, BigEndianStream stream) {
            FfiConverterTypeLnUrlPayRequestData.INSTANCE.Write(value.data, stream);
            FfiConverterUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterBoolean.INSTANCE.Write(value.useTrampoline, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.comment, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.paymentLabel, stream);
            FfiConverterOptionalBoolean.INSTANCE.Write(value.validateSuccessActionUrl, stream);
    }
}




/// <summary>
/// Holds the parameters a pay request is built from; the pay request embeds it whole as its data
/// field.
/// </summary>
public record LnUrlPayRequestData {
    /// <summary>
    /// Two consecutive ulong fields, minSendable and maxSendable, are stored exactly as passed;
    /// nothing in this file checks that one is not greater than the other.
    /// </summary>
    public LnUrlPayRequestData(string callback, ulong minSendable, ulong maxSendable, string metadataStr, ushort commentAllowed, string domain, bool allowsNostr, string? nostrPubkey, string? lnAddress) {
        this.callback = callback;
        this.minSendable = minSendable;
        this.maxSendable = maxSendable;
        this.metadataStr = metadataStr;
        this.commentAllowed = commentAllowed;
        this.domain = domain;
        this.allowsNostr = allowsNostr;
        this.nostrPubkey = nostrPubkey;
        this.lnAddress = lnAddress;
    }

    public string callback { get; init; }
    public ulong minSendable { get; init; }
    public ulong maxSendable { get; init; }
    public string metadataStr { get; init; }
    public ushort commentAllowed { get; init; }
    public string domain { get; init; }
    public bool allowsNostr { get; init; }
    public string? nostrPubkey { get; init; }
    public string? lnAddress { get; init; }
}

/// <summary>
/// The field sequence runs: callback, minSendable, maxSendable, metadataStr, commentAllowed,
/// domain, allowsNostr, nostrPubkey, lnAddress; Read, AllocationSize and Write must all keep it.
/// </summary>
class FfiConverterTypeLnUrlPayRequestData: FfiConverterRustBuffer<LnUrlPayRequestData> {
    public static FfiConverterTypeLnUrlPayRequestData INSTANCE = new FfiConverterTypeLnUrlPayRequestData();

    /// <summary>
    /// The two UInt64 reads are indistinguishable in the stream, so their position alone decides
    /// which becomes minSendable and which maxSendable.
    /// </summary>
    public override LnUrlPayRequestData Read(BigEndianStream stream) {
        return new LnUrlPayRequestData(
            callback: FfiConverterString.INSTANCE.Read(stream),
            minSendable: FfiConverterUInt64.INSTANCE.Read(stream),
            maxSendable: FfiConverterUInt64.INSTANCE.Read(stream),
            metadataStr: FfiConverterString.INSTANCE.Read(stream),
            commentAllowed: FfiConverterUInt16.INSTANCE.Read(stream),
            domain: FfiConverterString.INSTANCE.Read(stream),
            allowsNostr: FfiConverterBoolean.INSTANCE.Read(stream),
            nostrPubkey: FfiConverterOptionalString.INSTANCE.Read(stream),
            lnAddress: FfiConverterOptionalString.INSTANCE.Read(stream)
        );
    }

    /// <summary>
    /// commentAllowed is a ushort and is sized with the UInt16 converter; changing its type here
    /// without changing Read and Write would misalign every field after it.
    /// </summary>
    public override int AllocationSize(LnUrlPayRequestData value) {
        return
            FfiConverterString.INSTANCE.AllocationSize(value.callback) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.minSendable) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.maxSendable) +
            FfiConverterString.INSTANCE.AllocationSize(value.metadataStr) +
            FfiConverterUInt16.INSTANCE.AllocationSize(value.commentAllowed) +
            FfiConverterString.INSTANCE.AllocationSize(value.domain) +
            FfiConverterBoolean.INSTANCE.AllocationSize(value.allowsNostr) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.nostrPubkey) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.lnAddress);
    }

    /// <summary>
    /// callback, metadataStr and domain go through the non-optional string converter, so these
    /// properties are expected to hold a value when written.
    /// </summary>
    public override void Write(LnUrlPayRequestData value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.callback, stream);
            FfiConverterUInt64.INSTANCE.Write(value.minSendable, stream);
            FfiConverterUInt64.INSTANCE.Write(value.maxSendable, stream);
            FfiConverterString.INSTANCE.Write(value.metadataStr, stream);
            FfiConverterUInt16.INSTANCE.Write(value.commentAllowed, stream);
            FfiConverterString.INSTANCE.Write(value.domain, stream);
            FfiConverterBoolean.INSTANCE.Write(value.allowsNostr, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.nostrPubkey, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.lnAddress, stream);
    }
}




/// <summary>
/// The result pairs a payment with an optional success action; successAction may be null while
/// payment is declared non-nullable.
/// </summary>
public record LnUrlPaySuccessData {
    public LnUrlPaySuccessData(SuccessActionProcessed? successAction, Payment payment) {
        this.successAction = successAction;
        this.payment = payment;
    }

    public SuccessActionProcessed? successAction { get; init; }
    public Payment payment { get; init; }
}

/// <summary>
/// Encodes successAction before payment, so a reader must consume the optional value first.
/// </summary>
class FfiConverterTypeLnUrlPaySuccessData: FfiConverterRustBuffer<LnUrlPaySuccessData> {
    public static FfiConverterTypeLnUrlPaySuccessData INSTANCE = new FfiConverterTypeLnUrlPaySuccessData();

    /// <summary>
    /// The optional converter decides from the stream whether a SuccessActionProcessed follows;
    /// only after it returns does the Payment read begin.
    /// </summary>
    public override LnUrlPaySuccessData Read(BigEndianStream stream) {
        return new LnUrlPaySuccessData(
            successAction: FfiConverterOptionalTypeSuccessActionProcessed.INSTANCE.Read(stream),
            payment: FfiConverterTypePayment.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(LnUrlPaySuccessData value) {
        return
            FfiConverterOptionalTypeSuccessActionProcessed.INSTANCE.AllocationSize(value.successAction) +
            FfiConverterTypePayment.INSTANCE.AllocationSize(value.payment);
    }

    /// <summary>
    /// Same two-step order as Read and AllocationSize: the optional action first, then the payment.
    /// </summary>
    public override void Write(LnUrlPaySuccessData value, BigEndianStream stream) {
            FfiConverterOptionalTypeSuccessActionProcessed.INSTANCE.Write(value.successAction, stream);
            FfiConverterTypePayment.INSTANCE.Write(value.payment, stream);
    }
}




/// <summary>
/// Only description is optional, defaulting to null; data and amountMsat must be given.
/// </summary>
public record LnUrlWithdrawRequest {
    public LnUrlWithdrawRequest(LnUrlWithdrawRequestData data, ulong amountMsat, string? description = null) {
        this.data = data;
        this.amountMsat = amountMsat;
        this.description = description;
    }

    public LnUrlWithdrawRequestData data { get; init; }
    public ulong amountMsat { get; init; }
    public string? description { get; init; }
}

/// <summary>
/// Three fields are laid out in sequence: the nested withdraw data, the amount, then the optional
/// description.
/// </summary>
class FfiConverterTypeLnUrlWithdrawRequest: FfiConverterRustBuffer<LnUrlWithdrawRequest> {
    public static FfiConverterTypeLnUrlWithdrawRequest INSTANCE = new FfiConverterTypeLnUrlWithdrawRequest();

    /// <summary>
    /// Reads the nested data record in full through its own converter before the amount, so the
    /// amount starts right after the last byte of that record.
    /// </summary>
    public override LnUrlWithdrawRequest Read(BigEndianStream stream) {
        return new LnUrlWithdrawRequest(
            data: FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.Read(stream),
            amountMsat: FfiConverterUInt64.INSTANCE.Read(stream),
            description: FfiConverterOptionalString.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(LnUrlWithdrawRequest value) {
        return
            FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.AllocationSize(value.data) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.amountMsat) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.description);
    }

    /// <summary>
    /// Writes in the same order Read consumes; the byte count matches AllocationSize because both
    /// use these three converters in this order.
    /// </summary>
    public override void Write(LnUrlWithdrawRequest value, BigEndianStream stream) {
            FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.Write(value.data, stream);
            FfiConverterUInt64.INSTANCE.Write(value.amountMsat, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.description, stream);
    }
}
}
