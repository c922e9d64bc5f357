/*
 * Checks that the generated FFI converters write and read back records, nested enums and error
 * variants unchanged through BigEndianStream, and that they throw InternalException on a tag they
 * do not know.
 */
using Bralatra.Sdk;
using Xunit;

namespace Bralatra.Sdk.Tests;

public class ConverterTests
{
    /// <summary>
    /// Writes value into a memory stream, requires the byte count to equal AllocationSize, then
    /// reads from a fresh stream over those bytes. A converter whose size estimate and writer
    /// disagree fails here rather than in the read.
    /// </summary>
    static T RoundTrip<T>(FfiConverterRustBuffer<T> converter, T value)
    {
        var bytes = new MemoryStream();
        converter.Write(value, new BigEndianStream(bytes));
        Assert.Equal(converter.AllocationSize(value), (int)bytes.Length);
        return converter.Read(new BigEndianStream(new MemoryStream(bytes.ToArray())));
    }

    [Fact]
    public void NestedRecordsComeBackEqual()
    {
        // TLV type 5482373484 is above the 32-bit range and byte 255 is the top of the unsigned
        // range. The description carries a non-ASCII character, and one field is null.
        var payment = new Payment("ab01", PaymentType.Sent, 1700000000, 5000, 12, PaymentStatus.Complete, "coffee ☕", null,
            new List<TlvEntry> { new(5482373484, new List<byte> { 1, 2, 255 }) });
        var success = new LnUrlPaySuccessData(new SuccessActionProcessed.Message(new MessageSuccessActionData("thanks")), payment);
        Assert.Equivalent(success, RoundTrip(FfiConverterTypeLnUrlPaySuccessData.INSTANCE, success), strict: true);

        var hop = new RouteHintHop("02" + new string('a', 64), "123x4x5", 1000, 200, 40, null, 9000);
        var invoice = new LnInvoice("lnbc1...", Network.Testnet, "03" + new string('b', 64), new string('c', 64), null, 150000,
            1700000000, 3600, new List<RouteHint> { new(new List<RouteHintHop> { hop, hop with { feesBaseMsat = 1 } }) }, 18);
        InputType input = new InputType.Bolt11(invoice);
        Assert.Equivalent(input, RoundTrip(FfiConverterTypeInputType.INSTANCE, input), strict: true);

        Assert.Equal("late", Assert.IsType<LnUrlPayException.InvoiceExpired>(RoundTrip(FfiConverterTypeLnUrlPayError.INSTANCE, new LnUrlPayException.InvoiceExpired("late"))).Message);
        Assert.Equal("low", Assert.IsType<LnUrlWithdrawException.InvalidAmount>(RoundTrip(FfiConverterTypeLnUrlWithdrawError.INSTANCE, new LnUrlWithdrawException.InvalidAmount("low"))).Message);
        Assert.Equal("bad", Assert.IsType<LnUrlAuthException.InvalidUri>(RoundTrip(FfiConverterTypeLnUrlAuthError.INSTANCE, new LnUrlAuthException.InvalidUri("bad"))).Message);
    }

    [Fact]
    public void UnknownTagsThrow()
    {
        var bytes = new byte[] { 0, 0, 0, 9 };
        // The first four bytes are read as a big-endian tag, here 9, which names no InputType
        // variant. The all-zero buffer gives tag 0, which is also refused.
        Assert.Throws<InternalException>(() => FfiConverterTypeInputType.INSTANCE.Read(new BigEndianStream(new MemoryStream(bytes))));
        Assert.Throws<InternalException>(() => FfiConverterTypeFeeratePreset.INSTANCE.Read(new BigEndianStream(new MemoryStream(new byte[4]))));
    }
}
