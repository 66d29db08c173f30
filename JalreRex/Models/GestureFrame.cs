/*
 * Two swipe recognizers, one for each direction, forward their Swiped events to the frame's own
 * events, with the frame as sender.
 */
using System;
using Xamarin.Forms;

namespace JalreRex.Models
{
	/// <summary>
	/// Transparent frame that raises SwipeLeft and SwipeRight.
	/// </summary>
	public class GestureFrame : Frame
	{
		public event EventHandler SwipeLeft;
		public event EventHandler SwipeRight;

		public GestureFrame()
		{
			BackgroundColor = Color.Transparent;
			HasShadow = false;
			Padding = 0;
			var left = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			// The ?. keeps a swipe that has no subscriber from throwing.
			left.Swiped += (s, e) => SwipeLeft?.Invoke(this, EventArgs.Empty);
			var right = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			right.Swiped += (s, e) => SwipeRight?.Invoke(this, EventArgs.Empty);
			GestureRecognizers.Add(left);
			GestureRecognizers.Add(right);
		}
	}
}
