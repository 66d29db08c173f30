/*
 * Frame subclass that adds no behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace JalreRex.Shared{
	public class RotateFrame : Frame
	{
		public RotateFrame(){
			
		}

	}
}
