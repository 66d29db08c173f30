/*
 * An edit page in boomerang mode that plays the stored boomerang frames in a canvas and, on
 * "next", captures a fixed number of screenshots on a timer. Each captured path is added to
 * BoomerangResultFiles. Once the frame count is reached, the first file becomes the result path
 * and the other files are resized. All files are then posted to the upload API under a
 * project/template/session folder, and the print page opens. In test mode, "next" fires by itself
 * three seconds after the page appears.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalreRex.Shared;
using JalreRex.Model;
using JalreRex.Interfaces;
using System.Collections.Generic;

namespace JalreRex.Views
{
	public class BoomerangEditor : EditPage
	{

		private static BoomerangEditor _instance;
		/// <summary>
		/// Frame index, reset by ExecuteNext and written with two digits into capture names:
		/// session "S", frame 3 gives "S_03".
		/// </summary>
		private int framecounter = 0;
		private List<Stream> imagesStream;
		public static BoomerangEditor BoomerangEditorInstance {
			set {
				_instance = value;
			}
		}

		List<bool> done = new List<bool> ();

		public BoomerangEditor ()
		{
			BoomerangEditor.BoomerangEditorInstance = this;
			this.IsBoomerangMode = true;

			BoomerangResultFiles = new List<string> ();
			if(JalreRexApp.OS=="ios")
				imagesStream = new List<Stream>();
		}

		public CanvasView boomerangAnimView {
			get;private set;
		}

		public List<string> BoomerangResultFiles { get; set; }

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
            boomerangAnimView = new CanvasView ();
			boomerangAnimView.IsBoomerang = true;
			// Each animation frame is shown for 72 ms.
			boomerangAnimView.AnimationFrameTimespanMs = 72;
			boomerangAnimView.AnimationFrames=JalreRexApp.BoomerangFiles;
			InitializeLayout (boomerangAnimView, false);
			// The view and command are rebuilt on every appearance, so returning to the page
			// starts from a fresh canvas.
			NextCommand = new Command (() => ExecuteNext ());
			btn_next.Command = NextCommand;
			TestFlow ();
		}

		async Task ResizeandUploadImages()
		{
			var bitmapService = DependencyService.Get<IBitmapService>();
			for(int i=0;i<this.BoomerangResultFiles.Count;i++)
			{
				// Index 0 is skipped because the first capture is kept unresized as the result
				// path.
				if(i!=0)
					bitmapService.Resize (this.BoomerangResultFiles [i], 640, 80);
			}
			// The path is appended directly, so APISERVER must end with a slash.
			var url=string.Format("{0}api/jalrerex/upload",CONSTANT.APISERVER);
			var dest = string.Format ("{0}/{1}/temp/{2}", JalreRexApp.CurrentProject.Project.IdProject,JalreRexApp.CurrentProject.Template.Name,JalreRexApp.SessionId);
			lb_processing.Text = "Resizing images...";

			foreach (var path in this.BoomerangResultFiles) {		
				// Uploads run one after another; a failure propagates to ExecuteNext's catch,
				// which restores the toolbars and shows the error.
				await Helpers.PostImage (url, path, dest);
			}
		}

		protected override void OnDisappearing ()
		{
			// Stops the animation when leaving, but only if OnAppearing has already created the
			// view.
			if (boomerangAnimView != null)
				boomerangAnimView.Command = CanvasViewCommand.stopAnim;
			base.OnDisappearing ();
		}

		void TestFlow()
		{
			if (!JalreRexApp.IsTest)
				return;
			timertest = new AppTimer (TimeSpan.FromSeconds (3), () => {
				timertest.Stop();
				this.ExecuteNext();
			});
			timertest.Start();
		}


		void ExecuteNext()
		{
			HideToolbars (true);
			framecounter = 0;
			// The timespan update is sent before the restart, so the replay begins with the
			// current frame timing.
			boomerangAnimView.Command = CanvasViewCommand.updateTimespan;
			boomerangAnimView.Command = CanvasViewCommand.restart;

			timer = new AppTimer (TimeSpan.FromMilliseconds (JalreRexApp.BoomerangFrameRate), async () => 
			{
				// A tick already queued when the timer stopped still arrives here and is ignored.
				if (!timer.IsRunning)
					return;
				// With BoomerangFrames = 10, ticks 0–9 capture frames _00 to _09, and tick 10
				// stops the timer and opens the print page.
				if(framecounter>=JalreRexApp.BoomerangFrames)
				{
					timer.Stop();
					lb_processing.Text ="Resizing images...";
					this.IsBusy=true;
					try
					{
						await OpenPrintPage();
					}
					catch (Exception ex)
					{
						ShowToolbars ();
						this.IsBusy = false;
						await DisplayAlert ("Sorry!", ex.Message, "OK");
					}

				}else{
					// On Android the service names and returns the file; on other platforms the
					// page chooses a .jpg path under the raw temp folder.
					if (JalreRexApp.OS == "android") {
						var result =await DependencyService.Get<IScreenshotService> ().CaptureScreen (string.Format ("{0}_{1:00}", JalreRexApp.SessionId, framecounter), true);
						this.BoomerangResultFiles.Add (result);

					} else {
						var path = Path.Combine (PATH.TEMP_RAW, string.Format ("{0}_{1:00}.jpg", JalreRexApp.SessionId, framecounter));
						await DependencyService.Get<IScreenshotService> ().CaptureScreen (path, false);
						this.BoomerangResultFiles.Add (path);
					}
				}
				framecounter++;
			});

			timer.Start();
		}

		public async Task OpenPrintPage()
		{
			// Throws if no frame was captured; when called from ExecuteNext, that catch handles
			// the error.
			var result = this.BoomerangResultFiles [0];
			JalreRexApp.ResultTempPath = result;
			JalreRexApp.ResultNoTemplate = result;
			await ResizeandUploadImages ();
			await JalreRexApp.Navigation.PushAsync (new PrintPage(null));
			// Toolbars and the busy flag are reset only after the print page has been pushed.
			ShowToolbars ();
			this.IsBusy = false;
		}


	}
}
