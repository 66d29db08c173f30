/*
 * Starts the app through AppRun against either an unreachable host or a temporary EventServer
 * whose data folder gets an init.json first. Each test then checks the rendered screen text and
 * the recorded event strings.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace JalreRex.Tests
{
	public class StartTests
	{
		[Fact]
		public void HomeShowsAndSaysWhenTheServerIsUnreachable()
		{
			// Port 1 on loopback serves as a host with no server, so the start-up request fails.
			var phone = AppRun.Start("127.0.0.1:1");
			Assert.Contains("Type event hashtag to start snapping photos", phone.Screen());
			Assert.Contains("toast: Please check your internet connection", phone.Events);
		}

		[Fact]
		public void HomeShowsThePublicTagsOfTheServer()
		{
			using (var server = new EventServer())
			{
				// The file is written before AppRun.Start so the app reads these tags on start-up.
				File.WriteAllText(Path.Combine(server.Data, "init.json"), "{\"MinVersion\":2000,\"PublicTags\":[\"weddingjoy\",\"techfest\"]}");
				var phone = AppRun.Start(server.Host);
				var screen = phone.Screen();
				Assert.Contains("] weddingjoy", screen);
				Assert.Contains("] techfest", screen);
				Assert.DoesNotContain(phone.Events, e => e.StartsWith("toast:") || e.StartsWith("alert:"));
			}
		}

		[Fact]
		public void AnOutdatedVersionMustUpdateAndExits()
		{
			using (var server = new EventServer())
			{
				// A MinVersion of 9999 is high enough to trigger the update prompt.
				File.WriteAllText(Path.Combine(server.Data, "init.json"), "{\"MinVersion\":9999,\"PublicTags\":[]}");
				var phone = AppRun.Start(server.Host);
				Assert.True(phone.WaitFor("Update required!"));
				Assert.True(phone.Answer("Ok"));
				Assert.True(phone.WaitFor("exit: MainActivity"));
				Assert.Contains(phone.Events, e => e.StartsWith("uri: https://play.google.com/store/apps/details"));
			}
		}

		[Fact]
		public void AboutOpensTheContacts()
		{
			var phone = AppRun.Start("127.0.0.1:1");
			phone.Tap(6);
			var screen = phone.Screen();
			Assert.Contains("== ABOUT ==", screen);
			Assert.Contains("Version 2.4.6.4", screen);
			phone.Tap(1);
			phone.Tap(2);
			phone.Tap(3);
			var uris = phone.Events.Where(e => e.StartsWith("uri: ")).ToList();
			// Only the last three uri events are compared, in the order of taps 1, 2 and 3.
			Assert.Equal(new[] { "uri: tel:+6200 0000 0000", "uri: mailto:info@picstand.example", "uri: http://picstand.example/" }, uris.Skip(uris.Count - 3));
		}
	}
}
