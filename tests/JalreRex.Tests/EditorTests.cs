/*
 * Tests the image editor and the boomerang editor, building on CameraTests.OpenCamera. Capture
 * takes one photo, optionally with a given picture set as what the camera sees, and waits for the
 * image editor. The tests then use the editor tools, go on to the share page, and check the saved
 * result files by pixel through AppRun.Pixels, which accepts a difference below 80 on each colour
 * channel. The boomerang test also reads the frames that the server stored in its uploads folder.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using JalreRex.Model;
using JalreRex.Shared;
using JalreRex.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalreRex.Tests
{
	public class EditorTests
	{
		public static JalreRex.Device.Phone Capture(EventServer server, string template = "JalreRex", string[] stickers = null, bool isPrivate = false, string camera = null)
		{
			var phone = CameraTests.OpenCamera(server, stickers: stickers, template: template, isPrivate: isPrivate);
			// Sets the picture the phone's camera returns, before the capture tap, so the result's
			// colours are known.
			if (camera != null)
				phone.Camera(camera);
			phone.Tap(AppRun.Item(phone, "<CaptureNormal>"));
			Assert.True(phone.WaitFor("== ImageEditor =="));
			return phone;
		}

		/// <summary>
		/// Reads a private instance field of EditPage by its exact name. If that field is renamed,
		/// GetField returns null and the call throws.
		/// </summary>
		static T Field<T>(Page page, string name) => (T)typeof(EditPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

		[Fact]
		public void TheEditorAddsTextStickersAndDrawingErasesMirrorsAndGoesOn()
		{
			using (var server = new EventServer())
			{
				// The camera captures this 600×400 picture, red on the left and blue on the right,
				// so mirroring can be seen in the result.
				var redBlue = AppRun.Picture(Path.Combine(Path.GetTempPath(), "jalrerex-redblue.png"), 600, 400, SKColors.Red, SKColors.Blue, leftRight: true);
				var phone = Capture(server, stickers: new[] { "star.png" }, camera: redBlue);
				var editor = phone.ShownPage;

				// The text tool opened and closed before any text was added.
				phone.Tap(AppRun.Item(phone, "<Text>"));
				// The second tap closes the text tool with no text added, and this must raise no
				// error event.
				phone.Tap(AppRun.Item(phone, "<Text>"));
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("error:"));

				phone.Tap(AppRun.Item(phone, "<Text>"));
				phone.Type(AppRun.Item(phone, "editor <>"), "Hello party");
				phone.Tap(AppRun.Item(phone, "<Done>"));
				Assert.Contains("\nHello party\n", phone.Screen());
				phone.Tap(AppRun.Item(phone, "<Text>"));

				phone.Tap(AppRun.Item(phone, "<Smile>"));
				var screen = phone.Screen();
				// The sticker panel lists sticker_001.png to sticker_006.png. Tapping the event's
				// star.png places exactly one image sticker.
				for (int i = 1; i <= 6; i++)
					Assert.Contains("image sticker_00" + i + ".png", screen);
				phone.Tap(AppRun.Item(phone, "image star.png"));
				var placed = AppRun.Find<PinchToZoomContainer>(phone).Where(p => p.Content is Image).ToList();
				Assert.Single(placed);
				phone.Tap(AppRun.Item(phone, "<Smile>"));

				// The eraser removes the placed image sticker but keeps the text.
				phone.Tap(AppRun.Item(phone, "<Eraser>"));
				Assert.DoesNotContain(AppRun.Find<PinchToZoomContainer>(phone), p => p.Content is Image);
				Assert.Contains("\nHello party\n", phone.Screen());
				phone.Tap(AppRun.Item(phone, "<Smile>"));
				phone.Tap(AppRun.Item(phone, "image star.png"));
				phone.Tap(AppRun.Item(phone, "<Smile>"));

				phone.Tap(AppRun.Item(phone, "<Exchange>"));
				// Exchange mirrors the content view by setting its RotationY to 180.
				Assert.Equal(180, Field<Xamarin.Forms.View>(editor, "<vw_content>k__BackingField").RotationY);

				phone.Tap(AppRun.Item(phone, "<PaintBrush>"));
				// The stroke is drawn while the brush is on, between the two PaintBrush taps.
				phone.Draw(100, 300, 500, 300);
				phone.Tap(AppRun.Item(phone, "<PaintBrush>"));

				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("== SHARE YOUR IMAGE =="));
				var preview = AppRun.Find<Image>(phone).First();
				// The share page previews ResultTempPath. ResultNoTemplate holds the edited photo
				// without a template, and both files are checked.
				Assert.Equal(JalreRexApp.ResultTempPath, ((FileImageSource)preview.Source).File);
				// The photo area of the screen: mirrored, the star in the middle, the stroke up left, the text below the star.
				AppRun.Pixels(JalreRexApp.ResultNoTemplate, (300, 1500, SKColors.Blue), (900, 1500, SKColors.Red), (600, 960, SKColors.Yellow), (333, 253, SKColors.Black));
				// Counts pixels with green and blue both above 200 in x 600 to 1199 and y 1150 to
				// 1319; more than 500 such pixels count as the text being drawn there.
				using (var result = SKBitmap.Decode(JalreRexApp.ResultNoTemplate))
					Assert.True(Enumerable.Range(600, 600).SelectMany(x => Enumerable.Range(1150, 170).Select(y => result.GetPixel(x, y))).Count(c => c.Green > 200 && c.Blue > 200) > 500, "the text shows");
				AppRun.Pixels(JalreRexApp.ResultTempPath, (300, 300, SKColors.Red), (300, 1500, SKColors.Blue));

				// The hardware back from the share page returns to the editor, and the editor's
				// Back button returns to the camera.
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
				// After choosing Boomerang, the capture button reads <CaptureBoomerangTimer>.
				phone.Tap(AppRun.Item(phone, "<CaptureBoomerangTimer>"));
				Assert.True(phone.WaitFor("== BoomerangEditor ==", 20000));
				// The camera page's capture button must be enabled again once the boomerang editor
				// shows.
				Assert.True(Android.Runtime.UiThread.Invoke(() => CameraPage.Instance.btn_capture.IsEnabled));
				Assert.Equal(JalreRexApp.BoomerangFrames, JalreRexApp.BoomerangFiles.Count);
				Assert.All(JalreRexApp.BoomerangFiles, f => Assert.True(File.Exists(f)));
				var canvas = AppRun.Find<CanvasView>(phone).Single(c => c.IsBoomerang);
				Assert.True(canvas.IsVisible);
				Assert.Equal("CanvasViewRenderer", PlatformHost.GetRenderer(canvas).GetType().Name);
				// The burst plays on the screen before Next captures it.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => Android.Runtime.UiThread.Invoke(() => phone.Activity.Window.DecorView.GetDrawingCache(true)).Native.GetPixel(540, 900).Blue > 150, 10000));

				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("== SHARE YOUR IMAGE ==", 90000));
				// Uploaded frames are stored under the event id, the Classic template and the
				// session id. Sorting by file name makes frames[0] the first frame.
				var frames = Directory.GetFiles(Path.Combine(server.Data, "uploads", "fest", "Classic", "temp", JalreRexApp.SessionId)).OrderBy(f => f).ToList();
				Assert.Equal(JalreRexApp.BoomerangFrames, frames.Count);
				// The first frame is stored 1200 wide and the second only 640 wide.
				using (var second = SkiaSharp.SKBitmap.Decode(frames[1]))
					Assert.Equal(640, second.Width);
				using (var first = SkiaSharp.SKBitmap.Decode(frames[0]))
					Assert.Equal(1200, first.Width);
				AppRun.Pixels(frames[0], (600, 900, new SKColor(90, 140, 200)));

				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				// Path.Combine with one argument returns PATH.FINAL unchanged, so this waits up to
				// a minute for a video event naming that path.
				Assert.True(phone.WaitFor("video: " + Path.Combine(PATH.FINAL), 60000));
			}
		}
	}
}
