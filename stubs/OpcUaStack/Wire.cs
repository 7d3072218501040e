// Stand-in for the OPC UA stack (not served by any registry here): the stand-in's own simple wire
// protocol between Client and Master. It is not OPC UA binary; a real OPC UA client can't talk to
// it. A frame is a 32-bit length and a payload; values keep their .NET type across the wire.
using System;
using System.IO;

namespace OpcUaGateway.Core
{
    internal enum Service : byte
    {
        OpenSecureChannel = 1,
        FindServers,
        GetEndpoints,
        CreateSession,
        ActivateSession,
        Read,
        Write,
        CreateSubscription,
        SetPublishingMode,
        ModifySubscription,
        CreateMonitoredItems,
        DeleteSubscription,
        CloseSession
    }

    internal enum FrameKind : byte
    {
        Request = 1,
        Response = 2,
        Notification = 3
    }

    internal static class Wire
    {
        /// <summary> The types a value may have; an array of one of them, of any rank, is the tag | 0x80. </summary>
        private static readonly Type[] ValueTypes =
        {
            null, typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(string), typeof(DateTime)
        };

        public static void WriteFrame(Stream stream, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            BitConverter.TryWriteBytes(frame, payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary> The next frame's payload, or null when the other side has closed the connection. </summary>
        public static byte[] ReadFrame(Stream stream, int maxMessageSize)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null)
            {
                return null;
            }
            int length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > maxMessageSize)
            {
                throw new InvalidDataException("message size " + length + " out of range");
            }
            return ReadExactly(stream, length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        public static void WriteNullableString(this BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        public static string ReadNullableString(this BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        public static void WriteStrings(this BinaryWriter writer, string[] values)
        {
            writer.Write(values?.Length ?? -1);
            foreach (string value in values ?? Array.Empty<string>())
            {
                writer.WriteNullableString(value);
            }
        }

        public static string[] ReadStrings(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                return null;
            }
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader.ReadNullableString();
            }
            return values;
        }

        public static void WriteUInts(this BinaryWriter writer, uint[] values)
        {
            writer.Write(values.Length);
            foreach (uint value in values)
            {
                writer.Write(value);
            }
        }

        public static uint[] ReadUInts(this BinaryReader reader)
        {
            uint[] values = new uint[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = reader.ReadUInt32();
            }
            return values;
        }

        public static void WriteNodeId(this BinaryWriter writer, NodeId id)
        {
            writer.Write((byte)(id == null ? 0 : id.StringIdentifier == null ? 1 : 2));
            if (id != null)
            {
                writer.Write(id.NamespaceIndex);
                if (id.StringIdentifier == null)
                {
                    writer.Write(id.NumericIdentifier);
                }
                else
                {
                    writer.Write(id.StringIdentifier);
                }
            }
        }

        public static NodeId ReadNodeId(this BinaryReader reader)
        {
            byte kind = reader.ReadByte();
            if (kind == 0)
            {
                return null;
            }
            ushort ns = reader.ReadUInt16();
            return kind == 1 ? new NodeId(ns, reader.ReadUInt32()) : new NodeId(ns, reader.ReadString());
        }

        public static void WriteLocalizedText(this BinaryWriter writer, LocalizedText text)
        {
            writer.WriteNullableString(text?.Text);
            writer.WriteNullableString(text?.Locale);
        }

        public static LocalizedText ReadLocalizedText(this BinaryReader reader)
        {
            return new LocalizedText(reader.ReadNullableString(), reader.ReadNullableString());
        }

        public static void WriteApplicationDescription(this BinaryWriter writer, ApplicationDescription description)
        {
            // Only the application URI, product URI, name, type and discovery URLs are written.
            // GatewayServerUri and DiscoveryProfileUri don't cross the wire and are read back as
            // null, unlike the OPC UA binary encoding of ApplicationDescription, which carries
            // both.
            writer.Write(description != null);
            if (description != null)
            {
                writer.WriteNullableString(description.ApplicationUri);
                writer.WriteNullableString(description.ProductUri);
                writer.WriteLocalizedText(description.ApplicationName);
                writer.Write((int)description.Type);
                writer.WriteStrings(description.DiscoveryUrls);
            }
        }

        public static ApplicationDescription ReadApplicationDescription(this BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            return new ApplicationDescription(reader.ReadNullableString(), reader.ReadNullableString(), reader.ReadLocalizedText(),
                (ApplicationType)reader.ReadInt32(), null, null, reader.ReadStrings());
        }

        /// <summary> A value that can't be encoded goes as null with BadEncodingError, so the rest of the frame stands. </summary>
        public static void WriteDataValue(this BinaryWriter writer, DataValue value)
        {
            byte[] encoded;
            try
            {
                encoded = Build(w => w.WriteValue(value.Value));
            }
            catch (NotSupportedException)
            {
                encoded = new byte[1];
                value = new DataValue(null, StatusCode.BadEncodingError, value.SourceTimestamp);
            }
            writer.Write(encoded);
            // Only the status code and source timestamp follow the value. ServerTimestamp is not
            // written, so it arrives as null on the other side. An OPC UA binary DataValue can
            // carry a server timestamp too.
            writer.Write(value.StatusCode.HasValue);
            writer.Write((uint)value.StatusCode.GetValueOrDefault());
            writer.Write(value.SourceTimestamp.HasValue);
            writer.Write(value.SourceTimestamp.GetValueOrDefault().ToBinary());
        }

        public static DataValue ReadDataValue(this BinaryReader reader)
        {
            object value = reader.ReadValue();
            bool hasStatus = reader.ReadBoolean();
            uint status = reader.ReadUInt32();
            bool hasTimestamp = reader.ReadBoolean();
            long timestamp = reader.ReadInt64();
            return new DataValue(value, hasStatus ? (StatusCode?)status : null, hasTimestamp ? DateTime.FromBinary(timestamp) : null);
        }

        public static void WriteValue(this BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write((byte)0);
                return;
            }
            Type type = value.GetType();
            bool isArray = type.IsArray;
            int tag = Array.IndexOf(ValueTypes, isArray ? type.GetElementType() : type);
            if (tag <= 0)
            {
                throw new NotSupportedException("value type " + type + " is not supported");
            }
            writer.Write((byte)(isArray ? tag | 0x80 : tag));
            if (!isArray)
            {
                WriteScalar(writer, tag, value);
                return;
            }
            Array array = (Array)value;
            writer.Write((byte)array.Rank);
            for (int dimension = 0; dimension < array.Rank; dimension++)
            {
                writer.Write(array.GetLength(dimension));
            }
            foreach (object item in array)
            {
                WriteScalar(writer, tag, item);
            }
        }

        public static object ReadValue(this BinaryReader reader)
        {
            byte tag = reader.ReadByte();
            if (tag == 0)
            {
                return null;
            }
            if ((tag & 0x80) == 0)
            {
                return ReadScalar(reader, tag);
            }
            int[] lengths = new int[reader.ReadByte()];
            for (int dimension = 0; dimension < lengths.Length; dimension++)
            {
                lengths[dimension] = reader.ReadInt32();
            }
            Array array = Array.CreateInstance(ValueTypes[tag & 0x7F], lengths);
            int[] index = new int[lengths.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Elements go in row-major order, as foreach gives them.
                for (int dimension = lengths.Length - 1, rest = i; dimension >= 0; rest /= lengths[dimension], dimension--)
                {
                    index[dimension] = rest % lengths[dimension];
                }
                array.SetValue(ReadScalar(reader, tag & 0x7F), index);
            }
            return array;
        }

        private static void WriteScalar(BinaryWriter writer, int tag, object value)
        {
            switch (value)
            {
                case bool v: writer.Write(v); break;
                case sbyte v: writer.Write(v); break;
                case byte v: writer.Write(v); break;
                case short v: writer.Write(v); break;
                case ushort v: writer.Write(v); break;
                case int v: writer.Write(v); break;
                case uint v: writer.Write(v); break;
                case long v: writer.Write(v); break;
                case ulong v: writer.Write(v); break;
                case float v: writer.Write(v); break;
                case double v: writer.Write(v); break;
                case DateTime v: writer.Write(v.ToBinary()); break;
                default: writer.WriteNullableString((string)value); break;
            }
        }

        private static object ReadScalar(BinaryReader reader, int tag)
        {
            switch (tag)
            {
                case 1: return reader.ReadBoolean();
                case 2: return reader.ReadSByte();
                case 3: return reader.ReadByte();
                case 4: return reader.ReadInt16();
                case 5: return reader.ReadUInt16();
                case 6: return reader.ReadInt32();
                case 7: return reader.ReadUInt32();
                case 8: return reader.ReadInt64();
                case 9: return reader.ReadUInt64();
                case 10: return reader.ReadSingle();
                case 11: return reader.ReadDouble();
                case 13: return DateTime.FromBinary(reader.ReadInt64());
                default: return reader.ReadNullableString();
            }
        }

        /// <summary> Builds a payload with the given writer. </summary>
        public static byte[] Build(Action<BinaryWriter> write)
        {
            using (var memory = new MemoryStream())
            using (var writer = new BinaryWriter(memory))
            {
                write(writer);
                writer.Flush();
                return memory.ToArray();
            }
        }
    }
}
