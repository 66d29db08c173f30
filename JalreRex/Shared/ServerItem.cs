/*
 * A tappable grid row that lists a name and an address on the left and a coloured SELECT area on
 * the right. A single TapGestureRecognizer created in the constructor receives whichever command
 * is assigned through the write-only Command property.
 */
using Xamarin.Forms;
using System.Windows.Input;
using JalreRex.Interfaces;
using JalreRex.Model;

namespace JalreRex.Shared
{
	public class ServerItem : Grid
	{
		public ServerItem (string name, string _IpAddress)
		{
			
			BackgroundColor = Color.LightGray;	
			IpAddress = _IpAddress;

			HeightRequest = 50;
			VerticalOptions = LayoutOptions.Start;
			HorizontalOptions = LayoutOptions.FillAndExpand;

			// Star widths split the row 70/30 between the text and the SELECT area.
			ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (70, GridUnitType.Star) });
			ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star) });
			var sl1 = new StackLayout{ 
				Children = {
					new Label{ Text = name },
					new Label{ Text = _IpAddress, FontSize = 10 }
				},
				Margin = 5
			};
			var sl2 = new StackLayout{
				BackgroundColor = CONSTANT.MAINCOLOR,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = 5
			};

			Children.Add (sl1, 0, 0);
			Children.Add (sl2, 1, 0);

			// Placed in the same cell as sl2 and added after it, so the label draws on top of the
			// coloured background.
			Children.Add (new Label { Text = "SELECT", VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }, 1, 0);

			tapgesture = new TapGestureRecognizer ();
			GestureRecognizers.Add (tapgesture);
		}
		public ICommand Command { 
			set
			{
				if (tapgesture != null && value != tapgesture.Command) 
				{
					tapgesture.Command = value;
				}
			}
		}
		/// <summary>
		/// The shown address label keeps the constructor value, so reassigning IpAddress does not
		/// change what is displayed.
		/// </summary>
		public string IpAddress { get; set; }
		public TapGestureRecognizer tapgesture { get; private set; }
	}
}
