using System;
using System.Threading;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace JalreRex.Shared
{
	/// <summary>
	/// Runs a callback on the main thread at a fixed interval until Stop is called.
	/// </summary>
	public class AppTimer
	{
		public bool IsRunning { get; internal set; }
		private readonly TimeSpan timespan;
		private readonly Action callback;
		private CancellationTokenSource cancellation;

		public AppTimer(TimeSpan timespan, Action callback)
		{
			this.timespan = timespan;
			this.callback = callback;
			this.cancellation = new CancellationTokenSource();
		}

		public void Start()
		{
			this.IsRunning = true;

			// Each Start keeps the token it began with, so once Stop swaps in a new source, only
			// ticks from earlier starts see cancellation and end. Stop has already cleared
			// IsRunning, and a later Start has set it again, so an ending tick leaves it alone.
			var cts = this.cancellation; // safe copy
			Device.StartTimer(this.timespan, () =>
				{
					if (cts.IsCancellationRequested)
					{
						return false;
					}

					// this is the function, which will act as timer
					try
					{
						Task.Run(() =>
							{
								if (!IsRunning) return;
								try
								{
									Device.BeginInvokeOnMainThread(async () => {
										callback();
									});
								}
								catch  (Exception ex)
								{
								
								}
							});
					}
					catch  (Exception ex)
					{
								
					}
					return true;
				});
		}

		public void Stop() 
		{ 
			this.IsRunning = false;
			// Swaps in a fresh source before cancelling the old one, so a later Start runs on an
			// uncancelled token.
			Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
		}
	}
}
