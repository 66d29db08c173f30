/*
 * Builds a tappable round button: a coloured rounded Frame holding an icon-font glyph, followed by
 * a text label when pos is none. One tap recogniser, carrying cmd and cmdParam, is added to both
 * the stack and the frame, so a tap on either runs the command. btn_color is parsed as a hex
 * colour and falls back to the main theme colour when it is empty. Screens 568 units high or less
 * get a smaller frame and font, plus padding.
 */
using System.Windows.Input;
using JalreRex.Model;
using Xamarin.Forms;

namespace JalreRex.Shared {
	class RoundButton : StackLayout {

		private Frame btn_frame;

		public RoundButton (string icon, string label= "", ICommand cmd = null, object cmdParam = null, position pos = position.none, string btn_color = "") {
			double frameheight = 30;
			double pad = 0.0;

			double lblFntSize = 14;
			int lblIconSize = 16;
			double lblCorner = 10;

			// At a height of 568 or less, the frame shrinks from 30 to 22 and gains 5 units of
			// padding, the glyph shrinks from 16 to 15, the label from 14 to 12, and the corner
			// radius grows from 10 to 15.
			if (JalreRexApp.ScreenResolution.Height <= 568) {
				frameheight = 22;
				pad = 5.0;
				lblIconSize = 15;
				lblFntSize = 12;
				lblCorner = 15;
			}

			var gr = new TapGestureRecognizer {
				Command = cmd, 
				CommandParameter = cmdParam
			};
			this.GestureRecognizers.Add (gr);
			this.Margin = 5.0;

			btn_frame = new Frame{
				HasShadow = false,
				Padding = pad,
				CornerRadius = (float)lblCorner,
				BackgroundColor =  string.IsNullOrEmpty(btn_color) ? CONSTANT.MAINCOLOR: Color.FromHex(btn_color),
				HeightRequest = frameheight,
				WidthRequest = frameheight,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Content = new FontAwesomeIcon(icon, false, lblIconSize) {
					Margin = new Thickness(0.0d, -3d, 0.0d, 0.0d),
					TextColor = Color.White,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center
				}
			};

			// The same recogniser instance is shared with the stack added above.
			btn_frame.GestureRecognizers.Add (gr);
			// Only position.none shows the label, laid out in a horizontal row; any other pos
			// shows the round frame alone and ignores label.
			if (pos == position.none) {
				this.Orientation = StackOrientation.Horizontal;
				this.Children.Add (btn_frame);
				this.Children.Add (new Label(){
					Text = label,
					HorizontalTextAlignment= TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					TextColor = CONSTANT.MAINCOLOR,
					FontSize = lblFntSize
				});
			} else {
				this.Children.Add (btn_frame);
			}

		}
	}
}
