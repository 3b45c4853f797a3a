/*
 * Reports the machine name and a MAC address.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Utility
{
    /// <summary>
    /// 本机信息
    /// </summary>
    public static class SystemInfoUtil
    {
        public static string GetMacLocal()
        {
            // Takes the first non-loopback interface with a non-empty address, in enumeration
            // order and whatever its state, as uppercase hex without separators; returns "" when
            // none.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(mac => mac.Length > 0) ?? "";
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }
    }
}
