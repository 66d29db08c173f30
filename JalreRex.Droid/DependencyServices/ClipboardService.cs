/*
 * Puts plain text on the system clipboard through ClipboardManager, replacing the current clip.
 * The clip label is always "contact", whatever the text is.
 */
using Android.Content;

using JalreRex.Interfaces;
using Xamarin.Forms;

[assembly: Dependency (typeof (JalreRex.Droid.DependencyServices.ClipboardService))]

namespace JalreRex.Droid.DependencyServices
{
    public class ClipboardService : IClipboardService
    {

        public void CopyToClipboard(string text)
        {
            var clipboardManager = (ClipboardManager)Forms.Context.GetSystemService(Android.Content.Context.ClipboardService);
            ClipData clipData = Android.Content.ClipData.NewPlainText("contact", text);
            clipboardManager.PrimaryClip = clipData;
        }
    }
}
