using Android.Graphics;
using Android.Views;
using Android.Widget;

using Android.App;
using Android.Content;
using Android.OS;

using JalreRex.Interfaces;
using Android.Media;
using Xamarin.Forms;
using JalreRex.Droid;
using JalreRex.Droid.CustomRenderer;

[assembly : Dependency (typeof (JalreRex.Droid.DependencyServices.CameraOperation))]
namespace JalreRex.Droid.DependencyServices
{
    /// <summary>
    /// Forwards to the live CameraRenderer instance. ChangeFlash, SwitchCamera, TakePicture and
    /// TakeBoomerangPicture assume it exists, while StartCamera, StopCamera and TryToFocus skip
    /// when it is null.
    /// </summary>
    public class CameraOperation : ICameraOperation
    {
        public void ChangeFlash()
        {
            CameraRenderer.Instance.ChangeFlash();
        }

        public void SwitchCamera()
        {
			CameraRenderer.Instance.SwitchCamera ();
        }

        public void TakePicture()
        {
			CameraRenderer.Instance.TakePicture ();
        }

        public bool IsFlashOn()
        {
			// True when the renderer's camera has the torch on.
			if (CameraRenderer.Instance == null)
				return false;

			return CameraRenderer.Instance.camera?.GetParameters().FlashMode == "torch";
        }

        public void StartCamera()
        {
            if (CameraRenderer.Instance != null)
                CameraRenderer.Instance.StartCamera();
        }

        public void StopCamera()
        {
            if (CameraRenderer.Instance != null)
                CameraRenderer.Instance.StopCamera();
        }

        public void TryToFocus()
        {
			if (CameraRenderer.Instance != null)
				CameraRenderer.Instance.TryToFocus (new Xamarin.Forms.Point (0, 0));
        }

		public  void TakeBoomerangPicture() {
			CameraRenderer.Instance.TakeBoomerangPicture();
		}
    }
}
