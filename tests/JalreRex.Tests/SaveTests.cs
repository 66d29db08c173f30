/*
 * Covers the share page reached after capturing and editing. PrintPage drives EditorTests.Capture
 * and Next until that page shows, and SwitchAfter reads the screen to find the number of the first
 * switch after a label. The tests save with shares and mail, reject a bad address, save and snap
 * again, and retry after a failed upload, checking PATH.FINAL, the history, and the server's
 * uploads, logs and outbox.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalreRex.Model;
using Xunit;

namespace JalreRex.Tests
{
	public class SaveTests
	{
		public static JalreRex.Device.Phone PrintPage(EventServer server, bool isPrivate = false)
		{
			var phone = EditorTests.Capture(server, isPrivate: isPrivate);
			phone.Tap(AppRun.Item(phone, "<Next>"));
			Assert.True(phone.WaitFor("== SHARE YOUR IMAGE =="));
			return phone;
		}

		static int SwitchAfter(JalreRex.Device.Phone phone, string label)
		{
			// Switch lines read like "[7] switch"; the text between the first character and the
			// first ']' is the index that Toggle takes, here 7.
			var lines = phone.Screen().Split('\n').ToList();
			var at = lines.IndexOf(label);
			var line = lines.Skip(at).First(l => l.Contains("] switch"));
			return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
		}

		[Fact]
		public void SavingUploadsSharesMailsAndOpensThePhotoPage()
		{
			using (var server = new EventServer())
			{
				var phone = PrintPage(server);
				Assert.Contains("editor <> #techfest", phone.Screen());
				phone.Toggle(SwitchAfter(phone, "Facebook"));
				phone.Toggle(SwitchAfter(phone, "Twitter"));
				Assert.Contains("SAVE & SHARE", phone.Screen());
				// The page shows again, as after the sign-in screens, with both still on.
				var page = phone.ShownPage;
				// Hiding and showing the page again must keep both switches on, so the button
				// still reads SAVE & SHARE.
				Android.Runtime.UiThread.Invoke(() => { page.SendDisappearing(); page.SendAppearing(); });
				Assert.Contains("SAVE & SHARE", phone.Screen());
				phone.Type(AppRun.Item(phone, "e.g. test@test.com"), "Guest@Example.com");
				phone.Tap(AppRun.Item(phone, "SAVE & SHARE"));
				Assert.True(phone.WaitFor("== YOUR PHOTOS =="));
				Assert.True(phone.WaitFor("] <Email> Email All"));

				var main = Directory.GetFiles(PATH.FINAL, "*_main.JPG").Single();
				// The main file is named JalreRex_, then twelve digits, then a code made of EV,
				// today's UTC date as yyMMdd and four digits, then _main.JPG.
				var code = Regex.Match(Path.GetFileName(main), @"^JalreRex_\d{12}_(EV" + System.DateTime.UtcNow.ToString("yyMMdd") + @"\d{4})_main\.JPG$").Groups[1].Value;
				Assert.NotEmpty(code);
				Assert.True(File.Exists(main.Replace("_main", "_[CLEAN]")));
				Assert.Equal(code, JalreRexApp.GetSavedHistory().Result.Single().IdQr);
				// The frame's red top over the photo, the camera's picture below it.
				AppRun.Pixels(Path.Combine(server.Data, "uploads", "fest", "JalreRex", Path.GetFileName(main)), (300, 300, SkiaSharp.SKColors.Red), (300, 1500, new SkiaSharp.SKColor(90, 140, 200)));
				var logs = File.ReadAllText(Path.Combine(server.Data, "logs.json"));
				Assert.Contains("SHARE_VIA_FB", logs);
				Assert.Contains("SHARE_VIA_TWITTER", logs);
				Assert.True(phone.WaitFor("share: facebook " + Path.GetFileName(main)));
				Assert.True(phone.WaitFor("toast: Image shared to twitter"));
				Assert.True(File.Exists(Path.Combine(Xamarin.Facebook.ShareApi.Folder, "facebook_" + Path.GetFileName(main))));
				Assert.Contains("To: guest@example.com", File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "outbox")).Single()));
			}
		}

		[Fact]
		public void AnInvalidMailSavesNothingAndPrivateShowsOnlyForPublicEvents()
		{
			using (var server = new EventServer())
			{
				var phone = PrintPage(server);
				Assert.Contains("PRIVATE", phone.Screen());
				phone.Type(AppRun.Item(phone, "e.g. test@test.com"), "not-a-mail");
				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				AppRun.Alert(phone, "alert: Oops! | Please type valid email address!");
				// The invalid address stops the save before any file or history item is made.
				Assert.False(Directory.Exists(PATH.FINAL));
				Assert.Empty(JalreRexApp.GetSavedHistory().Result);

				// A one-letter event name can't make an image code: the save says why and ends.
				phone.Type(AppRun.Item(phone, "not-a-mail"), "");
				JalreRexApp.CurrentProject.Project.Name = "E";
				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				AppRun.Alert(phone, "alert: Sorry!");
				// After the alert the page is not left busy.
				Assert.False(phone.ShownPage.IsBusy);
			}
			using (var server = new EventServer())
			{
				var phone = PrintPage(server, isPrivate: true);
				// A private event's share page shows no PRIVATE option.
				Assert.DoesNotContain("PRIVATE", phone.Screen());
			}
		}

		[Fact]
		public void SaveAndSnapAgainEndsOnAFreshCamera()
		{
			using (var server = new EventServer())
			{
				var phone = PrintPage(server);
				phone.Tap(AppRun.Item(phone, "SAVE AND SNAP AGAIN"));
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				Assert.Single(Directory.GetFiles(PATH.FINAL, "*_main.JPG"));
				// The navigation stack is back to two pages, so the save's pages are not left
				// under the camera.
				Assert.Equal(2, JalreRexApp.Navigation.NavigationStack.Count);
			}
		}

		[Fact]
		public void AFailedUploadKeepsThePageAndTheNextPressUploadsWithoutASecondHistoryItem()
		{
			using (var server = new EventServer())
			{
				var phone = PrintPage(server);
				var blocker = Path.Combine(server.Data, "uploads", "fest");
				Directory.CreateDirectory(Path.GetDirectoryName(blocker));
				// A plain file where the event's upload folder should be makes the upload fail.
				File.WriteAllText(blocker, "not a folder");
				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				AppRun.Alert(phone, "alert: Failed! | Sorry, your image was failed to upload. Please try again!");
				Assert.Contains("== SHARE YOUR IMAGE ==", phone.Screen());

				File.Delete(blocker);
				phone.Tap(AppRun.Item(phone, "SAVE IMAGE"));
				Assert.True(phone.WaitFor("== YOUR PHOTOS =="));
				// The retry uploads and opens the photo page, and the history still holds a single
				// item.
				Assert.Single(JalreRexApp.GetSavedHistory().Result);
				Assert.True(File.Exists(Path.Combine(server.Data, "sets.json")));
			}
		}
	}
}
