using System;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// The process-wide shutdown: the first call to Shutdown marks the process as shutting down
	/// and runs every registered callback once; later calls do nothing.
	/// </summary>
	public static class ShutdownManager
	{
		private static readonly object Locker = new object();

		public static bool IsShuttingDown { get; private set; }

		public static ConcurrentBag<Action> OnShutdown { get; } = new ConcurrentBag<Action>();

		public static void Shutdown()
		{
			lock (Locker)
			{
				if (IsShuttingDown)
				{
					return;
				}
				IsShuttingDown = true;
			}
			// A callback that throws is reported and the others still run.
			foreach (var callback in OnShutdown)
			{
				try
				{
					callback();
				}
				catch (Exception ex)
				{
					Console.WriteLine("[ShutdownManager] error in shutdown callback: " + ex);
				}
			}
		}
	} // ShutdownManager
}
