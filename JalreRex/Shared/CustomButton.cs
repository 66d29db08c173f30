/*
 * A StackLayout styled as a button, holding one centred Label. Taps reach a TapGestureRecognizer,
 * and the write-only Command and Text properties forward to that recognizer and label.
 */
using Xamarin.Forms;
using System.Windows.Input;
using JalreRex.Model;
using JalreRex.Interfaces;

namespace JalreRex.Shared
{
	public class CustomButton : StackLayout
	{
		public CustomButton ()
		{						
			VerticalOptions = LayoutOptions.Center;
			HorizontalOptions = LayoutOptions.Center;
			Padding = 0;
			BackgroundColor = Model.CONSTANT.MAINCOLOR;

			GestureRecognizers.Add (TapGesture = new TapGestureRecognizer ());
			Margin = 0;

			Label = new Label { Text = ""};
			// The ResourceDictionary indexer throws if "LabelButton" is missing, so the
			// application resources must be loaded before any CustomButton is created.
			Label.Style = (Style)Application.Current.Resources ["LabelButton"];
			Label.VerticalOptions = LayoutOptions.Center;
			Label.VerticalTextAlignment = TextAlignment.Center;
			Label.Margin = new Thickness (12, 12);

			Children.Add (Label);


		}

		public string Text {
			set {
				if (Label.Text != value) {
					Label.Text = value;
				}
			}
		}

		public ICommand Command { 
			set
			{

				// Skips the assignment when the same command is set again.
				if (TapGesture.Command != value) {
					TapGesture.Command = value;
				}
			}
		}


		public Label Label { get; set; }
		public TapGestureRecognizer TapGesture { get; set; }
	}
}
