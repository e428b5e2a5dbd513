/*
 * Declares P/Invoke entry points into xGatDll244.dll, bound by their exported names.
 * AddIPRelTableEntry, opensocket, closesockets, settcomm and settimeouts take integer and ANSI
 * string arguments, or none at all. Most of the remaining functions share one shape: Dest, NDest,
 * inireg, fireg and a byte buffer, returning an integer. The caller sizes and fills each buffer
 * and reads native writes from it after the call. The library is loaded on the first call, which
 * throws DllNotFoundException if Windows cannot find it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace RalnoRa.Scales
{
	/// <summary>
	/// Holds only static extern methods, so it is used without an instance.
	/// </summary>
	public class xGatDLL
	{
		/// <summary>
		/// Every DllImport repeats this file name as a literal, so switching libraries means
		/// editing each attribute as well.
		/// </summary>
		private const string xGatDll = "xGatDll244.dll";

		/// <summary>
		/// The string is marshaled as a null-terminated ANSI copy that is valid only for the
		/// duration of the call.
		/// </summary>
		[DllImport("xGatDll244.dll", EntryPoint = "AddIPRelTableEntry")]
		public static extern int AddIPRelTableEntry(int nTerm, int nSecc, int master, [MarshalAs(UnmanagedType.LPStr)] string Ip);

		[DllImport("xGatDll244.dll", EntryPoint = "opensocket")]
		public static extern int opensocket([MarshalAs(UnmanagedType.LPStr)] string cadena_ip_dest, int port_local, int port_des, int ingredients);

		[DllImport("xGatDll244.dll", EntryPoint = "closesockets")]
		public static extern int closesockets();

		[DllImport("xGatDll244.dll", EntryPoint = "settcomm")]
		public static extern int settcomm(int device, int proto);

		[DllImport("xGatDll244.dll", EntryPoint = "settimeouts")]
		public static extern int settimeouts(int TimeOut, int nmaxintents, int nummaq, int traduccio);

		/// <summary>
		/// A byte array is blittable, so the runtime pins it and the native code reads and writes
		/// the caller's array directly.
		/// </summary>
		[DllImport("xGatDll244.dll", EntryPoint = "car")]
		public static extern int car(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "caw")]
		public static extern int caw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "fimw")]
		public static extern int fimw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "fimr")]
		public static extern int fimr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "plir")]
		public static extern int plir(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "pliw")]
		public static extern int pliw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		/// <summary>
		/// Unlike the plain buffer calls, plr takes an extra integer after the buffer, as clrgt
		/// does after NDest.
		/// </summary>
		[DllImport("xGatDll244.dll", EntryPoint = "plr")]
		public static extern int plr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff, int nrevia);

		[DllImport("xGatDll244.dll", EntryPoint = "plw")]
		public static extern int plw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "pldr")]
		public static extern int pldr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "pldw")]
		public static extern int pldw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "bloq")]
		public static extern int bloq(int Dest, int NDest);

		[DllImport("xGatDll244.dll", EntryPoint = "clrgt")]
		public static extern int clrgt(int Dest, int NDest, int nrevia);

		/// <summary>
		/// CharSet.Unicode affects no argument here, because no parameter is a string.
		/// </summary>
		[DllImport("xGatDll244.dll", CharSet = CharSet.Unicode, EntryPoint = "totik")]
		public static extern int totik(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff, int borrado);

		[DllImport("xGatDll244.dll", EntryPoint = "cbr")]
		public static extern int cbr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "cbw")]
		public static extern int cbw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "vnr")]
		public static extern int vnr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "vnw")]
		public static extern int vnw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "famr")]
		public static extern int famr(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "famw")]
		public static extern int famw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "delplu")]
		public static extern int delplu(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "ivar")]
		public static extern int ivar(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		[DllImport("xGatDll244.dll", EntryPoint = "ivaw")]
		public static extern int ivaw(int Dest, int NDest, int inireg, int fireg, [In][Out] byte[] Buff);

		/// <summary>
		/// Takes only Dest, NDest and a buffer, without the inireg and fireg pair.
		/// </summary>
		[DllImport("xGatDll244.dll", EntryPoint = "Displayr")]
		public static extern int Displayr(int Dest, int NDest, [In][Out] byte[] Buff);
	}
}
