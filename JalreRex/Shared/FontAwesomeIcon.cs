/*
 * Provides a Label preset for an icon font, where each glyph is drawn by setting Text to one
 * character, and a table of named characters for that font. Every instance is centred and fills
 * its space, with a 5-unit top margin. A drop shadow effect is added only when requested. The
 * other controls here build their buttons from this label and the FAIcon names.
 */
using System;

using Xamarin.Forms;

namespace JalreRex.Shared {
	public class FontAwesomeIcon : Label
	{
		/// <summary>
		/// fontsize defaults to 27, which matches the size the other controls pass explicitly.
		/// </summary>
		public FontAwesomeIcon(string fontAwesomeIcon = null, bool shadow = false, int fontsize = 27) : base()
		{
			// The family name must match a font bundled with the app for the characters to show as
			// glyphs.
			FontFamily = "lolphotobooth";
			this.Text = fontAwesomeIcon;
			this.FontSize = fontsize;
			this.TextColor = Color.Default;
			this.HorizontalTextAlignment = TextAlignment.Center;
			this.VerticalTextAlignment = TextAlignment.Center;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.Margin = new Thickness (0.0d, 5.0d, 0.0d, 0.0d);

			// The shadow values set here are the same as ShadowEffect's own constructor defaults.
			if(shadow){
				this.Effects.Add (new ShadowEffect{
					Radius =1.0f,
					Color = Color.Gray,
					DistanceX = 1.0f,
					DistanceY = 1.0f
				});
			}
		}
	}
	/// <summary>
	/// Each entry is a single character that the icon font maps to a glyph. The values are fixed,
	/// so callers compare and assign them as plain strings.
	/// </summary>
	public static class FAIcon
	{
		public static readonly String Done = "I";
		public static readonly String QrCode = "c";
		public static readonly String Refresh = "A";
		public static readonly String Camera = "f";
		public static readonly String Flashlight = "g";
		public static readonly String History = "b";
		public static readonly String Login= "a";
		public static readonly String Lock = "C";
		public static readonly String Print = "G";
		public static readonly String Info = "H";
		public static readonly String Save = "y";
		public static readonly String Share = "u";
		/// <summary>
		/// Has the same character as Save, so these two names show the same glyph.
		/// </summary>
		public static readonly String Download = "y";
		public static readonly String Back = "e";
		public static readonly String Next = "s";
		public static readonly String Smile = "p";
		public static readonly String PaintBrush = "o";
		public static readonly String Text = "n";
		public static readonly String Eraser = "q";
		public static readonly String Square = "l";
		public static readonly String Facebook = "w";
		public static readonly String Twitter = "x";
		public static readonly String Email = "v";
		public static readonly String Arrow_Alt = "E";
		public static readonly String Rotate = "B";
		public static readonly String Picture_o = "h";
		public static readonly String Clock_o = "m";
		public static readonly String Boomerang = "k";
		public static readonly String Bars = "j";
		public static readonly String Times = "=";
		public static readonly String Home = "z";
		public static readonly String Exchange = "r";

		public static readonly String CaptureNormal = "X";
		public static readonly String CaptureNormalTimer = "W";
		public static readonly String CaptureBoomerang = "Y";
		public static readonly String CaptureBoomerangTimer = "Z";



	}

}
