/*
 * The CONTINUE command first checks the switch and records AgreeTNC. It then pushes
 * LoginRegisterPage when nobody is logged in; otherwise it pops this page and reopens the camera
 * through HomePage.Instance.
 */
using System;
using Xamarin.Forms;
using JalreRex.Model;
using JalreRex.Shared;

namespace JalreRex.Views
{
	/// <summary>
	/// Terms and conditions of an event that requires login. The guest agrees and logs in, then
	/// the event is started again.
	/// </summary>
	public class TnCPage : BaseContentPage
	{
		public TnCPage() : base(true)
		{
			Title = "TERMS AND CONDITIONS";
			// The switch starts from the saved AgreeTNC, so a guest who agreed earlier sees it
			// already on.
			var sw_agree = new Switch { IsToggled = JalreRexApp.AgreeTNC };
			var agree = new StackLayout { Orientation = StackOrientation.Horizontal };
			agree.Children.Add(sw_agree);
			agree.Children.Add(new Label { Text = "I agree to the terms and conditions", VerticalTextAlignment = TextAlignment.Center });

			var layout = new StackLayout { Margin = 20 };
			layout.Children.Add(new Label { Text = "This event requires you to login. Your photos are saved to your account and may be shown by the event's organizer." });
			layout.Children.Add(agree);
			layout.Children.Add(new CustomButton
			{
				Text = "CONTINUE",
				Command = new Command(async () =>
				{
					if (!sw_agree.IsToggled)
					{
						await DisplayAlert("Oops!", "Please agree to the terms and conditions", "OK");
						return;
					}
					// Agreement is recorded before the login check, so it is kept even when the
					// guest has to go to the login page first.
					JalreRexApp.AgreeTNC = true;
					if (!await JalreRexApp.IsLoggedIn())
					{
						await JalreRexApp.Navigation.PushAsync(new LoginRegisterPage());
						return;
					}
					// This page is popped first, and only then is HomePage asked to open the
					// camera.
					await JalreRexApp.Navigation.PopAsync();
					HomePage.Instance.OpenCameraPage();
				})
			});
			SetView(new ScrollView { Content = layout });
		}
	}
}
