/*
 * Immutable description of one method argument: a name, the NodeId of its data type, a value rank,
 * array dimensions and a localized description. Every field is set once in the constructor and
 * exposed through read-only properties.
 */
using Opc.Ua;

namespace OpcUaGateway.Core
{
    public class Argument
    {
        private readonly string name;
        private readonly NodeId dataType;
        private readonly int valueRank;
        private readonly uint[] arrayDimensions;
        private readonly LocalizedText description;

        public string Name
        {
            get
            {
                return name;
            }
        }

        public NodeId DataType
        {
            get
            {
                return dataType;
            }
        }

        public int ValueRank
        {
            get
            {
                return valueRank;
            }
        }

        public uint[] ArrayDimensions
        {
            get
            {
                return arrayDimensions;
            }
        }

        public LocalizedText Description
        {
            get
            {
                return description;
            }
        }

        public Argument(string name, NodeId dataType, int valueRank, uint[] arrayDimensions, LocalizedText description)
        {
            this.name = name;
            this.dataType = dataType;
            this.valueRank = valueRank;
            // The array reference is stored as given, so later changes the caller makes to that
            // array show through ArrayDimensions.
            this.arrayDimensions = arrayDimensions;
            this.description = description;
        }
    }
}
