/*
 * Builds a machine fingerprint from WMI and network data. GetComputerInfo joins the processor ID
 * with the baseboard serial number, and each value is read from the first WMI instance returned.
 * The WMI helpers catch every exception and fall back to an empty string, so a missing or
 * unreadable value shortens the fingerprint instead of failing. GetMACInfo separately picks one
 * hardware address and prefers Ethernet adapters.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;


namespace OpcUaGateway.Common
{
    public class ComputerInfo
    {
        public static string GetComputerInfo()
        {
            string info = string.Empty;

            var cpu = CPUId();
            var board = BaseBoardId();
            // The processor ID comes first. If one part is empty the result is just the other
            // part, and if both fail it is empty.
            info = cpu + board;
            return info;
        }

        static string BaseBoardId()
        {
            try
            {
                var mo = new ManagementObjectSearcher();
                mo.Query = new SelectQuery("Select * from Win32_BaseBoard");
                ManagementObjectCollection moc = mo.Get();
                var sb = moc.GetEnumerator();
                // Only the first baseboard instance is read. When SerialNumber has no value the ?.
                // chain returns null, not an empty string.
                sb.MoveNext();
                return sb.Current.Properties["SerialNumber"].Value?.ToString().Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        static string CPUName()
        {
            var info = string.Empty;
            return Get("Win32_Processor", "Name");
        }

        static string CPUId()
        {
            var info = string.Empty;
            return Get("Win32_Processor", "ProcessorID");
        }

        public static string GetMACInfo()
        {
            try
            {
                //获取网卡硬件地址 
                var macs = new System.Collections.Generic.List<string>();
                NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nif in ni)
                {
                    if (nif.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nif.GetPhysicalAddress().ToString() != string.Empty)
                    {
                        macs.Add(nif.GetPhysicalAddress().ToString());
                    }
                }

                // This fallback applies only when no Ethernet adapter reported an address. Then
                // the first interface of any type is used, even if its address is empty.
                var defaultmac = macs.Count == 0 && ni.Length > 0 ? ni[0].GetPhysicalAddress().ToString() : string.Empty;
                return macs.Count > 0 ? macs[0] : defaultmac;
            }
            catch (Exception)
            {

            }
            return string.Empty;
        }

        static string Get(string type, string key)
        {
            try
            {
                var mc = new ManagementClass(type);
                var moc = mc.GetInstances();
                // Because the class property definitions are scanned first, an unknown key gives
                // an empty string instead of an exception. On a match, the first instance's value
                // is returned.
                foreach (var p in mc.Properties)
                {
                    if (p.Name == key)
                        foreach (ManagementObject mo in moc)
                        {
                            // A null property value makes ToString throw, and the catch turns that
                            // into an empty string.
                            return mo.Properties[p.Name].Value.ToString();
                        }
                }
                return string.Empty;
            }
            catch (Exception)
            {

            }
            return string.Empty;
        }

    }
}
