// Stand-in for the Android renderer of ZXing.Net.Mobile.Forms: while the view is scanning it
// decodes what the device's camera sees with ZXing.Net and raises OnScanResult.
using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Net.Mobile.Forms;

[assembly: ExportRenderer(typeof(ZXingScannerView), typeof(ZXing.Net.Mobile.Forms.Android.ZXingScannerViewRenderer))]

namespace ZXing.Net.Mobile.Forms.Android
{
	public class ZXingScannerViewRenderer : ViewRenderer<ZXingScannerView, global::Android.Views.View>
	{
		Timer timer;

		public ZXingScannerViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<ZXingScannerView> e)
		{
			if (Control == null)
				SetNativeControl(new global::Android.Views.View(Context));
			Update();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == ZXingScannerView.IsScanningProperty.PropertyName)
				Update();
		}

		void Update()
		{
			if (Element != null && Element.IsScanning && timer == null)
				timer = new Timer(_ => Scan(), null, 200, 500);
			else if ((Element == null || !Element.IsScanning) && timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}

		void Scan()
		{
			var element = Element;
			if (element == null || !element.IsScanning || !element.IsAnalyzing)
				return;
			var scene = global::Android.Hardware.Camera.CurrentScene();
			var pixels = scene.Native.Bytes;
			var source = new RGBLuminanceSource(pixels, scene.Width, scene.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
			scene.Recycle();
			var result = new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(source);
			if (result != null && element.IsScanning && element.IsAnalyzing)
				element.RaiseScanResult(result);
		}
	}
}
