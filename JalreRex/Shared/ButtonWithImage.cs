/*
 * Builds a centred, transparent grid whose whole area is covered by a transparent Button that runs
 * the given command, with an optional image and text label laid out around it. The pos argument
 * picks the layout: bottom puts the image above the label in rows, while left and right put the
 * label and image side by side in two columns. imagepos sets the image's horizontal alignment, and
 * only the bottom layout uses it. The Button is always added after the image and label, so it sits
 * on top of them and takes the taps.
 */
using System;

using Xamarin.Forms;

namespace JalreRex.Shared
{
	public class ButtonWithImage:Grid
	{
		public Button Button {get; set;}
		public Label ButtonLabel { get; set; }
		/// <summary>
		/// Private and assigned only while building the layout, so in the bottom layout it stays
		/// null when no image source is given.
		/// </summary>
		Image Image { get; set; }
		public LayoutOptions ImageLayout { get; set;}


		public ButtonWithImage(String label, Command cmd, String image = null, position pos = position.bottom, Color? textcolor = null, position imagepos = position.center ) : base(){

			// The chosen alignment is stored in ImageLayout before any image is created, because
			// the bottom case reads it when it builds the Image.
			switch(imagepos){
			case position.left:
				ImageLayout = LayoutOptions.Start;
				break;
			case position.right:
				ImageLayout = LayoutOptions.End;
				break;
			case position.center:
				ImageLayout = LayoutOptions.Center;
				break;
			}


			this.BackgroundColor = Color.Transparent;
			this.HorizontalOptions = LayoutOptions.Center;
			this.VerticalOptions = LayoutOptions.Center;

			Button = new Button {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor= Color.Transparent,
				Command = cmd,
				BorderWidth = 0

			};

			// Any pos value other than bottom, left or right returns here, before any row, column
			// or child is added, so the control stays empty and Button is never shown.
			switch (pos) {
			default :
				return;
			case position.bottom:
				if (!string.IsNullOrEmpty (label)) {
					// With a label, the 8:2 star ratio gives the image row 80% of the height and
					// the label row 20%; without one, a single row holds everything.
					this.RowDefinitions.Add (new RowDefinition { Height = new GridLength (8, GridUnitType.Star) });
					this.RowDefinitions.Add (new RowDefinition { Height = new GridLength (2, GridUnitType.Star) });
				} else {
					this.RowDefinitions.Add (new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) });
				}

				if(!string.IsNullOrEmpty(image)){
					this.Children.Add (Image = new Image { Source = image, HorizontalOptions = ImageLayout, WidthRequest = 250},0,0);
				}
				if(!string.IsNullOrEmpty(label)){
					this.Children.Add (ButtonLabel = new Label {
						Text = label,
						Style = (Style)Application.Current.Resources ["btn_text"],
						HorizontalTextAlignment = TextAlignment.Center,
						TextColor = textcolor ?? Color.White,
						VerticalTextAlignment = TextAlignment.Start
					},  0, 1);
					// Spans column 0 and rows 0–1, covering both the image and the label, so a tap
					// anywhere in the control reaches the command.
					this.Children.Add (Button,  0, 1,0, 2);
				} else {
					this.Children.Add (Button,  0, 1, 0, 1);
				}

				break;
			case position.left :
				
				this.HorizontalOptions = LayoutOptions.End;

				// Fixed widths: 200 units for the label and 30 units for the image to its right.
				this.ColumnDefinitions.Add (new ColumnDefinition{  Width = new GridLength (200, GridUnitType.Absolute) });
				this.ColumnDefinitions.Add (new ColumnDefinition{  Width = new GridLength (30, GridUnitType.Absolute) });

				// The Image is created even when image is null, but it is placed in the grid only
				// when the source is non-empty.
				Image = new Image{
					Source = image
				};
				if(!string.IsNullOrEmpty(image)){
					this.Children.Add (Image, 1, 0);
				}
				// This layout takes its colour from the btn_text style only and does not apply
				// textcolor.
				this.Children.Add (ButtonLabel = new Label {
					Text = label,
					Style = (Style)Application.Current.Resources ["btn_text"],
					HorizontalTextAlignment = TextAlignment.End,
					VerticalTextAlignment = TextAlignment.Center
				},0,0);
				this.Children.Add (Button,  0, 2,0, 1);


				break;

			case position.right :
				

				this.HorizontalOptions = LayoutOptions.End;
				// Star widths of .25 and .75 split the width 1:3, with the image on the left and
				// the label on the right.
				this.ColumnDefinitions.Add (new ColumnDefinition{  Width = new GridLength (.25, GridUnitType.Star) });
				this.ColumnDefinitions.Add (new ColumnDefinition{  Width = new GridLength (.75, GridUnitType.Star) });

				Image = new Image{
					Source = image
				};
				if(!string.IsNullOrEmpty(image)){
					this.Children.Add (Image, 0, 0);
				}
				this.Children.Add (ButtonLabel= new Label {
					Text = label,
					Style = (Style)Application.Current.Resources ["btn_text"],
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = textcolor ?? Color.White
				},  1, 0);
				this.Children.Add (Button,  0, 2,0, 1);
				break;
			}
		}
	}
}
