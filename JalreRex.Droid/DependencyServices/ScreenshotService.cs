/*
 * Captures the current activity's window as a bitmap, scales and crops it to a fixed 1200x1800
 * image, and passes it to Helpers.CreateFinalFile, returning that call's result. The constructor
 * stores itself and the current activity in static fields that CaptureScreen reads, so it must run
 * before any capture. The parameterless Stream overload returns null.
 */
using System;

using JalreRex.Interfaces;

using Android.Graphics;
using JalreRex.Model;
using Xamarin.Forms;
using System.IO;

using System.Threading.Tasks;
using JalreRex.Shared;
using Android.Media.Projection;
using Android.Media;
using Android.App;
using Android.Util;
using Context = Android.Content.Context;
using Android.Content;

[assembly: Dependency (typeof(JalreRex.Droid.DependencyServices.ScreenshotService))]
namespace JalreRex.Droid.DependencyServices
{
    public class ScreenshotService : IScreenshotService
    {
		
		public static ScreenshotService Instance;

		public static Activity Activity { get; set; }
		public MediaProjection mediaProjection{ get; set; }      
        /// <summary>
        /// Sized from JalreRexApp.ScreenResolution when the service is created, so the resolution
        /// must be set before first use.
        /// </summary>
        ImageReader mImageReader = Android.Media.ImageReader.NewInstance((int)JalreRexApp.ScreenResolution.Width, (int)JalreRexApp.ScreenResolution.Height, Android.Graphics.ImageFormatType.Rgb565, 2);

		public ScreenshotService()
		{
			Instance = this;

			ScreenshotService.Activity = (Android.App.Activity)Forms.Context;

		}

        public async Task<string> CaptureScreen(string filename_prefix = "",bool async = false)
        {

			ImageSize orgSize = JalreRexApp.ImageSize;
			Rectangle rect = JalreRexApp.ScreenResolution;
			int width = 1200;			// 300 * 4
			int height = 1800;			// 450 * 4

			var view = Activity.Window.DecorView;
			view.DrawingCacheEnabled = true;

			view.BuildDrawingCache (true);

			var bmp = view.GetDrawingCache (true);

			// Scales the capture so the app image area becomes 1200 px wide. For example, a screen
			// width of 1080 with an image width of 900 gives newWidth 1440. The bitmap is resized
			// by the same ratio, and then the central 1200 px are cut out, starting just below the
			// scaled status bar (leftPadding 120).
			double newWidth = width * rect.Width / orgSize.W;
			double ratio2 = newWidth / bmp.Width;
			double newHeight = bmp.Height * ratio2;  

			bmp = Helpers.ResizeImage(bmp, (int)newWidth, (int)newHeight );
			double leftPadding = ( newWidth - width)/2;
 
  			bmp = Bitmap.CreateBitmap (bmp, (int)leftPadding, (int)(JalreRexApp.StatusBarHeight * ratio2), width, height);

			string ret = await Helpers.CreateFinalFile (bmp, filename_prefix,"" ,async);
			view.DestroyDrawingCache ();
			return ret;
        }

		public Stream CaptureScreen()
		{


			return null;

		}
    }
}
