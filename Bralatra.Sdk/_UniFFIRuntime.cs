// The runtime that _UniFFILib.cs and the converters rely on: buffers, the big-endian stream, the
// primitive converters, the call helper and the callback interfaces' plumbing.

#pragma warning disable 8625

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Bralatra.Sdk {

/// <summary>
/// A byte buffer owned by the native library. Field order must match the native struct: capacity,
/// len, then the data pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RustBuffer {
    /// <summary>
    /// Native byte capacity of the allocation, which can be larger than len; only len bytes hold
    /// data.
    /// </summary>
    public ulong capacity;
    /// <summary>
    /// Count of bytes in use; TakeBytes copies exactly this many.
    /// </summary>
    public ulong len;
    public IntPtr data;

    /// <summary>
    /// Copies the bytes into a native-owned buffer. The native call that receives it frees it.
    /// </summary>
    public static RustBuffer From(byte[] bytes) {
        // Pinning stops the garbage collector from moving the array while the native side reads
        // from its address.
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try {
            // The address stays valid only until handle.Free below, so the native call has to copy
            // the bytes before returning.
            var foreign = new ForeignBytes { length = bytes.Length, data = handle.AddrOfPinnedObject() };
            // Goes through RustCall, so a non-zero status from the native call turns into a
            // managed exception instead of returning a half-made buffer.
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
                _UniFFILib.ffi_bralatra_sdk_bindings_rustbuffer_from_bytes(foreign, ref status));
        } finally {
            // Runs even when the call throws, so the array is never left pinned.
            handle.Free();
        }
    }

    /// <summary>
    /// Copies the bytes out and frees the buffer, which must not be used afterwards.
    /// </summary>
    public byte[] TakeBytes() {
        // A ulong length is allowed for a managed array size; a buffer with len 0 gives an empty
        // array.
        var bytes = new byte[len];
        if (len > 0) {
            // Skipped for an empty buffer, so an empty buffer's data pointer is never read.
            Marshal.Copy(data, bytes, 0, (int)len);
        }
        // A lambda inside a struct cannot capture this, so the struct is copied to a local before
        // the free call uses it.
        var buffer = this;
        _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            _UniFFILib.ffi_bralatra_sdk_bindings_rustbuffer_free(buffer, ref status));
        // The returned array is managed memory, so it stays usable after the native buffer is
        // gone.
        return bytes;
    }
}

/// <summary>
/// Bytes that stay owned by the managed side for the length of one call.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ForeignBytes {
    /// <summary>
    /// An int, unlike RustBuffer's ulong fields, so the byte count passed this way has to fit in
    /// int.
    /// </summary>
    public int length;
    public IntPtr data;
}

/// <summary>
/// code 0 is success, 1 an error whose error_buf holds the serialized error, 2 a panic whose
/// error_buf holds a message string.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct UniffiRustCallStatus {
    /// <summary>
    /// One signed byte, laid out ahead of error_buf as in the native struct.
    /// </summary>
    public sbyte code;
    public RustBuffer error_buf;

    public const sbyte UNIFFI_CALL_SUCCESS = 0;
    public const sbyte UNIFFI_CALL_ERROR = 1;
    public const sbyte UNIFFI_CALL_UNEXPECTED_ERROR = 2;
}

/// <summary>
/// Base of every exception this runtime throws, including the error types lifted from call
/// statuses.
/// </summary>
public class UniffiException: Exception {
    public UniffiException(): base() {}
    public UniffiException(string message): base(message) {}
}

/// <summary>
/// Used for decoding faults on the managed side, such as an unknown tag, a short buffer or leftover
/// bytes.
/// </summary>
public class InternalException: UniffiException {
    public InternalException(string message): base(message) {}
}

/// <summary>
/// The native side failed in a way its error types do not describe.
/// </summary>
public class PanicException: InternalException {
    public PanicException(string message): base(message) {}
}

public class UniffiContractVersionException: UniffiException {
    public UniffiContractVersionException(string message): base(message) {}
}

public class UniffiContractChecksumException: UniffiException {
    public UniffiContractChecksumException(string message): base(message) {}
}

/// <summary>
/// Lifts the serialized error of a call whose status code is 1.
/// </summary>
interface CallStatusErrorHandler<E> where E: Exception {
    /// <summary>
    /// The error converters meet this with the Lift they inherit from FfiConverterRustBuffer, which
    /// frees error_buf and decodes it with their Read.
    /// </summary>
    E Lift(RustBuffer error_buf);
}

/// <summary>
/// The status is passed by ref so the extern can write its outcome into the caller's status.
/// </summary>
delegate void RustCallAction(ref UniffiRustCallStatus status);
/// <summary>
/// Same as RustCallAction but the extern also returns a value.
/// </summary>
delegate U RustCallFunc<out U>(ref UniffiRustCallStatus status);

static class _UniffiHelpers {
    /// <summary>
    /// Runs an extern with a fresh status, then throws the handler's exception for code 1 and a
    /// PanicException for code 2.
    /// </summary>
    public static U RustCallWithError<U, E>(CallStatusErrorHandler<E> errorHandler, RustCallFunc<U> callback)
        where E: UniffiException
    {
        // A new status starts at code 0 with an empty error_buf, so it reads as success unless the
        // native call writes to it.
        var status = new UniffiRustCallStatus();
        // The value is captured first and only returned after the status check, so on failure it
        // is dropped and the exception is thrown instead.
        var return_value = callback(ref status);
        CheckCallStatus(errorHandler, status);
        return return_value;
    }

    /// <summary>
    /// Wraps the action in a function returning 0 so both overloads share one status-checking path.
    /// </summary>
    public static void RustCallWithError<E>(CallStatusErrorHandler<E> errorHandler, RustCallAction callback)
        where E: UniffiException
    {
        RustCallWithError(errorHandler, (ref UniffiRustCallStatus status) => {
            callback(ref status);
            return 0;
        });
    }

    /// <summary>
    /// For externs that declare no error type; a code 1 from them becomes a plain UniffiException
    /// through NullCallStatusErrorHandler.
    /// </summary>
    public static U RustCall<U>(RustCallFunc<U> callback) {
        return RustCallWithError(NullCallStatusErrorHandler.INSTANCE, callback);
    }

    public static void RustCall(RustCallAction callback) {
        RustCallWithError(NullCallStatusErrorHandler.INSTANCE, callback);
    }

    /// <summary>
    /// Maps the status code to an outcome: 0 returns, 1 throws the declared error type, 2 throws
    /// PanicException, and any other code throws InternalException.
    /// </summary>
    static void CheckCallStatus<E>(CallStatusErrorHandler<E> errorHandler, UniffiRustCallStatus status)
        where E: UniffiException
    {
        switch (status.code) {
            case UniffiRustCallStatus.UNIFFI_CALL_SUCCESS:
                return;
            case UniffiRustCallStatus.UNIFFI_CALL_ERROR:
                // Lift takes ownership of error_buf, so the buffer is freed while the exception is
                // built.
                throw errorHandler.Lift(status.error_buf);
            case UniffiRustCallStatus.UNIFFI_CALL_UNEXPECTED_ERROR:
                // A panic may come with no message; a non-empty buffer is read as UTF-8 alone,
                // with no length prefix, since it goes through Lift rather than Read.
                if (status.error_buf.len > 0) {
                    throw new PanicException(FfiConverterString.INSTANCE.Lift(status.error_buf));
                }
                // Used when the panic buffer is empty.
                throw new PanicException("Rust panic");
            default:
                // Reached for any code other than 0, 1 or 2, for example 3.
                throw new InternalException(String.Format("Unknown rust call status: {0}", status.code));
        }
    }
}

/// <summary>
/// For calls that declare no error type: code 1 is itself unexpected.
/// </summary>
class NullCallStatusErrorHandler: CallStatusErrorHandler<UniffiException> {
    /// <summary>
    /// One shared instance; it keeps no state.
    /// </summary>
    public static NullCallStatusErrorHandler INSTANCE = new NullCallStatusErrorHandler();

    /// <summary>
    /// The bytes are taken only so the native buffer is freed; their content is discarded.
    /// </summary>
    public UniffiException Lift(RustBuffer error_buf) {
        error_buf.TakeBytes();
        return new UniffiException("Unexpected error from a call that declares no error type");
    }
}

/// <summary>
/// Reads and writes the wire format: every integer and double big-endian.
/// </summary>
class BigEndianStream {
    Stream stream;
    public BigEndianStream(Stream stream) {
        this.stream = stream;
    }

    /// <summary>
    /// Relies on the stream knowing its Length, which holds for the MemoryStream that Lift builds.
    /// </summary>
    public bool HasRemaining() {
        return (stream.Length - stream.Position) > 0;
    }

    public long Position {
        get => stream.Position;
        set => stream.Position = value;
    }

    /// <summary>
    /// Writes the raw bytes with no length prefix; callers such as FfiConverterString write the
    /// length first.
    /// </summary>
    public void WriteBytes(byte[] value) {
        stream.Write(value, 0, value.Length);
    }

    public void WriteByte(byte value) => stream.WriteByte(value);
    /// <summary>
    /// The cast keeps the bit pattern, so -1 is written as 0xFF.
    /// </summary>
    public void WriteSByte(sbyte value) => stream.WriteByte((byte)value);
    public void WriteUShort(ushort value) => WriteBig(value, 2);
    /// <summary>
    /// The cast keeps the bits, so -2 becomes 65534 and goes out as FF FE.
    /// </summary>
    public void WriteShort(short value) => WriteUShort((ushort)value);
    public void WriteUInt(uint value) => WriteBig(value, 4);
    /// <summary>
    /// For example 258 goes out as 00 00 01 02, and -1 as FF FF FF FF.
    /// </summary>
    public void WriteInt(int value) => WriteUInt((uint)value);
    public void WriteULong(ulong value) => WriteBig(value, 8);
    public void WriteLong(long value) => WriteULong((ulong)value);
    /// <summary>
    /// The double's raw 64-bit pattern is written, so every bit of the value comes back unchanged
    /// through ReadDouble.
    /// </summary>
    public void WriteDouble(double value) => WriteLong(BitConverter.DoubleToInt64Bits(value));

    void WriteBig(ulong value, int size) {
        // Writes the most significant byte first: for size 4 the shifts are 24, 16, 8 and 0, and
        // the byte cast keeps only the low 8 bits of each shift.
        for (int shift = (size - 1) * 8; shift >= 0; shift -= 8) {
            stream.WriteByte((byte)(value >> shift));
        }
    }

    public byte[] ReadBytes(int length) {
        // Throws InternalException before reading if the length is negative or more than the bytes
        // left.
        CheckRemaining(length);
        byte[] result = new byte[length];
        stream.ReadExactly(result, 0, length);
        return result;
    }

    public byte ReadByte() => (byte)ReadBig(1);
    public sbyte ReadSByte() => (sbyte)ReadByte();
    public ushort ReadUShort() => (ushort)ReadBig(2);
    public short ReadShort() => (short)ReadUShort();
    public uint ReadUInt() => (uint)ReadBig(4);
    /// <summary>
    /// Reverses WriteInt: FF FF FF FF reads as 4294967295 and the cast to int gives -1.
    /// </summary>
    public int ReadInt() => (int)ReadUInt();
    public ulong ReadULong() => ReadBig(8);
    public long ReadLong() => (long)ReadULong();
    /// <summary>
    /// Rebuilds the double from the 64-bit pattern that WriteDouble wrote.
    /// </summary>
    public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadLong());

    ulong ReadBig(int size) {
        // Checking up front means the loop below never reaches the end of the stream.
        CheckRemaining(size);
        ulong value = 0;
        for (int i = 0; i < size; i++) {
            // The byte cast is exact here because CheckRemaining already showed enough bytes
            // remain, so ReadByte never returns -1 in this loop.
            value = (value << 8) | (byte)stream.ReadByte();
        }
        return value;
    }

    void CheckRemaining(int length) {
        // The subtraction is in long, so a large remaining length compares without int overflow.
        if (length < 0 || stream.Length - stream.Position < length) {
            throw new InternalException("buffer underflow");
        }
    }
}

/// <summary>
/// Lift and Lower move a value across the native boundary; Read, Write and AllocationSize handle it
/// inside a serialized buffer.
/// </summary>
abstract class FfiConverter<CsType, FfiType> {
    // Convert an FFI type to a C# type
    public abstract CsType Lift(FfiType value);

    // Convert C# type to an FFI type
    public abstract FfiType Lower(CsType value);

    // Read a C# type from a `ByteBuffer`
    public abstract CsType Read(BigEndianStream stream);

    // Bytes that Write writes for the value; a buffer is sized from it before writing.
    public abstract int AllocationSize(CsType value);

    // Write a C# type to a `ByteBuffer`
    public abstract void Write(CsType value, BigEndianStream stream);
}

/// <summary>
/// For types that cross the boundary whole, as one serialized buffer.
/// </summary>
abstract class FfiConverterRustBuffer<CsType>: FfiConverter<CsType, RustBuffer> {
    public override CsType Lift(RustBuffer value) {
        // TakeBytes frees the native buffer before decoding starts, so it is released even if Read
        // throws.
        var stream = new BigEndianStream(new MemoryStream(value.TakeBytes()));
        var result = Read(stream);
        // Read must consume every byte; leftover bytes mean the two sides disagree on the layout.
        if (stream.HasRemaining()) {
            throw new InternalException("junk remaining in buffer after lifting, something is very wrong!!");
        }
        return result;
    }

    public override RustBuffer Lower(CsType value) {
        // AllocationSize only sets the MemoryStream's starting capacity; ToArray below returns
        // just the bytes Write produced.
        var bytes = new MemoryStream(AllocationSize(value));
        Write(value, new BigEndianStream(bytes));
        return RustBuffer.From(bytes.ToArray());
    }
}

/// <summary>
/// Numbers and bools cross the boundary as themselves.
/// </summary>
abstract class FfiConverterPrimitive<T>: FfiConverter<T, T> {
    /// <summary>
    /// No conversion: the value crosses as itself.
    /// </summary>
    public override T Lift(T value) => value;
    public override T Lower(T value) => value;
}

class FfiConverterUInt8: FfiConverterPrimitive<byte> {
    public static FfiConverterUInt8 INSTANCE = new FfiConverterUInt8();
    public override byte Read(BigEndianStream stream) => stream.ReadByte();
    public override int AllocationSize(byte value) => 1;
    public override void Write(byte value, BigEndianStream stream) => stream.WriteByte(value);
}

class FfiConverterUInt16: FfiConverterPrimitive<ushort> {
    public static FfiConverterUInt16 INSTANCE = new FfiConverterUInt16();
    public override ushort Read(BigEndianStream stream) => stream.ReadUShort();
    public override int AllocationSize(ushort value) => 2;
    public override void Write(ushort value, BigEndianStream stream) => stream.WriteUShort(value);
}

class FfiConverterUInt32: FfiConverterPrimitive<uint> {
    public static FfiConverterUInt32 INSTANCE = new FfiConverterUInt32();
    public override uint Read(BigEndianStream stream) => stream.ReadUInt();
    public override int AllocationSize(uint value) => 4;
    public override void Write(uint value, BigEndianStream stream) => stream.WriteUInt(value);
}

class FfiConverterInt32: FfiConverterPrimitive<int> {
    public static FfiConverterInt32 INSTANCE = new FfiConverterInt32();
    public override int Read(BigEndianStream stream) => stream.ReadInt();
    public override int AllocationSize(int value) => 4;
    public override void Write(int value, BigEndianStream stream) => stream.WriteInt(value);
}

class FfiConverterUInt64: FfiConverterPrimitive<ulong> {
    public static FfiConverterUInt64 INSTANCE = new FfiConverterUInt64();
    public override ulong Read(BigEndianStream stream) => stream.ReadULong();
    public override int AllocationSize(ulong value) => 8;
    public override void Write(ulong value, BigEndianStream stream) => stream.WriteULong(value);
}

class FfiConverterInt64: FfiConverterPrimitive<long> {
    public static FfiConverterInt64 INSTANCE = new FfiConverterInt64();
    public override long Read(BigEndianStream stream) => stream.ReadLong();
    public override int AllocationSize(long value) => 8;
    public override void Write(long value, BigEndianStream stream) => stream.WriteLong(value);
}

class FfiConverterDouble: FfiConverterPrimitive<double> {
    public static FfiConverterDouble INSTANCE = new FfiConverterDouble();
    public override double Read(BigEndianStream stream) => stream.ReadDouble();
    public override int AllocationSize(double value) => 8;
    public override void Write(double value, BigEndianStream stream) => stream.WriteDouble(value);
}

/// <summary>
/// A bool is one byte, 0 or 1.
/// </summary>
class FfiConverterBoolean: FfiConverterPrimitive<bool> {
    public static FfiConverterBoolean INSTANCE = new FfiConverterBoolean();
    /// <summary>
    /// Any non-zero byte reads as true, not only 1.
    /// </summary>
    public override bool Read(BigEndianStream stream) => stream.ReadByte() != 0;
    public override int AllocationSize(bool value) => 1;
    public override void Write(bool value, BigEndianStream stream) => stream.WriteByte(value ? (byte)1 : (byte)0);
}

/// <summary>
/// Inside a record a string is an i32 byte length then UTF-8. As a call's own argument or result
/// the buffer holds the UTF-8 bytes alone.
/// </summary>
class FfiConverterString: FfiConverter<string, RustBuffer> {
    public static FfiConverterString INSTANCE = new FfiConverterString();

    public override string Lift(RustBuffer value) {
        // The whole buffer is UTF-8 text with no length prefix.
        return Encoding.UTF8.GetString(value.TakeBytes());
    }

    public override RustBuffer Lower(string value) {
        return RustBuffer.From(Encoding.UTF8.GetBytes(value));
    }

    public override string Read(BigEndianStream stream) {
        // The length is in bytes, not characters.
        var length = stream.ReadInt();
        return Encoding.UTF8.GetString(stream.ReadBytes(length));
    }

    public override int AllocationSize(string value) {
        // For example "é" is 2 UTF-8 bytes, so the size is 4 + 2 = 6.
        return 4 + Encoding.UTF8.GetByteCount(value);
    }

    public override void Write(string value, BigEndianStream stream) {
        var bytes = Encoding.UTF8.GetBytes(value);
        stream.WriteInt(bytes.Length);
        stream.WriteBytes(bytes);
    }
}

/// <summary>
/// An optional is one byte, 0 for absent or 1 followed by the value.
/// </summary>
class FfiConverterOptional<T>: FfiConverterRustBuffer<T?> {
    /// <summary>
    /// The inner type's Read, AllocationSize and Write, supplied by the subclass's constructor.
    /// </summary>
    readonly Func<BigEndianStream, T> read;
    readonly Func<T, int> size;
    readonly Action<T, BigEndianStream> write;

    public FfiConverterOptional(Func<BigEndianStream, T> read, Func<T, int> size, Action<T, BigEndianStream> write) {
        this.read = read;
        this.size = size;
        this.write = write;
    }

    public override T? Read(BigEndianStream stream) {
        // 0 means absent; any other flag byte is taken as present.
        if (stream.ReadByte() == 0) {
            // For a reference type T this is null.
            return default;
        }
        return read(stream);
    }

    public override int AllocationSize(T? value) {
        // For example an optional "ab" is 1 flag byte + 4 length bytes + 2 text bytes = 7, and
        // null is 1.
        return value == null ? 1 : 1 + size(value);
    }

    public override void Write(T? value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteByte(0);
        } else {
            stream.WriteByte(1);
            write(value, stream);
        }
    }
}

/// <summary>
/// A sequence is an i32 count followed by the items.
/// </summary>
class FfiConverterSequence<T>: FfiConverterRustBuffer<List<T>> {
    readonly Func<BigEndianStream, T> read;
    readonly Func<T, int> size;
    readonly Action<T, BigEndianStream> write;

    public FfiConverterSequence(Func<BigEndianStream, T> read, Func<T, int> size, Action<T, BigEndianStream> write) {
        this.read = read;
        this.size = size;
        this.write = write;
    }

    public override List<T> Read(BigEndianStream stream) {
        var length = stream.ReadInt();
        // The count read from the stream is used as the list's starting capacity.
        var result = new List<T>(length);
        for (int i = 0; i < length; i++) {
            result.Add(read(stream));
        }
        return result;
    }

    public override int AllocationSize(List<T> value) {
        // Starts at 4 for the count; for example ["a", "bc"] gives 4 + 5 + 6 = 15.
        var result = 4;
        foreach (var item in value) {
            result += size(item);
        }
        return result;
    }

    public override void Write(List<T> value, BigEndianStream stream) {
        // The count goes first so Read knows how many items follow.
        stream.WriteInt(value.Count);
        foreach (var item in value) {
            write(item, stream);
        }
    }
}

class FfiConverterSequenceUInt8: FfiConverterSequence<byte> {
    public static FfiConverterSequenceUInt8 INSTANCE = new FfiConverterSequenceUInt8();
    /// <summary>
    /// The constructor has no access modifier and is private, so INSTANCE is the only instance;
    /// each byte is one item, so n bytes take 4 + n.
    /// </summary>
    FfiConverterSequenceUInt8(): base(FfiConverterUInt8.INSTANCE.Read, FfiConverterUInt8.INSTANCE.AllocationSize, FfiConverterUInt8.INSTANCE.Write) {}
}

class FfiConverterSequenceString: FfiConverterSequence<string> {
    public static FfiConverterSequenceString INSTANCE = new FfiConverterSequenceString();
    FfiConverterSequenceString(): base(FfiConverterString.INSTANCE.Read, FfiConverterString.INSTANCE.AllocationSize, FfiConverterString.INSTANCE.Write) {}
}

class FfiConverterOptionalString: FfiConverterOptional<string> {
    public static FfiConverterOptionalString INSTANCE = new FfiConverterOptionalString();
    /// <summary>
    /// Wraps the length-prefixed string encoding, so a present string costs 1 + 4 + its UTF-8 byte
    /// count.
    /// </summary>
    FfiConverterOptionalString(): base(FfiConverterString.INSTANCE.Read, FfiConverterString.INSTANCE.AllocationSize, FfiConverterString.INSTANCE.Write) {}
}

class FfiConverterOptionalSequenceString: FfiConverterOptional<List<string>> {
    public static FfiConverterOptionalSequenceString INSTANCE = new FfiConverterOptionalSequenceString();
    /// <summary>
    /// The inner value is a whole sequence: flag byte, then count, then each string.
    /// </summary>
    FfiConverterOptionalSequenceString(): base(FfiConverterSequenceString.INSTANCE.Read, FfiConverterSequenceString.INSTANCE.AllocationSize, FfiConverterSequenceString.INSTANCE.Write) {}
}

/// <summary>
/// The same for value types, whose T? is Nullable&lt;T&gt;.
/// </summary>
class FfiConverterOptionalValue<T>: FfiConverterRustBuffer<T?> where T: struct {
    readonly FfiConverterPrimitive<T> inner;

    public FfiConverterOptionalValue(FfiConverterPrimitive<T> inner) {
        this.inner = inner;
    }

    public override T? Read(BigEndianStream stream) {
        if (stream.ReadByte() == 0) {
            return null;
        }
        return inner.Read(stream);
    }

    public override int AllocationSize(T? value) {
        // A present value costs the flag byte plus the primitive's size; for example a present
        // ulong is 1 + 8 = 9.
        return value == null ? 1 : 1 + inner.AllocationSize(value.Value);
    }

    public override void Write(T? value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteByte(0);
        } else {
            stream.WriteByte(1);
            // value.Value unwraps the Nullable to pass the plain value to the primitive converter.
            inner.Write(value.Value, stream);
        }
    }
}

class FfiConverterOptionalBoolean: FfiConverterOptionalValue<bool> {
    public static FfiConverterOptionalBoolean INSTANCE = new FfiConverterOptionalBoolean();
    FfiConverterOptionalBoolean(): base(FfiConverterBoolean.INSTANCE) {}
}

class FfiConverterOptionalUInt64: FfiConverterOptionalValue<ulong> {
    public static FfiConverterOptionalUInt64 INSTANCE = new FfiConverterOptionalUInt64();
    FfiConverterOptionalUInt64(): base(FfiConverterUInt64.INSTANCE) {}
}

/// <summary>
/// Hands the native side a ulong for each managed callback object, and gives the object back for
/// that handle. The entry stays until the native side frees the handle.
/// </summary>
class ConcurrentHandleMap<T> where T: notnull {
    readonly ConcurrentDictionary<ulong, T> map = new ConcurrentDictionary<ulong, T>();
    /// <summary>
    /// Only changed through Interlocked.Increment, so concurrent inserts get distinct handles.
    /// </summary>
    long currentHandle = 0;

    public ulong Insert(T obj) {
        // The counter starts at 0 and is incremented before use, so the first handle is 1 and 0 is
        // never issued.
        var handle = (ulong)Interlocked.Increment(ref currentHandle);
        map[handle] = obj;
        return handle;
    }

    public bool TryGet(ulong handle, out T result) {
        // The null-forgiving operator silences the nullable warning on the out value when the
        // lookup fails.
        return map.TryGetValue(handle, out result!);
    }

    public bool Remove(ulong handle) {
        // Returns false for an unknown or already removed handle, without throwing.
        return map.TryRemove(handle, out _);
    }
}

/// <summary>
/// A callback object crosses the boundary as its handle.
/// </summary>
class FfiConverterCallbackInterface<CallbackInterface>: FfiConverter<CallbackInterface, ulong> where CallbackInterface: notnull {
    /// <summary>
    /// Public so each callback class's UniffiFree can remove entries when the native side drops a
    /// handle.
    /// </summary>
    public ConcurrentHandleMap<CallbackInterface> handleMap = new ConcurrentHandleMap<CallbackInterface>();

    public override CallbackInterface Lift(ulong handle) {
        // Fails once the native side has freed the handle and UniffiFree has removed it.
        if (!handleMap.TryGet(handle, out var result)) {
            throw new InternalException($"No callback in handlemap '{handle}'");
        }
        return result;
    }

    /// <summary>
    /// Every Lower inserts afresh, so the same object lowered twice is held under two handles.
    /// </summary>
    public override ulong Lower(CallbackInterface value) => handleMap.Insert(value);
    public override CallbackInterface Read(BigEndianStream stream) => Lift(stream.ReadULong());
    public override int AllocationSize(CallbackInterface value) => 8;
    /// <summary>
    /// Writing lowers the object, so it also adds a new map entry.
    /// </summary>
    public override void Write(CallbackInterface value, BigEndianStream stream) => stream.WriteULong(Lower(value));
}

class FfiConverterTypeEventListener: FfiConverterCallbackInterface<EventListener> {
    public static FfiConverterTypeEventListener INSTANCE = new FfiConverterTypeEventListener();
}

class FfiConverterTypeLogStream: FfiConverterCallbackInterface<LogStream> {
    public static FfiConverterTypeLogStream INSTANCE = new FfiConverterTypeLogStream();
}

/// <summary>
/// Reports an exception thrown by a callback through the status, as code 2 with its message,
/// instead of letting it unwind into native frames.
/// </summary>
static class UniffiCallbackResult {
    public static void Report(ref UniffiRustCallStatus status, Exception e) {
        // The code is set first, so the status reports a failure even if building the message
        // below throws.
        status.code = UniffiRustCallStatus.UNIFFI_CALL_UNEXPECTED_ERROR;
        try {
            status.error_buf = FfiConverterString.INSTANCE.Lower(e.Message);
        } catch {
            // If lowering the message throws, an empty buffer goes back instead, with len 0.
            status.error_buf = new RustBuffer();
        }
    }
}

/// <summary>
/// The delegates sit in static fields so that the garbage collector keeps them for the whole
/// process: the native side may call them at any time.
/// </summary>
static class UniffiCallbackInterfaceEventListener {
    /// <summary>
    /// Kept in a static field so the delegate behind the function pointer is not garbage collected.
    /// </summary>
    static _UniFFILib.UniffiCallbackInterfaceEventListenerMethod0 onEvent = InvokeOnEvent;
    static _UniFFILib.UniffiCallbackInterfaceFree uniffiFree = UniffiFree;
    /// <summary>
    /// Filled by Register.
    /// </summary>
    static _UniFFILib.UniffiVTableCallbackInterfaceEventListener vtable;

    /// <summary>
    /// The event is lifted before the listener is looked up; if either step or OnEvent throws, the
    /// exception goes into the status instead of escaping.
    /// </summary>
    static void InvokeOnEvent(ulong handle, RustBuffer e, IntPtr uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err) {
        try {
            var @event = FfiConverterTypeBralatraEvent.INSTANCE.Lift(e);
            FfiConverterTypeEventListener.INSTANCE.Lift(handle).OnEvent(@event);
        } catch (Exception ex) {
            UniffiCallbackResult.Report(ref _uniffi_out_err, ex);
        }
    }

    /// <summary>
    /// Called when the native side releases its handle; after this, Lift for that handle throws.
    /// </summary>
    static void UniffiFree(ulong handle) {
        FfiConverterTypeEventListener.INSTANCE.handleMap.Remove(handle);
    }

    /// <summary>
    /// Fills the vtable with function pointers for the static delegates and hands it to the native
    /// side by reference.
    /// </summary>
    public static void Register() {
        vtable = new _UniFFILib.UniffiVTableCallbackInterfaceEventListener {
            onEvent = Marshal.GetFunctionPointerForDelegate(onEvent),
            uniffiFree = Marshal.GetFunctionPointerForDelegate(uniffiFree),
        };
        _UniFFILib.uniffi_bralatra_sdk_bindings_fn_init_callback_vtable_eventlistener(ref vtable);
    }
}

static class UniffiCallbackInterfaceLogStream {
    static _UniFFILib.UniffiCallbackInterfaceLogStreamMethod0 log = InvokeLog;
    static _UniFFILib.UniffiCallbackInterfaceFree uniffiFree = UniffiFree;
    static _UniFFILib.UniffiVTableCallbackInterfaceLogStream vtable;

    /// <summary>
    /// Same flow as InvokeOnEvent: lift the log entry, find the stream by handle, call Log, and
    /// report any exception through the status.
    /// </summary>
    static void InvokeLog(ulong handle, RustBuffer l, IntPtr uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err) {
        try {
            var entry = FfiConverterTypeLogEntry.INSTANCE.Lift(l);
            FfiConverterTypeLogStream.INSTANCE.Lift(handle).Log(entry);
        } catch (Exception ex) {
            UniffiCallbackResult.Report(ref _uniffi_out_err, ex);
        }
    }

    /// <summary>
    /// Drops the stream from the map once the native side releases its handle.
    /// </summary>
    static void UniffiFree(ulong handle) {
        FfiConverterTypeLogStream.INSTANCE.handleMap.Remove(handle);
    }

    /// <summary>
    /// Same as the event listener's Register, for the log stream's vtable.
    /// </summary>
    public static void Register() {
        vtable = new _UniFFILib.UniffiVTableCallbackInterfaceLogStream {
            log = Marshal.GetFunctionPointerForDelegate(log),
            uniffiFree = Marshal.GetFunctionPointerForDelegate(uniffiFree),
        };
        _UniFFILib.uniffi_bralatra_sdk_bindings_fn_init_callback_vtable_logstream(ref vtable);
    }
}
}
