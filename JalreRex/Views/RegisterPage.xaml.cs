/*
 * Builds a registration form with name, email and two password fields inside a scroll view, and
 * its button posts the entries to the account register endpoint. The button's command checks the
 * fields locally first and sets IsBusy around the request. A null response is reported as a
 * connection problem, and a non-OK status through the error message read from the response. On
 * success the app moves to the login page.
 */
using System;
using Xamarin.Forms;
using JalreRex.Model;
using ZXing.Net.Mobile.Forms;
using JalreRex.Shared;
using JalreRex.Interfaces;
using System.Net.Http;
using Newtonsoft.Json;

namespace JalreRex.Views
{
	class RegisterPage : BaseContentPage
	{
		public RegisterPage(): base(true)
		{
			Title = "REGISTER";

			ScrollView scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };

			StackLayout sl = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 0, 15, 15),
				Children={
					new Label
					{
						Text="Register to keep your Settings and History",
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelHeader"],
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label{
						Text = "First Name",
						Margin= new Thickness(0,20,0,0)
					}
				}
			};

			// The entries are kept as locals so the button's lambda below can read their text when
			// it is tapped, after the user has typed.
			Entry e_firstname = new Entry();
			sl.Children.Add(e_firstname);

			sl.Children.Add(new Label { Text = "Last Name" });
			Entry e_lastname = new Entry();
			sl.Children.Add(e_lastname);

			sl.Children.Add(new Label { Text = "Email" });
			Entry e_email = new Entry
			{
				Keyboard = Keyboard.Email
			};
			sl.Children.Add(e_email);

			sl.Children.Add(new Label { Text = "Password" });
			Entry e_password = new Entry
			{
				IsPassword = true
			};
			sl.Children.Add(e_password);

			sl.Children.Add(new Label { Text = "Confirm Password" });
			Entry e_confirmpassword = new Entry
			{
				IsPassword = true
			};
			sl.Children.Add(e_confirmpassword);

			IAppControl appControl = DependencyService.Get<IAppControl>();
			var str = string.Format("{0} {1}", appControl.GetTitle(), appControl.GetVersionCode());
			sl.Children.Add(new CustomButton
			{
				Margin = new Thickness(0, 20, 0, 0),
				Text = "REGISTER",
				Command = new Command(async () =>
				{
					// Checks stop at the first failure, in this order: any empty field, then
					// mismatched passwords, then an email rejected by Helpers.IsValidEmail; a
					// field holding only spaces passes the emptiness check.
					if (string.IsNullOrEmpty(e_email.Text)
						|| string.IsNullOrEmpty(e_firstname.Text)
						|| string.IsNullOrEmpty(e_lastname.Text)
						|| string.IsNullOrEmpty(e_password.Text)
						|| string.IsNullOrEmpty(e_confirmpassword.Text))
					{
						await DisplayAlert("Failed!", "All fields are required!", "OK");
						return;
					}

					if (e_password.Text != e_confirmpassword.Text)
					{
						await DisplayAlert("Failed!", "Make sure you type the correct password!", "OK");
						return;
					}

					if (!Helpers.IsValidEmail(e_email.Text))
					{
						await DisplayAlert("Oops!", "Please type valid email address!", "OK");
						return;
					}

					// The email is used as both Email and UserName, so the account is identified
					// by the email alone.
					AuthParam param = new AuthParam
					{
						AspNetUserProfile = new AspNetUserProfile
						{
							FirstName = e_firstname.Text,
							LastName = e_lastname.Text
						},
						AspNetUser = new AspNetUser
						{
							Email = e_email.Text,
							UserName = e_email.Text
						},
						Password = e_password.Text
					};
					IsBusy = true;
					HttpResponseMessage registerResponse = await Helpers.PostWebRequest(string.Format("{0}api/account/register", CONSTANT.APISERVER),
						JsonConvert.SerializeObject(param), true, 20, false, true);
					IsBusy = false;
					// A null response is taken as no connection, and only status 200 counts as
					// success, so any other success code still goes to the error branch.
					if (registerResponse == null)
					{
						await DisplayAlert("Failed!", "Please check your internet connection", "OK");
						return;
					}
					else
					{
						if (registerResponse.StatusCode != System.Net.HttpStatusCode.OK)
						{
							var err = registerResponse.GetError();
							await DisplayAlert("Failed!", err.Message, "OK");
							return;
						}

						await DisplayAlert("Success!", "Thank you! Your history will be saved if you logged in. Login now?", "OK");
						// The login page is pushed on top of this one after the user dismisses the
						// success alert.
						await JalreRexApp.Navigation.PushAsync(new LoginPage());
					}
				})
			});

			scrollView.Content = sl;
			SetView(scrollView);
		}
	}
}
