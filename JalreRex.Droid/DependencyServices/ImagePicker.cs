/*
 * Opens the system chooser for an image and returns a task backed by a TaskCompletionSource stored
 * on MainActivity.Instance, because the pick result arrives in the activity's result callback
 * rather than here.
 */
using Android.OS;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Graphics;

using System.IO;

using JalreRex.Droid;
using JalreRex.Model;

using JalreRex.Interfaces;
using System.Threading.Tasks;
using Android.Net;

using Android.Util;
using Xamarin.Forms;

[assembly: Dependency (typeof (JalreRex.Droid.DependencyServices.ImagePicker))]

namespace JalreRex.Droid.DependencyServices
{
    public class ImagePicker : IImagePicker
    {

        public Task<Stream> GetImageStreamAsync()
        {
            // Define the Intent for getting images
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            MainActivity.Instance.StartActivityForResult(
                Intent.CreateChooser(imageIntent, "Select Picture"), REQUEST_CODE.OPEN_GALLERY);

            // Save the TaskCompletionSource object as a property 
            // so that the Activity can access it later.
            MainActivity.Instance.PickImageTaskCompletionSource =
                new TaskCompletionSource<Stream>();

            // Callers await this task, and it finishes only when something sets a result on the
            // source stored on MainActivity.Instance.
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }
}
