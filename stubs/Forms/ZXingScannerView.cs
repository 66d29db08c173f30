// Stand-in for the ZXing.Net.Mobile.Forms package, which no registry here serves. Only the
// members BarcodePage calls; the decoding renderer lives in stubs/Android.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
	public class ZXingScannerView : View
	{
		public delegate void ScanResultDelegate(Result result);

		public event ScanResultDelegate OnScanResult;

		/// <summary>Raised by AutoFocus for the platform renderer.</summary>
		public event EventHandler AutoFocusRequested;

		public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
		public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

		public bool IsScanning
		{
			get { return (bool)GetValue(IsScanningProperty); }
			set { SetValue(IsScanningProperty, value); }
		}

		public bool IsAnalyzing
		{
			get { return (bool)GetValue(IsAnalyzingProperty); }
			set { SetValue(IsAnalyzingProperty, value); }
		}

		public void AutoFocus()
		{
			AutoFocusRequested?.Invoke(this, EventArgs.Empty);
		}

		public void RaiseScanResult(Result result)
		{
			OnScanResult?.Invoke(result);
		}
	}
}
