/*
 * Converts three plain enums, the InputType union and the LnUrlAuthException error family to and
 * from a big-endian stream shared with native code. Each value begins with a 4-byte int tag. For
 * plain enums the tag is the enum's integer value plus one; for the union and the errors it is the
 * variant's position, counted from 1. Variant payloads follow the tag, written field by field
 * through other converters' static INSTANCE objects. The stream carries no field markers, so Read
 * must consume fields in exactly the order Write emits them, and Write must emit exactly the byte
 * count AllocationSize reports.
 */
using System;

namespace Bralatra.Sdk {
/// <summary>
/// Maps EnvironmentType to a single int on the wire; the same pattern repeats for FeeratePreset and
/// HealthCheckStatus below.
/// </summary>
internal class FfiConverterTypeEnvironmentType: FfiConverterRustBuffer<EnvironmentType> {
    public static FfiConverterTypeEnvironmentType INSTANCE = new FfiConverterTypeEnvironmentType();

    public override EnvironmentType Read(BigEndianStream stream) {
        // The wire value is one-based, so wire 1 becomes enum value 0, and a wire 0 becomes -1.
        var index = stream.ReadInt() - 1;
        // A C# cast to an enum never fails, so this check is what stops an out-of-range wire int
        // from becoming an undefined EnvironmentType.
        if (Enum.IsDefined(typeof(EnvironmentType), index)) {
            return (EnvironmentType)index;
        }

        throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeEnvironmentType.Read()", index));
    }

    public override int AllocationSize(EnvironmentType value) {
        // Only the int tag is sent, so every value costs the same 4 bytes.
        return 4;
    }

    public override void Write(EnvironmentType value, BigEndianStream stream) {
        // Example: an EnvironmentType whose integer value is 1 goes out as 2, which Read turns
        // back into 1.
        stream.WriteInt((int)value + 1);
    }
}
internal class FfiConverterTypeFeeratePreset: FfiConverterRustBuffer<FeeratePreset> {
    public static FfiConverterTypeFeeratePreset INSTANCE = new FfiConverterTypeFeeratePreset();

    public override FeeratePreset Read(BigEndianStream stream) {
        // Reverses the +1 applied in Write.
        var index = stream.ReadInt() - 1;
        if (Enum.IsDefined(typeof(FeeratePreset), index)) {
            return (FeeratePreset)index;
        }

        throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeFeeratePreset.Read()", index));
    }

    public override int AllocationSize(FeeratePreset value) {
        return 4;
    }

    public override void Write(FeeratePreset value, BigEndianStream stream) {
        stream.WriteInt((int)value + 1);
    }
}
/// <summary>
/// Same one-based int encoding, applied to HealthCheckStatus.
/// </summary>
internal class FfiConverterTypeHealthCheckStatus: FfiConverterRustBuffer<HealthCheckStatus> {
    public static FfiConverterTypeHealthCheckStatus INSTANCE = new FfiConverterTypeHealthCheckStatus();

    public override HealthCheckStatus Read(BigEndianStream stream) {
        var index = stream.ReadInt() - 1;
        if (Enum.IsDefined(typeof(HealthCheckStatus), index)) {
            return (HealthCheckStatus)index;
        }

        throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeHealthCheckStatus.Read()", index));
    }

    public override int AllocationSize(HealthCheckStatus value) {
        return 4;
    }

    public override void Write(HealthCheckStatus value, BigEndianStream stream) {
        stream.WriteInt((int)value + 1);
    }
}
/// <summary>
/// A closed set of parsed-input shapes expressed as nested records, which gives each variant value
/// equality. The order of these variants matches the tags 1 to 8 used by FfiConverterTypeInputType.
/// </summary>
public record InputType {
    public record BitcoinAddress(BitcoinAddressData @address) : InputType {
    }
    public record Bolt11(LnInvoice @invoice) : InputType {
    }
    public record NodeId(string @nodeId) : InputType {
    }
    public record Url(string @url) : InputType {
    }
    /// <summary>
    /// The address may be null; it travels as an optional string after the request data.
    /// </summary>
    public record LnUrlPay(LnUrlPayRequestData @data, string? @bip353Address) : InputType {
    }
    public record LnUrlWithdraw(LnUrlWithdrawRequestData @data) : InputType {
    }
    public record LnUrlAuth(LnUrlAuthRequestData @data) : InputType {
    }
    public record LnUrlError(LnUrlErrorData @data) : InputType {
    }
}
internal class FfiConverterTypeInputType : FfiConverterRustBuffer<InputType> {
    public static FfiConverterRustBuffer<InputType> INSTANCE = new FfiConverterTypeInputType();

    public override InputType Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        // The tag picks the variant, and the payload converters then read from the same stream
        // position. Example: tag 5 reads the pay request data first and then the optional address
        // string, mirroring Write.
        switch (value) {
            case 1: return new InputType.BitcoinAddress(FfiConverterTypeBitcoinAddressData.INSTANCE.Read(stream));
            case 2: return new InputType.Bolt11(FfiConverterTypeLNInvoice.INSTANCE.Read(stream));
            case 3: return new InputType.NodeId(FfiConverterString.INSTANCE.Read(stream));
            case 4: return new InputType.Url(FfiConverterString.INSTANCE.Read(stream));
            case 5: return new InputType.LnUrlPay(FfiConverterTypeLnUrlPayRequestData.INSTANCE.Read(stream), FfiConverterOptionalString.INSTANCE.Read(stream));
            case 6: return new InputType.LnUrlWithdraw(FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.Read(stream));
            case 7: return new InputType.LnUrlAuth(FfiConverterTypeLnUrlAuthRequestData.INSTANCE.Read(stream));
            case 8: return new InputType.LnUrlError(FfiConverterTypeLnUrlErrorData.INSTANCE.Read(stream));
            // A tag of 0 or above 8 throws after the tag has been consumed, leaving the stream
            // mid-value.
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeInputType.Read()", value));
        }
    }

    /// <summary>
    /// The size is 4 bytes for the tag plus each payload field's size. Example: a NodeId costs 4
    /// plus whatever FfiConverterString reports for its string.
    /// </summary>
    public override int AllocationSize(InputType value) {
        switch(value) {
            case InputType.BitcoinAddress variant_value:
                return 4
                    + FfiConverterTypeBitcoinAddressData.INSTANCE.AllocationSize(variant_value.@address);
            case InputType.Bolt11 variant_value:
                return 4
                    + FfiConverterTypeLNInvoice.INSTANCE.AllocationSize(variant_value.@invoice);
            case InputType.NodeId variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.@nodeId);
            case InputType.Url variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.@url);
            // LnUrlPay is the only variant with two payload fields, and both must be counted.
            case InputType.LnUrlPay variant_value:
                return 4
                    + FfiConverterTypeLnUrlPayRequestData.INSTANCE.AllocationSize(variant_value.@data)
                    + FfiConverterOptionalString.INSTANCE.AllocationSize(variant_value.@bip353Address);
            case InputType.LnUrlWithdraw variant_value:
                return 4
                    + FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.AllocationSize(variant_value.@data);
            case InputType.LnUrlAuth variant_value:
                return 4
                    + FfiConverterTypeLnUrlAuthRequestData.INSTANCE.AllocationSize(variant_value.@data);
            case InputType.LnUrlError variant_value:
                return 4
                    + FfiConverterTypeLnUrlErrorData.INSTANCE.AllocationSize(variant_value.@data);
            // Type patterns never match null, so a null value lands here as well as any InputType
            // subtype outside the eight listed.
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeInputType.AllocationSize()", value));
        }
    }

    public override void Write(InputType value, BigEndianStream stream) {
        // Each tag written here must match the number its variant is read with in Read. Reordering
        // either switch alone corrupts every round trip.
        switch(value) {
            case InputType.BitcoinAddress variant_value:
                stream.WriteInt(1);
                FfiConverterTypeBitcoinAddressData.INSTANCE.Write(variant_value.@address, stream);
                break;
            case InputType.Bolt11 variant_value:
                stream.WriteInt(2);
                FfiConverterTypeLNInvoice.INSTANCE.Write(variant_value.@invoice, stream);
                break;
            case InputType.NodeId variant_value:
                stream.WriteInt(3);
                FfiConverterString.INSTANCE.Write(variant_value.@nodeId, stream);
                break;
            case InputType.Url variant_value:
                stream.WriteInt(4);
                FfiConverterString.INSTANCE.Write(variant_value.@url, stream);
                break;
            case InputType.LnUrlPay variant_value:
                stream.WriteInt(5);
                FfiConverterTypeLnUrlPayRequestData.INSTANCE.Write(variant_value.@data, stream);
                // Written even when the address is null, because the optional converter encodes
                // absence itself.
                FfiConverterOptionalString.INSTANCE.Write(variant_value.@bip353Address, stream);
                break;
            case InputType.LnUrlWithdraw variant_value:
                stream.WriteInt(6);
                FfiConverterTypeLnUrlWithdrawRequestData.INSTANCE.Write(variant_value.@data, stream);
                break;
            case InputType.LnUrlAuth variant_value:
                stream.WriteInt(7);
                FfiConverterTypeLnUrlAuthRequestData.INSTANCE.Write(variant_value.@data, stream);
                break;
            case InputType.LnUrlError variant_value:
                stream.WriteInt(8);
                FfiConverterTypeLnUrlErrorData.INSTANCE.Write(variant_value.@data, stream);
                break;
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeInputType.Write()", value));
        }
    }
}
/// <summary>
/// The constructor has no access modifier, so it is private and only the nested variant classes can
/// derive from this type.
/// </summary>
public class LnUrlAuthException: UniffiException {
    LnUrlAuthException(string message): base(message) {}

    // Each variant is a nested class
    // Flat enums carries a string error message, so no special implementation is necessary.
    public class Generic: LnUrlAuthException {
        public Generic(string message): base(message) {}
    }
    public class InvalidUri: LnUrlAuthException {
        public InvalidUri(string message): base(message) {}
    }
    public class ServiceConnectivity: LnUrlAuthException {
        public ServiceConnectivity(string message): base(message) {}
    }
}
/// <summary>
/// Besides converting values, this class is the CallStatusErrorHandler for LnUrlAuthException, so
/// one instance handles both roles.
/// </summary>
internal class FfiConverterTypeLnUrlAuthError : FfiConverterRustBuffer<LnUrlAuthException>, CallStatusErrorHandler<LnUrlAuthException> {
    public static FfiConverterTypeLnUrlAuthError INSTANCE = new FfiConverterTypeLnUrlAuthError();

    /// <summary>
    /// Every variant carries only its message string, and the tag alone decides which subclass is
    /// built.
    /// </summary>
    public override LnUrlAuthException Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) {
            case 1: return new LnUrlAuthException.Generic(FfiConverterString.INSTANCE.Read(stream));
            case 2: return new LnUrlAuthException.InvalidUri(FfiConverterString.INSTANCE.Read(stream));
            case 3: return new LnUrlAuthException.ServiceConnectivity(FfiConverterString.INSTANCE.Read(stream));
            default: throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlAuthError.Read()", value));
        }
    }

    public override int AllocationSize(LnUrlAuthException value) {
        // The size does not depend on the variant, because every variant serializes the same way:
        // tag plus Message.
        return 4
            + FfiConverterString.INSTANCE.AllocationSize(value.Message);
    }

    public override void Write(LnUrlAuthException value, BigEndianStream stream) {
        // Only the tag differs per variant, so the switch writes just the tag and the message is
        // written once afterwards.
        switch(value) {
            case LnUrlAuthException.Generic:
                stream.WriteInt(1);
                break;
            case LnUrlAuthException.InvalidUri:
                stream.WriteInt(2);
                break;
            case LnUrlAuthException.ServiceConnectivity:
                stream.WriteInt(3);
                break;
            default:
                // An unrecognized subtype throws before anything has been written to the stream.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLnUrlAuthError.Write()", value));
        }
        // This runs for all three variants and must come after the tag, matching the order in
        // which Read consumes them.
        FfiConverterString.INSTANCE.Write(value.Message, stream);
    }
}
}
