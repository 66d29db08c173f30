// Stand-in for the phone's screen under Mono.Android: the DecorView's drawing cache is the shown
// page, laid out by Forms at the screen's size and drawn at the display density below the status
// bar; its touches go to the renderer views of the shown page, topmost first.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Android.Graphics;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Android.Views
{
	class DecorView : ViewGroup
	{
		/// <summary>The status bar's height in device-independent units.</summary>
		const float StatusBarHeight = 24;

		static readonly ConditionalWeakTable<ImageSource, SKBitmap> pictures = new ConditionalWeakTable<ImageSource, SKBitmap>();
		View target;
		SKMatrix targetMap;

		public DecorView(Context context) : base(context)
		{
		}

		float Density => ((Android.App.Activity)Context).Resources.DisplayMetrics.Density;

		/// <summary>The shown page, laid out at the screen's size; null when nothing shows.</summary>
		Page LaidOutPage()
		{
			var page = PlatformHost.ShownPage;
			if (page == null)
				return null;
			foreach (var visual in Tree(page).OfType<VisualElement>())
				visual.IsPlatformEnabled = true;
			page.Layout(new Rectangle(0, 0, Width / Density, Height / Density));
			foreach (var element in Tree(page))
			{
				if (element is Layout layout)
					layout.ForceLayout();
				else if (element is Page shown)
					shown.ForceLayout();
			}
			return page;
		}

		static IEnumerable<Element> Tree(Element element)
		{
			yield return element;
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				foreach (var e in Tree(child))
					yield return e;
		}

		/// <summary>From the element's own units to the screen's pixels.</summary>
		SKMatrix ScreenMap(VisualElement visual, SKMatrix parent)
		{
			float w = (float)visual.Width, h = (float)visual.Height;
			float px = (float)visual.AnchorX * w, py = (float)visual.AnchorY * h;
			var scaleX = (float)(visual.Scale * visual.ScaleX * System.Math.Cos(visual.RotationY * System.Math.PI / 180));
			var local = SKMatrix.CreateTranslation((float)(visual.X + visual.TranslationX) + px, (float)(visual.Y + visual.TranslationY) + py)
				.PreConcat(SKMatrix.CreateRotationDegrees((float)visual.Rotation))
				.PreConcat(SKMatrix.CreateScale(scaleX, (float)(visual.Scale * visual.ScaleY)))
				.PreConcat(SKMatrix.CreateTranslation(-px, -py));
			return parent.PreConcat(local);
		}

		SKMatrix PageMap => SKMatrix.CreateTranslation(0, StatusBarHeight * Density).PreConcat(SKMatrix.CreateScale(Density, Density));

		/// <summary>The screen as it shows now.</summary>
		public override Bitmap GetDrawingCache(bool autoScale)
		{
			var bmp = Bitmap.CreateBitmap(System.Math.Max(Width, 1), System.Math.Max(Height, 1), Bitmap.Config.Argb8888);
			bmp.Native.Erase(SKColors.White);
			var page = LaidOutPage();
			if (page != null)
				using (var canvas = new SKCanvas(bmp.Native))
					Draw(canvas, page, PageMap);
			return bmp;
		}

		/// <summary>Later children over earlier ones: background, picture, text, then what the renderer's view drew.</summary>
		void Draw(SKCanvas canvas, Element element, SKMatrix parent)
		{
			var visual = element as VisualElement;
			if (visual != null && (!visual.IsVisible || visual.Opacity <= 0))
				return;
			var map = visual != null ? ScreenMap(visual, parent) : parent;
			var saved = canvas.Save();
			canvas.SetMatrix(map);
			if (visual != null)
			{
				if (visual.Opacity < 1)
					using (var layer = new SKPaint { Color = SKColors.White.WithAlpha((byte)(visual.Opacity * 255)) })
						canvas.SaveLayer(layer);
				var bounds = SKRect.Create((float)visual.Width, (float)visual.Height);
				if (!visual.BackgroundColor.IsDefault)
					using (var paint = new SKPaint { Color = visual.BackgroundColor.ToAndroid().ToSK() })
						canvas.DrawRect(bounds, paint);
				canvas.Save();
				canvas.ClipRect(bounds);
				if (visual is Image image)
					DrawPicture(canvas, image, bounds);
				else if (visual is Label label && !string.IsNullOrEmpty(label.Text))
					using (var paint = new SKPaint { Color = label.TextColor.ToAndroid().ToSK(), TextSize = (float)label.FontSize, IsAntialias = true })
						canvas.DrawText(label.Text, 0, (float)label.FontSize, paint);
				var native = PlatformHost.GetRenderer(visual)?.View;
				if (native != null)
				{
					canvas.Scale(1 / Density);
					native.DrawLast(canvas);
				}
				canvas.Restore();
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Draw(canvas, child, map);
			canvas.RestoreToCount(saved);
		}

		/// <summary>The image's picture, fitted into its bounds by its Aspect.</summary>
		static void DrawPicture(SKCanvas canvas, Image image, SKRect bounds)
		{
			var picture = Picture(image.Source);
			if (picture == null)
				return;
			float sx = bounds.Width / picture.Width, sy = bounds.Height / picture.Height;
			float s = image.Aspect == Aspect.AspectFill ? System.Math.Max(sx, sy) : System.Math.Min(sx, sy);
			var size = image.Aspect == Aspect.Fill ? bounds.Size : new SKSize(picture.Width * s, picture.Height * s);
			var dest = SKRect.Create((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2, size.Width, size.Height);
			using (var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium })
				canvas.DrawBitmap(picture, dest, paint);
		}

		/// <summary>Decoded once, as the image view keeps it: a file (a bare name is a drawable) or a stream.</summary>
		static SKBitmap Picture(ImageSource source)
		{
			if (source == null)
				return null;
			return pictures.GetValue(source, s =>
			{
				if (s is FileImageSource file)
				{
					var path = File.Exists(file.File) ? file.File : System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "drawable", file.File);
					return File.Exists(path) ? SKBitmap.Decode(path) : null;
				}
				var stream = (s as StreamImageSource)?.Stream(CancellationToken.None).Result;
				if (stream == null)
					return null;
				if (stream.CanSeek)
					stream.Position = 0;
				return SKBitmap.Decode(stream);
			});
		}

		/// <summary>
		/// A touch in screen pixels: the down goes to the renderer views under it, topmost first,
		/// until one takes it; that view gets the rest of the gesture in its own pixels.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.ActionMasked == MotionEventActions.Down)
			{
				target = null;
				var page = LaidOutPage();
				if (page == null)
					return false;
				foreach (var (renderer, map) in TouchViews(page, PageMap).Reverse())
				{
					if (!map.TryInvert(out var inverse))
						continue;
					var local = inverse.MapPoint(e.GetX(), e.GetY());
					if (local.X < 0 || local.Y < 0 || local.X > renderer.Element.Width || local.Y > renderer.Element.Height)
						continue;
					if (renderer.View.DispatchTouchEvent(Local(e, inverse)))
					{
						target = renderer.View;
						targetMap = inverse;
						return true;
					}
				}
				return false;
			}
			if (target == null)
				return false;
			var taken = target.DispatchTouchEvent(Local(e, targetMap));
			if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
				target = null;
			return taken;
		}

		MotionEvent Local(MotionEvent e, SKMatrix inverse)
		{
			var point = inverse.MapPoint(e.GetX(), e.GetY());
			return MotionEvent.Obtain(e.ActionMasked, 0, (e.GetPointerId(0), point.X * Density, point.Y * Density));
		}

		/// <summary>The renderers of the visible elements, in drawing order, with their maps to the screen.</summary>
		IEnumerable<(IVisualElementRenderer, SKMatrix)> TouchViews(Element element, SKMatrix parent)
		{
			var visual = element as VisualElement;
			if (visual != null && (!visual.IsVisible || visual.InputTransparent))
				yield break;
			var map = visual != null ? ScreenMap(visual, parent) : parent;
			var renderer = visual != null ? PlatformHost.GetRenderer(visual) : null;
			if (renderer != null)
				yield return (renderer, map);
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				foreach (var found in TouchViews(child, map))
					yield return found;
		}
	}
}
