/*
 * Gives every caller one shared API object, and reads this Windows machine's MachineGuid from the
 * 64-bit registry view.
 */
using Selmelio.Sitepages.CMS;
using Microsoft.Win32;
using System;

namespace PlcServer
{
	public static class APIExtensions
	{
		private static object APIInitializationLocker = new object();
		private static API? API;

		/// <summary>
		/// Double-checked locking: the first call builds the API under the lock, and later calls
		/// return that object and ignore their website argument.
		/// </summary>
		public static API PlcServerAPI(this iWebsite website)
		{
			if (API != null)
			{
				return API;
			}

			lock (APIInitializationLocker)
			{
				if (API != null)
				{
					return API;
				}

				return API = new API(website);
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when the Cryptography key cannot be opened or when
		/// MachineGuid is missing or blank.
		/// </summary>
		public static string GetMachineGuid()
		{
			using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
				.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
			if (key is null) throw new InvalidOperationException("Unable to open registry key.");

			var value = key.GetValue("MachineGuid")?.ToString();
			if (string.IsNullOrWhiteSpace(value))
				throw new InvalidOperationException("MachineGuid not found.");

			return value;
		}
	}
}
