/*
 * Defines an Image with two bindable properties: a line colour that has only a getter, and a
 * DrawingCommand that can be read and set. By default they hold Color.Default and
 * DrawingCommand.Empty. The control starts with a red background at 80% opacity.
 */
using Xamarin.Forms;

namespace JalreRex.Shared {
	public class ImageWithTouch:Image
	{
		/// <summary>
		/// Code can only read this property through its getter, so a new value has to come from a
		/// binding or a direct SetValue call.
		/// </summary>
		public static readonly BindableProperty CurrentLineColorProperty = BindableProperty.Create<ImageWithTouch, Color>(w=>w.CurrentLineColor, Color.Default, BindingMode.OneWay);
		public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create<ImageWithTouch, DrawingCommand>(w=>w.Command, DrawingCommand.Empty, BindingMode.OneWay);

		public Color CurrentLineColor { get {return (Color)base.GetValue(CurrentLineColorProperty);}}
		public DrawingCommand Command { get {return (DrawingCommand)base.GetValue (ActionCommandProperty);} set {base.SetValue( ActionCommandProperty,value );}}


		public ImageWithTouch()
		{
			this.BackgroundColor = Color.Red;
			this.Opacity = 0.8;
		}

	}
}
