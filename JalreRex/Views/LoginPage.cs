/*
 * Builds the login tab, which checks the email and password, then posts a form-encoded password
 * grant to the API's token endpoint. A 401 shows the server's error_description, and any other
 * non-OK status shows a generic message. On 200 the response body is saved to PATH.AUTH and
 * navigation is reset to HomePage. The REGISTER button switches tabs through the static
 * LoginRegisterPage.Instance, so this page expects to be hosted by that container.
 */
using JalreRex.Interfaces;
using JalreRex.Model;
using JalreRex.Shared;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace JalreRex.Views
{
    class LoginPage : BaseContentPage
    {
        public LoginPage() : base(true)
        {
            Title = "LOGIN";

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 20
            };
            layout.Children.Add(new Label { Text = "Email" });
            var e_email = new Entry { Keyboard = Keyboard.Email };
            layout.Children.Add(e_email);

            layout.Children.Add(new Label { Text = "Password" });
            var e_password = new Entry { IsPassword = true };
            layout.Children.Add(e_password);

            layout.Children.Add(new CustomButton
            {
                Text = "LOGIN",
                Margin = 20,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(async () =>
            {
                // Empty fields are rejected before the email format check, so a blank email gets
                // the "required" message and not the invalid-address one.
                if (string.IsNullOrEmpty(e_email.Text) || string.IsNullOrEmpty(e_password.Text))
                {
                    await DisplayAlert("Failed!", "Username and password are required.", "OK");
                    return;
                }
                else if (!Helpers.IsValidEmail(e_email.Text))
                {
                    await DisplayAlert("Oops!", "Please type valid email address!", "OK");
                    return;
                }

                // IsBusy covers only the network call and is cleared before any result is
                // inspected, including the failure paths.
                IsBusy = true;
                var url = CONSTANT.APISERVER + "token";
                var requestContent = string.Format("grant_type=password&username={0}&password={1}", Uri.EscapeDataString(e_email.Text), Uri.EscapeDataString(e_password.Text));
                var response = await Helpers.PostWebRequest(url, requestContent, false, 20, false, true);
                IsBusy = false;
                // A null response is treated as a connectivity failure, whatever caused it.
                if (response == null)
                {
                    await DisplayAlert("Failed!", "Please check your internet connection", "OK");
                    return;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // On 401 the body is parsed for error_description; an empty or non-JSON body
                    // gives no reason.
                    await DisplayAlert("Failed!", "Sorry we can't authenticate you, please contact info@snapstudio.example. \nReason:" + response.GetError().error_description, "OK");
                    return;
                }
                else if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    await DisplayAlert("Failed!", "Our system unable to recognize you. Please contact us at info@snapstudio.example", "OK");
                    return;
                }

                var result = response.GetResult();
                // An empty body is not written, yet the code still navigates to HomePage below.
                if (!string.IsNullOrEmpty(result))
                {
                    DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.AUTH, result);
                }

                // Clearing navigation removes the login screens from the stack so back navigation
                // cannot return to them.
                App.Instance.ClearNavigationAndGoToPage(new HomePage());
            })
            });

            var lbl_forgetpass = new Label { Text = "Forget password?", TextColor = CONSTANT.MAINCOLOR, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 20, 0, 0) };
            lbl_forgetpass.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DependencyService.Get<ISoundService>().PlayButtonClick();
                    // Opens the server's forgotpassword URL in the system's URL handler rather
                    // than inside the app.
                    Device.OpenUri(new Uri(string.Format("{0}forgotpassword", CONSTANT.APISERVER)));
                })
            });
            layout.Children.Add(lbl_forgetpass);

            /* Register Area */
            var grid = new Grid { Margin = new Thickness(0, 30, 0, 0) };
            // Star units split the row width in a 65:35 ratio between the prompt text and the
            // button.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            grid.Children.Add(new Label { Text = "Don't have account yet?", TextColor = CONSTANT.MAINCOLOR, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, 0, 0);

            grid.Children.Add(new CustomButton
            {
                Text = "REGISTER",
                HorizontalOptions = LayoutOptions.End,
                Command = new Command(() =>
                {
                    // Instance is set only by the LoginRegisterPage constructor; outside that
                    // container it would be null here.
                    LoginRegisterPage.Instance.FocusRegister();
                })
            }, 1, 0);
            layout.Children.Add(grid);
            /* End of Register */

            SetView(layout);
        }
    }
}
