/*
 * Defines plain immutable records and, for each one, a converter that turns it into bytes on a
 * big-endian stream and back, so the values can cross a foreign function boundary. Every converter
 * handles its record's fields in one fixed order in Read, AllocationSize and Write, and hands each
 * field to the shared converter instance for that field's type. The encoded record is just its
 * fields one after another, with no tag or separator of its own. Reader and writer therefore must
 * agree on that order exactly, and AllocationSize must count the same fields that Write emits.
 */
using System.Collections.Generic;

namespace Bralatra.Sdk {
    /// <summary>
    /// Being a positional record, equality compares every field with its own Equals, so two
    /// instances whose lspPubkey lists hold the same bytes in different List objects are not equal.
    /// </summary>
    public record LspInformation
        (
         string id,
         string name,
         string widgetUrl,
         string pubkey,
         string host,
         long baseFeeMsat,
         double feeRate,
         uint timeLockDelta,
         long minHtlcMsat,
         List<byte> lspPubkey,
         OpeningFeeParamsMenu openingFeeParamsList
    );
    class FfiConverterTypeLspInformation: FfiConverterRustBuffer<LspInformation> {
        /// <summary>
        /// The converter keeps no per-call state, so this one shared instance serves every caller,
        /// including converters of types that embed LspInformation.
        /// </summary>
        public static FfiConverterTypeLspInformation INSTANCE = new FfiConverterTypeLspInformation();

        /// <summary>
        /// Named arguments are evaluated in the order written, so the stream is consumed field by
        /// field from id down to openingFeeParamsList, matching Write; the names do not reorder the
        /// reads.
        /// </summary>
        public override LspInformation Read(BigEndianStream stream) {
            return new LspInformation(
                id: FfiConverterString.INSTANCE.Read(stream),
                name: FfiConverterString.INSTANCE.Read(stream),
                widgetUrl: FfiConverterString.INSTANCE.Read(stream),
                pubkey: FfiConverterString.INSTANCE.Read(stream),
                host: FfiConverterString.INSTANCE.Read(stream),
                baseFeeMsat: FfiConverterInt64.INSTANCE.Read(stream),
                feeRate: FfiConverterDouble.INSTANCE.Read(stream),
                timeLockDelta: FfiConverterUInt32.INSTANCE.Read(stream),
                minHtlcMsat: FfiConverterInt64.INSTANCE.Read(stream),
                lspPubkey: FfiConverterSequenceUInt8.INSTANCE.Read(stream),
                openingFeeParamsList: FfiConverterTypeOpeningFeeParamsMenu.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Sums what each field's converter reports for its value, so the total follows the actual
        /// string and byte-sequence contents plus the nested fee menu, not a fixed size.
        /// </summary>
        public override int AllocationSize(LspInformation value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.id)+
                FfiConverterString.INSTANCE.AllocationSize(value.name)+
                FfiConverterString.INSTANCE.AllocationSize(value.widgetUrl)+
                FfiConverterString.INSTANCE.AllocationSize(value.pubkey)+
                FfiConverterString.INSTANCE.AllocationSize(value.host)+
                FfiConverterInt64.INSTANCE.AllocationSize(value.baseFeeMsat)+
                FfiConverterDouble.INSTANCE.AllocationSize(value.feeRate)+
                FfiConverterUInt32.INSTANCE.AllocationSize(value.timeLockDelta)+
                FfiConverterInt64.INSTANCE.AllocationSize(value.minHtlcMsat)+
                FfiConverterSequenceUInt8.INSTANCE.AllocationSize(value.lspPubkey)+
                FfiConverterTypeOpeningFeeParamsMenu.INSTANCE.AllocationSize(value.openingFeeParamsList);
                
        }

        /// <summary>
        /// Must emit fields in exactly the order Read consumes them; moving a line here without
        /// moving it in Read and AllocationSize makes every later field decode from the wrong
        /// bytes.
        /// </summary>
        public override void Write(LspInformation value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.id, stream);
                FfiConverterString.INSTANCE.Write(value.name, stream);
                FfiConverterString.INSTANCE.Write(value.widgetUrl, stream);
                FfiConverterString.INSTANCE.Write(value.pubkey, stream);
                FfiConverterString.INSTANCE.Write(value.host, stream);
                FfiConverterInt64.INSTANCE.Write(value.baseFeeMsat, stream);
                FfiConverterDouble.INSTANCE.Write(value.feeRate, stream);
                FfiConverterUInt32.INSTANCE.Write(value.timeLockDelta, stream);
                FfiConverterInt64.INSTANCE.Write(value.minHtlcMsat, stream);
                FfiConverterSequenceUInt8.INSTANCE.Write(value.lspPubkey, stream);
                FfiConverterTypeOpeningFeeParamsMenu.INSTANCE.Write(value.openingFeeParamsList, stream);
        }
    }
    
    
    /// <summary>
    /// Carries a single message string and nothing else.
    /// </summary>
    public record MessageSuccessActionData
        (
         string message
    );
    class FfiConverterTypeMessageSuccessActionData: FfiConverterRustBuffer<MessageSuccessActionData> {
        public static FfiConverterTypeMessageSuccessActionData INSTANCE = new FfiConverterTypeMessageSuccessActionData();

        /// <summary>
        /// With only one field, the encoded form of this record is the same bytes as its message
        /// string alone.
        /// </summary>
        public override MessageSuccessActionData Read(BigEndianStream stream) {
            return new MessageSuccessActionData(
                message: FfiConverterString.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Equal to the size of the one string, since the record adds no bytes of its own.
        /// </summary>
        public override int AllocationSize(MessageSuccessActionData value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.message);
                
        }

        public override void Write(MessageSuccessActionData value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.message, stream);
        }
    }
    
    
    // MetadataFilter filter argument for Storage.listPayments().
    public record MetadataFilter
        (
         
         // JSON path for the metadata field that must match.
         // If nested arrays are present, use `[*]` wildcard selector on arrays on the path.
         string jsonPath,
         // Value for the metadata field that must match.
         string jsonValue
    );
    /// <summary>
    /// Reads and writes jsonPath before jsonValue; both are strings, so swapping the order on one
    /// side only would not fail but would silently exchange path and value.
    /// </summary>
    class FfiConverterTypeMetadataFilter: FfiConverterRustBuffer<MetadataFilter> {
        public static FfiConverterTypeMetadataFilter INSTANCE = new FfiConverterTypeMetadataFilter();

        public override MetadataFilter Read(BigEndianStream stream) {
            return new MetadataFilter(
                jsonPath: FfiConverterString.INSTANCE.Read(stream),
                jsonValue: FfiConverterString.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Two string sizes added together, matching the two writes below.
        /// </summary>
        public override int AllocationSize(MetadataFilter value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.jsonPath)+
                FfiConverterString.INSTANCE.AllocationSize(value.jsonValue);
                
        }

        public override void Write(MetadataFilter value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.jsonPath, stream);
                FfiConverterString.INSTANCE.Write(value.jsonValue, stream);
        }
    }
    
    
    // Represents a key-value pair and is used for payment metadata.
    public record MetadataItem
        (
         
         // Metadata key, can just be an index.
         string key,
         // Metadata value, simple escaped string or a valid JSON object or array.
         string value
    );
    /// <summary>
    /// Encodes key then value; as with the filter, both fields are strings, so an order mismatch
    /// would decode without error into a pair with key and value swapped.
    /// </summary>
    class FfiConverterTypeMetadataItem: FfiConverterRustBuffer<MetadataItem> {
        public static FfiConverterTypeMetadataItem INSTANCE = new FfiConverterTypeMetadataItem();

        public override MetadataItem Read(BigEndianStream stream) {
            return new MetadataItem(
                key: FfiConverterString.INSTANCE.Read(stream),
                value: FfiConverterString.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Sum of the key and value string sizes, one per write in Write.
        /// </summary>
        public override int AllocationSize(MetadataItem value) {
            return
                FfiConverterString.INSTANCE.AllocationSize(value.key)+
                FfiConverterString.INSTANCE.AllocationSize(value.value);
                
        }

        /// <summary>
        /// Order here is the contract with Read above: key first, then value.
        /// </summary>
        public override void Write(MetadataItem value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.key, stream);
                FfiConverterString.INSTANCE.Write(value.value, stream);
        }
    }
}
