/*
 * Builds a scrollable about screen showing the app version, contact details and an informational
 * text. Tapping the phone, email or social label asks the device to open a tel:, mailto: or http
 * URI built from the matching message constant. The address label's tap copies the address through
 * the platform clipboard service and then shows a confirmation. The constructor records the page
 * in a static field and passes the finished scroll view to the base page's SetView.
 */
using System;
using Xamarin.Forms;
using JalreRex.Model;
using JalreRex.Interfaces;

namespace JalreRex.Views
{
	class AboutPage : BaseContentPage
	{
		/// <summary>
		/// Holds the most recently constructed page; it is only ever written, and each new
		/// construction replaces the previous value.
		/// </summary>
		static AboutPage _instance;
		public static AboutPage Instance {
			set {
				_instance = value;
			}
		}
		public AboutPage () : base (true)
		{
			AboutPage.Instance = this;
			this.Title = "ABOUT";

			var tapContactUs = new TapGestureRecognizer ();
			tapContactUs.Command = new Command (() => {
				// The URI is plain concatenation, so the telephone constant goes into it exactly
				// as stored and also serves as the visible label text.
				Device.OpenUri (new Uri ("tel:" + MESSAGE.BODY_CONTACT_TEL));
			});

			var tapEmail = new TapGestureRecognizer ();
			tapEmail.Command = new Command (() => {
				Device.OpenUri (new Uri ("mailto:" + MESSAGE.BODY_CONTACT_EMAIL));
			});

			var tapSocial = new TapGestureRecognizer ();
			tapSocial.Command = new Command (() => {
				Device.OpenUri (new Uri ("http://" + MESSAGE.BODY_CONTACT_SOCIAL));
			});

			var tapCopyAddress = new TapGestureRecognizer ();
			tapCopyAddress.Command = new Command (() => {
				DependencyService.Get<IClipboardService> ().CopyToClipboard(MESSAGE.BODY_CONTACT_ADDRESS);
				JalreRexApp.ShowMessage(MESSAGE.BODY_TEXT_COPIED);
			});

			var contactLabel = new Label { Text = MESSAGE.BODY_CONTACT_TEL };
			contactLabel.GestureRecognizers.Add (tapContactUs);

			var emailLabel = new Label { Text = MESSAGE.BODY_CONTACT_EMAIL };
			emailLabel.GestureRecognizers.Add (tapEmail);

			var socialLabel = new Label { Text = MESSAGE.BODY_CONTACT_SOCIAL };
			socialLabel.GestureRecognizers.Add (tapSocial);

			var addressLabel = new Label { Text = MESSAGE.BODY_CONTACT_ADDRESS };
			// The negative top margin pulls the address label up against whatever sits above it.
			addressLabel.Margin = new Thickness (0, -5, 0, 0);
			addressLabel.GestureRecognizers.Add (tapCopyAddress);
			addressLabel.IsVisible = false;

			var stackTel = new StackLayout { Orientation = StackOrientation.Horizontal };
			stackTel.Margin = new Thickness (10, 0, 0, 0);
			stackTel.Children.Add (new Label { Text = "Tel: " });
			stackTel.Children.Add (contactLabel);

			var stackEmail = new StackLayout { Orientation = StackOrientation.Horizontal };
			stackEmail.Margin = new Thickness (10, 0, 0, 0);
			stackEmail.Children.Add (new Label { Text = "Email: " });
			stackEmail.Children.Add (emailLabel);

			var stackInstagram = new StackLayout { Orientation = StackOrientation.Horizontal };
			stackInstagram.Margin = new Thickness (10, 0, 0, 0);
			stackInstagram.Children.Add (new Label { Text = "Instagram: " });
			stackInstagram.Children.Add (socialLabel);

			var stackAddress = new StackLayout { Orientation = StackOrientation.Vertical };
			stackAddress.Margin = new Thickness (10, 20, 10, 20);

			// The version string is right-aligned and placed first in the vertical stack, above
			// the contact header.
			stackAddress.Children.Add (new Label { Text = JalreRexApp.Version, HorizontalTextAlignment = TextAlignment.End});

			// The header style is looked up by key in the application resources, so a
			// "LabelHeader" entry must exist there before this page is built.
			stackAddress.Children.Add (new Label { Text="Contact Us", Style = (Style)Application.Current.Resources ["LabelHeader"],Margin=new Thickness(10,15,10,7)} );
			stackAddress.Children.Add (stackTel); 
			stackAddress.Children.Add (stackEmail); 
			stackAddress.Children.Add (stackInstagram); 
			stackAddress.Children.Add (new Label { Text="Overview of Example Booth", Style = (Style)Application.Current.Resources ["LabelHeader"],Margin=new Thickness(10,15,10,7)} );

			stackAddress.Children.Add (new Label { Text = MESSAGE.BODY_ABOUT ,Margin=new Thickness(10,0,10,15)});
			ScrollView background = new ScrollView
			{
				Orientation=ScrollOrientation.Vertical,
				Content = stackAddress
			};
			// SetView on the base page installs the scroll view as the page's content.
			SetView (background);
		}
	}
}
