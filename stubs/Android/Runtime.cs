// Stand-in for the device under Mono.Android: the one UI thread, and what the device shows
// (toasts, started activities, opened uris, sounds, video) and what its camera sees.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
	/// <summary>The app's main thread: work posted here runs one item at a time.</summary>
	public static class UiThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread thread;
		static int busy;

		static UiThread()
		{
			thread = new Thread(Run) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public static bool IsCurrent => Thread.CurrentThread == thread;

		/// <summary>Raised on the UI thread after each item of work.</summary>
		public static event Action Idle;

		/// <summary>Raised when a posted item throws.</summary>
		public static event Action<Exception> Failed;

		public static void Post(Action action)
		{
			Interlocked.Increment(ref busy);
			queue.Add(action);
		}

		/// <summary>Runs the action on the UI thread and waits for it.</summary>
		public static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent)
				return func();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { result = func(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null)
				throw error;
			return result;
		}

		public static void Invoke(Action action)
		{
			Invoke<object>(() => { action(); return null; });
		}

		/// <summary>True when nothing is queued or running.</summary>
		public static bool IsIdle => Volatile.Read(ref busy) == 0;

		static void Run()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Failed?.Invoke(ex);
				}
				if (queue.Count == 0)
				{
					try { Idle?.Invoke(); } catch (Exception ex) { Failed?.Invoke(ex); }
				}
				Interlocked.Decrement(ref busy);
			}
		}

		class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => UiThread.Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	/// <summary>What the device shows, and what its camera sees.</summary>
	public static class DeviceEvents
	{
		/// <summary>Raised with a kind ("toast", "activity", "uri", "sound", "video", "share") and its text.</summary>
		public static event Action<string, string> Shown;

		public static readonly List<Android.Content.Intent> StartedActivities = new List<Android.Content.Intent>();

		/// <summary>The picture the camera sees; null for a plain generated frame.</summary>
		public static string CameraImage { get; set; }

		public static void Show(string kind, string text)
		{
			Shown?.Invoke(kind, text);
		}

		internal static void StartActivity(Android.Content.Intent intent)
		{
			lock (StartedActivities)
				StartedActivities.Add(intent);
			Show("activity", intent.ToString());
			intent.OnStarted?.Invoke(Android.App.Activity.Current);
		}
	}
}
