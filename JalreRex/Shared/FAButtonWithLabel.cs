/*
 * Builds a padded, coloured tile with an icon-font glyph and a text label. col is parsed as a hex
 * colour; when it is empty, the main theme colour is used. In the bottom layout the glyph sits
 * above the label and a transparent Button spans both, so cmd and cmdParam run on a tap. The right
 * layout puts the glyph beside the label and adds no Button. SetActive recolours the glyph and the
 * label together.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using JalreRex.Model;

namespace JalreRex.Shared
{
	public class FAButtonWithLabel:Grid
	{
		public FontAwesomeIcon _icon {get; private set;}
		public Label _label  {get; private set;}


		/// <summary>
		/// iconsize is used only by the right layout. The bottom layout keeps the glyph at 27, the
		/// size passed to FontAwesomeIcon.
		/// </summary>
		public FAButtonWithLabel (string fontAwesomeIcon = null,String btnLabel = null, ICommand cmd = null, object cmdParam = null, string col = null, position pos= position.bottom, int iconsize = 30) : base(){

			this.Padding = 5.0;

			if (string.IsNullOrEmpty (col)) {
				this.BackgroundColor = CONSTANT.MAINCOLOR;
			} else {
				this.BackgroundColor = Color.FromHex (col);
			}

			switch (pos) {
			case position.bottom:
				// Star heights of 6 and 4 give the glyph 60% and the label 40% of the tile's
				// height.
				this.RowDefinitions.Add (new RowDefinition { Height = new GridLength (6, GridUnitType.Star) });
				this.RowDefinitions.Add (new RowDefinition { Height = new GridLength (4, GridUnitType.Star) });

				this.Children.Add (_icon = new FontAwesomeIcon (null, false, 27){
					Text = fontAwesomeIcon,
					TextColor = Color.White
				},0,0);
				this.Children.Add (_label = new Label {
					FontSize = JalreRexApp.ScreenResolution.Height < 640 ? 10 : 12,
					Text = btnLabel,
					TextColor = Color.White,
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.FillAndExpand
				},0,1);
				// Added last and spanning both rows, so it covers the glyph and label and takes
				// the tap.
				this.Children.Add (new Button {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor= Color.Transparent,
					BorderColor = Color.Transparent,
					Command = cmd,
					CommandParameter = cmdParam
				}, 0, 1,0,2);
				break;

			case position.right:
				// Star widths of 3 and 7 give the glyph 30% of the width and the label 70%.
				this.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
				this.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (7, GridUnitType.Star) });

				this.VerticalOptions = LayoutOptions.FillAndExpand;

				this.Children.Add (_icon = new FontAwesomeIcon(null, false, 27){
					Text = fontAwesomeIcon,
					TextColor = Color.Default,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = iconsize
				},  0, 0);

				this.Children.Add (_label = new Label{
					Text = btnLabel,
					TextColor = Color.Default,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment= TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start
				},  1, 0);
				break;
			}

		 }
		public void SetActive(bool active){
			
			// Needs a bottom or right layout: for any other pos, _icon and _label are never
			// assigned.
			this._icon.TextColor = this._label.TextColor = active ? CONSTANT.MAINCOLOR : Color.White;
		}

	}
}
