/*
 * Each time the page appears, it syncs history with the server, reads the saved history items and
 * rebuilds a scrollable list of them. If the sync reports Unauthorized, a tappable login prompt is
 * placed above the list. Tapping an item sets shared app flags and a barcode URL, then opens the
 * photos page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Xamarin.Forms;

using JalreRex.Interfaces;
using JalreRex.Model;

namespace JalreRex.Views
{
	class HistoryPage : BaseContentPage
	{
		/// <summary>
		/// Starts false and changes only when the sync returns a status. A sync with no status
		/// keeps the previous value, so on first load it still shows the login prompt.
		/// </summary>
		bool isLoggedIn;

		/// <summary>
		/// Set-only; the constructor stores the most recently created page here.
		/// </summary>
		static HistoryPage instance;
		public static HistoryPage Instance
		{
			set { instance = value; }
		}

		/// <summary>
		/// Shows an empty layout and stays busy until LoadHistories replaces the view.
		/// </summary>
		public HistoryPage() : base (true)
		{
			Instance = this;
			Title = "YOUR HISTORY";
			IsBusy = true;
			SetView(new StackLayout());
		}

		/// <summary>
		/// Async void, so callers cannot await it or see its errors; the catch below handles all
		/// failures.
		/// </summary>
		async void LoadHistories()
		{
			try
			{
				var resultSync = await JalreRexApp.SyncHistory();
				if (resultSync.HasValue)
				{
					#region //Check token expired
					// Only Unauthorized counts as logged out; any other returned status counts as
					// logged in.
					switch (resultSync)
					{
						case HttpStatusCode.Unauthorized:
							isLoggedIn = false;
							break;
						default:
							isLoggedIn = true;
							break;
					}
					#endregion
				}

				var histories = await JalreRexApp.GetSavedHistory();
				var scrollView = new ScrollView() { Orientation = ScrollOrientation.Vertical };
				var stlContent = new StackLayout { Margin = 10 };
				//show if user has not logged in
				if (!isLoggedIn)
				{
					#region //Box Register
					var stlLoginRegisterBox = new StackLayout { BackgroundColor = CONSTANT.MAINCOLOR, VerticalOptions = LayoutOptions.Start };
					{
						var stlLoginRegisterButton = new Label { Text = "Please login to save your history online", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
						stlLoginRegisterButton.VerticalOptions = LayoutOptions.Center;
						stlLoginRegisterButton.TextColor = Color.White;
						stlLoginRegisterButton.Margin = new Thickness(10, 10);
						stlLoginRegisterBox.Children.Add(stlLoginRegisterButton);
						stlContent.Children.Add(stlLoginRegisterBox);
					}

					//clicked on stlLoginRegisterBox
					stlLoginRegisterBox.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() => Navigation.PushAsync(new LoginRegisterPage()))
					});
					#endregion
				}

				foreach (HistoryItem his in histories)
				{
					// Each history item gets its own grey box, which is tappable as a whole.
					var stlHisItem = new StackLayout { Padding = 10d, BackgroundColor = Color.FromHex("#d9d9d9") };
					var strTemplateName = his.TemplateName;
					var strPrintLabel = string.Empty;

					if (!string.IsNullOrEmpty(his.FileName))
					{
						var strsPrintCode = Path.GetFileNameWithoutExtension(his.FileName).Split('_');
						// Takes the second-to-last '_'-separated part of the file name without its
						// extension, e.g. "a_b_12345678_x.jpg" gives "12345678"; a name with no
						// '_' has none.
						var strPrintCode = strsPrintCode.Length > 1 ? strsPrintCode[strsPrintCode.Length - 2] : "";
						// Only the last four characters are shown, e.g. "12345678" becomes "5678";
						// a shorter part shows whole.
						strPrintLabel = strPrintCode.Length > 4 ? strPrintCode.Substring(strPrintCode.Length - 4, 4) : strPrintCode;
					}

					//clicked on stlprojectBox
					stlHisItem.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(async () =>
						{
							// The flags and URL are set before the push, so they are already in
							// place when the photos page is created.
							JalreRexApp.IsPhotoLoaded = false;
							JalreRexApp.IsFromHistoryPage = true;
							// For example, project "p1" and QR "q9" give the server constant
							// followed by "p1/q9".
							JalreRexApp.BarcodeUrl = $"{CONSTANT.APISERVER}{his.IdProject}/{his.IdQr}";
							await JalreRexApp.Navigation.PushAsync(new PhotosPage());
						})
					});

					//Content
					//construct project box
					stlHisItem.Children.Add(new Label { Text = string.IsNullOrEmpty(his.ProjectName) ? his.IdProject : his.ProjectName, Style = (Style)Application.Current.Resources["LabelSubHeader"] });
					if (!string.IsNullOrEmpty(strPrintLabel))
					{
						stlHisItem.Children.Add(new Label { Text = $"Print Code : {strPrintLabel}" });
					}

					stlHisItem.Children.Add(new Label { Text = strTemplateName });
					// A missing date shows as the default DateTime converted to local time.
					stlHisItem.Children.Add(new Label { Text = his.CreateDate.GetValueOrDefault().ToLocalTime().ToString("dd MMM yyyy hh:mm:ss tt") });

					stlContent.Children.Add(stlHisItem);
				}

				//not histories yet
				if (histories.Count == 0)
				{
					// Added after any login prompt, so the prompt stays on top.
					stlContent.Children.Add(new Label { Text = "No history item yet", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 50) });
				}

				scrollView.Content = stlContent;
				SetView(scrollView);
				IsBusy = false;
			}
			catch (Exception ex)
			{
				// On any failure the busy state is cleared and the error shown. The view keeps
				// whatever was shown before.
				IsBusy = false;
				await DisplayAlert("Oops!", ex.Message, "OK");
			}

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, so returning from the login page rebuilds the whole list.
			LoadHistories();
		}
	}
}
