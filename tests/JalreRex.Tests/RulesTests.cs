/*
 * Tests the app's event rules in a started app: how saved events in PATH.PROJECT are filtered and
 * replaced, how LoadProject refuses unsafe paths, reuses cached templates and handles failed
 * downloads and connections, and also AppTimer restarts and the file service's GetFiles filters.
 * OnUi runs an async job on the UI thread and blocks until it has a result. Event builds an event
 * that starts startDays from today and ends endDays from now.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using JalreRex.Interfaces;
using JalreRex.Model;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace JalreRex.Tests
{
	/// <summary>The rules the event jobs rest on, run inside a started app.</summary>
	public class RulesTests
	{
		/// <summary>
		/// GetAwaiter().GetResult() rethrows the job's own exception rather than wrapping it in an
		/// AggregateException.
		/// </summary>
		static T OnUi<T>(Func<Task<T>> work) => UiThread.Invoke(work).GetAwaiter().GetResult();

		static JalreRexProject Event(string url, int startDays, double endDays) =>
			new JalreRexProject { Url = url, Title = url, Date = DateTime.UtcNow.Date.AddDays(startDays), EndDate = DateTime.UtcNow.AddDays(endDays) };

		[Fact]
		public void SavedEventsKeepOnlyStartedUnexpiredOnesAndAnUnreadableFileIsEmpty()
		{
			AppRun.Start("127.0.0.1:1");
			Directory.CreateDirectory(PATH.DATA);
			// "now" started today and ends tomorrow, "later" starts tomorrow, "over" ended
			// yesterday, and "open" has no end date; only "now" is kept, so the event without an
			// end date is dropped as well.
			File.WriteAllText(PATH.PROJECT, JsonConvert.SerializeObject(new[] { Event("now", 0, 1), Event("later", 1, 2), Event("over", -2, -1), new JalreRexProject { Url = "open", Date = DateTime.UtcNow.Date } }));
			Assert.Equal(new[] { "now" }, OnUi(JalreRexApp.GetSavedProject).Select(p => p.Url));

			// A file that isn't JSON reads as an empty list instead of failing.
			File.WriteAllText(PATH.PROJECT, "not json");
			Assert.Empty(OnUi(JalreRexApp.GetSavedProject));
		}

		[Fact]
		public void AddingAnEventKeepsOneEntryPerUrlRestamped()
		{
			AppRun.Start("127.0.0.1:1");
			Directory.CreateDirectory(PATH.DATA);
			var old = Event("http://host/events/Fest", -3, 5);
			old.Date = DateTime.UtcNow.Date.AddDays(-3);
			File.WriteAllText(PATH.PROJECT, JsonConvert.SerializeObject(new[] { old, Event("http://host/events/other", 0, 5) }));
			// The URL differs from the saved one only in case. Saving replaces that entry, keeps
			// the new URL's spelling, and stamps Date with today even though the event began three
			// days ago.
			OnUi(() => JalreRexApp.AddProject(Event("http://HOST/events/fest", -3, 5)));
			var saved = OnUi(JalreRexApp.GetSavedProject);
			Assert.Equal(2, saved.Count);
			var fest = saved.Single(p => p.Url.ToLower() == "http://host/events/fest");
			Assert.Equal("http://HOST/events/fest", fest.Url);
			Assert.Equal(DateTime.UtcNow.Date, fest.Date);
		}

		static bool Load(EventServer server, string folder)
		{
			// LoadProject reads the event at JalreRexApp.Project's URL, so Load sets that first.
			JalreRexApp.Project = new JalreRexProject { Url = "http://" + server.Host + "/events/" + folder };
			return OnUi(() => JalreRexApp.LoadProject());
		}

		[Fact]
		public void LoadingRefusesPathsInTheEventAndDropsSuchTemplates()
		{
			using (var server = new EventServer())
			{
				// An idProject of "../evil" would put the event's folder outside PATH.DATA, and
				// the whole load fails with a toast.
				server.AddEvent("evil", "evil", new[] { "a.png" }, idProject: "../evil");
				// Of these template names only the plain "good.png" is kept; names with directory
				// parts are dropped and the load still succeeds.
				server.AddEvent("mixed", "mixed", new[] { "../../x.png", "good.png", "sub/y.png" });
				var phone = AppRun.Start(server.Host);

				Assert.False(Load(server, "evil"));
				Assert.Contains("toast: Make sure your project URL is correct", phone.Events);

				Assert.True(Load(server, "mixed"));
				Assert.Equal(new[] { Path.Combine(PATH.DATA, "mixed", "templates", "good.png") }, JalreRexApp.TemplatePath);
			}
		}

		[Fact]
		public void LoadingAgainReusesCachedTemplatesWhateverTheirCase()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "fest", new[] { "Frame.PNG" });
				AppRun.Start(server.Host);
				Assert.True(Load(server, "fest"));
				var cached = Path.Combine(PATH.DATA, "fest", "templates", "Frame.PNG");
				// The cached file is renamed to lower case and removed from the server, so the
				// second load can succeed only by matching the cached copy whatever its case.
				File.Move(cached, Path.Combine(PATH.DATA, "fest", "templates", "frame.png"));
				File.Delete(Path.Combine(server.Data, "fest", "Frame.PNG"));

				Assert.True(Load(server, "fest"));
				Assert.Equal(new[] { Path.Combine(PATH.DATA, "fest", "templates", "frame.png") }, JalreRexApp.TemplatePath);
				Assert.Single(JalreRexApp.TemplateImages);
			}
		}

		[Fact]
		public void AFailedTemplateDownloadEndsTheLoad()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("fest", "fest", new[] { "a.png" });
				// An empty file on the server counts as a failed template download.
				File.WriteAllBytes(Path.Combine(server.Data, "fest", "a.png"), new byte[0]);
				var phone = AppRun.Start(server.Host);
				Assert.False(Load(server, "fest"));
				Assert.Contains("toast: Fail download template image!", phone.Events);
				Assert.Null(JalreRexApp.LastTemplateDownloaded);
			}
		}

		[Fact]
		public void AFailedLoadDropsOnlyThatSavedEvent()
		{
			var phone = AppRun.Start("127.0.0.1:1");
			Directory.CreateDirectory(PATH.DATA);
			File.WriteAllText(PATH.PROJECT, JsonConvert.SerializeObject(new[] { Event("http://127.0.0.1:1/events/fest", 0, 1), Event("http://127.0.0.1:1/events/other", 0, 1) }));
			JalreRexApp.Project = new JalreRexProject { Url = "http://127.0.0.1:1/events/fest" };
			// The load is started without waiting and its result is read only after the offline
			// alert has been handled.
			var loading = UiThread.Invoke(() => JalreRexApp.LoadProject());
			AppRun.Alert(phone, "alert: You are offline!");
			Assert.False(loading.GetAwaiter().GetResult());
			// Only the event that failed is removed from the saved list; the other one stays.
			Assert.Equal(new[] { "http://127.0.0.1:1/events/other" }, OnUi(JalreRexApp.GetSavedProject).Select(p => p.Url));

			// A refusal with an empty body drops that event the same way.
			using (var refusing = new RawServer(404, ""))
			{
				var url = "http://" + refusing.Host + "/events/gone";
				File.WriteAllText(PATH.PROJECT, JsonConvert.SerializeObject(new[] { Event(url, 0, 1), Event("http://127.0.0.1:1/events/other", 0, 1) }));
				JalreRexApp.Project = new JalreRexProject { Url = url };
				Assert.False(OnUi(() => JalreRexApp.LoadProject()));
				Assert.Equal(new[] { "http://127.0.0.1:1/events/other" }, OnUi(JalreRexApp.GetSavedProject).Select(p => p.Url));
			}
		}

		[Fact]
		public void AnUpdatedEventDownloadsItsTemplatesAgainAfterAnotherEvent()
		{
			using (var server = new EventServer())
			{
				server.AddEvent("old", "old", new[] { "frame.png" });
				server.AddEvent("new", "new", new[] { "other.png" });
				var newEvent = Path.Combine(server.Data, "new", "event.json");
				// "new" is dated March, after the February date that "old" receives below.
				File.WriteAllText(newEvent, File.ReadAllText(newEvent).Replace("\"LastUpdateDate\":\"2026-01-01", "\"LastUpdateDate\":\"2026-03-01"));
				AppRun.Start(server.Host);
				Assert.True(Load(server, "old"));
				var oldEvent = Path.Combine(server.Data, "old", "event.json");
				// "old" now carries a newer update date than when its templates were cached, and a
				// green frame replaces its file on the server.
				File.WriteAllText(oldEvent, File.ReadAllText(oldEvent).Replace("\"LastUpdateDate\":\"2026-01-01", "\"LastUpdateDate\":\"2026-02-01"));
				// Written beside and moved in place: the server may still hold the old file open.
				File.Move(AppRun.Picture(Path.Combine(server.Data, "old", "frame.new"), 12, 18, SkiaSharp.SKColors.Green, SkiaSharp.SKColors.Green), Path.Combine(server.Data, "old", "frame.png"), true);
				Assert.True(Load(server, "new"));

				Assert.True(Load(server, "old"));
				// Pixel (6,16) of the cached template must be green, which shows that old's frame
				// was downloaded again.
				AppRun.Pixels(JalreRexApp.TemplatePath.Single(), (6, 16, SkiaSharp.SKColors.Green));
			}
		}

		[Fact]
		public void ATimerStoppedAndStartedAgainKeepsTicking()
		{
			AppRun.Start("127.0.0.1:1");
			int ticks = 0;
			JalreRex.Shared.AppTimer timer = null;
			UiThread.Invoke(() =>
			{
				// The callback counts ticks, and the timer is created and started on the UI
				// thread.
				timer = new JalreRex.Shared.AppTimer(TimeSpan.FromMilliseconds(100), () => ticks++);
				timer.Start();
				timer.Stop();
				timer.Start();
			});
			// Two ticks within three seconds show that a stop followed by a start leaves the timer
			// running.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => System.Threading.Volatile.Read(ref ticks) >= 2, 3000));
			UiThread.Invoke(() => timer.Stop());
		}

		[Fact]
		public void GetFilesFiltersByStartAndContentAndAMissingFolderIsEmpty()
		{
			AppRun.Start("127.0.0.1:1");
			var dir = Path.Combine(PATH.TEMP, "files");
			Directory.CreateDirectory(dir);
			foreach (var name in new[] { "abc.jpg", "xabc.jpg", "Abc.png", "zzz.txt" })
				File.WriteAllText(Path.Combine(dir, name), "");
			var fo = DependencyService.Get<IFileOperations>();
			// With no filter every file comes back; ordinal order sorts "Abc.png" first because
			// upper case comes before lower case.
			Assert.Equal(new[] { "Abc.png", "abc.jpg", "xabc.jpg", "zzz.txt" }, fo.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal));
			// StartWith matches by case here, so "Abc.png" is left out; Contains also matches
			// "xabc.jpg".
			Assert.Equal(new[] { "abc.jpg" }, fo.GetFiles(dir, "abc", FILENAME_FILTER.StartWith));
			Assert.Equal(new[] { "abc.jpg", "xabc.jpg" }, fo.GetFiles(dir, "abc", FILENAME_FILTER.Contains).OrderBy(f => f));
			// A missing folder gives an empty list, and GetFileContain returns an empty string for
			// it.
			Assert.Empty(fo.GetFiles(Path.Combine(dir, "missing")));
			Assert.Equal("", ((JalreRex.Droid.DependencyServices.FileOperations)fo).GetFileContain("abc", Path.Combine(dir, "missing")));
		}
	}
}
