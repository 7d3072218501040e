/*
 * Holds engineering-unit information (a namespace URI, an integer unit id, a display name and a
 * description) and converts it to and from a MemoryBuffer. CodingSize, Encode and Decode all
 * handle the four fields in the same order: namespace URI as a UA string, then unit id, display
 * name and description. Decode reads every field before it builds an object, so a failed read
 * leaves the out value null.
 */
using OpcUaGateway.Core;

namespace OpcUaGateway.ValueTypes
{
    public class EUInformation
    {
        private string m_namespaceUri = Language.Strings.EuInformation_53;

        public string NameSpaceUri
        {
            get { return m_namespaceUri; }
            set { m_namespaceUri = value; }
        }

        /// <summary>
        /// Starts at -1 until a caller or Decode sets a unit id.
        /// </summary>
        private int m_unitId = -1;

        public int UnitId
        {
            get { return m_unitId; }
            set { m_unitId = value; }
        }

        private LocalizedText m_displayName = new LocalizedText(Language.Strings.EuInformation_54);

        public LocalizedText DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        private LocalizedText m_description = new LocalizedText(Language.Strings.EuInformation_54);

        public LocalizedText Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

    }


    public static class EUInformationExtensions
    {
        /// <summary>
        /// Returns the sum of the coded sizes of the four fields, in the order that Encode writes
        /// them.
        /// </summary>
        public static int CodingSize(this MemoryBuffer mem, EUInformation dv)
        {
            int size = 0;
            size += OpcUaGateway.Core.Coding.CodingSizeUAString(dv.NameSpaceUri);
            size += Coding.CodingSize(dv.UnitId);
            size += Coding.CodingSize(dv.DisplayName);
            size += Coding.CodingSize(dv.Description);

            return size;
        }

        /// <summary>
        /// Writes the fields in the order that Decode reads them, and returns false at the first
        /// write that fails.
        /// </summary>
        public static bool Encode(this MemoryBuffer mem, EUInformation item)
        {
            if (!mem.EncodeUAString(item.NameSpaceUri)) return false;

            if (!mem.Encode(item.UnitId)) return false;

            if (!mem.Encode(item.DisplayName)) return false;

            if (!mem.Encode(item.Description)) return false;

            return true;
        }

        /// <summary>
        /// Reads into locals first, so on any failed read the method returns false with wv still
        /// null.
        /// </summary>
        public static bool Decode(this MemoryBuffer mem, out EUInformation wv)
        {
            wv = null;

            if (!mem.DecodeUAString(out string nameSpaceUri)) return false;

            if (!mem.Decode(out int unitId)) return false;

            if (!mem.Decode(out LocalizedText displayName)) return false;

            if (!mem.Decode(out LocalizedText description)) return false;

            // If building the object throws, the catch returns false and wv keeps the null from
            // the start.
            try
            {
                wv = new EUInformation()
                {
                    NameSpaceUri = nameSpaceUri,
                    UnitId = unitId,
                    DisplayName = displayName,
                    Description = description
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
