/*
 * Lets a Frame be turned with a two-finger twist. Touch and generic motion events go to a
 * RotateGestureDetector, and each reported angle step is added to the view's own Rotation. The
 * handlers are attached when the first element arrives and removed when the element goes away.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.RotateFrame), typeof(JalreRex.Droid.CustomRenderer.RotateFrameRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    internal class RotateFrameRenderer : FrameRenderer, IOnRotateGestureListener
    {
        RotateGestureDetector _detector;
        public float rotation { get; private set; }

        public RotateFrameRenderer() : base()
        {
            _detector = new RotateGestureDetector(this);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            if(e.NewElement == null)
            {
                this.GenericMotion -= HandleGenericMotion;
                this.Touch -= HandleTouch;
            }

            if(e.OldElement == null)
            {
                this.GenericMotion += HandleGenericMotion;
                this.Touch += HandleTouch;
            }
        }


        public void OnRotate(RotateGestureDetector detector)
        {
            // Angle is the change since the previous move, so steps are summed; % keeps the sign,
            // so 350 + 20 gives 10 while -370 gives -10.
            this.rotation = (this.rotation + detector.Angle) % 360;
            this.Rotation = this.rotation;
        }

        public bool OnRotateBegin(RotateGestureDetector detector)
        {
            // Returning true puts the detector in progress, so Move events produce rotation.
            return true;
        }

        public void OnRotateEnd(RotateGestureDetector detector)
        {

        }

        void HandleTouch(object sender, TouchEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }

        void HandleGenericMotion(object sender, Android.Views.View.GenericMotionEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }
    }
}
