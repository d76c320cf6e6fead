/*
 * Runs queued work on three background worker threads, which start the first time anything is
 * added. Each worker blocks on the shared collection, takes one item and waits for it to finish
 * before taking the next, so at most three items run at once. Failures are logged and recorded in
 * the application's exception list, and the worker carries on. On shutdown the queue is flushed by
 * polling until no items remain waiting.
 */
using Selmelio.Core;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS {
    public class ActionQueue {
		private BlockingCollection<Func<Task>> Queue = new();
        private iWebsite Application { get; }
        private List<Thread> Threads = new List<Thread>();
		private const int NumberOfThreads = 3;
		private object StartLocker = new object();
		private bool IsStarted = false;
		private Lazy<ConsoleLogger> _Logger { get; }
		private ConsoleLogger Logger => _Logger.Value;

		public ActionQueue(iWebsite application)
		{
			Application = application;
			_Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => Application.SERVICE.GetLogger(this));
			ShutdownManager.OnShutdown.Add(Shutdown);
		}

		public void Add(Func<Task> action)
		{
            // The unlocked check only lets later calls skip the lock; Start checks again under the
            // lock, so the threads are created once.
            if (!IsStarted)
			{
				Start();
			}
			Queue.Add(action);
		}

		public void Add(Action action)
		{
			Add(() =>
			{
				action();
                return Task.CompletedTask;
            });
		}

		private void Start()
		{
			lock (StartLocker)
			{
				if (IsStarted) return;
				Queue = new();
				for (int i = 0; i < NumberOfThreads; i++)
				{
					Threads.Add(CreateThread());
				}
				IsStarted = true;
			}
		}

		private Thread CreateThread()
		{
			var thread = new Thread(ThreadTask);
			thread.IsBackground = true; // let the thread die when application shutsdown
			thread.Start();
			return thread;
		}

		private void ThreadTask()
		{
            while (true)
			{
				Execute(Queue.Take());
			}
		}

		public int Count => Queue.Count;
		public bool Any()
		{
			return Queue.Any();
		}
		private void Execute(Func<Task>? action)
		{
			if (action == null)
			{
				return;
			}
			// Wait blocks this worker until the async work completes. Exceptions arrive wrapped in
			// an AggregateException, which the catch below handles.
			try
			{
				// run task, however wait for it.
				Task.Run(async () =>
				{
					await action();
				}).Wait();
			} catch (Exception ex)
			{
				Logger.Important($"Error processing queue. ex=" + ex.ToString());
				Application.Exceptions.Add(ex);
			}
		}

		public void Shutdown()
		{
			Flush();
		}

		public void Flush()
		{
			if (!IsStarted)
			{
				// nothing to flush
				return;
			}
			var total = Count.ToDouble();
			double lastPercentage = 0;
			double percentage = 0;
			double done = 0;
			if (total == 0)
			{
				// nothing to flush
				return;
			}
			// Only items still waiting are counted, so an item a worker has taken but not finished
			// does not keep this loop going.
			while (Any())
			{
				done = total - Count.ToDouble();
				percentage = done.ToPercentageOf(total);
				if (percentage > lastPercentage)
				{
					lastPercentage = percentage;
					Logger.Important($"{percentage}% Flushing ActionQueue...");
				}
				Thread.Sleep(750);
			}
		}
	}
}
