/*
 * Registers a renderer for CustomEntry that adds nothing to the platform EntryRenderer; its
 * OnElementChanged only calls the base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.CustomEntry), typeof(JalreRex.Droid.CustomRenderer.CustomEntryRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
        }
    }
}
