/*
 * Tests the camera page. Each test starts a local EventServer, opens an event's camera through
 * OpenCamera, and then drives the Phone by tapping numbered screen items that AppRun.Item finds by
 * their text. Checks read the phone's screen text and event log, and read on the UI thread the
 * app's static state, such as JalreRexApp.SelectedTemplate and the opened Android camera.
 * EditorTests also opens the camera through OpenCamera, so a change to its defaults reaches those
 * tests too.
 */
using System.IO;
using System.Linq;
using Android.Hardware;
using Android.Runtime;
using JalreRex.Droid.CustomRenderer;
using JalreRex.Model;
using JalreRex.Shared;
using Xamarin.Forms;
using Xunit;

namespace JalreRex.Tests
{
	public class CameraTests
	{
		/// <summary>Starts the app and opens the camera of the event "fest" through its hashtag.</summary>
		public static JalreRex.Device.Phone OpenCamera(EventServer server, string[] templates = null, string[] stickers = null, string template = "Classic", bool isPrivate = false)
		{
			// The event has id fest and hashtag techfest, with the single template a.png unless
			// the caller gives others. Callers such as EditorTests.Capture pass stickers, template
			// and isPrivate on to the event.json written here.
			server.AddEvent("fest", "techfest", templates ?? new[] { "a.png" }, stickers, template: template, isPrivate: isPrivate);
			var phone = AppRun.Start(server.Host);
			// Types the hashtag into item 2 of the home screen, then waits for the capture button.
			// The returned phone is therefore on the camera page with the event loaded.
			phone.Type(2, "techfest");
			Assert.True(phone.WaitFor("<CaptureNormal>"));
			return phone;
		}

		[Fact]
		public void TimerModeCountsDownThenCaptures()
		{
			using (var server = new EventServer())
			{
				var phone = OpenCamera(server);
				// Choosing Timer from the menu changes the capture button's text to
				// <CaptureNormalTimer>, so the third tap has to look for that text.
				phone.Tap(AppRun.Item(phone, "<Bars>"));
				phone.Tap(AppRun.Item(phone, "Timer"));
				phone.Tap(AppRun.Item(phone, "<CaptureNormalTimer>"));
				// The countdown shows 3 straight after the tap. Then 2 and 1 must each show within
				// three seconds, and the editor within five seconds of the last.
				Assert.Contains("\n3\n", phone.Screen());
				Assert.True(phone.WaitFor("\n2\n", 3000));
				Assert.True(phone.WaitFor("\n1\n", 3000));
				Assert.True(phone.WaitFor("== ImageEditor ==", 5000));

				// Back on the camera, the menu shows the timer still on.
				phone.Tap(AppRun.Item(phone, "<Back>"));
				Assert.True(phone.WaitFor("<CaptureNormalTimer>"));
				// Reads the menu's timer label colour on the UI thread: MAINCOLOR there shows the
				// timer is still selected after coming back from the editor.
				Assert.Equal(CONSTANT.MAINCOLOR, Android.Runtime.UiThread.Invoke(() => JalreRex.Views.CameraPage.Instance.btn_menuTimer._label.TextColor));
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("alert:") || e.StartsWith("error:"));
			}
		}

		[Fact]
		public void SwitchingCameraAndTheFlash()
		{
			using (var server = new EventServer())
			{
				var phone = OpenCamera(server);
				// The app opens the front camera first, and there the flash tap only gives the
				// "not available" toast.
				Assert.Equal(CameraFacing.Front, Camera.Opened.Facing);
				phone.Tap(AppRun.Item(phone, "<Flashlight>"));
				Assert.Contains("toast: Flash not available for current camera", phone.Events);

				phone.Tap(AppRun.Item(phone, "<Camera>"));
				// After the switch to the back camera, each flash tap toggles the camera's
				// FlashMode between torch and off, and ICameraOperation.IsFlashOn must follow it.
				Assert.Equal(CameraFacing.Back, Camera.Opened.Facing);
				var co = DependencyService.Get<JalreRex.Interfaces.ICameraOperation>();
				phone.Tap(AppRun.Item(phone, "<Flashlight>"));
				Assert.Equal("torch", Camera.Opened.GetParameters().FlashMode);
				Assert.True(co.IsFlashOn());
				phone.Tap(AppRun.Item(phone, "<Flashlight>"));
				Assert.Equal("off", Camera.Opened.GetParameters().FlashMode);
				Assert.False(co.IsFlashOn());
			}
		}

		[Fact]
		public void SwipingCyclesTheTemplates()
		{
			using (var server = new EventServer())
			{
				// Trace with a, b, c: the camera opens on c.png, the last one. A left swipe wraps
				// round to a.png. The first right swipe goes back to c.png and the second to
				// b.png.
				var phone = OpenCamera(server, new[] { "a.png", "b.png", "c.png" });
				Assert.EndsWith("c.png", JalreRexApp.SelectedTemplate);
				phone.Swipe(SwipeDirection.Left);
				Assert.EndsWith("a.png", JalreRexApp.SelectedTemplate);
				phone.Swipe(SwipeDirection.Right);
				phone.Swipe(SwipeDirection.Right);
				Assert.EndsWith("b.png", JalreRexApp.SelectedTemplate);
			}
		}

		[Fact]
		public void BackAndTheHardwareBackReturnHome()
		{
			using (var server = new EventServer())
			{
				var phone = OpenCamera(server);
				// Both the page's Back button and the hardware back must land on the home page;
				// after the hardware back no camera may still be open.
				phone.Tap(AppRun.Item(phone, "<Back>"));
				Assert.Contains("== HomePage ==", phone.Screen());

				phone.Tap(AppRun.Item(phone, "Are you attending Event fest?"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				phone.Back();
				Assert.Contains("== HomePage ==", phone.Screen());
				Assert.Null(Camera.Opened);
			}
		}

		[Fact]
		public void ACameraThatFailsToOpenIsReported()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				// Camera 0 is opened here before the event is entered, so the app's own open of it
				// fails. The test expects a toast for this, the capture button still shown and no
				// error event.
				Camera.Open(0);
				phone.Type(2, "techfest");
				Assert.True(phone.WaitFor("toast: Fail to connect to camera service"));
				Assert.Contains("<CaptureNormal>", phone.Screen());
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("error:"));
			}
		}

		[Fact]
		public void AnAnimatedSquareFrameFillsTheHeightCentred()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var json = Path.Combine(server.Data, "fest", "event.json");
				// Inserts AnimFrameMs and IsAnimated by plain text replacement. This relies on
				// AddEvent writing exactly "Id":1, and "IsPrivate":false, and if that spelling
				// changes the JSON stays unchanged.
				File.WriteAllText(json, File.ReadAllText(json).Replace("\"Id\":1,", "\"Id\":1,\"AnimFrameMs\":100,").Replace("\"IsPrivate\":false,", "\"IsPrivate\":false,\"IsAnimated\":true,"));
				// Overwrites the blank template with a 40×40 square: red on the left half, blue on
				// the right.
				AppRun.Picture(Path.Combine(server.Data, "fest", "a.png"), 40, 40, SkiaSharp.SKColors.Red, SkiaSharp.SKColors.Blue, leftRight: true);
				var phone = AppRun.Start(server.Host);
				phone.Type(2, "techfest");
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				// Just right of the photo area's middle the frame's right half shows.
				var size = JalreRexApp.ImageSize;
				// ImageSize is in layout units, so x and y are scaled by ScreenDensity into screen
				// pixels. StatusBarHeight is added to y unscaled because the decor view's drawing
				// includes the status bar. At 0.56 of the width the point sits just right of the
				// middle, inside the blue half when the square fills the height, centred.
				var x = (int)((size.X + size.W * 0.56) * JalreRexApp.ScreenDensity);
				var y = JalreRexApp.StatusBarHeight + (int)((size.Y + size.H / 2) * JalreRexApp.ScreenDensity);
				// Polls for up to five seconds, taking a fresh drawing cache on the UI thread each
				// time, until that pixel reads blue.
				Assert.True(System.Threading.SpinWait.SpinUntil(() =>
				{
					var seen = UiThread.Invoke(() => phone.Activity.Window.DecorView.GetDrawingCache(true)).Native.GetPixel(x, y);
					return seen.Blue > 150 && seen.Red < 100;
				}, 5000));
			}
		}

		[Fact]
		public void ThePreviewFitsTheFrameProportions()
		{
			using (var server = new EventServer())
			{
				OpenCamera(server);
				var fit = typeof(CameraRenderer).GetMethod("CalculateLayoutProportional", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				// Arguments are a 1200×1800 frame and a 1080×1700 space. Filling the width gives
				// 1080×1800/1200 = 1620, which fits under 1700, so the result is 1080×1620.
				var wide = (Android.Util.Size)fit.Invoke(CameraRenderer.Instance, new object[] { 1200, 1800, 1080, 1700 });
				Assert.Equal((1080, 1620), (wide.Width, wide.Height));
				// With a height of 1500, the 1620 from filling the width no longer fits. The
				// height fills instead: 1500×1200/1800 = 1000, giving 1000×1500.
				var tall = (Android.Util.Size)fit.Invoke(CameraRenderer.Instance, new object[] { 1200, 1800, 1080, 1500 });
				Assert.Equal((1000, 1500), (tall.Width, tall.Height));
			}
		}

		[Fact]
		public void AGalleryPictureIsCroppedThenEdited()
		{
			using (var server = new EventServer())
			{
				var phone = OpenCamera(server);
				phone.Tap(AppRun.Item(phone, "<Picture_o>"));
				// The gallery button starts a chooser for GET_CONTENT. Picking nothing must leave
				// the app on the camera page.
				Assert.Contains(phone.Events, e => e.StartsWith("activity: android.intent.action.CHOOSER") && e.Contains("GET_CONTENT"));
				phone.Pick(null);
				Assert.Contains("<CaptureNormal>", phone.Screen());

				phone.Tap(AppRun.Item(phone, "<Picture_o>"));
				// A 3000×2000 JPEG, red on the left and blue on the right, is picked from the
				// phone's Pictures folder.
				phone.Pick(AppRun.Picture(Path.Combine(AppRun.Storage, "Pictures", "beach.jpg"), 3000, 2000, SkiaSharp.SKColors.Red, SkiaSharp.SKColors.Blue, SkiaSharp.SKEncodedImageFormat.Jpeg, leftRight: true));
				Assert.True(phone.WaitFor("<Rotate>"));
				var picture = AppRun.Find<PinchToZoomContainer>(phone).Single().Content;
				phone.Tap(AppRun.Item(phone, "<Rotate>"));
				// Each Rotate tap turns the picture 45 degrees. The first Arrow_Alt tap zooms in,
				// and the second resets scale to 1 and rotation to 0.
				Assert.Equal(45, picture.Rotation);
				phone.Tap(AppRun.Item(phone, "<Arrow_Alt>"));
				Assert.True(picture.Scale > 1);
				phone.Tap(AppRun.Item(phone, "<Arrow_Alt>"));
				Assert.Equal(1, picture.Scale);
				Assert.Equal(0, picture.Rotation);
				// Two more Rotate taps make a quarter turn before Next hands the cropped picture
				// to the editor.
				phone.Tap(AppRun.Item(phone, "<Rotate>"));
				phone.Tap(AppRun.Item(phone, "<Rotate>"));

				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("== ImageEditor =="));
				// Turned a quarter to the right: the left half is on top, black around it.
				AppRun.Pixels(((FileImageSource)AppRun.Find<Image>(phone).First().Source).File, (600, 600, SkiaSharp.SKColors.Red), (600, 1200, SkiaSharp.SKColors.Blue), (100, 900, SkiaSharp.SKColors.Black));
			}
		}

		[Fact]
		public void ABoomerangWithoutTheTimerKeepsEveryFrame()
		{
			using (var server = new EventServer())
			{
				var phone = OpenCamera(server);
				// Chooses Boomerang, then Timer from the menu. Afterwards the button reads
				// <CaptureBoomerang>, not the <CaptureBoomerangTimer> that EditorTests taps after
				// choosing Boomerang alone.
				phone.Tap(AppRun.Item(phone, "<Bars>"));
				phone.Tap(AppRun.Item(phone, "Boomerang"));
				phone.Tap(AppRun.Item(phone, "<Bars>"));
				phone.Tap(AppRun.Item(phone, "Timer"));
				phone.Tap(AppRun.Item(phone, "<CaptureBoomerang>"));
				// The burst gets up to 20 seconds. Then exactly BoomerangFrames of the paths in
				// BoomerangFiles must exist as files.
				Assert.True(phone.WaitFor("== BoomerangEditor ==", 20000));
				Assert.Equal(JalreRexApp.BoomerangFrames, JalreRexApp.BoomerangFiles.Count(File.Exists));
			}
		}
	}
}
