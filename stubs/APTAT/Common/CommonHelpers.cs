// Stand-in for the maker's engine library (APTAT.Common): logging, UI-thread and small extension helpers.
using System;
using System.Diagnostics;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace APTAT.Common
{
	public static class LogHelper
	{
		public static void Trace(TraceEventType eventType, string message)
		{
			System.Diagnostics.Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {eventType}: {message}");
		}
	}

	public static class SecureStringExtensions
	{
		public static string ConvertToString(this SecureString value)
		{
			return value == null ? null : new NetworkCredential(string.Empty, value).Password;
		}
	}

	public static class WaitHandleExtensions
	{
		public static Task AsTask(this WaitHandle handle)
		{
			var tcs = new TaskCompletionSource<object>();
			var registration = ThreadPool.RegisterWaitForSingleObject(handle, (s, timedOut) => tcs.TrySetResult(null), null, Timeout.Infinite, true);
			tcs.Task.ContinueWith(t => registration.Unregister(null));
			return tcs.Task;
		}
	}

	/// <summary>
	/// Runs work on the WPF application's dispatcher (directly when there is no application).
	/// </summary>
	public class ThreadHelper
	{
		public static ThreadHelper Instance { get; } = new ThreadHelper();

		private static Dispatcher Dispatcher => System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

		public void RunOnThread(Action action)
		{
			var dispatcher = System.Windows.Application.Current?.Dispatcher;
			if (dispatcher == null)
				action();
			else
				dispatcher.Invoke(action);
		}

		public DispatcherOperation RunOnThreadDelayed(Action action)
		{
			return Dispatcher.BeginInvoke(action);
		}

		public DispatcherOperation RunOnThreadDelayed(Func<object> func)
		{
			return Dispatcher.BeginInvoke(func);
		}
	}
}
