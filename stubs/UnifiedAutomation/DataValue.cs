// Stand-in for the values and service types of the Unified Automation OPC UA SDK, which no registry
// serves: Variant, DataValue, StatusCode and the read, write and browse requests, as plain data.
// Left out: arrays, matrices, extension objects, diagnostics and every status the project does not use.
using System;
using System.Collections.Generic;

namespace UnifiedAutomation.UaBase
{
    /// <summary>
    /// The built-in types, numbered as in the OPC UA specification.
    /// </summary>
    public enum BuiltInType
    {
        Null = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        DateTime = 13,
        Guid = 14,
        /// <summary>
        /// The specification's types 15 to 25, ByteString through DiagnosticInfo, are not defined
        /// in this stub, so the numbering jumps from Guid to Number.
        /// </summary>
        Number = 26,
        Integer = 27,
        UInteger = 28
    }

    public static class Attributes
    {
        /// <summary>
        /// Only the Value attribute id is defined in this stub; the specification numbers the other
        /// node attributes as well, starting with NodeId at 1.
        /// </summary>
        public const uint Value = 13;
    }

    public struct Variant
    {
        private static readonly Dictionary<Type, BuiltInType> BuiltInTypes = new Dictionary<Type, BuiltInType>
        {
            [typeof(bool)] = BuiltInType.Boolean,
            [typeof(sbyte)] = BuiltInType.SByte,
            [typeof(byte)] = BuiltInType.Byte,
            [typeof(short)] = BuiltInType.Int16,
            [typeof(ushort)] = BuiltInType.UInt16,
            [typeof(int)] = BuiltInType.Int32,
            [typeof(uint)] = BuiltInType.UInt32,
            [typeof(long)] = BuiltInType.Int64,
            [typeof(ulong)] = BuiltInType.UInt64,
            [typeof(float)] = BuiltInType.Float,
            [typeof(double)] = BuiltInType.Double,
            [typeof(string)] = BuiltInType.String,
            [typeof(DateTime)] = BuiltInType.DateTime,
            [typeof(Guid)] = BuiltInType.Guid
        };

        public Variant(object value)
        {
            Value = value;
            if (value == null)
            {
                DataType = BuiltInType.Null;
            }
            else if (!BuiltInTypes.TryGetValue(value.GetType(), out var dataType))
            {
                throw new ArgumentException($"{value.GetType()} is not an OPC UA built-in type.");
            }
            else
            {
                DataType = dataType;
            }
        }

        public object Value { get; }
        public BuiltInType DataType { get; }
    }

    public struct StatusCode : IEquatable<StatusCode>
    {
        private readonly uint code;
        private readonly string name;

        internal StatusCode(uint code, string name)
        {
            this.code = code;
            this.name = name;
        }

        public string Message => name;

        public bool Equals(StatusCode other) => code == other.code;
        public override bool Equals(object obj) => obj is StatusCode other && Equals(other);
        public override int GetHashCode() => (int)code;
        public override string ToString() => name;
        public static bool operator ==(StatusCode left, StatusCode right) => left.Equals(right);
        public static bool operator !=(StatusCode left, StatusCode right) => !left.Equals(right);
    }

    public static class StatusCodes
    {
        public static readonly StatusCode Good = new StatusCode(0, "Good");
        public static readonly StatusCode BadNodeIdUnknown = new StatusCode(0x80340000, "BadNodeIdUnknown");
        public static readonly StatusCode BadAttributeIdInvalid = new StatusCode(0x80350000, "BadAttributeIdInvalid");
    }

    public class DataValue
    {
        public DataValue(StatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public DataValue(Variant value, DateTime sourceTimestamp)
        {
            WrappedValue = value;
            SourceTimestamp = sourceTimestamp;
            StatusCode = StatusCodes.Good;
        }

        public Variant WrappedValue { get; }
        public object Value => WrappedValue.Value;
        public StatusCode StatusCode { get; }
        public DateTime SourceTimestamp { get; }
        public DateTime ServerTimestamp { get; set; }
    }

    public enum TimestampsToReturn
    {
        Source = 0,
        Server = 1,
        Both = 2,
        Neither = 3
    }

    public enum NodeClass
    {
        Object = 1,
        Variable = 2
    }

    public enum BrowseDirection
    {
        Forward = 0
    }

    public class RequestHeader
    {
    }

    public class ViewDescription
    {
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public DataValue Value { get; set; }
    }

    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; }
    }

    public class ReferenceDescription
    {
        public NodeId NodeId { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
    }
}
