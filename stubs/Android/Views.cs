// Stand-in for Android.Views and Android.Widget of Mono.Android: views hold their size, children
// and ids; Invalidate draws the view into Drawn; layouts are inflated from the app's
// Resources/layout files, with ids resolved by name through the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public enum SoundEffects { Click }
	public enum SurfaceOrientation { Rotation0, Rotation90, Rotation180, Rotation270 }
	[Flags]
	public enum GravityFlags { CenterHorizontal = 1, Top = 48 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }

	public static class MeasureSpec
	{
		public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size | (int)mode;
	}

	public class MotionEvent : Java.Lang.Object
	{
		readonly (int id, float x, float y)[] pointers;

		MotionEvent(MotionEventActions action, int actionIndex, (int id, float x, float y)[] pointers)
		{
			ActionMasked = action;
			ActionIndex = actionIndex;
			this.pointers = pointers;
		}

		public static MotionEvent Obtain(MotionEventActions action, int actionIndex, params (int id, float x, float y)[] pointers) => new MotionEvent(action, actionIndex, pointers);

		public MotionEventActions ActionMasked { get; private set; }
		public MotionEventActions Action => ActionMasked;
		public int ActionIndex { get; private set; }
		public float GetX() => pointers[0].x;
		public float GetY() => pointers[0].y;
		public float GetX(int index) => pointers[index].x;
		public float GetY(int index) => pointers[index].y;
		public int GetPointerId(int index) => pointers[index].id;
		public int FindPointerIndex(int id) => Array.FindIndex(pointers, p => p.id == id);
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewGroup Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public float Rotation { get; set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool DrawingCacheEnabled { get; set; }
		public int MinimumWidth { get; private set; }
		public int MinimumHeight { get; private set; }

		/// <summary>What the view drew at its last Invalidate.</summary>
		public Bitmap Drawn { get; private set; }

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(MotionEvent e) { Event = e; }
			public MotionEvent Event { get; private set; }
			public bool Handled { get; set; }
		}

		public class GenericMotionEventArgs : EventArgs
		{
			public MotionEvent Event { get; set; }
		}

		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<GenericMotionEventArgs> GenericMotion;

		public void SetMinimumWidth(int width) => MinimumWidth = width;
		public void SetMinimumHeight(int height) => MinimumHeight = height;

		/// <summary>
		/// Empty in this stub, so no measured size is recorded; Android's Measure runs OnMeasure
		/// and stores the measured width and height.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		public void Layout(int l, int t, int r, int b)
		{
			int oldw = Width, oldh = Height;
			Width = r - l;
			Height = b - t;
			// Only a change of size counts here, while Android's Layout also reports a change when
			// the view merely moves.
			var changed = oldw != Width || oldh != Height;
			if (changed)
				OnSizeChanged(Width, Height, oldw, oldh);
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		/// <summary>False once the view left the window, as when its page is gone; it draws no more.</summary>
		public bool IsAttachedToWindow { get; private set; } = true;

		public void DetachFromWindow()
		{
			IsAttachedToWindow = false;
			OnDetachedFromWindow();
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		/// <summary>
		/// Draws at once into a new bitmap kept in Drawn, where Android only schedules a later
		/// redraw.
		/// </summary>
		public void Invalidate()
		{
			if (!IsAttachedToWindow || Width <= 0 || Height <= 0)
				return;
			var bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
			OnDraw(new Canvas(bitmap));
			Drawn = bitmap;
		}

		public virtual bool OnTouchEvent(MotionEvent e) => false;

		/// <summary>A touch as the device delivers it: the Touch handlers, else OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			// Once a Touch handler is attached, OnTouchEvent is never reached here, even when
			// Handled is set to false; Android then falls back to OnTouchEvent.
			if (Touch != null)
			{
				var args = new TouchEventArgs(e) { Handled = true };
				Touch(this, args);
				return args.Handled;
			}
			return OnTouchEvent(e);
		}

		public void PlaySoundEffect(SoundEffects effect)
		{
			// Reports a sound event instead of playing the click.
			Android.Runtime.DeviceEvents.Show("sound", effect.ToString().ToLower());
		}

		public virtual View FindViewById(int id) => Id == id ? this : null;

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public void BuildDrawingCache(bool autoScale)
		{
		}

		/// <summary>A plain bitmap the size of the view; the DecorView's is the screen.</summary>
		public virtual Bitmap GetDrawingCache(bool autoScale)
		{
			// A blank white bitmap, not what the view drew; BuildDrawingCache and
			// DestroyDrawingCache do nothing in this stub.
			var bmp = Bitmap.CreateBitmap(Math.Max(Width, 1), Math.Max(Height, 1), Bitmap.Config.Argb8888);
			bmp.Native.Erase(SkiaSharp.SKColors.White);
			return bmp;
		}

		public void DestroyDrawingCache()
		{
		}

		/// <summary>Draws what the view drew at its last Invalidate.</summary>
		internal virtual void DrawLast(SkiaSharp.SKCanvas canvas)
		{
			if (Drawn != null && !Drawn.IsRecycled)
				canvas.DrawBitmap(Drawn.Native, 0, 0);
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		protected override void OnDetachedFromWindow()
		{
			foreach (var child in children.ToList())
				child.DetachFromWindow();
		}

		public void AddView(View child)
		{
			// No check for an existing parent, unlike Android, which throws when the child already
			// has one.
			children.Add(child);
			child.Parent = this;
		}

		public void RemoveView(View child)
		{
			// Parent is left set and the child is not detached, unlike Android's RemoveView.
			children.Remove(child);
		}

		/// <summary>The children get the touch first, topmost first, then the group itself.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			// Every child gets the same event whatever its bounds, with no shift to its
			// coordinates, and no target is kept for later events.
			foreach (var child in Enumerable.Reverse(children.ToList()))
				if (child.DispatchTouchEvent(e))
					return true;
			return base.DispatchTouchEvent(e);
		}

		internal override void DrawLast(SkiaSharp.SKCanvas canvas)
		{
			base.DrawLast(canvas);
			foreach (var child in children)
				child.DrawLast(canvas);
		}

		public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

		/// <summary>Children fill the group, or take the size their layout parameters ask for.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			foreach (var child in children)
			{
				var p = child.LayoutParameters;
				// Children sit at the origin, ignoring gravity. A width of 0 or less, such as
				// MATCH_PARENT or WRAP_CONTENT, fills the group.
				child.Layout(0, 0, p != null && p.Width > 0 ? p.Width : r - l, p != null && p.Height > 0 ? p.Height : b - t);
			}
		}
	}

	public class TextureView : View
	{
		public interface ISurfaceTextureListener
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}

		ISurfaceTextureListener listener;

		public TextureView(Context context) : base(context)
		{
		}

		public SurfaceTexture SurfaceTexture { get; private set; }

		/// <summary>The surface becomes available once the view is attached, on the UI thread.</summary>
		public ISurfaceTextureListener SurfaceTextureListener
		{
			get { return listener; }
			set
			{
				listener = value;
				// Each assignment posts a fresh surface and availability callback, sized 1080 by
				// 1620 before layout, whether or not the view is attached.
				Android.Runtime.UiThread.Post(() =>
				{
					SurfaceTexture = new SurfaceTexture();
					listener?.OnSurfaceTextureAvailable(SurfaceTexture, BitmapWidth, BitmapHeight);
				});
			}
		}

		protected override void OnDetachedFromWindow()
		{
			if (SurfaceTexture != null)
				listener?.OnSurfaceTextureDestroyed(SurfaceTexture);
			SurfaceTexture = null;
		}

		int BitmapWidth => Width > 0 ? Width : (LayoutParameters?.Width ?? 1080);
		int BitmapHeight => Height > 0 ? Height : (LayoutParameters?.Height ?? 1620);

		/// <summary>What the device's camera sees, scaled to the view.</summary>
		public Bitmap Bitmap
		{
			get
			{
				// Gives the camera's current scene, not what was rendered into the texture.
				var scene = Android.Hardware.Camera.CurrentScene();
				var result = Bitmap.CreateScaledBitmap(scene, BitmapWidth, BitmapHeight, true);
				scene.Recycle();
				return result;
			}
		}
	}

	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			// The decor view itself carries the content id, where on Android the content is a
			// frame layout inside it.
			DecorView = new DecorView(context) { Id = Android.Resource.Id.Content };
		}

		public ViewGroup DecorView { get; private set; }
	}

	public class Display : Java.Lang.Object
	{
		/// <summary>
		/// Always Rotation0, whatever way the device is turned.
		/// </summary>
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	class WindowManager : IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	/// <summary>Makes views by tag from Resources/layout/NAME.axml; ids are resolved by name
	/// through the app's Resource class.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		public LayoutInflater(Context context)
		{
			this.context = context;
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var name = ResourceName("Layout", resource);
			var doc = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml"));
			var view = Create(doc.Root);
			if (attachToRoot)
				root.AddView(view);
			// The inflated view is returned even when attachToRoot is true; Android returns root
			// then.
			return view;
		}

		View Create(XElement element)
		{
			View view;
			switch (element.Name.LocalName)
			{
				case "TextureView": view = new TextureView(context); break;
				case "VideoView": view = new Android.Widget.VideoView(context); break;
				case "TextView": view = new Android.Widget.TextView(context); break;
				default: view = new Android.Widget.FrameLayout(context); break;
			}
			var id = element.Attribute(android + "id")?.Value;
			if (id != null)
				view.Id = ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Create(child));
			return view;
		}

		static Type ResourceClass(string kind)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType(kind) != null && t.Namespace != "Android"))
				.First(t => t != null);
			return type.GetNestedType(kind);
		}

		static string ResourceName(string kind, int value) =>
			ResourceClass(kind).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (int)f.GetValue(null) == value).Name;

		static int ResourceId(string kind, string name) => (int)ResourceClass(kind).GetField(name).GetValue(null);
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Content = 16908290;
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// Context and duration are ignored, and Show reports the text as an event.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

		public void Show()
		{
			Android.Runtime.DeviceEvents.Show("toast", text);
		}
	}

	public class FrameLayout : Android.Views.ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height, Android.Views.GravityFlags gravity) : base(width, height)
			{
				Gravity = gravity;
			}

			public Android.Views.GravityFlags Gravity { get; set; }
		}
	}

	public class TextView : Android.Views.View
	{
		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public Typeface Typeface { get; set; }
		public float ShadowRadius { get; private set; }
		public Android.Graphics.Color ShadowColor { get; private set; }

		public void SetShadowLayer(float radius, float dx, float dy, Android.Graphics.Color color)
		{
			ShadowRadius = radius;
			ShadowColor = color;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public interface ISurfaceHolder
	{
		void SetFixedSize(int width, int height);
	}

	/// <summary>Plays on the device screen.</summary>
	public class VideoView : Android.Views.View, ISurfaceHolder
	{
		Android.Net.Uri uri;
		Android.Media.MediaPlayer.IOnPreparedListener prepared;

		public VideoView(Context context) : base(context)
		{
		}

		public ISurfaceHolder Holder => this;
		public Android.Media.MediaPlayer Player { get; private set; }

		public void SetVideoURI(Android.Net.Uri uri) => this.uri = uri;
		public void SetZOrderOnTop(bool onTop) { }
		public void SetZOrderMediaOverlay(bool isMediaOverlay) { }
		public void SetFixedSize(int width, int height) { }

		public void SetOnPreparedListener(Android.Media.MediaPlayer.IOnPreparedListener listener)
		{
			prepared = listener;
			if (Player != null)
				prepared.OnPrepared(Player);
		}

		/// <summary>
		/// Each Start makes a new player and calls the prepared listener at once, with no
		/// asynchronous preparation.
		/// </summary>
		public void Start()
		{
			Player = new Android.Media.MediaPlayer();
			Android.Runtime.DeviceEvents.Show("video", uri?.ToString());
			prepared?.OnPrepared(Player);
		}
	}
}
