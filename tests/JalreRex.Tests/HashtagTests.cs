/*
 * Drives the app end to end against a local EventServer. Each test starts the app on that server's
 * host, acts on the shown screen through AppRun and the phone object, then checks screen text,
 * recorded events, files under PATH and JalreRexApp's static state. The tests cover entering a
 * hashtag, starting from the public tag list, an unknown or unreachable tag, and the camera's
 * capture button.
 */
using System.IO;
using System.Linq;
using JalreRex.Model;
using Xunit;

namespace JalreRex.Tests
{
	public class HashtagTests
	{
		[Fact]
		public void AHashtagSavesTheEventDownloadsItsFilesAndOpensTheCamera()
		{
			using (var server = new EventServer())
			{
				// Hashtag "techfest" reaches event "fest", which has two templates and one
				// sticker; the test later expects b.png, the last template, to be the selected
				// one.
				server.AddEvent("fest", "techfest", new[] { "a.png", "b.png" }, new[] { "star.png" });
				var phone = AppRun.Start(server.Host);
				// The entry belongs to the UI thread, so its text is set there.
				Android.Runtime.UiThread.Invoke(() => AppRun.Find<Xamarin.Forms.Entry>(phone).Single().Text = "techfest");
				phone.Tap(AppRun.Item(phone, "SNAP"));
				Assert.True(phone.WaitFor("== CAMERA =="));
				Assert.Contains("notification: Are you attending Event fest? | about fest", phone.Events);
				Assert.True(File.Exists(Path.Combine(PATH.DATA, "fest", "templates", "a.png")));
				Assert.True(File.Exists(Path.Combine(PATH.DATA, "fest", "stickers", "star.png")));
				Assert.EndsWith("b.png", JalreRexApp.SelectedTemplate);
				Assert.Contains("/events/fest", File.ReadAllText(PATH.PROJECT));
			}
		}

		[Fact]
		public void AnUnknownHashtagIsNotFound()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				phone.Tap(AppRun.Item(phone, "SNAP"));
				phone.Type(2, "nosuchtag");
				Assert.True(phone.WaitFor("alert: Not Found!"));
				Assert.Single(phone.Events, e => e.StartsWith("alert:"));
				Assert.Contains("== HomePage ==", phone.Screen());
			}
			// Nothing listens on port 1 of loopback, so the same tag gives the offline alert
			// instead of Not Found.
			var offline = AppRun.Start("127.0.0.1:1");
			offline.Type(2, "techfest");
			Assert.True(offline.WaitFor("alert: No connection"));
		}

		[Fact]
		public void APublicTagStartsItsEvent()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("party", "demoparty", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				phone.Tap(AppRun.Item(phone, "] demoparty"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				// Starting an event from the public list leaves no hashtag set.
				Assert.Null(JalreRexApp.HashTag);
			}
		}

		[Fact]
		public void TheCaptureButtonSavesTheFrameAndOpensTheEditor()
		{
			using (var server = new EventServer())
			{
				var phone = CameraTests.OpenCamera(server);
				phone.Tap(AppRun.Item(phone, "<CaptureNormal>"));
				Assert.True(phone.WaitFor("== ImageEditor =="));
				// The session's first frame is saved raw as "<SessionId>_00.jpg" in a folder named
				// after the session.
				Assert.True(File.Exists(Path.Combine(PATH.TEMP_RAW, JalreRexApp.SessionId, JalreRexApp.SessionId + "_00.jpg")));
			}
		}
	}
}
