using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxroTia.Utilites
{
    public static class Network
    {
        public static IEnumerable<string> GetAllPublicMacAddresses()
        {
            var lstMacAddresses = new List<string>();

            // The MAC queries are deferred, so interfaces are read when the result is enumerated,
            // not when this method returns.
            var macAddresses = GetPublicMacAddresses(NetworkInterfaceType.Ethernet);
            var wifiMacAddresses = GetPublicMacAddresses(NetworkInterfaceType.Wireless80211);

            return lstMacAddresses.Concat(macAddresses).Concat(wifiMacAddresses);
        }

        public static IEnumerable<string> GetPublicMacAddresses(NetworkInterfaceType type)
        {
            // PhysicalAddress.ToString yields hex digits without separators, such as 001122AABBCC.
            return GetPublicNetworkInterfaces(type).Select(nic => nic.GetPhysicalAddress().ToString());
        }

        public static IEnumerable<string> GetAllPublicHostNamesAndIPv4Addresses()
        {
            var lstMacAddresses = new List<string>();

            var localHost = System.Net.Dns.GetHostName();

            var macAddresses = GetPublicIPv4Addresses(NetworkInterfaceType.Ethernet);
            var wifiMacAddresses = GetPublicIPv4Addresses(NetworkInterfaceType.Wireless80211);

            return lstMacAddresses.Concat(new[] { localHost }).Concat(macAddresses).Concat(wifiMacAddresses);
        }

        public static IEnumerable<string> GetAllLocalIPv4Addresses()
        {
            var lstMacAddresses = new List<string>();

            var macAddresses = GetLocalIPv4Addresses(NetworkInterfaceType.Ethernet);
            var wifiMacAddresses = GetLocalIPv4Addresses(NetworkInterfaceType.Wireless80211);

            return lstMacAddresses.Concat(macAddresses).Concat(wifiMacAddresses);
        }

        public static IEnumerable<string> GetLocalIPv4Addresses(NetworkInterfaceType type)
        {
            // Each unicast address on each matching interface becomes one entry; IPv6 addresses
            // are dropped, and the list is built immediately rather than deferred.
            return GetLocalNetworkInterfaces(type)
                .SelectMany(item => item.GetIPProperties().UnicastAddresses, (item, ip) => new { nif = item, ip })
                .Where(a => a.ip.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.ip.Address.ToString())
                .ToList();
        }

        public static IEnumerable<string> GetPublicIPv4Addresses(NetworkInterfaceType type)
        {
            // Same projection as the local variant but over gateway-bearing interfaces only, also
            // materialized at call time.
            return GetPublicNetworkInterfaces(type)
                .SelectMany(item => item.GetIPProperties().UnicastAddresses, (item, ip) => new { nif = item, ip })
                .Where(nic => nic.ip.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(nic => nic.ip.Address.ToString())
                .ToList();
        }

        static IEnumerable<NetworkInterface> GetPublicNetworkInterfaces(NetworkInterfaceType type)
        {
            return GetLocalNetworkInterfaces(type)
                .Where(item => item.GetIPProperties().GatewayAddresses.FirstOrDefault() != null &&
                               !item.GetIPProperties().GatewayAddresses.FirstOrDefault().Address.ToString().Equals("0.0.0.0"));
        }

        static IEnumerable<NetworkInterface> GetLocalNetworkInterfaces(NetworkInterfaceType type)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                                    .Where(item => item.NetworkInterfaceType == type && item.OperationalStatus == OperationalStatus.Up);
        }
    }
}
