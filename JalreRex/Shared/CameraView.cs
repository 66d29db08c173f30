/*
 * Memberless Xamarin.Forms view whose constructor stores itself in a static field, so the last one
 * created is reachable globally.
 */
using Xamarin.Forms;

namespace JalreRex.Shared
{
	public class CameraView : View {
		public static CameraView Instance;

		public CameraView ()
		{
			Instance = this;
		}
	}
}
