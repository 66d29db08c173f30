/*
 * Checks how the app keeps photo history in the file at PATH.HISTORY and merges it with the
 * server's copy. Item builds entries whose code, age and owner vary. SaveLocal writes entries
 * straight to the file. LogIn gets a password token from the server's /token endpoint and stores
 * the reply at PATH.AUTH, which is what the app reads to decide it is logged in. The tests cover
 * the logged-out list, the logged-in sync and merge, the empty list, per-user filtering, sync
 * failures and the login file's states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android.Runtime;
using JalreRex.Model;
using Newtonsoft.Json;
using Xunit;

namespace JalreRex.Tests
{
	public class HistoryTests
	{
		/// <summary>
		/// The owner defaults to Guid.Empty, which these tests use for an item made while logged
		/// out; CreateDate goes back daysAgo days so order by age can be checked.
		/// </summary>
		static HistoryItem Item(string code, int daysAgo, Guid? user = null) => new HistoryItem
		{
			IdUser = user ?? Guid.Empty, IdProject = "fest", IdQr = code, ProjectName = "Tech Fest", TemplateName = "Classic",
			FileName = "JalreRex_261213010101_" + code + "_main.JPG", CreateDate = DateTime.UtcNow.AddDays(-daysAgo)
		};

		static void SaveLocal(params HistoryItem[] items)
		{
			Directory.CreateDirectory(PATH.DATA);
			File.WriteAllText(PATH.HISTORY, JsonConvert.SerializeObject(items));
		}

		static void LogIn(EventServer server, string email)
		{
			server.AddUser(email, "pw", "Ana");
			using (var client = new System.Net.Http.HttpClient())
			{
				var body = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", email }, { "password", "pw" } });
				// The token response body is written unchanged as the login file, so the app reads
				// the same JSON the server sent.
				File.WriteAllText(PATH.AUTH, client.PostAsync("http://" + server.Host + "/token", body).Result.Content.ReadAsStringAsync().Result);
			}
			Assert.True(AppRun.IsLoggedIn());
		}

		[Fact]
		public void LoggedOutTheHistoryListsThePhoneItemsAndAsksToLogin()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				SaveLocal(Item("EV2612121111", 2), Item("EV2612132222", 1));
				phone.Tap(AppRun.Item(phone, "HISTORY"));
				Assert.True(phone.WaitFor("Please login to save your history online"));
				var screen = phone.Screen();
				// Item 2222 is one day old and 1111 is two days old, so the newer one must be
				// listed higher.
				Assert.True(screen.IndexOf("Print Code : 2222") < screen.IndexOf("Print Code : 1111"));

				phone.Tap(AppRun.Item(phone, "Please login to save your history online"));
				Assert.True(phone.WaitFor("tab LOGIN (shown)"));
				phone.Back();

				phone.Tap(AppRun.Item(phone, "Print Code : 1111"));
				Assert.True(phone.WaitFor("== YOUR PHOTOS =="));
				// Tapping a history row opens the photo page for that row's event and code.
				Assert.EndsWith("/fest/EV2612121111", JalreRexApp.BarcodeUrl);
			}
		}

		[Fact]
		public void LoggedInTheHistorySyncsNewerItemsAndListsTheMerge()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				LogIn(server, "ana@example.com");
				// The login file holds the user as a JSON string inside the token response, so it
				// is deserialized twice to get the user's id.
				var user = JsonConvert.DeserializeObject<OAuthUser>(JsonConvert.DeserializeObject<OAuthResponse>(File.ReadAllText(PATH.AUTH)).user).Id;
				var onServer = Item("EV2612103333", 3, user);
				File.WriteAllText(Path.Combine(server.Data, "history.json"), JsonConvert.SerializeObject(new[] { onServer }));
				// Local items: 1111 is four days old, 2222 one day old, and 4444 belongs to
				// another user; the server already holds 3333, three days old.
				SaveLocal(Item("EV2612091111", 4), Item("EV2612132222", 1), Item("EV2612134444", 1, Guid.NewGuid()));

				phone.Tap(AppRun.Item(phone, "HISTORY"));
				Assert.True(phone.WaitFor("Print Code : 3333"));
				var screen = phone.Screen();
				Assert.DoesNotContain("Please login", screen);
				Assert.Contains("Print Code : 2222", screen);
				var uploaded = File.ReadAllText(Path.Combine(server.Data, "history.json"));
				Assert.Contains("EV2612132222", uploaded);
				Assert.DoesNotContain("EV2612091111", uploaded);
				// Only 2222 is uploaded: 1111 is older than the server's 3333, and 4444 has a
				// different owner.
				Assert.DoesNotContain("EV2612134444", uploaded);
				// The file keeps the item that wasn't sent and another user's item.
				var saved = JsonConvert.DeserializeObject<List<HistoryItem>>(File.ReadAllText(PATH.HISTORY));
				Assert.Equal(new[] { "EV2612091111", "EV2612103333", "EV2612132222", "EV2612134444" }, saved.Select(h => h.IdQr).OrderBy(c => c));
			}
		}

		[Fact]
		public void WithoutItemsTheHistorySaysSo()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				phone.Tap(AppRun.Item(phone, "HISTORY"));
				Assert.True(phone.WaitFor("No history item yet"));
			}
		}

		[Fact]
		public void SavedHistoryBelongsToTheLoggedInUser()
		{
			AppRun.Start("127.0.0.1:1");
			var ana = Guid.NewGuid();
			SaveLocal(Item("A", 1), Item("B", 2, ana), Item("C", 3, Guid.NewGuid()));
			// Logged out, only the unowned item comes back, because B and C both have owners.
			Assert.Equal(new[] { "A" }, JalreRexApp.GetSavedHistory().Result.Select(h => h.IdQr));

			JalreRexApp.LoginUser = new OAuthUser { Id = ana };
			var mine = JalreRexApp.GetSavedHistory().Result;
			// Logged in as ana, the unowned A is returned together with B, and every returned item
			// carries ana's id.
			Assert.Equal(new[] { "A", "B" }, mine.Select(h => h.IdQr));
			Assert.All(mine, h => Assert.Equal(ana, h.IdUser));
			// The file still holds an unowned entry, so giving A to ana shows only in the returned
			// list.
			Assert.Contains("00000000-0000-0000-0000-000000000000", File.ReadAllText(PATH.HISTORY));

			// Adding an item keeps the others' items in the file.
			JalreRexApp.LoginUser = null;
			// AddHistory runs on the UI thread, and its task is waited on before the file is read.
			UiThread.Invoke(() => JalreRexApp.AddHistory(Item("D", 0))).Wait();
			Assert.Equal(new[] { "A", "B", "C", "D" }, JsonConvert.DeserializeObject<List<HistoryItem>>(File.ReadAllText(PATH.HISTORY)).Select(h => h.IdQr).OrderBy(c => c));
		}

		[Fact]
		public void SyncingPassesAnUnauthorizedBackAndAFailedUploadKeepsTheFile()
		{
			using (var server = new EventServer())
			{
				var phone = AppRun.Start(server.Host);
				SaveLocal(Item("EV2612132222", 1));
				// With no login the sync reports Unauthorized and shows no toast.
				Assert.Equal(HttpStatusCode.Unauthorized, UiThread.Invoke(JalreRexApp.SyncHistory).Result);
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("toast:"));

				LogIn(server, "ana@example.com");
				// An item with an empty code makes the server refuse the upload with BadRequest;
				// the local file must then stay exactly as it was.
				SaveLocal(Item("EV2612132222", 1), Item("", 1));
				var before = File.ReadAllText(PATH.HISTORY);
				Assert.Equal(HttpStatusCode.BadRequest, UiThread.Invoke(JalreRexApp.SyncHistory).Result);
				Assert.True(phone.WaitFor("toast: Fail upload history."));
				Assert.Equal(before, File.ReadAllText(PATH.HISTORY));
			}
		}

		[Fact]
		public void AMissingOrEmptyLoginFileMeansLoggedOut()
		{
			AppRun.Start("127.0.0.1:1");
			// Before anything is written the login file is missing; an empty file also counts as
			// logged out, and a token with a serialized user logs in and fills LoginUser.
			Assert.False(AppRun.IsLoggedIn());
			Directory.CreateDirectory(PATH.DATA);
			File.WriteAllText(PATH.AUTH, "");
			Assert.False(AppRun.IsLoggedIn());
			File.WriteAllText(PATH.AUTH, JsonConvert.SerializeObject(new OAuthResponse { access_token = "t", user = JsonConvert.SerializeObject(new OAuthUser { FirstName = "Ana" }) }));
			Assert.True(AppRun.IsLoggedIn());
			Assert.Equal("Ana", JalreRexApp.LoginUser.FirstName);
		}
	}
}
