/*
 * Hosts an AndroidCanvasView for the shared CanvasView and drives its frame animation from the
 * element's properties. On attach it creates the native view once, at least as large as
 * JalreRexApp.ImageSize, and starts animating if frames are already set. Later changes to
 * AnimationFrames restart the animation, and the Command property triggers start, stop, timespan
 * update or restart. The boomerang flag and frame timespan are read only when an element is
 * attached and are reused for every later restart.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using JalreRex.Model;
using JalreRex.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.CanvasView), typeof(JalreRex.Droid.CustomRenderer.CanvasViewRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    class CanvasViewRenderer : ViewRenderer<CanvasView, AndroidCanvasView>
    {

        AndroidCanvasView cv;
        List<string> frames;
        private int timespanms;
        private bool isboomerang;

        public CanvasViewRenderer(Context ctx) : base(ctx){}
        
        protected override void OnElementChanged(ElementChangedEventArgs<CanvasView> e)
        {
            base.OnElementChanged(e);



            // The native view is created and sized only on first attach.
            if (e.OldElement == null)
            {
                if (cv == null)
                {
                    cv = new AndroidCanvasView(this.Context);
                }              
                cv.SetMinimumWidth((int)JalreRexApp.ImageSize.W);
                cv.SetMinimumHeight((int)JalreRexApp.ImageSize.H);
                SetNativeControl(cv);
            }

            if (e.NewElement != null)
            {
                isboomerang = e.NewElement.IsBoomerang;
                // Timespan and boomerang flag are captured only here, so later changes to them on
                // the element do not reach the view.
                timespanms = Element.AnimationFrameTimespanMs;
                if (e.NewElement.AnimationFrames != null)
                {                    
                    frames = Element.AnimationFrames;                    
                    cv.startAnimation(frames, timespanms, isboomerang);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Commands arrive as property changes, so setting the same command twice in a row
            // raises no change and runs nothing the second time.
            if (e.PropertyName == CanvasView.ActionCommandProperty.PropertyName)
            {
                UpdateCommand(Element.Command);
            }

            if (e.PropertyName == CanvasView.AnimationFramesProperty.PropertyName)
            {
                frames = Element.AnimationFrames;
                cv.startAnimation(frames, timespanms, isboomerang);                
            }
        }

        private void UpdateCommand(CanvasViewCommand command)
        {
            switch (command)
            {
                case CanvasViewCommand.startAnim:                
                    // Uses a fixed 250 ms step and the two-argument overload, not the stored
                    // timespan or boomerang flag.
                    cv.startAnimation(frames, 250);
                    break;
                case CanvasViewCommand.stopAnim:
                    cv.stopAnimation();
                    break;
                case CanvasViewCommand.updateTimespan:
                    // The rate comes from JalreRexApp.BoomerangFrameRate rather than from the
                    // element.
                    cv.updateTimespan(JalreRexApp.BoomerangFrameRate);
                    break;
                case CanvasViewCommand.restart:
                    cv.restartAnim();
                    break;
                default:
                    return;
            }
        }
    }
}
