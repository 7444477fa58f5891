/*
 * Lists this machine's IP addresses from network interfaces that are up and of the Wi-Fi or
 * Ethernet type, filtered by address family. GetIP takes the last entry GetAllIPs returns.
 * GetMacAddress separately scans the Ethernet-type adapters for the first non-empty physical
 * address.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace com.telbeno.common.network
{
	public static class IPManager
    {
        public enum ADDRESSFAM
        {
            IPv4, IPv6
        }


		// Returns MyIP address.
        public static string GetIP(ADDRESSFAM Addfam)
        {
            // Stays empty when GetAllIPs returns null because IPv6 is unsupported, or when no
            // address matches.
            string output = "";

            var ips = GetAllIPs(Addfam, false);
            if (ips != null && ips.Count > 0)
            {
                // Takes the last entry. Order follows interface enumeration and then address order
                // within each interface, so with two matching interfaces the result comes from the
                // second.
                output = ips[ips.Count-1];
            }
            return output;
        }

        public static List<string> GetAllIPs(ADDRESSFAM Addfam, bool includeDetails)
        {
            // Return null if ADDRESSFAM is Ipv6 but Os does not support it
            if (Addfam == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
            {
                // Returns null rather than an empty list, so callers must check; GetIP does.
                return null;
            }

            List<string> output = new List<string>();

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only these two types count. Loopback, tunnel and down interfaces are skipped,
                // and unlike GetMacAddress, GigabitEthernet is not included.
                NetworkInterfaceType wirelessType = NetworkInterfaceType.Wireless80211;
                NetworkInterfaceType ethernetType = NetworkInterfaceType.Ethernet;

                if ((item.NetworkInterfaceType == wirelessType || item.NetworkInterfaceType == ethernetType) && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        // IPv4
                        if (Addfam == ADDRESSFAM.IPv4)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                var info = ip.Address.ToString();
                                // Details apply only to IPv4: two spaces, the description
                                // left-padded to 6 characters and the type left-padded to 10, so
                                // "Ethernet" gains two leading spaces.
                                if (includeDetails)
                                {
                                    info += "  " + item.Description.PadLeft(6)
                                    + item.NetworkInterfaceType.ToString().PadLeft(10);
                                }
                                output.Add(info);
                            }
                        }
                        // IPv6
                        else if (Addfam == ADDRESSFAM.IPv6)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // IPv6 entries never carry details, whatever includeDetails says.
                                output.Add(ip.Address.ToString());
                            }
                        }
                    }
                }
            }

            return output;
        }

        // Returns the MAC address.
        public static String GetMacAddress()
        {
            // Operational status is not checked here, so a disconnected adapter can be chosen.
            // Adapters with an empty address are skipped, and String.Empty is returned when none
            // qualifies.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    var address = nic.GetPhysicalAddress().ToString();
                    if (!String.IsNullOrEmpty(address))
                    {
                        return address;
                    }
                }
            }

            return String.Empty;
        }
    }
}
