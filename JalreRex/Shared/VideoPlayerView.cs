/*
 * Xamarin.Forms content view that exposes a settable VideoSource string property.
 */
namespace JalreRex.Shared
{
    using Xamarin.Forms;


    public class VideoPlayerView : ContentView
    {
        public string VideoSource
        {
            get;
            set;
        }
    }
}
