/*
 * Registers a Label renderer for FontAwesomeIcon that switches the native TextView to the
 * lolphotobooth.ttf font from the app's assets. The font is set only on first attach, loading the
 * file through Forms.Context each time.
 */
using JalreRex.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.FontAwesomeIcon), typeof(JalreRex.Droid.CustomRenderer.FontAwesomeIconRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    public class FontAwesomeIconRenderer : LabelRenderer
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
