/*
 * Mirrors, for interop marshaling, the C structures returned by getifaddrs on Unix-like systems:
 * the ifaddrs list node and the IPv4, IPv6 and Linux link-layer socket addresses. Sequential
 * layout keeps the field order and native padding, so Marshal.PtrToStructure can read the native
 * memory directly.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct ifaddrs
	{
		/// <summary>
		/// Points to the next node; the list ends at IntPtr.Zero.
		/// </summary>
		public IntPtr ifa_next;
		public string ifa_name;
		public uint ifa_flags;
		/// <summary>
		/// Points to a socket address whose leading family field tells which of the structs below
		/// to read it as.
		/// </summary>
		public IntPtr ifa_addr;
		public IntPtr ifa_netmask;
		public ifa_ifu ifa_ifu;
		public IntPtr ifa_data;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct ifa_ifu
	{
		/// <summary>
		/// Both fields at offset 0 form a C union: one pointer, read as the broadcast or the
		/// destination address according to the interface flags.
		/// </summary>
		[FieldOffset(0)]
		public IntPtr ifu_broadaddr;
		[FieldOffset(0)]
		public IntPtr ifu_dstaddr;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct sockaddr_in
	{
		public ushort sin_family;
		public ushort sin_port;
		public uint sin_addr;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct sockaddr_in6
	{
		public ushort sin6_family;
		public ushort sin6_port;
		public uint sin6_flowinfo;
		public in6_addr sin6_addr;
		public uint sin6_scope_id;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct in6_addr
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] u6_addr8;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct sockaddr_ll
	{
		public ushort sll_family;
		public ushort sll_protocol;
		public Int32 sll_ifindex;
		public ushort sll_hatype;
		public byte sll_pkttype;
		/// <summary>
		/// Tells how many of the 8 sll_addr bytes hold the hardware address, e.g. 6 for an Ethernet
		/// MAC.
		/// </summary>
		public byte sll_halen;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] sll_addr;
	};
}
