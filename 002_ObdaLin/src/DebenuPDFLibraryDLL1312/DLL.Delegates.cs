/*
 * Declares one delegate signature for calling unmanaged code with wide-character string arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace DebenuPDFLibraryDLL1312
{
	partial class DLL
	{
		/// <summary>
		/// The IntPtr result is left for the caller to interpret.
		/// </summary>
		internal delegate IntPtr DelegateWIWWII(int P1, [MarshalAs(UnmanagedType.LPWStr)]String P2, [MarshalAs(UnmanagedType.LPWStr)]String P3, int P4, int P5);
	}
}
