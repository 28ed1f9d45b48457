// Stand-in for the ids and names of the Unified Automation OPC UA SDK, which no registry serves.
// NodeId holds a namespace index and a numeric or string identifier, in the usual text form
// ("i=85", "ns=2;s=Area1.Motor1"); the well-known ids are those of the OPC UA specification.
// Left out: GUID and opaque identifiers, expanded ids and every id the project does not use.
using System;

namespace UnifiedAutomation.UaBase
{
    public sealed class NodeId : IEquatable<NodeId>
    {
        private readonly ushort namespaceIndex;
        private readonly object identifier;

        public NodeId(uint identifier, ushort namespaceIndex = 0)
        {
            this.identifier = identifier;
            this.namespaceIndex = namespaceIndex;
        }

        public NodeId(string identifier, ushort namespaceIndex)
        {
            this.identifier = identifier;
            this.namespaceIndex = namespaceIndex;
        }

        /// <summary>
        /// Reads the text form that ToString writes: an optional "ns=N;" and then "i=" or "s=".
        /// </summary>
        public static NodeId Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            ushort namespaceIndex = 0;
            int separator = text.IndexOf(';');
            if (text.StartsWith("ns=", StringComparison.Ordinal) && separator > 0)
            {
                namespaceIndex = ushort.Parse(text.Substring(3, separator - 3));
                text = text.Substring(separator + 1);
            }
            if (text.StartsWith("i=", StringComparison.Ordinal))
            {
                return new NodeId(uint.Parse(text.Substring(2)), namespaceIndex);
            }
            if (text.StartsWith("s=", StringComparison.Ordinal))
            {
                return new NodeId(text.Substring(2), namespaceIndex);
            }
            throw new FormatException($"'{text}' is not a node id.");
        }

        public override string ToString()
        {
            return (namespaceIndex == 0 ? "" : $"ns={namespaceIndex};") + (identifier is string ? "s=" : "i=") + identifier;
        }

        public bool Equals(NodeId other)
        {
            return !ReferenceEquals(other, null) && namespaceIndex == other.namespaceIndex && Equals(identifier, other.identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeId);
        }

        public override int GetHashCode()
        {
            return namespaceIndex ^ (identifier?.GetHashCode() ?? 0);
        }

        public static bool operator ==(NodeId left, NodeId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(NodeId left, NodeId right)
        {
            return !(left == right);
        }
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85);
    }

    public static class ObjectTypeIds
    {
        public static readonly NodeId FolderType = new NodeId(61);
    }

    public static class VariableTypeIds
    {
        public static readonly NodeId DataItemType = new NodeId(2365);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId HierarchicalReferences = new NodeId(33);
        public static readonly NodeId HasComponent = new NodeId(47);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Boolean = new NodeId(1);
        public static readonly NodeId Int32 = new NodeId(6);
        public static readonly NodeId Int64 = new NodeId(8);
        public static readonly NodeId Double = new NodeId(11);
        public static readonly NodeId String = new NodeId(12);
    }

    public class QualifiedName
    {
        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
