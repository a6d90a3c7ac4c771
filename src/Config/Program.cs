/*
 * Starts the settings window and offers two registry helpers, one checking for a subkey by name
 * regardless of case, one opening or creating a subkey.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Config
{
	static class Program
	{
		/// <summary>
		/// Read by every Parameter when it is built.
		/// </summary>
		internal static MForm f;

		[STAThread]
		static void Main()
		{
			Application.Run(new MForm());
		}

		// Mono gives subkey names back lowercased: registry names are case-insensitive.
		internal static bool ExistsSubKey(RegistryKey key, string name) =>
			key.GetSubKeyNames().Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// CreateSubKey opens the subkey if it exists, otherwise creates it, and returns it
		/// writable.
		/// </summary>
		internal static RegistryKey OpenOrCreate(RegistryKey key, string name) => key.CreateSubKey(name);
	}
}
