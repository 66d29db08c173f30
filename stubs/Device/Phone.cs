// Stand-in for the phone: it starts MainActivity the way Android does, prints the screen as text
// (page title, visible texts, numbered tappable items, entries and switches), shows toasts,
// alerts, started activities and opened uris, and takes typed touches and finger strokes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Runtime;
using JalreRex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace JalreRex.Device
{
	public class Phone
	{
		readonly List<string> events = new List<string>();
		List<Element> items = new List<Element>();

		public MainActivity Activity { get; private set; }

		/// <summary>Everything the device showed besides the pages, in order.</summary>
		public IReadOnlyList<string> Events { get { lock (events) return events.ToList(); } }

		/// <summary>Raised when the device shows a toast, alert, activity, uri or the like.</summary>
		public event Action<string> Shown;

		public Phone()
		{
			DeviceEvents.Shown += (kind, text) => Add(kind + ": " + text);
			PlatformHost.AlertShown += alert => Add("alert: " + alert.Title + " | " + alert.Message + " [" + string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
			UiThread.Failed += ex => Add("error: " + ex);
		}

		void Add(string line)
		{
			lock (events)
				events.Add(line);
			Shown?.Invoke(line);
		}

		/// <summary>Creates MainActivity with the server extra and calls OnCreate, on the UI thread.</summary>
		public void Start(string server, string camera = null)
		{
			DeviceEvents.CameraImage = camera;
			UiThread.Invoke(() =>
			{
				var activity = new MainActivity();
				activity.Intent = new Intent();
				if (!string.IsNullOrEmpty(server))
					activity.Intent.PutExtra("server", server);
				activity.Create(null);
				Activity = activity;
			});
			Settle();
		}

		/// <summary>Waits until the UI thread has had nothing to do for a moment.</summary>
		public void Settle(int quietMs = 300, int timeoutMs = 30000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			var quietSince = DateTime.UtcNow;
			while (DateTime.UtcNow < end)
			{
				if (!UiThread.IsIdle)
					quietSince = DateTime.UtcNow;
				else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs)
					return;
				Thread.Sleep(20);
			}
		}

		/// <summary>Waits until the screen or the events hold the text.</summary>
		public bool WaitFor(string text, int timeoutMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (DateTime.UtcNow < end)
			{
				if (Screen().Contains(text) || Events.Any(e => e.Contains(text)))
					return true;
				Thread.Sleep(50);
			}
			return false;
		}

		public Page ShownPage => PlatformHost.ShownPage;

		/// <summary>The screen as text; numbers the items that take touches.</summary>
		public string Screen()
		{
			return UiThread.Invoke(() =>
			{
				var sb = new StringBuilder();
				var found = new List<Element>();
				var page = PlatformHost.ShownPage;
				if (page == null)
					return "";
				sb.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
				if (page.IsBusy)
					sb.AppendLine("(busy)");
				if (page.Parent is TabbedPage tabs)
					foreach (var tab in tabs.Children)
						Number(sb, found, tab, "tab " + (tab.Title ?? tab.GetType().Name) + (tab == page ? " (shown)" : ""));
				Walk(page, sb, found);
				items = found;
				var alert = PlatformHost.Alert;
				if (alert != null)
					sb.AppendLine("ALERT " + alert.Title + " | " + alert.Message + " [" + string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
				return sb.ToString();
			});
		}

		static void Number(StringBuilder sb, List<Element> found, Element element, string text)
		{
			found.Add(element);
			sb.AppendLine("[" + found.Count + "] " + text);
		}

		static void Walk(Element element, StringBuilder sb, List<Element> found)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			switch (element)
			{
				case Entry entry:
					Number(sb, found, entry, "entry <" + entry.Placeholder + "> " + entry.Text);
					return;
				case Editor editor:
					Number(sb, found, editor, "editor <" + editor.Placeholder + "> " + editor.Text);
					return;
				case Switch sw:
					Number(sb, found, sw, "switch " + (sw.IsToggled ? "on" : "off"));
					return;
				case Button button:
					Number(sb, found, button, "button " + button.Text);
					return;
			}
			var inner = (element as Layout<View>)?.Children.OfType<Button>().FirstOrDefault(b => string.IsNullOrEmpty(b.Text) && b.IsVisible);
			if (inner != null)
			{
				var text = string.Join(" ", Texts(element));
				Number(sb, found, inner, string.IsNullOrWhiteSpace(text) ? "button " + ((element as Layout<View>).Children.OfType<Image>().FirstOrDefault()?.Source as FileImageSource)?.File : text);
				return;
			}
			if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
			{
				var text = string.Join(" ", Texts(view));
				var file = ((view as Image)?.Source as FileImageSource)?.File;
				Number(sb, found, view, !string.IsNullOrWhiteSpace(text) ? text : file != null ? "image " + System.IO.Path.GetFileName(file) : view.GetType().Name);
				return;
			}
			if (element is Label label && !string.IsNullOrWhiteSpace(label.Text))
				sb.AppendLine(Glyph(label));
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Walk(child, sb, found);
		}

		static IEnumerable<string> Texts(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				yield break;
			if (element is Label label && !string.IsNullOrWhiteSpace(label.Text))
				yield return Glyph(label);
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var text in Texts(child))
					yield return text;
		}

		static Dictionary<string, string> glyphs;

		/// <summary>An icon glyph is shown by its FAIcon name.</summary>
		static string Glyph(Label label)
		{
			if (glyphs == null)
				glyphs = typeof(JalreRex.Shared.FontAwesomeIcon).Assembly.GetType("JalreRex.Shared.FAIcon")?
					.GetFields(BindingFlags.Public | BindingFlags.Static)
					.Where(f => f.FieldType == typeof(string))
					.GroupBy(f => (string)f.GetValue(null) ?? "")
					.ToDictionary(g => g.Key, g => "<" + g.First().Name + ">") ?? new Dictionary<string, string>();
			return label is JalreRex.Shared.FontAwesomeIcon && glyphs.TryGetValue(label.Text, out var name) ? name : label.Text;
		}

		Element Item(int n)
		{
			if (items.Count == 0)
				Screen();
			if (n < 1 || n > items.Count)
				throw new ArgumentException("No item [" + n + "] on the screen");
			return items[n - 1];
		}

		public void Tap(int n)
		{
			var element = Item(n);
			UiThread.Invoke(() =>
			{
				switch (element)
				{
					// Clicked is raised directly, with no touch through the screen and no pressed
					// or released state.
					case Button button: ((IButtonController)button).SendClicked(); break;
					case Entry entry: entry.Focus(); break;
					case Page page when page.Parent is TabbedPage tabs: tabs.CurrentPage = page; break;
					case View view:
						foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
							tap.SendTapped(view);
						break;
				}
			});
			Settle();
		}

		/// <summary>Types into an entry or editor, then completes it as the Enter key does.</summary>
		public void Type(int n, string text)
		{
			var element = Item(n);
			UiThread.Invoke(() =>
			{
				if (element is Entry entry)
				{
					// The whole text is set in one step before Completed, not changed key by key
					// as typing would.
					entry.Text = text;
					entry.SendCompleted();
				}
				else if (element is Editor editor)
				{
					editor.Text = text;
					editor.SendCompleted();
				}
			});
			Settle();
		}

		public void Toggle(int n)
		{
			var sw = (Switch)Item(n);
			UiThread.Invoke(() => sw.IsToggled = !sw.IsToggled);
			Settle();
		}

		public void Swipe(SwipeDirection direction)
		{
			UiThread.Invoke(() =>
			{
				// Every swipe recognizer on the page for that direction fires, whatever its
				// position, unlike a real stroke, which reaches only the views under the finger.
				foreach (var (view, swipe) in Swipes(PlatformHost.ShownPage).Where(s => s.Item2.Direction == direction).ToList())
					swipe.SendSwiped(view, direction);
			});
			Settle();
		}

		static IEnumerable<(View, SwipeGestureRecognizer)> Swipes(Element element)
		{
			if (element is View view)
				foreach (var swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>())
					yield return (view, swipe);
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var found in Swipes(child))
					yield return found;
		}

		/// <summary>The hardware back button: the app gets it first, else the page is popped.</summary>
		public void Back()
		{
			UiThread.Invoke(() =>
			{
				var main = Application.Current.MainPage;
				// When nothing handles back, only an exit event is recorded and the activity keeps
				// running.
				if (!main.SendBackButtonPressed())
					Add("exit: back from the first page");
			});
			Settle();
		}

		/// <summary>A finger stroke in screen pixels: a touch down, a few moves and an up, through the screen's touch dispatch.</summary>
		public void Draw(float x1, float y1, float x2, float y2)
		{
			UiThread.Invoke(() =>
			{
				var screen = Activity.Window.DecorView;
				screen.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Down, 0, (0, x1, y1)));
				// The stroke is six events in all, one down, four evenly spaced moves and one up,
				// and carries no event times.
				for (int i = 1; i <= 4; i++)
					screen.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Move, 0, (0, x1 + (x2 - x1) * i / 4, y1 + (y2 - y1) * i / 4)));
				screen.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Up, 0, (0, x2, y2)));
			});
			Settle();
		}

		public bool Answer(string button)
		{
			var answered = UiThread.Invoke(() => PlatformHost.Answer(button));
			Settle();
			return answered;
		}

		public void Camera(string image)
		{
			DeviceEvents.CameraImage = image;
		}

		/// <summary>The gallery's answer: the picture, or a cancel when image is null.</summary>
		public void Pick(string image)
		{
			UiThread.Invoke(() =>
			{
				var request = Activity.PendingResults.LastOrDefault();
				if (request.Value == null)
					throw new InvalidOperationException("Nothing asked for a picture");
				if (string.IsNullOrEmpty(image))
					Activity.DeliverResult(request.Key, Android.App.Result.Canceled, null);
				else
					Activity.DeliverResult(request.Key, Android.App.Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(image))));
			});
			Settle();
		}
	}
}
