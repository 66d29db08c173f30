/*
 * Plays a list of image files as a frame animation on an Android view. startAnimation decodes
 * every frame, computes one destination rectangle from the first frame's size, and starts an
 * AppTimer whose Timer_tick puts the next frame into _currentBitmap and calls Invalidate, after
 * which OnDraw paints it. Frames either loop from first to last or, in boomerang mode, walk
 * forward and then back. stopAnimation and each new startAnimation dispose the previous frames,
 * and the stoped flag makes both the tick and OnDraw return early.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using JalreRex.Model;
using System.Collections.Generic;
using JalreRex.Shared;
using System.Linq;

namespace JalreRex.Droid.CustomRenderer
{
	class AndroidCanvasView : Android.Views.View {

		List<Bitmap> imgs;

		AppTimer timer { get; set; }

		Paint CanvasPaint;

		double x, y,h, w,w1,h1,w2,h2;
		int img_idx;
		bool isBoomerang;
		bool increase = true;

		private Bitmap _currentBitmap;


		public AndroidCanvasView(Context context) :
		base(context)
		{
			imgs = new List<Bitmap> ();
			CanvasPaint = new Paint {
				Dither = true,
			};
		}

		public void startAnimation(List<string> frames, int timespanms = 250, bool isboomerang = false)
		{
			isBoomerang = isboomerang;
			stoped = false;
			img_idx = 0;
			increase = true;
			ClearImgAnim ();
			foreach (string filepath in frames) {
				imgs.Add (BitmapFactory.DecodeFile (filepath));
			}


			// The target box is the app image size scaled to pixels by screen density, and the
			// frame is first fitted to the box width. For a 300x450 box and a 600x800 frame, h
			// becomes 400, which is shorter than 450, so the frame is refitted to the height:
			// w=600*450/800=337.5 and x=(300-337.5)/2=-18.75, which centres it and crops the
			// overflow on both sides.
			w1 = JalreRexApp.ImageSize.W * JalreRexApp.ScreenDensity;
			h1 = JalreRexApp.ImageSize.H * JalreRexApp.ScreenDensity;
			w2 = imgs.First ().Width;
			h2 = imgs.First ().Height;

			w = w1;
			h = w1 * h2 / w2;
			x = 0;
			y = 0;
			if (h < h1) {
				h = h1;
				w = w2 * h1 / h2;
				y = 0;
				x = (w1 - w) / 2;
			}

			if (timer != null) {
				if (timer.IsRunning) {
					timer.Stop ();
				}
				timer = null;
			}
			timer = new AppTimer (TimeSpan.FromMilliseconds (timespanms),Timer_tick);
			timer.Start ();
		}

		public void stopAnimation ()
		{
			stoped = true;
			if (timer != null)
				timer.Stop ();

			ClearImgAnim ();
		}

		/// <summary>
		/// Disposes every frame and drops _currentBitmap, so OnDraw draws none of them.
		/// </summary>
		private void ClearImgAnim ()
		{
			_currentBitmap = null;
			foreach (Bitmap img in imgs) {
				img.Dispose ();
			}

			imgs.Clear ();
		}

		void Timer_tick ()
		{
		    try
			{
				if (stoped)
					return;
				
				if (!isBoomerang)
				{
					if (img_idx >= imgs.Count)
					{
						img_idx = 0;
					}
					_currentBitmap = imgs[img_idx];
					Invalidate();
					
					img_idx++;
				}
				else
				{
					// The index holds for one tick at each end while the direction flips. With 3
					// frames the ticks show 1,2,2,1,0,0,1,..., so each end frame appears twice in
					// a row.
					if (increase)
					{
						if (img_idx < imgs.Count - 1)
						{
							img_idx++;
						}
						else
							increase = false;
					}
					else
					{
						if (img_idx > 0)
						{
							img_idx--;
						}
						else
							increase = true;
					}

					_currentBitmap = imgs[img_idx];
					Invalidate();
				}
			}catch(Exception){
			}
		}

		internal void restartAnim ()
		{
			img_idx = 0;
		}

		internal void updateTimespan (int v)
		{
			if (timer == null)
				return;
			timer.Stop();

			timer = new AppTimer (TimeSpan.FromMilliseconds (v),Timer_tick);
			timer.Start ();
		}

		protected override void OnDraw(Canvas canvas) 
		{
			if (stoped || _currentBitmap == null || _currentBitmap.IsRecycled)
				return;

			base.OnDraw(canvas);

			canvas.DrawBitmap (_currentBitmap, null, new RectF((float)x, (float)y, (float)(x + w), (float)(y + h)), null);
		}

		bool stoped;
	}
}
