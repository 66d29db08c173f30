/*
 * Tests how an event gets opened from the home page: from the saved event list, by a hashtag that
 * needs a login, and by scanning a QR code. SaveEvents writes the saved list straight into the
 * app's files after the app has started. The tests that use it then leave the home page through
 * ABOUT and come back with Back before reading the list. Each test runs against its own
 * EventServer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using JalreRex.Model;
using Newtonsoft.Json;
using Xunit;

namespace JalreRex.Tests
{
	public class EventStartTests
	{
		static void SaveEvents(params JalreRexProject[] events)
		{
			// Replaces the saved event list with exactly these events, written as JSON.
			Directory.CreateDirectory(PATH.DATA);
			File.WriteAllText(PATH.PROJECT, JsonConvert.SerializeObject(events));
		}

		[Fact]
		public void SavedEventsAreListedAndExpiredOnesDropped()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				// The second event ended a minute ago, while the first ends a day from now.
				SaveEvents(
					new JalreRexProject { Url = "http://" + server.Host + "/events/fest", Title = "Tech Fest", Date = DateTime.UtcNow.Date, EndDate = DateTime.UtcNow.AddDays(1) },
					new JalreRexProject { Url = "http://" + server.Host + "/events/old", Title = "Old Party", Date = DateTime.UtcNow.Date, EndDate = DateTime.UtcNow.AddMinutes(-1) });
				// Going to ABOUT and back makes the home page show the list just written. The
				// expired event must then be gone from both the screen and the file.
				phone.Tap(AppRun.Item(phone, "ABOUT"));
				phone.Back();
				var screen = phone.Screen();
				Assert.Contains("Are you attending Tech Fest?", screen);
				Assert.DoesNotContain("Old Party", screen);
				Assert.DoesNotContain("Old Party", File.ReadAllText(PATH.PROJECT));

				var row = AppRun.Item(phone, "Tech Fest");
				phone.Tap(row);
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				// Keeps the template's write time from the first open. The second open must leave
				// it unchanged, so the template is not fetched again.
				var templates = File.GetLastWriteTimeUtc(Path.Combine(PATH.DATA, "fest", "templates", "a.png"));

				phone.Tap(AppRun.Item(phone, "<Back>"));
				phone.Tap(AppRun.Item(phone, "Tech Fest"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				Assert.Equal(templates, File.GetLastWriteTimeUtc(Path.Combine(PATH.DATA, "fest", "templates", "a.png")));
			}
		}

		[Fact]
		public void ASecondTapWhileLoadingStartsNothingTwice()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				SaveEvents(new JalreRexProject { Url = "http://" + server.Host + "/events/fest", Title = "Tech Fest", Date = DateTime.UtcNow.Date, EndDate = DateTime.UtcNow.AddDays(1) });
				phone.Tap(AppRun.Item(phone, "ABOUT"));
				phone.Back();
				var row = AppRun.Find<Xamarin.Forms.StackLayout>(phone).First(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Xamarin.Forms.Label>().Any(l => l.Text.Contains("Tech Fest")));
				// Both taps are sent within one UI-thread call, so the second arrives before the
				// first can navigate. Afterwards the stack must hold only the home page and one
				// camera page.
				Android.Runtime.UiThread.Invoke(() =>
				{
					var tap = (Xamarin.Forms.TapGestureRecognizer)row.GestureRecognizers[0];
					tap.SendTapped(row);
					tap.SendTapped(row);
				});
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				phone.Settle();
				Assert.Equal(2, JalreRexApp.Navigation.NavigationStack.Count);
			}
		}

		[Fact]
		public void AnEventThatRequiresLoginShowsTheTermsUntilAgreedAndLoggedIn()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("vip", "vipnight", new[] { "a.png" }, requireLogin: true);
				server.AddUser("ana@example.com", "secret1", "Ana");
				var phone = AppRun.Start(server.Host);
				phone.Type(2, "vipnight");
				Assert.True(phone.WaitFor("== TERMS AND CONDITIONS =="));
				// Pressing CONTINUE before the switch is turned on gives an alert, answered with
				// OK. The terms stay until the switch is toggled.
				phone.Tap(AppRun.Item(phone, "CONTINUE"));
				Assert.True(phone.Answer("OK"));
				phone.Toggle(AppRun.Item(phone, "switch off"));
				phone.Tap(AppRun.Item(phone, "CONTINUE"));
				Assert.True(phone.WaitFor("== LOGIN =="));
				var email = AppRun.Item(phone, "entry <>");
				phone.Type(email, "ana@example.com");
				// The password entry is the screen item numbered one after the email entry.
				phone.Type(email + 1, "secret1");
				// The text "] LOGIN" matches the line of the button itself, whose text ends there,
				// rather than other lines that only contain LOGIN.
				phone.Tap(AppRun.Item(phone, "] LOGIN"));
				Assert.True(phone.WaitFor("] Ana"));
				phone.Tap(AppRun.Item(phone, "Event vip"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
			}
		}

		[Fact]
		public void ScanningAnEventCodeOpensTheCamera()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				// The code holds the serialized project. Its QrData value must then show up in the
				// server's logs.json.
				var code = JsonConvert.SerializeObject(new JalreRexProject { Url = "http://" + server.Host + "/events/fest", Title = "Tech Fest", Date = DateTime.UtcNow.Date, EndDate = DateTime.UtcNow.AddDays(1), QrData = "table 7" });
				phone.Camera(AppRun.QrPicture(Path.Combine(AppRun.Storage, "qr", "event.png"), code));
				phone.Tap(AppRun.Item(phone, "SCAN QR CODE"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				Assert.Contains("table 7", File.ReadAllText(Path.Combine(server.Data, "logs.json")));

				// The scanner reads the code twice before the page handles the first read.
				phone.Back();
				// With no camera picture set, the scanner reads nothing, so the test raises the
				// two reads directly on the scanner within one UI-thread call.
				phone.Camera(null);
				phone.Tap(AppRun.Item(phone, "SCAN QR CODE"));
				var scanner = AppRun.Find<ZXing.Net.Mobile.Forms.ZXingScannerView>(phone).Single();
				var read = new ZXing.Result(code, null, null, ZXing.BarcodeFormat.QR_CODE);
				Android.Runtime.UiThread.Invoke(() => { scanner.RaiseScanResult(read); scanner.RaiseScanResult(read); });
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("error:"));
				// The scanned event must be added to the saved event list.
				Assert.Contains("/events/fest", File.ReadAllText(PATH.PROJECT));
			}
		}

		[Fact]
		public void ScanningAPhotoLinkOpensThePhotoPageAndOtherTextIsRefused()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				// A QR link to a photo on the server opens the photos page, which reports that the
				// image is not available yet.
				phone.Camera(AppRun.QrPicture(Path.Combine(AppRun.Storage, "qr", "photo.png"), "http://" + server.Host + "/fest/FE2612121234"));
				phone.Tap(AppRun.Item(phone, "SCAN QR CODE"));
				Assert.True(phone.WaitFor("== YOUR PHOTOS =="));
				Assert.True(phone.WaitFor("Your image is not available yet"));

				phone.Tap(AppRun.Item(phone, "Home"));
				// Text that is neither an event nor a photo link gives the "Unrecognized format"
				// alert and leaves the app on the home page.
				phone.Camera(AppRun.QrPicture(Path.Combine(AppRun.Storage, "qr", "other.png"), "hello world"));
				phone.Tap(AppRun.Item(phone, "SCAN QR CODE"));
				AppRun.Alert(phone, "Unrecognized format");
				Assert.True(phone.WaitFor("== HomePage =="));
			}
		}
	}
}
