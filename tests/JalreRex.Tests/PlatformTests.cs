/*
 * Checks that Android implementations back the shared code. A shadow effect on a camera-screen
 * icon must reach the native text view's shadow radius, and the file and bitmap services from
 * DependencyService must be the Droid ones and work on real files.
 */
using System.IO;
using JalreRex.Interfaces;
using JalreRex.Model;
using SkiaSharp;
using System.Linq;
using JalreRex.Shared;
using Xamarin.Forms;
using Xunit;

namespace JalreRex.Tests
{
	public class PlatformTests
	{
		[Fact]
		public void IconShadowsAreDrawnByTheAndroidEffect()
		{
			using (var server = new EventServer())
			{
				var phone = CameraTests.OpenCamera(server);
				var icon = AppRun.Find<FontAwesomeIcon>(phone).First(i => i.Effects.OfType<ShadowEffect>().Any());
				// The icon's renderer is looked up through the platform host to reach the native
				// TextView under it.
				var text = (Android.Widget.TextView)((Xamarin.Forms.Platform.Android.LabelRenderer)Xamarin.Forms.Platform.Android.PlatformHost.GetRenderer(icon)).Control;
				Assert.Equal(icon.Effects.OfType<ShadowEffect>().First().Radius, text.ShadowRadius);
				Assert.True(text.ShadowRadius > 0);
			}
		}

		[Fact]
		public void DependencyServicesAreTheAndroidOnes()
		{
			AppRun.Start("127.0.0.1:1");

			var fo = DependencyService.Get<IFileOperations>();
			Assert.Equal("JalreRex.Droid.DependencyServices.FileOperations", fo.GetType().FullName);
			fo.SaveStringToFile(PATH.PROJECT, "[saved]");
			Assert.Equal("[saved]", fo.ReadFile(PATH.PROJECT).Result.Trim());

			var photo = AppRun.Picture(Path.Combine(PATH.TEMP, "photo.jpg"), 120, 180, SKColors.Blue, SKColors.Blue, SKEncodedImageFormat.Jpeg);
			// SelectedTemplate is set by reflection and reset to empty afterwards, so later tests
			// see no template.
			var selected = typeof(JalreRexApp).GetProperty("SelectedTemplate");
			// A 60x90 frame, red at the top and transparent below, is laid over a 120x180 blue
			// photo with the same 2:3 ratio.
			selected.SetValue(null, AppRun.Picture(Path.Combine(PATH.DATA, "frame.png"), 60, 90, SKColors.Red, SKColors.Transparent));
			var framed = DependencyService.Get<IBitmapService>().ApplyTemplate(photo);
			selected.SetValue(null, "");

			using (var result = SKBitmap.Decode(framed))
			{
				// The result keeps the photo's width, so the frame is scaled up to cover it; pixel
				// (60,20) lands in the red part, and (60,160) lands in the clear part where the
				// blue photo shows.
				Assert.Equal(120, result.Width);
				var top = result.GetPixel(60, 20);
				var bottom = result.GetPixel(60, 160);
				Assert.True(top.Red > 200 && top.Blue < 60, "the frame's top is red");
				Assert.True(bottom.Blue > 200 && bottom.Red < 60, "the photo shows below the frame");
			}
		}
	}
}
