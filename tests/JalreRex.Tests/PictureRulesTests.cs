/*
 * Tests picture rules inside a started app that has no reachable server: the bitmap service's
 * resize and template steps, how AddHistory treats repeated codes, the boomerang frame order of
 * the Android canvas view, and the angle reported by the rotate gesture detector. The canvas view
 * is reached by reflection, and its timer is stopped so that each tick can be driven by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Android.Views;
using JalreRex.Droid.CustomRenderer;
using JalreRex.Interfaces;
using JalreRex.Model;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace JalreRex.Tests
{
	/// <summary>The rules the picture jobs rest on, run inside a started app.</summary>
	public class PictureRulesTests
	{
		[Fact]
		public void ResizingKeepsTheRatioInPlaceAndNoTemplateLeavesThePhoto()
		{
			AppRun.Start("127.0.0.1:1");
			var photo = AppRun.Picture(Path.Combine(PATH.TEMP, "big.jpg"), 3000, 2000, SKColors.Red, SKColors.Red, SKEncodedImageFormat.Jpeg);
			var bitmaps = DependencyService.Get<IBitmapService>();
			// Resize writes over its input and returns the same path. A 3000x2000 photo scaled to
			// a long side of 1200 keeps its 3:2 ratio, giving 1200x800, and the app records the
			// new height.
			Assert.Equal(photo, bitmaps.Resize(photo, 1200));
			using (var resized = SKBitmap.Decode(photo))
				Assert.Equal((1200, 800), (resized.Width, resized.Height));
			Assert.Equal(800, JalreRexApp.ImageSizeAfterResized.H);

			Assert.True(string.IsNullOrEmpty(JalreRexApp.SelectedTemplate));
			// With no template selected, ApplyTemplate returns the photo's path unchanged.
			Assert.Equal(photo, bitmaps.ApplyTemplate(photo));
		}

		[Fact]
		public void HistoryKeepsOneItemPerCodeAndPrivacy()
		{
			AppRun.Start("127.0.0.1:1");
			UiThread.Invoke(() => JalreRexApp.AddHistory(new HistoryItem { IdUser = Guid.Empty, IdQr = "EV2612130001", FileName = "first" })).Wait();
			UiThread.Invoke(() => JalreRexApp.AddHistory(new HistoryItem { IdUser = Guid.Empty, IdQr = "ev2612130001", FileName = "again" })).Wait();
			UiThread.Invoke(() => JalreRexApp.AddHistory(new HistoryItem { IdUser = Guid.Empty, IdQr = "EV2612130001", IsPrivate = true, FileName = "private" })).Wait();
			var saved = JalreRexApp.GetSavedHistory().Result;
			// The second add differs from the first only in the case of its code and is dropped;
			// the private one is kept beside the first, so code and privacy together decide
			// whether an item is new.
			Assert.Equal(new[] { "first", "private" }, saved.Select(h => h.FileName).OrderBy(f => f));
		}

		[Fact]
		public void ABoomerangPlaysForwardThenBackRepeatingTheEnds()
		{
			AppRun.Start("127.0.0.1:1");
			JalreRexApp.ImageSize = new ImageSize { W = 100, H = 150 };
			// The frames are 1, 2 and 3 pixels wide, so each shown bitmap's width tells which
			// frame it is.
			var frames = Enumerable.Range(1, 3).Select(i => AppRun.Picture(Path.Combine(PATH.TEMP, "f" + i + ".png"), i, 1, SKColors.Red, SKColors.Red)).ToList();
			var type = typeof(CameraRenderer).Assembly.GetType("JalreRex.Droid.CustomRenderer.AndroidCanvasView");
			var order = UiThread.Invoke(() =>
			{
				var view = Activator.CreateInstance(type, new object[] { Android.App.Activity.Current });
				type.GetMethod("startAnimation").Invoke(view, new object[] { frames, 250, true });
				((JalreRex.Shared.AppTimer)type.GetProperty("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).Stop();
				var shown = new List<int>();
				for (int i = 0; i < 7; i++)
				{
					type.GetMethod("Timer_tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, null);
					shown.Add(((Android.Graphics.Bitmap)type.GetField("_currentBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).Width);
				}
				return shown;
			});
			// Starting on frame 1, seven ticks show 2, 3, 3, 2, 1, 1, 2: forward to the last
			// frame, that frame once more, back to the first, the first once more, then forward
			// again.
			Assert.Equal(new[] { 2, 3, 3, 2, 1, 1, 2 }, order);
		}

		/// <summary>
		/// Accepts every rotation start and records each angle the detector reports.
		/// </summary>
		class Rotations : IOnRotateGestureListener
		{
			public readonly List<float> Angles = new List<float>();
			public bool OnRotateBegin(RotateGestureDetector detector) => true;
			public void OnRotate(RotateGestureDetector detector) => Angles.Add(detector.Angle);
			public void OnRotateEnd(RotateGestureDetector detector) { }
		}

		[Fact]
		public void TwoPointersTurningAQuarterGiveNinetyDegrees()
		{
			var rotations = new Rotations();
			var detector = new RotateGestureDetector(rotations);
			// Pointer 0 starts at (100,0) and pointer 1 at the origin; moving pointer 0 to (0,100)
			// turns the line between them a quarter turn, which must read as 90 degrees, and
			// lifting the second pointer ends the gesture.
			detector.OnTouchEvent(MotionEvent.Obtain(MotionEventActions.Down, 0, (0, 100f, 0f)));
			detector.OnTouchEvent(MotionEvent.Obtain(MotionEventActions.PointerDown, 1, (0, 100f, 0f), (1, 0f, 0f)));
			detector.OnTouchEvent(MotionEvent.Obtain(MotionEventActions.Move, 0, (0, 0f, 100f), (1, 0f, 0f)));
			Assert.Equal(90f, rotations.Angles.Single(), 3);
			Assert.True(detector.IsInProgress);
			detector.OnTouchEvent(MotionEvent.Obtain(MotionEventActions.PointerUp, 1, (0, 0f, 100f), (1, 0f, 0f)));
			Assert.False(detector.IsInProgress);
		}
	}
}
