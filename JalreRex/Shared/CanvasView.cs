/*
 * An Image subclass that adds four bindable properties: a command, a boomerang flag, a frame
 * interval and a frame list. No drawing or animation logic is present in the class itself. All
 * values are held in the BindableProperty store, so bindings and any platform renderer read and
 * react to them through GetValue and SetValue.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace JalreRex.Shared
{
	public class CanvasView : Xamarin.Forms.Image
	{
		public CanvasView () : base ()
		{
		}

		#region Properties

		/// <summary>
		/// The backing field is declared further down. That is safe because all static fields are
		/// set before any instance getter runs.
		/// </summary>
		public CanvasViewCommand Command 
		{
			get { return (CanvasViewCommand)GetValue(ActionCommandProperty); }
			set { SetValue (ActionCommandProperty, value); }
		}

		/// <summary>
		/// Registered with a string literal, not nameof, so renaming the property will not update
		/// the registered name.
		/// </summary>
		public static readonly BindableProperty IsBoomerangProperty = 
			BindableProperty.Create("IsBoomerang", typeof(bool), typeof(CanvasView), false);

		public bool IsBoomerang 
		{
			get { return (bool)GetValue(IsBoomerangProperty); }
			set { SetValue (IsBoomerangProperty, value); }
		}

		/// <summary>
		/// Defaults to 0 until a binding or caller sets an interval.
		/// </summary>
		public static readonly BindableProperty AnimationFrameTimespanMsProperty = 
			BindableProperty.Create(nameof(AnimationFrameTimespanMs), typeof(int), typeof(CanvasView), 0);

		public int AnimationFrameTimespanMs 
		{
			get { return (int)GetValue(AnimationFrameTimespanMsProperty); }
			set { SetValue (AnimationFrameTimespanMsProperty, value); }
		}

		/// <summary>
		/// Defaults to null, not an empty list, so readers must handle a missing frame list.
		/// </summary>
		public static readonly BindableProperty AnimationFramesProperty = 
			BindableProperty.Create(nameof(AnimationFrames), typeof(List<string>), typeof(CanvasView), null);

		public List<string> AnimationFrames
		{
			get { return (List<string>)GetValue(AnimationFramesProperty); }
			set { SetValue (AnimationFramesProperty, value); }
		}

		#endregion

		#region Bindable Properties

		/// <summary>
		/// Registered under the name "Command". Its default is CanvasViewCommand.empty, so the
		/// getter returns that object rather than null until another value is set.
		/// </summary>
		public static readonly BindableProperty ActionCommandProperty = 
			BindableProperty.Create("Command", 
				typeof(CanvasViewCommand), 
				typeof(CanvasView),
				CanvasViewCommand.empty);

		#endregion
	}
}
