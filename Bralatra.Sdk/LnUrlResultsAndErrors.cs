/*
 * Defines the LNURL callback status, the pay result, and the pay and withdraw error types, along
 * with converters that turn each of them into a byte stream and back. Every converter writes a
 * 4-byte integer tag chosen by the variant, followed by that variant's payload. Read,
 * AllocationSize and Write in one converter must agree on the tag for each variant. The record
 * converters hand payloads to the LnUrlErrorData, LnUrlPaySuccessData and LnUrlPayErrorData
 * converters through their static INSTANCE fields, while the exception converters carry only the
 * exception message as a string. An unknown tag on read, or an unmatched value on write, raises
 * InternalException.
 */
using System;

namespace Bralatra.Sdk;




/// <summary>
/// Callback outcome as nested records: Ok carries no data and ErrorStatus carries error data, so
/// the converter writes a payload only for ErrorStatus.
/// </summary>
public record LnUrlCallbackStatus
{
    public record Ok : LnUrlCallbackStatus
    {
    }

    /// <summary>
    /// The positional parameter becomes a property named data, which the converter reads when
    /// sizing and writing this variant.
    /// </summary>
    public record ErrorStatus(LnUrlErrorData data) : LnUrlCallbackStatus
    {
    }

}



/// <summary>
/// Maps Ok to tag 1 with no payload, and ErrorStatus to tag 2 followed by the encoded error data.
/// </summary>
class FfiConverterTypeLnUrlCallbackStatus: FfiConverterRustBuffer<LnUrlCallbackStatus> {
    /// <summary>
    /// The converter has no fields, so this one shared instance serves every call.
    /// </summary>
    public static FfiConverterRustBuffer<LnUrlCallbackStatus> INSTANCE = new FfiConverterTypeLnUrlCallbackStatus();

    public override LnUrlCallbackStatus Read(BigEndianStream stream) {
        // The tag comes first in the stream and decides which payload, if any, follows it.
        var value = stream.ReadInt();
        switch(value) {
            case 1:
                return new LnUrlCallbackStatus.Ok();
            case 2:
                // The error data is read from the same stream right after the tag, which leaves
                // the stream positioned just past the whole value.
                return new LnUrlCallbackStatus.ErrorStatus(
                    FfiConverterTypeLnUrlErrorData.INSTANCE.Read(stream)
                );
            default:
                // Any other tag, such as 0 or 3, does not belong to this mapping, so reading stops
                // with an exception instead of guessing at the bytes that follow.
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlCallbackStatus.Read()", value));
        }
    }
    /// <summary>
    /// Must equal the number of bytes Write produces, so the two change together: Ok is just the
    /// 4-byte tag, and ErrorStatus is 4 plus the error data size, for example 4 + 20 = 24 when the
    /// data sizes to 20 bytes.
    /// </summary>
    public override int AllocationSize(LnUrlCallbackStatus value) {
        switch(value) {
                case LnUrlCallbackStatus.Ok:
                    return 4;
                case LnUrlCallbackStatus.ErrorStatus variant_value:
                    return 4
                        + FfiConverterTypeLnUrlErrorData.INSTANCE.AllocationSize(variant_value.data);
                // Type patterns never match null, so null lands here, as does an instance of the
                // base LnUrlCallbackStatus record itself.
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlCallbackStatus.AllocationSize()", value));
        }
    }
    public override void Write(LnUrlCallbackStatus value, BigEndianStream stream) {
        switch(value) {
                case LnUrlCallbackStatus.Ok:
                    // These tag numbers must match the cases in Read; Ok writes nothing after its
                    // tag.
                    stream.WriteInt(1);
                    break;
                case LnUrlCallbackStatus.ErrorStatus variant_value:
                    stream.WriteInt(2);
                    FfiConverterTypeLnUrlErrorData.INSTANCE.Write(variant_value.data, stream);
                    break;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlCallbackStatus.Write()", value));
        }
    }
}


/// <summary>
/// The constructor is private, so only classes nested inside this one can derive from it directly,
/// which keeps the base variants to the thirteen listed here.
/// </summary>
public class LnUrlPayException: UniffiException {
    LnUrlPayException(string message): base(message) {}
    public class AlreadyPaid : LnUrlPayException {
        public AlreadyPaid(string message): base(message) {}
    }
    public class Generic : LnUrlPayException {
        public Generic(string message): base(message) {}
    }
    public class InvalidAmount : LnUrlPayException {
        public InvalidAmount(string message): base(message) {}
    }
    public class InvalidInvoice : LnUrlPayException {
        public InvalidInvoice(string message): base(message) {}
    }
    public class InvalidNetwork : LnUrlPayException {
        public InvalidNetwork(string message): base(message) {}
    }
    public class InvalidUri : LnUrlPayException {
        public InvalidUri(string message): base(message) {}
    }
    public class InvoiceExpired : LnUrlPayException {
        public InvoiceExpired(string message): base(message) {}
    }
    public class PaymentFailed : LnUrlPayException {
        public PaymentFailed(string message): base(message) {}
    }
    public class PaymentTimeout : LnUrlPayException {
        public PaymentTimeout(string message): base(message) {}
    }
    public class RouteNotFound : LnUrlPayException {
        public RouteNotFound(string message): base(message) {}
    }
    public class RouteTooExpensive : LnUrlPayException {
        public RouteTooExpensive(string message): base(message) {}
    }
    public class ServiceConnectivity : LnUrlPayException {
        public ServiceConnectivity(string message): base(message) {}
    }
    public class InsufficientBalance : LnUrlPayException {
        public InsufficientBalance(string message): base(message) {}
    }
}

/// <summary>
/// Encodes each pay exception as a tag from 1 to 13, in declaration order, followed by its message
/// string; it also implements CallStatusErrorHandler for the same exception type.
/// </summary>
class FfiConverterTypeLnUrlPayError: FfiConverterRustBuffer<LnUrlPayException>, CallStatusErrorHandler<LnUrlPayException> {
    /// <summary>
    /// Typed as the concrete class instead of the base converter, so the one instance can be used
    /// both as a converter and as a CallStatusErrorHandler.
    /// </summary>
    public static FfiConverterTypeLnUrlPayError INSTANCE = new FfiConverterTypeLnUrlPayError();

    public override LnUrlPayException Read(BigEndianStream stream) {
        // The exception is rebuilt from its tag and message alone; no other exception state is
        // part of the encoding.
        var value = stream.ReadInt();
        switch(value) {
            case 1:
                return new LnUrlPayException.AlreadyPaid(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 2:
                return new LnUrlPayException.Generic(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 3:
                return new LnUrlPayException.InvalidAmount(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 4:
                return new LnUrlPayException.InvalidInvoice(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 5:
                return new LnUrlPayException.InvalidNetwork(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 6:
                return new LnUrlPayException.InvalidUri(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 7:
                return new LnUrlPayException.InvoiceExpired(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 8:
                return new LnUrlPayException.PaymentFailed(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 9:
                return new LnUrlPayException.PaymentTimeout(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 10:
                return new LnUrlPayException.RouteNotFound(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 11:
                return new LnUrlPayException.RouteTooExpensive(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 12:
                return new LnUrlPayException.ServiceConnectivity(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 13:
                return new LnUrlPayException.InsufficientBalance(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            default:
                // A tag outside 1 to 13 throws InternalException instead of returning a pay
                // exception, so a stray value is never read as a valid error.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlPayError.Read()", value));
        }
    }

    /// <summary>
    /// Every variant carries only its message, so the size does not depend on the variant: 4 bytes
    /// for the tag plus the encoded message, for example 4 + 10 = 14 for a message that encodes to
    /// 10 bytes.
    /// </summary>
    public override int AllocationSize(LnUrlPayException value) {
        return 4
            + FfiConverterString.INSTANCE.AllocationSize(value.Message);
    }

    /// <summary>
    /// Writes the tag first and the message after it, which is the order Read expects.
    /// </summary>
    public override void Write(LnUrlPayException value, BigEndianStream stream) {
        switch(value) {
            case LnUrlPayException.AlreadyPaid:
                stream.WriteInt(1);
                break;
            case LnUrlPayException.Generic:
                stream.WriteInt(2);
                break;
            case LnUrlPayException.InvalidAmount:
                stream.WriteInt(3);
                break;
            case LnUrlPayException.InvalidInvoice:
                stream.WriteInt(4);
                break;
            case LnUrlPayException.InvalidNetwork:
                stream.WriteInt(5);
                break;
            case LnUrlPayException.InvalidUri:
                stream.WriteInt(6);
                break;
            case LnUrlPayException.InvoiceExpired:
                stream.WriteInt(7);
                break;
            case LnUrlPayException.PaymentFailed:
                stream.WriteInt(8);
                break;
            case LnUrlPayException.PaymentTimeout:
                stream.WriteInt(9);
                break;
            case LnUrlPayException.RouteNotFound:
                stream.WriteInt(10);
                break;
            case LnUrlPayException.RouteTooExpensive:
                stream.WriteInt(11);
                break;
            case LnUrlPayException.ServiceConnectivity:
                stream.WriteInt(12);
                break;
            case LnUrlPayException.InsufficientBalance:
                stream.WriteInt(13);
                break;
            // A value matching none of the cases throws here, before any message bytes are
            // written.
            default:
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlPayError.Write()", value));
        }
        // Runs after the tag for every matched case, so all variants share the same layout: tag,
        // then message.
        FfiConverterString.INSTANCE.Write(value.Message, stream);
    }
}



/// <summary>
/// EndpointError and PayError wrap different data types, so the converter below needs a separate
/// payload converter for each variant.
/// </summary>
public record LnUrlPayResult
{
    public record EndpointSuccess(LnUrlPaySuccessData data) : LnUrlPayResult
    {
    }

    public record EndpointError(LnUrlErrorData data) : LnUrlPayResult
    {
    }

    public record PayError(LnUrlPayErrorData data) : LnUrlPayResult
    {
    }

}



/// <summary>
/// Uses tag 1 for EndpointSuccess, 2 for EndpointError and 3 for PayError, each followed by the
/// payload from its own converter.
/// </summary>
class FfiConverterTypeLnUrlPayResult: FfiConverterRustBuffer<LnUrlPayResult> {
    public static FfiConverterRustBuffer<LnUrlPayResult> INSTANCE = new FfiConverterTypeLnUrlPayResult();

    public override LnUrlPayResult Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) {
            case 1:
                return new LnUrlPayResult.EndpointSuccess(
                    FfiConverterTypeLnUrlPaySuccessData.INSTANCE.Read(stream)
                );
            case 2:
                return new LnUrlPayResult.EndpointError(
                    FfiConverterTypeLnUrlErrorData.INSTANCE.Read(stream)
                );
            case 3:
                return new LnUrlPayResult.PayError(
                    FfiConverterTypeLnUrlPayErrorData.INSTANCE.Read(stream)
                );
            default:
                // Reading halts here for any tag other than 1, 2 or 3, because the payload type
                // cannot be known without a valid tag.
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlPayResult.Read()", value));
        }
    }
    /// <summary>
    /// Must match what Write emits: 4 bytes of tag plus the payload size of the matching variant's
    /// data.
    /// </summary>
    public override int AllocationSize(LnUrlPayResult value) {
        switch(value) {
                case LnUrlPayResult.EndpointSuccess variant_value:
                    return 4
                        + FfiConverterTypeLnUrlPaySuccessData.INSTANCE.AllocationSize(variant_value.data);
                case LnUrlPayResult.EndpointError variant_value:
                    return 4
                        + FfiConverterTypeLnUrlErrorData.INSTANCE.AllocationSize(variant_value.data);
                case LnUrlPayResult.PayError variant_value:
                    return 4
                        + FfiConverterTypeLnUrlPayErrorData.INSTANCE.AllocationSize(variant_value.data);
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlPayResult.AllocationSize()", value));
        }
    }
    /// <summary>
    /// The tags must stay in step with Read; if the numbers for EndpointError and PayError were
    /// swapped, Read would decode each one's bytes with the other's converter.
    /// </summary>
    public override void Write(LnUrlPayResult value, BigEndianStream stream) {
        switch(value) {
                case LnUrlPayResult.EndpointSuccess variant_value:
                    stream.WriteInt(1);
                    FfiConverterTypeLnUrlPaySuccessData.INSTANCE.Write(variant_value.data, stream);
                    break;
                case LnUrlPayResult.EndpointError variant_value:
                    stream.WriteInt(2);
                    FfiConverterTypeLnUrlErrorData.INSTANCE.Write(variant_value.data, stream);
                    break;
                case LnUrlPayResult.PayError variant_value:
                    stream.WriteInt(3);
                    FfiConverterTypeLnUrlPayErrorData.INSTANCE.Write(variant_value.data, stream);
                    break;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeLnUrlPayResult.Write()", value));
        }
    }
}


/// <summary>
/// Built like the pay exception, with a private constructor that keeps the base variants to these
/// six, tagged 1 to 6 in declaration order. Generic is tag 1 here but tag 2 among pay errors, so
/// the two error types have separate numberings.
/// </summary>
public class LnUrlWithdrawException: UniffiException {
    LnUrlWithdrawException(string message): base(message) {}
    public class Generic : LnUrlWithdrawException {
        public Generic(string message): base(message) {}
    }
    public class InvalidAmount : LnUrlWithdrawException {
        public InvalidAmount(string message): base(message) {}
    }
    public class InvalidInvoice : LnUrlWithdrawException {
        public InvalidInvoice(string message): base(message) {}
    }
    public class InvalidUri : LnUrlWithdrawException {
        public InvalidUri(string message): base(message) {}
    }
    public class ServiceConnectivity : LnUrlWithdrawException {
        public ServiceConnectivity(string message): base(message) {}
    }
    public class InvoiceNoRoutingHints : LnUrlWithdrawException {
        public InvoiceNoRoutingHints(string message): base(message) {}
    }
}

/// <summary>
/// Uses the same layout as the pay error converter, a tag followed by the message, but with its own
/// numbering from 1 to 6.
/// </summary>
class FfiConverterTypeLnUrlWithdrawError: FfiConverterRustBuffer<LnUrlWithdrawException>, CallStatusErrorHandler<LnUrlWithdrawException> {
    public static FfiConverterTypeLnUrlWithdrawError INSTANCE = new FfiConverterTypeLnUrlWithdrawError();

    public override LnUrlWithdrawException Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) {
            case 1:
                return new LnUrlWithdrawException.Generic(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 2:
                return new LnUrlWithdrawException.InvalidAmount(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 3:
                return new LnUrlWithdrawException.InvalidInvoice(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 4:
                return new LnUrlWithdrawException.InvalidUri(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 5:
                return new LnUrlWithdrawException.ServiceConnectivity(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            case 6:
                return new LnUrlWithdrawException.InvoiceNoRoutingHints(
                    FfiConverterString.INSTANCE.Read(stream)
                );
            default:
                // Any tag outside 1 to 6 throws, so bytes from a different numbering, such as a
                // pay error's tag 13, are rejected rather than misread.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlWithdrawError.Read()", value));
        }
    }

    /// <summary>
    /// The size is the same formula for every variant, 4 plus the encoded message, so a message
    /// that encodes to 8 bytes gives 12.
    /// </summary>
    public override int AllocationSize(LnUrlWithdrawException value) {
        return 4
            + FfiConverterString.INSTANCE.AllocationSize(value.Message);
    }

    /// <summary>
    /// Mirrors Read: the switch writes the tag, and the message follows once the switch is done.
    /// </summary>
    public override void Write(LnUrlWithdrawException value, BigEndianStream stream) {
        switch(value) {
            case LnUrlWithdrawException.Generic:
                stream.WriteInt(1);
                break;
            case LnUrlWithdrawException.InvalidAmount:
                stream.WriteInt(2);
                break;
            case LnUrlWithdrawException.InvalidInvoice:
                stream.WriteInt(3);
                break;
            case LnUrlWithdrawException.InvalidUri:
                stream.WriteInt(4);
                break;
            case LnUrlWithdrawException.ServiceConnectivity:
                stream.WriteInt(5);
                break;
            case LnUrlWithdrawException.InvoiceNoRoutingHints:
                stream.WriteInt(6);
                break;
            default:
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlWithdrawError.Write()", value));
        }
        // Written only after one of the six cases has set the tag, because the default case throws
        // first.
        FfiConverterString.INSTANCE.Write(value.Message, stream);
    }
}
