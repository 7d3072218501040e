/*
 * OpcRange holds a low and a high double. Its extensions size, encode and decode a range as two
 * doubles, Low first and High second, and decoding builds the object only after both reads
 * succeed.
 */
using OpcUaGateway.Core;

namespace OpcUaGateway.ValueTypes
{
    public class OpcRange
    {
        #region Public Properties

        public double High { get; set; }
        public double Low { get; set; }
        #endregion

    }

    public static class RangeExtensions
    {
        /// <summary>
        /// Size is the coded size of Low plus that of High.
        /// </summary>
        public static int CodingSize(this MemoryBuffer mem, OpcRange dv)
        {
            int size = 0;

            size += Coding.CodingSize(dv.Low);
            size += Coding.CodingSize(dv.High);
            return size;
        }

        public static bool Encode(this MemoryBuffer mem, OpcRange item)
        {
            // Low is written before High, and Decode reads them in that same order.
            if (!mem.Encode(item.Low)) return false;
            if (!mem.Encode(item.High)) return false;

            return true;
        }

        public static bool Decode(this MemoryBuffer mem, out OpcRange wv)
        {
            wv = null;

            // A failed read returns false with wv left null.
            if (!mem.Decode(out double low)) return false;
            if (!mem.Decode(out double high)) return false;

            try
            {
                wv = new OpcRange()
                {
                    High = high,
                    Low = low,
                };
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
