/*
 * Sets the lolphotobooth.ttf asset font on the native TextView the first time a Label is attached,
 * the same step FontAwesomeIconRenderer takes.
 */
using JalreRex.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace JalreRex.Droid.CustomRenderer
{
    public class FontAwesomeLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if(e.OldElement == null)
            {               
                Control.Typeface = Android.Graphics.Typeface.CreateFromAsset(Forms.Context.Assets, "lolphotobooth.ttf");
            }
        }
    }
}
