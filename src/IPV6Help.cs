using System.Net;
using System.Net.Sockets;

public static class IPV6Help
{
	// resolves a host name or an address literal: its IPv4 address where it has one, else its IPv6 address
	public static void GetIPType(string host, int port, out string address, out bool ipv6)
	{
		IPAddress[] addresses = Dns.GetHostAddresses(host);
		IPAddress chosen = System.Array.Find(addresses, (IPAddress candidate) => candidate.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
		address = chosen.ToString();
		ipv6 = chosen.AddressFamily == AddressFamily.InterNetworkV6;
	}
}
