/*
 * CustomEntry is an Entry with no added behaviour. ImageViewer is a Frame that shows either a
 * remote image or a video with an icon overlay, followed by a grid of RoundButtons. All buttons
 * share one command parameter. The second constructor forwards to the first with arguments
 * remapped: isPIP becomes allow_print, showButton becomes allow_email, dataPath becomes the
 * command parameter, and TappedCommand becomes the download command.
 */
using System;
using Xamarin.Forms;
using JalreRex.Interfaces;
using System.Windows.Input;
using ZXing;
using JalreRex.Model;
using ZXing.Net.Mobile.Forms;

namespace JalreRex.Shared
{
	public class CustomEntry : Entry
	{
		public CustomEntry () : base ()
		{

		}
	}

	class ImageViewer : Frame
	{
		/// <summary>
		/// Source width and height of the video, used only to keep its aspect ratio in ReloadVideo.
		/// </summary>
		int height, width;
		private StackLayout sl_container { get; set; }
		public VideoPlayerView VideoPlayer { get; set; }
		public RelativeLayout rl { get; private set; }
		private string _imgurl;

		public ImageViewer (string img_url, bool isvideo = false, int w = 0, int h = 0, bool allow_print = false, Object cmdParam = null, ICommand downloadCmd = null, ICommand shareCmd = null, ICommand printCmd = null, ICommand emailcmd = null, bool allow_email = false)
			: base ()
		{
			height = h;
			width = w;
			_imgurl = img_url;
			VerticalOptions = LayoutOptions.Start;
			HasShadow = true;
			Padding = 1;
			CornerRadius = 0;

			sl_container = new StackLayout () { VerticalOptions = LayoutOptions.Start };

			if (!isvideo) {
				// new Uri throws on a relative or malformed string, so image viewers need an
				// absolute URL.
				var img = new Image () { 
					Source = new Xamarin.Forms.UriImageSource{ Uri = new Uri (img_url) },
					VerticalOptions = LayoutOptions.Start
				};

				sl_container.Children.Add (img);
			} else {
				// rl exists only for videos, so ReloadVideo and ClearVideo may be called only on a
				// video viewer.
				rl = new RelativeLayout ();
				ReloadVideo ();
				sl_container.Children.Add (rl);
			}

			var gl = new Grid ();
			gl.ColumnDefinitions.Add (new ColumnDefinition ());
			gl.ColumnDefinitions.Add (new ColumnDefinition ());
			gl.RowDefinitions.Add (new RowDefinition ());

			var btn_download = new RoundButton (FAIcon.Download, "Download", downloadCmd, cmdParam, position.none, "");
			var btn_share = new RoundButton (FAIcon.Share, "Share", shareCmd, cmdParam, position.none, "");
			gl.Children.Add (btn_download, 0, 0);
			gl.Children.Add (btn_share, 1, 0);
			// A third column is added when print or email is allowed. Email goes to column 2. With
			// both allowed, Print goes under Share at (1,1), which creates a second row. With
			// print only, Print takes column 2.
			if (allow_print | allow_email) {
				gl.ColumnDefinitions.Add (new ColumnDefinition ());
			}
			if (allow_email == true) {
				var btn_email = new RoundButton (FAIcon.Email, "Email", emailcmd, cmdParam, position.none, "");

				gl.Children.Add (btn_email, 2, 0);
			}
			if (allow_email & allow_print) {
				var btn_print = new RoundButton (FAIcon.Print, "Print", printCmd, cmdParam, position.none, "");
				gl.Children.Add (btn_print, 1, 1);
			} else if (allow_print) {
				var btn_print = new RoundButton (FAIcon.Print, "Print", printCmd, cmdParam, position.none, "");
				gl.Children.Add (btn_print, 2, 0);
			}

			sl_container.Children.Add (gl);


			Content = sl_container;
		}

		public ImageViewer (string img_url, bool showButton, bool isPIP, DataPath dataPath, ICommand TappedCommand, ICommand ShareCommand, ICommand PrintCommand, ICommand EmailCommand, bool disableResponsive)
			: this (img_url, false, 0, 0, isPIP, dataPath, TappedCommand, ShareCommand, PrintCommand, EmailCommand, showButton)
		{
		}

		public void ReloadVideo ()
		{
			// Clearing first removes the previous player and icon, so a reload never stacks a
			// second player.
			rl.Children.Clear ();
			VideoPlayer = new VideoPlayerView () { 
				VideoSource = _imgurl,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// With null x and y constraints the player sits at the layout origin, filling the
			// parent width.
			rl.Children.Add (VideoPlayer,
				(Constraint)null,
				(Constraint)null,
				Constraint.RelativeToParent ((p) => {
					return p.Width;
				}),
				Constraint.RelativeToParent ((p) => {
					// Keeps the video's aspect ratio. For w=1920, h=1080 and a 360-wide parent:
					// 1080*360/1920 = 202.5. With width 0 the double division gives a non-finite
					// height.
					return (height * p.Width / width);
				})
			);

			// Overlays a 55×55 video badge at the top-left, with a negative margin pulling it
			// slightly past the corner.
			rl.Children.Add ( new Image {Margin=new Thickness(-3,-3,0,0),Source="videoicon.png",Aspect = Aspect.AspectFit},
			                 Constraint.Constant (0),
			                 Constraint.Constant (0),
			                 Constraint.Constant (55),
			                 Constraint.Constant (55));

		}

		public void ClearVideo ()
		{
			rl.Children.Clear ();
		}
	}
}
