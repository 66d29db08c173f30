// Stand-in for Android.App, Android.Hardware and Android.Media of Mono.Android. The activity
// keeps its intent, window and pending requests; the camera is a plain device part (the front
// camera has no flash modes, the back one has off and torch; autofocus succeeds at once).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using SkiaSharp;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }

	public class DisplayMetrics
	{
		/// <summary>
		/// This stub always reports 1080x1920 at density 3, while Android reports the device's real
		/// metrics.
		/// </summary>
		public float Density { get; set; } = 3f;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
	}

	public class Resources
	{
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
	}

	public class Application
	{
		/// <summary>
		/// This stub returns the current activity, while Android's Application.Context is the
		/// application's own context, not an activity.
		/// </summary>
		public static Context Context => Activity.Current;
	}

	public class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }
		public string Text { get; private set; }

		public class Builder
		{
			readonly Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			public Builder SetContentTitle(string title) { notification.Title = title; return this; }
			public Builder SetContentText(string text) { notification.Text = text; return this; }
			/// <summary>
			/// This stub ignores the flag, while on Android it makes the notification close when
			/// tapped.
			/// </summary>
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Notification Build() => notification;
		}
	}

	/// <summary>Notifications show on the device screen.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			Android.Runtime.DeviceEvents.Show("notification", notification.Title + " | " + notification.Text);
		}
	}

	public class Activity : Context
	{
		public static Activity Current { get; private set; }

		public Activity()
		{
			Current = this;
			Android.Hardware.Camera.Reset();
			Window = new Android.Views.Window(this);
			Window.DecorView.Layout(0, 0, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
			LayoutInflater = new Android.Views.LayoutInflater(this);
		}

		public Intent Intent { get; set; } = new Intent();
		public Android.Views.Window Window { get; private set; }
		public Android.Views.LayoutInflater LayoutInflater { get; private set; }
		public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
		public Resources Resources { get; } = new Resources();

		/// <summary>Request codes started for a result and not answered yet, with their intents.</summary>
		public readonly List<KeyValuePair<int, Intent>> PendingResults = new List<KeyValuePair<int, Intent>>();

		/// <summary>Started by the device, as Android does.</summary>
		public void Create(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>The answer to a request, on the UI thread, as Android delivers it.</summary>
		public void DeliverResult(int requestCode, Result resultCode, Intent data)
		{
			PendingResults.RemoveAll(p => p.Key == requestCode);
			OnActivityResult(requestCode, resultCode, data);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			PendingResults.Add(new KeyValuePair<int, Intent>(requestCode, intent));
			StartActivity(intent);
		}

		public void RunOnUiThread(Action action)
		{
			if (Android.Runtime.UiThread.IsCurrent)
				action();
			else
				Android.Runtime.UiThread.Post(action);
		}

		public Android.Views.View FindViewById(int id) => Window.DecorView.FindViewById(id);

		public void Finish()
		{
			// This stub only reports the exit, while Android's Finish closes the activity.
			Android.Runtime.DeviceEvents.Show("exit", GetType().Name);
		}
	}
}

namespace Android.Hardware
{
	public enum CameraFacing { Back = 0, Front = 1 }

	public class Camera : Java.Lang.Object
	{
		public interface IAutoFocusCallback
		{
			void OnAutoFocus(bool success, Camera camera);
		}

		public interface IPictureCallback
		{
			void OnPictureTaken(byte[] data, Camera camera);
		}

		public interface IPreviewCallback
		{
		}

		public class Size
		{
			public Size(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; private set; }
			public int Height { get; private set; }
		}

		public class Parameters
		{
			internal Parameters(CameraFacing facing)
			{
				SupportedFlashModes = facing == CameraFacing.Back ? new List<string> { "off", "torch" } : null;
				FlashMode = facing == CameraFacing.Back ? "off" : null;
			}

			public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1280, 720), new Size(1920, 1080) };
			public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(3264, 2448) };
			public IList<string> SupportedFocusModes { get; } = new List<string> { "auto" };
			public IList<string> SupportedFlashModes { get; private set; }
			public string FlashMode { get; set; }
			public int ExposureCompensation { get; set; }
			public int MaxExposureCompensation => 12;
			public Size PreviewSize { get; private set; }
			public Size PictureSize { get; private set; }

			public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
			public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);

			internal Parameters Copy() => (Parameters)MemberwiseClone();
		}

		/// <summary>The camera that is open now, if any.</summary>
		public static Camera Opened { get; private set; }

		Parameters parameters;

		Camera(CameraFacing facing)
		{
			Facing = facing;
			parameters = new Parameters(facing);
		}

		public CameraFacing Facing { get; private set; }

		public static Camera Open(int cameraId)
		{
			if (Opened != null)
				throw new InvalidOperationException("Fail to connect to camera service");
			return Opened = new Camera((CameraFacing)cameraId);
		}

		public static Camera Open() => Open((int)CameraFacing.Back);

		/// <summary>A new start of the app holds no camera.</summary>
		internal static void Reset() => Opened = null;

		public Parameters GetParameters() => parameters.Copy();
		public void SetParameters(Parameters value) => parameters = value.Copy();
		public void SetPreviewTexture(Android.Graphics.SurfaceTexture surface) { }
		public void SetPreviewCallback(IPreviewCallback callback) { }
		public void SetDisplayOrientation(int degrees) { }
		public void EnableShutterSound(bool enabled) { }
		/// <summary>
		/// The preview calls do nothing in this stub, while Android starts and stops drawing frames
		/// to the preview surface.
		/// </summary>
		public void StartPreview() { }
		public void StopPreview() { }
		public void CancelAutoFocus() { }

		public void Release()
		{
			if (Opened == this)
				Opened = null;
		}

		/// <summary>Focus succeeds at once, on the UI thread.</summary>
		public void AutoFocus(IAutoFocusCallback callback)
		{
			if (callback == null)
				return;
			if (Android.Runtime.UiThread.IsCurrent)
				callback.OnAutoFocus(true, this);
			else
				Android.Runtime.UiThread.Post(() => callback.OnAutoFocus(true, this));
		}

		/// <summary>What the camera sees: DeviceEvents.CameraImage, or a plain generated frame.</summary>
		internal static Android.Graphics.Bitmap CurrentScene()
		{
			var path = Android.Runtime.DeviceEvents.CameraImage;
			if (!string.IsNullOrEmpty(path))
				return Android.Graphics.BitmapFactory.DecodeFile(path);
			var bmp = new SKBitmap(720, 1280, SKColorType.Rgba8888, SKAlphaType.Premul);
			bmp.Erase(new SKColor(90, 140, 200));
			return new Android.Graphics.Bitmap(bmp);
		}
	}
}

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnPreparedListener
		{
			void OnPrepared(MediaPlayer mp);
		}

		public bool Looping { get; set; }
	}

	public class ImageReader : Java.Lang.Object
	{
		/// <summary>
		/// This stub ignores the arguments, while Android's ImageReader uses them as the size,
		/// format and buffer count of its images.
		/// </summary>
		public static ImageReader NewInstance(int width, int height, Android.Graphics.ImageFormatType format, int maxImages) => new ImageReader();
	}
}

namespace Android.Media.Projection
{
	public class MediaProjection : Java.Lang.Object
	{
	}
}
