/*
 * Hosts a DrawView for the shared ImageWithTouch element and passes two element properties to it:
 * CurrentLineColor becomes the pen color, and Command enables, disables or clears drawing. The
 * DrawView is created once and kept across element changes. The color is forwarded only when it
 * changes, so the pen stays at DrawView's default black until the element's color is first
 * changed.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using JalreRex.Model;
using JalreRex.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.ImageWithTouch), typeof(JalreRex.Droid.CustomRenderer.ImageWithTouchRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    public class ImageWithTouchRenderer : ViewRenderer<ImageWithTouch, DrawView>
    {
        DrawView dv;

        protected override void OnElementChanged(ElementChangedEventArgs<ImageWithTouch> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                if (dv == null)
                {
                    dv = new DrawView(this.Context);
                }
                SetNativeControl(dv);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == ImageWithTouch.CurrentLineColorProperty.PropertyName)
            {
                UpdateControl();
            }

            if(e.PropertyName == ImageWithTouch.ActionCommandProperty.PropertyName)
            {
                // A repeated identical command raises no property change, so a second Clear in a
                // row, for example, does nothing.
                UpdateCommand(Element.Command);
            }
        }

        void UpdateControl()
        {
            Control.CurrentLineColor = Element.CurrentLineColor.ToAndroid();
        }

        void UpdateCommand(DrawingCommand command)
        {
            switch(command)
            {
                case DrawingCommand.Enable:
                    dv.AllowDrawing = true;
                    break;
                case DrawingCommand.Disable:
                    dv.AllowDrawing = false;
                    break;
                case DrawingCommand.Clear:
                    dv.Clear();
                    break;
                default: 
                    return;
            }
        }
    }
}
