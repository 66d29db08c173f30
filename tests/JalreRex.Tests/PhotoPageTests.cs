/*
 * Exercises the photo page reached after saving an image. Saved walks through SaveTests.PrintPage
 * and the SAVE IMAGE button until the page's Email All row shows. The tests press the download,
 * share, print and mail actions, then check the gallery folder PATH.FINAL, the server's print
 * queue and outbox, and the alerts and toasts the phone records. Server data files are deleted or
 * swapped mid-test to bring out each failure message.
 */
using System.IO;
using System.Linq;
using JalreRex.Model;
using JalreRex.Shared;
using Xunit;

namespace JalreRex.Tests
{
	public class PhotoPageTests
	{
		static JalreRex.Device.Phone Saved(EventServer server)
		{
			var phone = SaveTests.PrintPage(server);
			phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
			Assert.True(phone.WaitFor("] <Email> Email All"));
			return phone;
		}

		[Fact]
		public void ThePhotoSetDownloadsSharesPrintsAndMails()
		{
			using (var server = new EventServer())
			{
				var phone = Saved(server);
				Assert.EndsWith("_main.JPG", ((Xamarin.Forms.UriImageSource)AppRun.Find<Xamarin.Forms.Image>(phone).Last(i => i.Source is Xamarin.Forms.UriImageSource).Source).Uri.ToString());
				// The gallery folder is emptied so that each download can be counted as it lands.
				Directory.Delete(PATH.FINAL, true);

				phone.Tap(AppRun.Item(phone, "<Save> Download"));
				Assert.True(phone.WaitFor("toast: Image has been saved to your gallery"));
				Assert.Single(Directory.GetFiles(PATH.FINAL));

				phone.Tap(AppRun.Item(phone, "Download all"));
				// Download all saves the whole set, two images here, so the test waits up to 15
				// seconds for the second save toast.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => phone.Events.Count(e => e.Contains("toast: Image has been saved")) == 2, 15000));
				Assert.Equal(2, Directory.GetFiles(PATH.FINAL).Length);

				phone.Tap(AppRun.Item(phone, "<Share> Share"));
				Assert.True(phone.WaitFor("action.SEND type=image/* stream=content://com.example.jalrerex.provider" + PATH.FINAL));

				phone.Tap(AppRun.Item(phone, "<Print> Print"));
				AppRun.Alert(phone, "Please take your photo at print station");
				// Printing queues the clean image, the one named with "_[CLEAN]", not the framed
				// main image.
				Assert.Contains("_[CLEAN].JPG", File.ReadAllText(Path.Combine(server.Data, "printqueue.json")));

				// Without sets.json the server knows no set for the code, which gives the print
				// not-found alert.
				File.Delete(Path.Combine(server.Data, "sets.json"));
				phone.Tap(AppRun.Item(phone, "<Print> Print"));
				AppRun.Alert(phone, "alert: Sorry! | The image can't be found for printing");
				using (var broken = new RawServer(500, "<html>Server Error</html>"))
				{
					// APISERVER is pointed at a server that answers 500 with HTML, then set back
					// so later steps reach the event server again.
					CONSTANT.APISERVER = "http://" + broken.Host + "/";
					phone.Tap(AppRun.Item(phone, "<Print> Print"));
					AppRun.Alert(phone, "alert: Sorry! |  [OK]");
					CONSTANT.APISERVER = "http://" + server.Host + "/";
				}

				// With the uploaded files gone, downloading fails with a toast.
				Directory.Delete(Path.Combine(server.Data, "uploads"), true);
				phone.Tap(AppRun.Item(phone, "<Save> Download"));
				Assert.True(phone.WaitFor("toast: Fail to download your images"));
			}
		}

		[Fact]
		public void EmailAllNeedsAnAddressAndSendsTheSet()
		{
			using (var server = new EventServer())
			{
				var phone = Saved(server);
				phone.Tap(AppRun.Item(phone, "Email All"));
				phone.Tap(AppRun.Item(phone, "SEND"));
				// Pressing SEND with no address gives an alert and sends nothing.
				AppRun.Alert(phone, "alert: Sorry! | Please type email address!");

				phone.Type(AppRun.Item(phone, "entry <e.g. test@test.com>"), "friend@example.com");
				phone.Tap(AppRun.Item(phone, "SEND"));
				Assert.True(phone.WaitFor("toast: Email sent successfully!"));
				// The server writes each mail as one file in its outbox, and exactly one is
				// expected.
				var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "outbox")).Single());
				Assert.Contains("To: friend@example.com", mail);
				Assert.Contains("_main.JPG", mail);
			}
		}

		[Fact]
		public void MorePhotosHomeAndSnapAgain()
		{
			using (var server = new EventServer())
			{
				var phone = Saved(server);
				phone.Tap(AppRun.Item(phone, "More Photos at Event fest >>"));
				// The event link opens as a URI on the server's event path instead of inside the
				// app.
				Assert.Contains("uri: http://" + server.Host + "/fest", phone.Events);

				// Snap Again returns to the camera; a second capture, Next and save end on a photo
				// page whose Home button goes back to HomePage.
				phone.Tap(AppRun.Item(phone, "Snap Again"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				phone.Tap(AppRun.Item(phone, "<CaptureNormal>"));
				phone.Tap(AppRun.Item(phone, "<Next>"));
				Assert.True(phone.WaitFor("SAVE IMAGE"));
				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				Assert.True(phone.WaitFor("] <Home> Home"));
				phone.Tap(AppRun.Item(phone, "] <Home> Home"));
				Assert.Contains("== HomePage ==", phone.Screen());
			}
		}

		[Fact]
		public void AnUnknownCodeIsNotAvailableYet()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				// A code with no set on the server shows a "not available yet" message.
				Android.Runtime.UiThread.Invoke(() => JalreRexApp.OpenPhotoPage("fest", "XX0000000000"));
				Assert.True(phone.WaitFor("Your image is not available yet"));

				// A set whose main file name carries no code fails to load, and says so.
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				foreach (var name in new[] { "a_[CLEAN].JPG", "x_main.JPG" })
					AppRun.Picture(Path.Combine(server.Data, "uploads", "fest", name), 12, 18, SkiaSharp.SKColors.Blue, SkiaSharp.SKColors.Blue, SkiaSharp.SKEncodedImageFormat.Jpeg);
				// sets.json is written by hand so that the one set points at both pictures just
				// made.
				File.WriteAllText(Path.Combine(server.Data, "sets.json"), "[{\"IdProject\":\"fest\",\"Code\":\"EV1\",\"Clean\":\"fest/a_[CLEAN].JPG\",\"Main\":\"fest/x_main.JPG\"}]");
				Android.Runtime.UiThread.Invoke(() => JalreRexApp.OpenPhotoPage("fest", "EV1"));
				AppRun.Alert(phone, "alert: Oops!");
				// The page's busy flag must be cleared once the failure has been shown.
				Assert.False(phone.ShownPage.IsBusy);
			}
		}
	}
}
