/*
 * Shows a full-screen QR scanner every time the page appears and acts on the first decoded text.
 * The text is first tried as a JSON project. If that works, the project is recorded and loaded,
 * and then the camera page opens, or this page is popped if loading fails. If it does not parse,
 * the raw text is kept as the barcode URL; text containing either app domain opens the photos
 * page, and anything else shows an alert and returns to the home page.
 */
using System;

using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;
using ZXing;
using JalreRex.Model;
using JalreRex.Interfaces;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using LinqToTwitter;


namespace JalreRex.Views
{
	class BarcodePage : BaseContentPage
	{
		/// <summary>
		/// Current scanner view; it is set to null once a result is handled, which blocks repeated
		/// results and ends the autofocus timer.
		/// </summary>
		ZXingScannerView zxing;

		public BarcodePage() : base (true)
		{
			this.Title = "SCAN QRCODE";
		}

		async void StartScan()
		{			
			zxing = new ZXingScannerView { 
				HorizontalOptions=LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.FillAndExpand
			};

			var rootPanel = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			rootPanel.Children.Add (zxing);
			Content = rootPanel;
			zxing.IsScanning = true;

			var view = zxing;
			// Fires every three seconds, asking the scanner to refocus while it is still scanning.
			Device.StartTimer(
				new TimeSpan(0, 0, 0, 3),
				() =>
				{
					// The timer ends once a result clears the view or a later appearance
					// builds a new one.
					if(zxing!=view)
						return false;

					if (zxing.IsScanning)
					{
						// Autofocus
						zxing.AutoFocus();
					}

					// Returning true will ensure the underlying timer restarts
					return true;
				}
			);


			zxing.OnScanResult += (result) => 
				Device.BeginInvokeOnMainThread(async () =>
					{
						// Several results can be queued before the main thread runs; the first
						// nulls the field, so later ones return here.
						if (zxing == null)
							return;
						zxing.IsAnalyzing = false;
						zxing.IsScanning = false;
						zxing.IsVisible = false;
						zxing = null;

						await ExecuteResult(result.Text);

					});

		}


		async Task ExecuteResult(string code)
		{
			JalreRexProject JalrerexProject = null;
			try
			{
				JalrerexProject = JsonConvert.DeserializeObject<JalreRexProject>(code);
			}
			catch (Exception)
			{
				// Only a text that fails to parse as JSON is stored as the barcode URL that the
				// domain check below inspects.
				JalreRexApp.BarcodeUrl = code;
			}

			if (JalrerexProject != null)
			{
				//Add to LastProjects
				await JalreRexApp.AddProject (JalrerexProject);
				JalreRexApp.Project = JalrerexProject;
				// The busy flag covers only the project load, so the page shows as busy while the
				// load runs.
				IsBusy = true;
				var result = await JalreRexApp.LoadProject (true, JalrerexProject.QrData);
				IsBusy = false;
				if (result == true)
					await JalreRexApp.Navigation.PushAsync (new CameraPage ());
				else
					await JalreRexApp.Navigation.PopAsync ();

			}
			else if (JalreRexApp.BarcodeUrl.Contains (CONSTANT.DOMAIN) || JalreRexApp.BarcodeUrl.Contains (CONSTANT.SHORT_DOMAIN)) 
			{
				JalreRexApp.IsPhotoLoaded = false;
				await JalreRexApp.Navigation.PushAsync (new PhotosPage ());

			} 
			else
			{
				await DisplayAlert("Sorry!", "Unrecognized format", "OK");
				App.Instance.ClearNavigationAndGoToPage(new HomePage());

			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			try{
				// Set before scanning starts, so the flag is already set when the scan begins on
				// this appearance.
				JalreRexApp.IsFromScannerPage = true;
				StartScan ();
			}catch (Exception ex)
			{
				JalreRexApp.ShowMessage (ex.Message);
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}

	}
}
