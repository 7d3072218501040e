// Stand-in for the OPC UA stack (not served by any registry here): the buffer and sizes of the
// OPC UA binary encoding for the types that src/ValueTypes encodes: Int32 and Double little-endian,
// String as an Int32 byte length (-1 for null) and UTF-8, LocalizedText as a mask byte
// (1 locale, 2 text) and the strings it marks.
using System;
using System.Buffers.Binary;
using System.Text;

namespace OpcUaGateway.Core
{
    public class MemoryBuffer
    {
        public byte[] Buffer { get; }
        public int Position { get; set; }

        public MemoryBuffer(byte[] buffer)
        {
            Buffer = buffer;
        }

        public bool Encode(int value)
        {
            return Take(4, out Span<byte> span) && BinaryPrimitives.TryWriteInt32LittleEndian(span, value);
        }

        public bool Encode(double value)
        {
            return Take(8, out Span<byte> span) && BinaryPrimitives.TryWriteDoubleLittleEndian(span, value);
        }

        public bool EncodeUAString(string value)
        {
            if (value == null)
            {
                return Encode(-1);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (!Encode(bytes.Length) || !Take(bytes.Length, out Span<byte> span))
            {
                return false;
            }
            bytes.CopyTo(span);
            return true;
        }

        public bool Encode(LocalizedText value)
        {
            byte mask = (byte)((value?.Locale != null ? 1 : 0) | (value?.Text != null ? 2 : 0));
            if (!Take(1, out Span<byte> span))
            {
                return false;
            }
            span[0] = mask;
            return ((mask & 1) == 0 || EncodeUAString(value.Locale)) && ((mask & 2) == 0 || EncodeUAString(value.Text));
        }

        public bool Decode(out int value)
        {
            value = 0;
            if (!Take(4, out Span<byte> span))
            {
                return false;
            }
            value = BinaryPrimitives.ReadInt32LittleEndian(span);
            return true;
        }

        public bool Decode(out double value)
        {
            value = 0;
            if (!Take(8, out Span<byte> span))
            {
                return false;
            }
            value = BinaryPrimitives.ReadDoubleLittleEndian(span);
            return true;
        }

        public bool DecodeUAString(out string value)
        {
            value = null;
            if (!Decode(out int length))
            {
                return false;
            }
            if (length < 0)
            {
                return true;
            }
            if (!Take(length, out Span<byte> span))
            {
                return false;
            }
            value = Encoding.UTF8.GetString(span);
            return true;
        }

        public bool Decode(out LocalizedText value)
        {
            value = null;
            string locale = null;
            string text = null;
            if (!Take(1, out Span<byte> span))
            {
                return false;
            }
            byte mask = span[0];
            if (((mask & 1) != 0 && !DecodeUAString(out locale)) || ((mask & 2) != 0 && !DecodeUAString(out text)))
            {
                return false;
            }
            value = new LocalizedText(text, locale);
            return true;
        }

        /// <summary> The next count bytes at Position, moving past them; false when the buffer is too short. </summary>
        private bool Take(int count, out Span<byte> span)
        {
            if (Position + count > Buffer.Length)
            {
                span = Span<byte>.Empty;
                return false;
            }
            span = Buffer.AsSpan(Position, count);
            Position += count;
            return true;
        }
    }

    public static class Coding
    {
        public static int CodingSize(int value)
        {
            return 4;
        }

        public static int CodingSize(double value)
        {
            return 8;
        }

        public static int CodingSizeUAString(string value)
        {
            return 4 + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));
        }

        public static int CodingSize(LocalizedText value)
        {
            return 1 + (value?.Locale != null ? CodingSizeUAString(value.Locale) : 0) + (value?.Text != null ? CodingSizeUAString(value.Text) : 0);
        }
    }
}
