/*
 * Lays an icon-font glyph and a transparent Button in the same single grid cell, so the glyph
 * shows while taps anywhere on the control go to the button. SetEnabled keeps the button's enabled
 * state and the glyph colour in step (gray when disabled, white when enabled). SetActive and
 * SetImage change only the glyph's colour or character.
 */
using System.Windows.Input;
using JalreRex.Model;
using Xamarin.Forms;

namespace JalreRex.Shared
{
	public class FAButtonUseLabel:Grid
	{

		public FontAwesomeIcon _icon;
		private Button _btn;

		public ICommand Command {
			set {
				// The command is assigned only when it differs from the current one.
				if (_btn.Command != value){
					_btn.Command = value;
				}
			}

		}
		public FAButtonUseLabel (string fontAwesomeIcon = null, ICommand cmd = null, string col = null, bool shadow  = false) : base(){


			if (string.IsNullOrEmpty (col)) {
				this.BackgroundColor = Color.Transparent;
			} else {
				this.BackgroundColor = Color.FromHex (col);
			}




			this._icon = new FontAwesomeIcon(fontAwesomeIcon, shadow){
				Text = fontAwesomeIcon,
				TextColor = Color.White,
				Margin = 5.0
			};

			this.Children.Add (_icon,  0, 0);

			_btn = new Button {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor= Color.Transparent,
				BorderColor = Color.Transparent,
				Command = cmd
			};
			this.Children.Add (_btn,  0, 0);

		}

		public void SetEnabled(bool isEnable){
			if (!isEnable)
			{
				_btn.IsEnabled = false;
				_icon.TextColor = Color.Gray;
			}
			else
			{
				_btn.IsEnabled = true;
				_icon.TextColor = Color.White;
			}
			this.IsEnabled = isEnable;
		}

		internal void SetActive(bool v)
		{
			// Changes only the colour; the button's enabled state stays as it is.
			_icon.TextColor = v? CONSTANT.MAINCOLOR : Color.White;
		}

		internal void SetImage(string v)
		{
			_icon.Text = v;
		}
	}
}
