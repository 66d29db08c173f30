using System;
using System.IO;
using System.Linq;
using JalreRex.Model;
using Newtonsoft.Json;
using Xunit;

namespace JalreRex.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// Reuses the given phone when one is passed, else starts the app. The password entry is
		/// taken as the item right after the first empty entry, so this depends on the login screen
		/// listing email before password.
		/// </summary>
		static JalreRex.Device.Phone Login(EventServer server, string email, string password, JalreRex.Device.Phone phone = null)
		{
			phone = phone ?? AppRun.Start(server.Host);
			phone.Tap(AppRun.Item(phone, "loginregister.png"));
			var entry = AppRun.Item(phone, "entry <>");
			phone.Type(entry, email);
			phone.Type(entry + 1, password);
			phone.Tap(AppRun.Item(phone, "] LOGIN"));
			return phone;
		}

		[Fact]
		public void RegisterChecksTheFieldsAndOpensLogin()
		{
			using (var server = new EventServer())
			{
				server.AddUser("taken@example.com", "pw", "Tom");
				var phone = AppRun.Start(server.Host);
				phone.Tap(AppRun.Item(phone, "loginregister.png"));
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				Assert.Contains("tab REGISTER (shown)", phone.Screen());
				// The four entries after this one are used as last name, email, password and
				// confirmation, going by the values typed into them.
				var first = AppRun.Item(phone, "entry <>");
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				AppRun.Alert(phone, "All fields are required!");

				phone.Type(first, "Bob");
				phone.Type(first + 1, "Smith");
				phone.Type(first + 2, "bob@example");
				phone.Type(first + 3, "pw1");
				phone.Type(first + 4, "pw2");
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				AppRun.Alert(phone, "Make sure you type the correct password!");
				phone.Type(first + 4, "pw1");
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				AppRun.Alert(phone, "Please type valid email address!");

				phone.Type(first + 2, "taken@example.com");
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				// The text after the bar is the message the server's register route returns when
				// an email already exists, matched without regard to case.
				AppRun.Alert(phone, "alert: Failed! | Email taken@example.com is already taken.");

				phone.Type(first + 2, "bob@example.com");
				// A 502 reply with an HTML body is expected to give a failure alert with an empty
				// message.
				using (var gateway = new RawServer(502, "<html>Bad Gateway</html>"))
				{
					CONSTANT.APISERVER = "http://" + gateway.Host + "/";
					phone.Tap(AppRun.Item(phone, "] REGISTER"));
					AppRun.Alert(phone, "alert: Failed! |  [OK]");
					// Set back while the RawServer still exists, so that the next tap reaches the
					// EventServer.
					CONSTANT.APISERVER = "http://" + server.Host + "/";
				}
				phone.Tap(AppRun.Item(phone, "] REGISTER"));
				AppRun.Alert(phone, "alert: Success!");
				Assert.True(phone.WaitFor("== LOGIN =="));
				Assert.Contains("bob@example.com", File.ReadAllText(Path.Combine(server.Data, "users.json")));
			}
		}

		[Fact]
		public void LoginChecksTheFieldsAndShowsTheUserOnHome()
		{
			using (var server = new EventServer())
			{
				server.AddUser("ana@example.com", "secret1", "Ana");
				// The wrong password makes the token route answer invalid_grant, and its
				// error_description is what the alert is expected to show.
				var phone = Login(server, "ana@example.com", "wrong");
				AppRun.Alert(phone, "Reason:The user name or password is incorrect.");
				Assert.False(AppRun.IsLoggedIn());
				// A 401 with an empty body is expected to leave nothing after "Reason:".
				using (var refusing = new RawServer(401, ""))
				{
					CONSTANT.APISERVER = "http://" + refusing.Host + "/";
					phone.Tap(AppRun.Item(phone, "] LOGIN"));
					AppRun.Alert(phone, "Reason: [OK]");
					CONSTANT.APISERVER = "http://" + server.Host + "/";
				}

				// Clears only the password entry, so the email stays and the required-fields check
				// fires.
				phone.Type(AppRun.Item(phone, "entry <>") + 1, "");
				phone.Tap(AppRun.Item(phone, "] LOGIN"));
				AppRun.Alert(phone, "Username and password are required.");

				phone.Tap(AppRun.Item(phone, "Forget password?"));
				Assert.Contains("uri: http://" + server.Host + "/forgotpassword", phone.Events);

				phone.Type(AppRun.Item(phone, "entry <>") + 1, "secret1");
				phone.Tap(AppRun.Item(phone, "] LOGIN"));
				Assert.True(phone.WaitFor("[1] Ana"));
				Assert.Contains("access_token", File.ReadAllText(PATH.AUTH));
			}
		}

		[Fact]
		public void SettingsUpdateTheAccountAndLogout()
		{
			using (var server = new EventServer())
			{
				server.AddUser("ana@example.com", "secret1", "Ana");
				var phone = Login(server, "ana@example.com", "secret1");
				Assert.True(phone.WaitFor("[1] Ana"));
				phone.Tap(1);
				Assert.True(phone.WaitFor("== USER SETTINGS =="));
				Assert.DoesNotContain("APP SETTINGS", phone.Screen());
				// The entries at +2, +3 and +4 from the name are used as current, new and
				// confirmed password, going by the alerts each missing value draws.
				var name = AppRun.Item(phone, "entry <> Ana");

				phone.Type(name + 2, "secret1");
				phone.Tap(AppRun.Item(phone, "SAVE"));
				AppRun.Alert(phone, "New password can't be empty");
				phone.Type(name + 3, "new1");
				phone.Tap(AppRun.Item(phone, "SAVE"));
				AppRun.Alert(phone, "Confirm new password can't be empty");
				phone.Type(name + 4, "new2");
				phone.Tap(AppRun.Item(phone, "SAVE"));
				AppRun.Alert(phone, "Make sure you type the correct password!");

				phone.Type(name + 2, "wrong");
				phone.Type(name + 4, "new1");
				phone.Tap(AppRun.Item(phone, "SAVE"));
				// The server answers "Incorrect password." when the current password's hash does
				// not match, and the app is expected to show it after "Sorry, ".
				AppRun.Alert(phone, "alert: Info! | Sorry, Incorrect password.");

				// The new and confirmed passwords still hold new1, so this save changes the
				// password as well as the first name.
				phone.Type(name, "Anna");
				phone.Type(name + 2, "secret1");
				phone.Tap(AppRun.Item(phone, "SAVE"));
				AppRun.Alert(phone, "alert: Success! | Data updated successfully");
				var users = File.ReadAllText(Path.Combine(server.Data, "users.json"));
				Assert.Contains("Anna", users);

				phone.Tap(AppRun.Item(phone, "LOGOUT"));
				Assert.True(phone.WaitFor("loginregister.png"));
				Assert.Equal("", File.ReadAllText(PATH.AUTH).Trim());
			}
		}

		[Fact]
		public void TheAdminFindsThePrintServerOnLoopbackAndSavesIt()
		{
			// With a name, the server's check route answers with that name and the caller's IP;
			// port 80 is why the saved address carries no port.
			using (var server = new EventServer("BoothPrinter", 80))
			{
				var phone = AppRun.Start(server.Host);
				// The app's own IP must start with 127. for the search to find the server on
				// loopback.
				Assert.StartsWith("127.", Xamarin.Forms.DependencyService.Get<JalreRex.Interfaces.IAppControl>().GetIpAddress());
				server.AddUser("admin@printhost.example", "adm1", "Admin");
				Login(server, "admin@printhost.example", "adm1", phone);
				Assert.True(phone.WaitFor("[1] Admin"));
				phone.Tap(1);
				Assert.Contains("APP SETTINGS", phone.Screen());
				phone.Toggle(AppRun.Item(phone, "switch off"));

				phone.Tap(AppRun.Item(phone, "Find LOLServer"));
				Assert.True(phone.WaitFor("BoothPrinter 127.0.0.1"));
				phone.Tap(AppRun.Item(phone, "Stop Finding LOLServer"));
				Assert.Contains("] Find LOLServer", phone.Screen());
				phone.Tap(AppRun.Item(phone, "BoothPrinter 127.0.0.1"));
				Assert.Contains("entry <> 127.0.0.1\n", phone.Screen());

				phone.Tap(AppRun.Item(phone, "SAVE"));
				AppRun.Alert(phone, "Data updated successfully");
				Assert.Equal("http://127.0.0.1/", CONSTANT.APISERVER);
				Assert.True(JalreRexApp.IsMirroring);

				server.AddEvent("fest", "techfest", new[] { "a.png" });
				phone.Back();
				phone.Type(AppRun.Item(phone, "entry <e.g. thatshowwelol>"), "techfest");
				phone.Camera(AppRun.Picture(Path.Combine(Path.GetTempPath(), "jalrerex-redblue.png"), 600, 400, SkiaSharp.SKColors.Red, SkiaSharp.SKColors.Blue, leftRight: true));
				phone.Tap(AppRun.Item(phone, "<CaptureNormal>"));
				Assert.True(phone.WaitFor("== ImageEditor =="));
				AppRun.Pixels(((Xamarin.Forms.FileImageSource)AppRun.Find<Xamarin.Forms.Image>(phone).First().Source).File, (100, 500, SkiaSharp.SKColors.Blue));
			}
		}
	}
}
