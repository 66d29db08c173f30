// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets a headless Device.PlatformServices
// (one UI thread, timers, OpenUri to the device), LoadApplication shows MainPage, pages get
// Appearing and Disappearing as the shown page changes, alerts go to the device, and every
// element of the shown page whose type has an ExportRenderer gets its renderer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}

	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new HeadlessPlatformServices();
			Device.Info = new HeadlessDeviceInfo(activity);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			if (!IsInitialized)
				Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
			IsInitialized = true;
		}

		class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class HeadlessDeviceInfo : DeviceInfo
		{
			readonly Android.App.DisplayMetrics metrics;

			public HeadlessDeviceInfo(Android.App.Activity activity)
			{
				metrics = activity.Resources.DisplayMetrics;
			}

			public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
			public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			public override double ScalingFactor => metrics.Density;
		}

		class HeadlessTicker : Ticker
		{
			Timer timer;

			protected override void EnableTimer()
			{
				timer = new Timer(_ => UiThread.Post(() => SendSignals(16)), null, 16, 16);
			}

			protected override void DisableTimer()
			{
				timer?.Dispose();
				timer = null;
			}
		}

		/// <summary>The app's isolated storage, kept in a folder.</summary>
		class FolderStorage : IIsolatedStorageFile
		{
			readonly string root;

			public FolderStorage(string root)
			{
				this.root = root;
				Directory.CreateDirectory(root);
			}

			string Full(string path) => Path.Combine(root, path.TrimStart('/'));

			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}

		class HeadlessPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !UiThread.IsCurrent;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// The theme is always Light here, while Android follows the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);
			public Ticker CreateTicker() => new HeadlessTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input)
			{
				using (var md5 = MD5.Create())
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			}

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					// These are fixed sizes that ignore the element type and useOldSizes, while
					// the Android platform picks sizes by both.
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Large: return 22;
					default: return 18;
				}
			}

			public Color GetNamedColor(string name) => Color.Default;

			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				using (var client = new HttpClient())
					return new MemoryStream(await client.GetByteArrayAsync(uri));
			}

			public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Path.GetTempPath(), "jalrerex-isolated"));

			/// <summary>
			/// The uri is only reported as a "uri" device event, while Android starts an activity
			/// to view it.
			/// </summary>
			public void OpenUriAction(Uri uri) => DeviceEvents.Show("uri", uri.ToString());

			/// <summary>The callback runs on the UI thread, again after each interval while it returns true.</summary>
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => UiThread.Post(() =>
				{
					bool again;
					// A callback that throws just stops the timer here, while on Android the
					// exception is not caught.
					try { again = callback(); }
					catch { again = false; }
					if (again)
						timer.Change(interval, Timeout.InfiniteTimeSpan);
					else
						timer.Dispose();
				}), null, interval, Timeout.InfiniteTimeSpan);
			}

			public void QuitApplication() => DeviceEvents.Show("exit", "");

			/// <summary>
			/// Every view measures as 100 by 40 here, whatever its content or constraints, while
			/// Android measures the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; private set; }
		public TElement NewElement { get; private set; }
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color color)
		{
			if (color.IsDefault)
				return global::Android.Graphics.Color.Black;
			return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
		}
	}

	/// <summary>A renderer as the platform drives it.</summary>
	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }
		void SetElement(VisualElement element);
		global::Android.Views.View View { get; }
	}

	public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
	{
		public VisualElementRenderer(Context context) : base(context)
		{
		}

		public VisualElementRenderer() : base(Forms.Context)
		{
		}

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		public global::Android.Views.View View => this;
		protected virtual global::Android.Views.View EffectControl => this;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TElement)element;
			if (Element != null)
				Element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
			if (Element != null)
				Element.EffectControlProvider = this;
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			if (effect is PlatformEffect platformEffect)
			{
				platformEffect.SetContainer(this);
				platformEffect.SetControl(EffectControl);
			}
		}
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		public ViewRenderer(Context context) : base(context)
		{
		}

		public ViewRenderer()
		{
		}

		public TNativeView Control { get; private set; }
		protected override global::Android.Views.View EffectControl => (global::Android.Views.View)Control ?? this;

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			AddView(control);
		}
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
		public PageRenderer(Context context) : base(context)
		{
		}

		public PageRenderer()
		{
		}
	}

	public class FrameRenderer : VisualElementRenderer<Frame>
	{
		public FrameRenderer(Context context) : base(context)
		{
		}

		public FrameRenderer()
		{
		}
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		public LabelRenderer(Context context) : base(context)
		{
		}

		public LabelRenderer()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			// Only Text reaches the TextView, both at attach time and on later changes, while the
			// Android LabelRenderer also carries font, colour, alignment and formatted text.
			if (Control == null && e.NewElement != null)
				SetNativeControl(new global::Android.Widget.TextView(Context));
			if (e.NewElement != null)
				Control.Text = e.NewElement.Text;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Label.TextProperty.PropertyName)
				Control.Text = Element.Text;
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
	{
		public EntryRenderer(Context context) : base(context)
		{
		}

		public EntryRenderer()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			// Only an empty EditText is created, and no text, placeholder or edits pass between it
			// and the Entry, unlike the Android EntryRenderer, which keeps them in step.
			if (Control == null && e.NewElement != null)
				SetNativeControl(new global::Android.Widget.EditText(Context));
		}
	}

	public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
	{
	}

	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		/// <summary>Shows the application's MainPage.</summary>
		public void LoadApplication(Application application)
		{
			PlatformHost.Load(application, this);
		}
	}

	/// <summary>
	/// Follows the shown page after each piece of UI work: Appearing and Disappearing, platform
	/// enabling, alerts, and renderers for the elements that have one.
	/// </summary>
	public static class PlatformHost
	{
		static readonly ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
		static readonly List<IVisualElementRenderer> attached = new List<IVisualElementRenderer>();
		static readonly object subscriber = new object();
		static Application application;
		static global::Android.App.Activity activity;

		public static Page ShownPage { get; private set; }

		/// <summary>The alert that shows, if any.</summary>
		public static AlertArguments Alert { get; private set; }

		/// <summary>Raised on the UI thread when an alert shows.</summary>
		public static event Action<AlertArguments> AlertShown;

		internal static void Load(Application app, global::Android.App.Activity owner)
		{
			application = app;
			activity = owner;
			ShownPage = null;
			Alert = null;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => UiThread.Post(() =>
			{
				Alert = args;
				args.Result.Task.ContinueWith(t => { if (Alert == args) Alert = null; });
				AlertShown?.Invoke(args);
			}));
			UiThread.Idle -= Refresh;
			UiThread.Idle += Refresh;
			UiThread.Post(() => { });
		}

		/// <summary>Answers the alert that shows with one of its buttons.</summary>
		public static bool Answer(string button)
		{
			var alert = Alert;
			if (alert == null || (!string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase) && !string.Equals(button, alert.Cancel, StringComparison.OrdinalIgnoreCase)))
				return false;
			Alert = null;
			alert.SetResult(string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
			return true;
		}

		public static IVisualElementRenderer GetRenderer(Element element) => renderers.TryGetValue(element, out var r) ? r : null;

		static Page Shown(Page page)
		{
			switch (page)
			{
				case NavigationPage nav: return nav.CurrentPage == null ? nav : Shown(nav.CurrentPage);
				case TabbedPage tabs: return tabs.CurrentPage == null ? tabs : Shown(tabs.CurrentPage);
				default: return page;
			}
		}

		static void Refresh()
		{
			var main = application?.MainPage;
			if (main == null)
				return;
			var page = Shown(main);
			if (page != ShownPage)
			{
				var old = ShownPage;
				ShownPage = page;
				if (old != null)
					((IPageController)old).SendDisappearing();
				for (Element e = page; e != null; e = e.Parent)
					if (e is VisualElement ve)
						ve.IsPlatformEnabled = true;
				((IPageController)page).SendAppearing();
			}
			CreateRenderers(page);
			DetachGone(main);
		}

		/// <summary>Renderers whose page left the app are detached from the window.</summary>
		static void DetachGone(Page main)
		{
			var pages = new HashSet<Element>();
			void Add(Page p)
			{
				if (p == null || !pages.Add(p))
					return;
				if (p is NavigationPage nav)
					foreach (var child in nav.Navigation.NavigationStack)
						Add(child);
				if (p is MultiPage<Page> multi)
					foreach (var child in multi.Children)
						Add(child);
			}
			Add(main);
			foreach (var renderer in attached.ToList())
			{
				Element e = renderer.Element;
				while (e != null && !(e is Page))
					e = e.Parent;
				if (e == null || !pages.Contains(e))
				{
					attached.Remove(renderer);
					renderer.View.DetachFromWindow();
				}
			}
		}

		static void CreateRenderers(Element element)
		{
			if (element is VisualElement visual && !renderers.TryGetValue(element, out _))
			{
				var type = Registrar.Registered.GetHandlerType(element.GetType());
				// A renderer is made only for a registered type outside the Forms assembly, so
				// built-in elements get none here, while Android gives every visual element a
				// renderer.
				if (type != null && type.Assembly != typeof(Element).Assembly && typeof(IVisualElementRenderer).IsAssignableFrom(type))
				{
					var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null);
					var renderer = (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { activity }) : Activator.CreateInstance(type, true));
					renderers.Add(element, renderer);
					attached.Add(renderer);
					visual.IsPlatformEnabled = true;
					renderer.SetElement(visual);
					var metrics = activity.Resources.DisplayMetrics;
					// Each renderer is laid out over the whole screen in pixels, not over its
					// element's bounds as Android lays them out.
					renderer.View.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
				}
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				CreateRenderers(child);
		}
	}
}
