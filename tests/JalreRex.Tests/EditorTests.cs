using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Android.Views;
using JalreRex.Droid.CustomRenderer;
using JalreRex.Model;
using JalreRex.Shared;
using JalreRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalreRex.Tests
{
	public class EditorTests
	{
		public static JalreRex.Device.Phone Capture(EventServer server, string template = "JalreRex", string[] stickers = null, bool isPrivate = false)
		{
			var phone = CameraTests.OpenCamera(server, stickers: stickers, template: template, isPrivate: isPrivate);
			phone.Tap(AppRun.Item(phone, "<CaptureNormal>"));
			Assert.True(phone.WaitFor("== ImageEditor =="));
			return phone;
		}

		static T Field<T>(Page page, string name) => (T)typeof(EditPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

		[Fact]
		public void TheEditorAddsTextStickersAndDrawingErasesMirrorsAndGoesOn()
		{
			using (var server = new EventServer())
			{
				var phone = Capture(server, stickers: new[] { "star.png" });
				var editor = phone.ShownPage;

				phone.Tap(AppRun.Item(phone, "<Text>"));
				phone.Type(AppRun.Item(phone, "editor <>"), "Hello party");
				phone.Tap(AppRun.Item(phone, "<Done>"));
				Assert.Contains("\nHello party\n", phone.Screen());
				phone.Tap(AppRun.Item(phone, "<Text>"));

				phone.Tap(AppRun.Item(phone, "<Smile>"));
				var screen = phone.Screen();
				for (int i = 1; i <= 6; i++)
					Assert.Contains("image sticker_00" + i + ".png", screen);
				phone.Tap(AppRun.Item(phone, "image star.png"));
				var placed = AppRun.Find<PinchToZoomContainer>(phone).Where(p => p.Content is Image).ToList();
				Assert.Single(placed);
				phone.Tap(AppRun.Item(phone, "<Smile>"));

				phone.Tap(AppRun.Item(phone, "<Eraser>"));
				Assert.DoesNotContain(AppRun.Find<PinchToZoomContainer>(phone), p => p.Content is Image);
				Assert.Contains("\nHello party\n", phone.Screen());

				phone.Tap(AppRun.Item(phone, "<Exchange>"));
				Assert.Equal(180, Field<Xamarin.Forms.View>(editor, "<vw_content>k__BackingField").RotationY);

				phone.Tap(AppRun.Item(phone, "<PaintBrush>"));
				var board = Field<ImageWithTouch>(editor, "drawing_board");
				var drawView = ((ImageWithTouchRenderer)PlatformHost.GetRenderer(board)).Control;
				UiThread.Invoke(() =>
				{
					drawView.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Down, 0, (0, 100, 100)));
					drawView.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Move, 0, (0, 300, 100)));
					drawView.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 0, (0, 300, 100)));
				});
				Assert.Equal(255, drawView.Drawn.Native.GetPixel(200, 100).Alpha);
				Assert.Equal(0, drawView.Drawn.Native.GetPixel(200, 300).Alpha);

				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("== SHARE YOUR IMAGE =="));
				Assert.True(File.Exists(JalreRexApp.ResultTempPath));
				var preview = AppRun.Find<Image>(phone).First();
				Assert.Equal(JalreRexApp.ResultTempPath, ((FileImageSource)preview.Source).File);

				phone.Back();
				Assert.Contains("== ImageEditor ==", phone.Screen());
				phone.Tap(AppRun.Item(phone, "<Back>"));
				Assert.Contains("<CaptureNormal>", phone.Screen());
			}
		}

		[Fact]
		public void ABoomerangBurstIsAnimatedUploadedAndSaved()
		{
			using (var server = new EventServer())
			{
				var phone = CameraTests.OpenCamera(server);
				phone.Tap(AppRun.Item(phone, "<Bars>"));
				phone.Tap(AppRun.Item(phone, "Boomerang"));
				phone.Tap(AppRun.Item(phone, "<CaptureBoomerangTimer>"));
				Assert.True(phone.WaitFor("== BoomerangEditor ==", 20000));
				Assert.Equal(JalreRexApp.BoomerangFrames, JalreRexApp.BoomerangFiles.Distinct().Count());
				Assert.All(JalreRexApp.BoomerangFiles, f => Assert.True(File.Exists(f)));
				var canvas = AppRun.Find<CanvasView>(phone).Single(c => c.IsBoomerang);
				Assert.True(canvas.IsVisible);
				Assert.Equal("CanvasViewRenderer", PlatformHost.GetRenderer(canvas).GetType().Name);

				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("== SHARE YOUR IMAGE ==", 90000));
				var frames = Directory.GetFiles(Path.Combine(server.Data, "uploads", "fest", "Classic", "temp", JalreRexApp.SessionId)).OrderBy(f => f).ToList();
				Assert.Equal(JalreRexApp.BoomerangFrames, frames.Count);
				using (var second = SkiaSharp.SKBitmap.Decode(frames[1]))
					Assert.Equal(640, second.Width);
				using (var first = SkiaSharp.SKBitmap.Decode(frames[0]))
					Assert.Equal(1200, first.Width);

				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				Assert.True(phone.WaitFor("video: " + Path.Combine(PATH.FINAL), 60000));
			}
		}
	}
}
