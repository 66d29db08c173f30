/*
 * Entry activity of the Android app. OnCreate derives JalreRexApp's screen values from the display
 * metrics, rewrites the CONSTANT server URLs when the intent names a server, and creates the
 * FbManager before App loads. OnActivityResult answers a pending gallery pick with a stream or
 * null, and passes every other result to FbManager.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

using JalreRex.Droid.DependencyServices;
using JalreRex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace JalreRex.Droid
{
	public class REQUEST_CODE
	{
		public const int OPEN_GALLERY = 1;
	}

	/// <summary>
	/// The start: sets up Forms and the screen values, points the app at the server given in the
	/// Intent's "server" extra, and loads the App.
	/// </summary>
	public class MainActivity : FormsAppCompatActivity
	{
		public static MainActivity Instance { get; private set; }

		public TaskCompletionSource<Stream> PickImageTaskCompletionSource { get; set; }

		protected override void OnCreate(Bundle bundle)
		{
			Instance = this;
			base.OnCreate(bundle);

			Forms.Init(this, bundle);

			var metrics = Resources.DisplayMetrics;
			JalreRexApp.OS = "android";
			JalreRexApp.ScreenDensity = metrics.Density;
			// Width and height are in density-independent units: 1080x1920 pixels at density 3
			// give 360x640.
			JalreRexApp.ScreenResolution = new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			// 24 units are turned into pixels, which is 72 at density 3.
			JalreRexApp.StatusBarHeight = (int)(24 * metrics.Density);
			var width = JalreRexApp.ScreenResolution.Width;
			// The thresholds use the unit width: 360 gives MEDIUM, 600 or more gives LARGE, and
			// anything below 360 gives SMALL.
			JalreRexApp.ScreenType = width >= 600 ? SCREEN_TYPE.LARGE : (width >= 360 ? SCREEN_TYPE.MEDIUM : SCREEN_TYPE.SMALL);

			var server = Intent.GetStringExtra("server");
			if (!string.IsNullOrEmpty(server))
			{
				CONSTANT.DOMAIN = server;
				JalreRexApp.IsUseHttps = (CONSTANT.DOMAIN.ToLower() == "printhost.example");
				CONSTANT.APISERVER = (JalreRexApp.IsUseHttps ? "https://www." : "http://") + CONSTANT.DOMAIN + "/";
				CONSTANT.UPLOADS_PATH = (JalreRexApp.IsUseHttps ? "https://www." : "http://") + CONSTANT.DOMAIN + "/uploads/projects/";
			}

			// The constructor stores itself in FbManager.Instance, and OnActivityResult relies on
			// that for results that are not gallery picks.
			new FbManager(this);

			LoadApplication(new App());
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == REQUEST_CODE.OPEN_GALLERY && PickImageTaskCompletionSource != null)
			{
				if (resultCode == Result.Ok && data != null && data.Data != null)
				{
					// A copy resized like the captures, so the crop page knows the picture's size.
					var picked = System.IO.Path.Combine(PATH.TEMP_RAW, "picked.jpg");
					Directory.CreateDirectory(PATH.TEMP_RAW);
					using (var source = ContentResolver.OpenInputStream(data.Data))
					using (var copy = File.Create(picked))
						source.CopyTo(copy);
					new BitmapService().Resize(picked, 1200);
					// The open file stream goes to whoever awaits the pick, and nothing here
					// closes it.
					PickImageTaskCompletionSource.SetResult(File.OpenRead(picked));
				}
				else
					PickImageTaskCompletionSource.SetResult(null);
				return;
			}

			FbManager.Instance.OnActivityResult(requestCode, resultCode, data);
		}

		public void HideSystemUI()
		{
		}
	}
}
