/*
 * Wraps one view and lets the user pinch to scale it around the pinch point and pan to move it.
 * Pan and pinch share the offset fields, startScale and the counter. A pinch sets IsZooming, and
 * panning ignores input while that flag is set. Content must be set through SetContent first,
 * because every handler and the Rotate, Reset and FullHeight methods act on Content directly.
 */
using Xamarin.Forms;

using JalreRex.Model;

namespace JalreRex.Shared
{	
	/// <summary>
	/// 
	/// This class handles the pinch and pan gestures that let the user zoom and move the image
	/// 
	/// </summary>
	public class PinchToZoomContainer : ContentView
	{
		double xOffset = 0;
		double yOffset = 0;
		double rotation = 0;
		/// <summary>
		/// Counts pan updates since the last pinch started; it is reset to 0 at each pinch start.
		/// </summary>
		int counter = 0;
		public bool IsZooming {get; private set;}


		/// <summary>
		/// Holds the scale at the start of a pinch, or the one passed in. Each pinch update scales
		/// its step by this value.
		/// </summary>
		public double startScale = 1;
		// simple rotation frame to set background color
		RotateFrame rf = new RotateFrame{
			BackgroundColor = Color.Gray
		};

		/// <summary>
		/// The x and y values seed the offsets, but each pan start reloads them from Content. The
		/// scale is stored only and is not applied to Content here.
		/// </summary>
		public PinchToZoomContainer (double x = 0, double y = 0, double scale = 1)
		{
			yOffset = y;
			xOffset = x;
			startScale = scale;
			var pinchGesture = new PinchGestureRecognizer();
			pinchGesture.PinchUpdated += OnPinchUpdated;
			GestureRecognizers.Add (pinchGesture);

			var panGesture = new PanGestureRecognizer ();
			panGesture.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add (panGesture);
		}

		public void SetContent(View v, double scale = 0){
			Content = v;
			// Zero means keep the content's current scale; any other value becomes both the stored
			// and the applied scale.
			if(scale != 0){
				startScale = scale;
				Content.Scale = scale;
			}
		}

		private void OnPanUpdated (object sender, PanUpdatedEventArgs e){
			if (!IsEnabled)
				return;
			switch(e.StatusType){
			case GestureStatus.Started:
				// Taking the current translation lets each new pan continue from where the last
				// one left the view, instead of jumping back.
				xOffset = Content.TranslationX;
				yOffset = Content.TranslationY;
				break;
			case GestureStatus.Running:
				counter ++;
				// Panning is ignored while a pinch is marked active. The flag clears after more
				// than 20 pan updates, counted since the pinch started, so pinch fingers don't also
				// drag the image.
				if (IsZooming) {
					if (counter > 20)
						IsZooming = false;
					break;
				}
				Content.TranslationX = xOffset + e.TotalX;
				Content.TranslationY = yOffset + e.TotalY;
				break;
			}

		}



		private void OnPinchUpdated (object sender, PinchGestureUpdatedEventArgs e) {
			if (!IsEnabled)
				return;
			
			switch (e.Status) {
			case GestureStatus.Started:
				IsZooming = true;
				counter = 0;
				startScale = Content.Scale;
				Content.AnchorX = e.ScaleOrigin.X;
				Content.AnchorY = e.ScaleOrigin.Y;
				break;
			case GestureStatus.Running:
				// e.Scale is the change since the last update. For example, Scale 2, startScale 2
				// and e.Scale 1.05 give 2 + 0.05 × 2 = 2.1.
				double d = Content.Scale + (e.Scale - 1) * startScale;
				Content.Scale = d.Clamp (0.085, 11.50);
				break;
			case GestureStatus.Completed:
				// After the pinch ends, a scale above 10 springs back to 10 and one below 0.1
				// springs up to 0.1, over 250 ms.
				if (Content.Scale > 10) {
					Content.ScaleTo (10, 250, Easing.SpringOut);
				} else if(Content.Scale < 0.1){
					Content.ScaleTo (0.1, 250, Easing.SpringOut);
				}
				break;
			}
		}

		public void Rotate(){
			// The angle adds up without wrapping, so eight calls give 360 and a ninth gives 405.
			rotation += 45;
			Content.Rotation = rotation;
		}

		internal void Reset()
		{
			// Returns to an unrotated, unscaled, untranslated view anchored at its centre, and
			// clears the stored offsets and angle.
			Content.Rotation = 0d;
			startScale = 1.0;
			xOffset = 0;
			yOffset = 0;
			rotation = 0;
			Content.Scale = startScale;
			Content.TranslationX = xOffset;
			Content.TranslationY = yOffset;
			Content.AnchorX = 0.5;
			Content.AnchorY = 0.5;
		}

		/// <summary>
		/// Scales the content so the image, fitted to width w, fills height h. Example: w 360, h
		/// 640 and a 1000×750 image give a fitted height of 360×750/1000 = 270, so the scale is
		/// 640/270 ≈ 2.37. The offset is 2.37×180 − 180 ≈ 246.7, so TranslationX becomes about
		/// −246.7.
		/// </summary>
		public void FullHeight(double w, double h){
			double imgW = JalreRexApp.ImageSizeAfterResized.W;
			double imgH = JalreRexApp.ImageSizeAfterResized.H;

			double ratio = w* imgH / imgW ;

			double scale = h / ratio;

			Content.Scale = scale;

			double offset = scale * w / 2 - w/ 2;
			Content.TranslationX = -1*offset;
			Content.TranslationY = 0;

		}

	}
}
