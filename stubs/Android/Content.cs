// Stand-in for Android.Content, Android.Net, Android.OS, Android.Provider, Android.Util and the
// support FileProvider of Mono.Android: intents, bundles and uris hold their data; the clipboard
// keeps its clip; PackageManager reads the app's AndroidManifest.xml; ContentResolver opens the
// uris that FileProvider and the gallery give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string NotificationService = "notification";
		static readonly ClipboardManager clipboard = new ClipboardManager();
		static readonly Android.App.NotificationManager notifications = new Android.App.NotificationManager();

		public virtual Context ApplicationContext => this;
		public string PackageName => PM.PackageManager.Manifest.Attribute("package")?.Value;
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		public Res.AssetManager Assets { get; } = new Res.AssetManager();
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public object GetSystemService(string name)
		{
			// Only the clipboard and notification names give a service here; any other name gives
			// null, while Android also serves many others, such as the window or connectivity
			// services.
			return name == ClipboardService ? clipboard : name == NotificationService ? notifications : (object)null;
		}

		public virtual void StartActivity(Intent intent)
		{
			Android.Runtime.DeviceEvents.StartActivity(intent);
		}

		public void SendBroadcast(Intent intent)
		{
			// The intent's text is only reported as a "broadcast" event and no receiver gets it,
			// while Android delivers it to every matching registered receiver.
			Android.Runtime.DeviceEvents.Show("broadcast", intent.ToString());
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent(string action, Android.Net.Uri data = null)
		{
			Action = action;
			Data = data;
		}

		public string Action { get; private set; }
		public string Type { get; private set; }
		public Android.Net.Uri Data { get; set; }

		/// <summary>Run when the intent is started: how a stand-in service answers it.</summary>
		public Action<Android.App.Activity> OnStarted { get; set; }

		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }
		public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public override string ToString()
		{
			var parts = new List<string> { Action };
			if (Type != null) parts.Add("type=" + Type);
			if (Data != null) parts.Add("data=" + Data);
			parts.AddRange(extras.Where(e => e.Value != null).Select(e => e.Key.Split('.').Last().ToLower() + "=" + e.Value));
			return string.Join(" ", parts.Where(p => p != null));
		}
	}

	public class ClipData : Java.Lang.Object
	{
		public string Label { get; private set; }
		public string Text { get; private set; }

		public static ClipData NewPlainText(string label, string text) => new ClipData { Label = label, Text = text };
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}

	public class ContentResolver : Java.Lang.Object
	{
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			// The uri's stored file path is opened directly, with no content provider involved,
			// while Android asks the provider that owns the uri's authority for the stream.
			return File.OpenRead(uri.FilePath);
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string name)
		{
			return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", name));
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags { MetaData = 128 }

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; set; }
		public string VersionName { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		internal static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

		/// <summary>
		/// The package name and flags are ignored, and the app's own manifest is always read, while
		/// Android looks up the named package and throws NameNotFoundException when it is not
		/// installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var m = Manifest;
			return new PackageInfo
			{
				VersionCode = int.Parse(m.Attribute(android + "versionCode").Value),
				VersionName = m.Attribute(android + "versionName")?.Value
			};
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string value;

		Uri(string value, string filePath)
		{
			this.value = value;
			FilePath = filePath;
		}

		/// <summary>The file behind a file or content uri.</summary>
		internal string FilePath { get; private set; }

		public static Uri Parse(string value) => new Uri(value, value.StartsWith("file://") ? value.Substring(7) : value);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
		internal static Uri Content(string authority, string path) => new Uri("content://" + authority + "/" + path.TrimStart('/'), path);

		public override string ToString() => value;
	}
}

namespace Android.OS
{
	/// <summary>The saved state handed to OnCreate; the app keeps none.</summary>
	public class Bundle : Java.Lang.Object
	{
	}

	public static class Environment
	{
		public const string DirectoryDcim = "DCIM";
		public static string ExternalStorage = "/storage/emulated/0";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(ExternalStorage, type));
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
			}
		}
	}
}

namespace Android.Support.V4.Content
{
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
		{
			return Android.Net.Uri.Content(authority, file.AbsolutePath);
		}
	}
}

namespace Android.Util
{
	public class Size : Java.Lang.Object
	{
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
	}
}
