using System.IO;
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
				server.AddEvent("fest", "techfest", new[] { "a.png", "b.png" }, new[] { "star.png" });
				var phone = AppRun.Start(server.Host);
				phone.Type(2, "techfest");
				Assert.True(phone.WaitFor("== CAMERA =="));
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
				phone.Type(2, "nosuchtag");
				Assert.True(phone.WaitFor("alert: Not Found!"));
				Assert.Contains("== HomePage ==", phone.Screen());
			}
		}

		[Fact]
		public void TheCaptureButtonSavesTheFrameAndOpensTheEditor()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "techfest", new[] { "a.png" });
				var phone = AppRun.Start(server.Host);
				phone.Type(2, "techfest");
				Assert.True(phone.WaitFor("<CaptureNormal>"));
				phone.Tap(5);
				Assert.True(phone.WaitFor("== ImageEditor =="));
				Assert.True(File.Exists(Path.Combine(PATH.TEMP_RAW, JalreRexApp.SessionId, JalreRexApp.SessionId + "_00.jpg")));
			}
		}
	}
}
