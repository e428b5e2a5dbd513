/*
 * Swallows chosen keys on the calling thread by installing a thread-local WH_KEYBOARD hook through
 * SetWindowsHookEx. BlockKeys stores the key list and installs HookCallback, and UnblockKeys
 * removes the hook by its saved handle. The callback turns the virtual-key code in wParam into a
 * WPF Key and checks it against the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace RalnoRa.GC.Utils
{
	public class BlockInput
	{
		private const int WH_KEYBOARD = 2;
		private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// The delegate is held in a static field so that it stays referenced while native code
		/// calls it.
		/// </summary>
		private static HookProc _proc = HookCallback;
		private static IntPtr _hookID = IntPtr.Zero;

		// Variables globais para as teclas a bloquear
		private static List<Key> _keys = new List<Key>();

		[DllImport("user32.dll")]
		private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);        
		
		[DllImport("user32.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);        
		
		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);        
		
		[DllImport("kernel32.dll")]
		private static extern uint GetCurrentThreadId();        

		// Método para bloquear teclas específicas
		public static void BlockKeys(params List<Key> keys)
		{
			_keys = keys;
			_hookID = SetHook(_proc);
		}

		// Método para desbloquear
		public static void UnblockKeys()
		{
			UnhookWindowsHookEx(_hookID);
		}

		private static IntPtr SetHook(HookProc proc)
		{
			// A zero module handle and the current thread id limit the hook to this thread's
			// messages.
			return SetWindowsHookEx(WH_KEYBOARD, proc, IntPtr.Zero, GetCurrentThreadId());
		}

		private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
		{
			// A negative nCode means the message must be passed on without being examined.
			if (nCode >= 0)
			{
				Key key = KeyInterop.KeyFromVirtualKey(wParam.ToInt32());

				if (_keys.Contains(key))
				{
					// Tecla bloqueada, retornar 1 para impedir o processamento adicional
					return (IntPtr)1;
				}
			}
			// Keys that are not listed go to the next hook, so normal handling still sees them.
			return CallNextHookEx(_hookID, nCode, wParam, lParam);
		}
	}
}
