/*
 * Detects a two-finger rotation and reports it to a listener. It keeps the ids of the first two
 * pointers down, with -1 meaning none. The second finger starts the gesture if the listener's
 * OnRotateBegin agrees, each Move then reports the angle turned since the previous Move, and
 * lifting either tracked finger ends it. The detector only reads events passed to OnTouchEvent,
 * and it returns true for every one of them.
 */
using System;
using Android.Views;

namespace JalreRex.Droid.CustomRenderer
{
    public interface IOnRotateGestureListener
    {
        bool OnRotateBegin(RotateGestureDetector detector);
        void OnRotate(RotateGestureDetector detector);
        void OnRotateEnd(RotateGestureDetector detector);
    }

    public class RotateGestureDetector
    {
        private float oldX2;
        private float oldY2;
        private float oldX1;
        private float oldY1;
        private int pointerId1;
        private int pointerId2;
        private IOnRotateGestureListener listener;

        public RotateGestureDetector(IOnRotateGestureListener listener)
        {
            this.listener = listener;
            this.pointerId1 = -1;
            this.pointerId2 = -1;
        }

        /// <summary>
        /// True from an accepted OnRotateBegin until either tracked finger lifts; with no listener
        /// it never becomes true.
        /// </summary>
        public bool IsInProgress { get; private set; }
        /// <summary>
        /// Degrees turned between the last two Move events, not the total since the gesture began.
        /// </summary>
        public float Angle { get; private set; }
        /// <summary>
        /// Midpoint of the two fingers, updated on PointerDown and on each Move.
        /// </summary>
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            var pointerIndex = e.ActionIndex;
            int pointerId = e.GetPointerId(pointerIndex);
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    // A new first finger clears any earlier gesture state.
                    this.pointerId1 = pointerId;
                    this.pointerId2 = -1;
                    this.IsInProgress = false;
                    break;
                case MotionEventActions.PointerDown:
                    // Only a second finger after a first one starts tracking; a third finger is
                    // ignored.
                    if (this.pointerId1 != -1 && this.pointerId2 == -1)
                    {
                        this.pointerId2 = pointerId;
                        var pointerIndex1 = e.FindPointerIndex(this.pointerId1);
                        var pointerIndex2 = e.FindPointerIndex(this.pointerId2);
                        this.oldX1 = e.GetX(pointerIndex1);
                        this.oldY1 = e.GetY(pointerIndex1);
                        this.oldX2 = e.GetX(pointerIndex2);
                        this.oldY2 = e.GetY(pointerIndex2);
                        this.FocusX = (oldX1 + oldX2) / 2;
                        this.FocusY = (oldY1 + oldY2) / 2;
                        this.Angle = 0;
                        if (this.listener != null)
                        {
                            this.IsInProgress = this.listener.OnRotateBegin(this);
                        }
                    }
                    break;
                case MotionEventActions.Move:
                    if (this.IsInProgress)
                    {
                        float x2, y2, x1, y1;
                        var pointerIndex1 = e.FindPointerIndex(this.pointerId1);
                        var pointerIndex2 = e.FindPointerIndex(this.pointerId2);
                        x1 = e.GetX(pointerIndex1);
                        y1 = e.GetY(pointerIndex1);
                        x2 = e.GetX(pointerIndex2);
                        y2 = e.GetY(pointerIndex2);
                        this.FocusX = (x1 + x2) / 2;
                        this.FocusY = (y1 + y2) / 2;
                        // Example: first finger at (0,0) and the second moving from (0,100) to
                        // (10,100) give atan2(-100,-10) − atan2(-100,0) ≈ −0.0997 rad, so Angle is
                        // about −5.7 degrees.
                        var a1 = Math.Atan2(this.oldY1 - this.oldY2, this.oldX1 - this.oldX2);
                        var a2 = Math.Atan2(y1 - y2, x1 - x2);
                        float radianAngle = (float)(a2 - a1);
                        Angle = (radianAngle * 180 / (float)Math.PI);
                        // The current positions become the baseline, so the next Move measures
                        // only its own step.
                        this.oldX1 = x1;
                        this.oldY1 = y1;
                        this.oldX2 = x2;
                        this.oldY2 = y2;
                        if (this.listener != null)
                        {
                            this.listener.OnRotate(this);
                        }
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                    if (this.IsInProgress)
                    {
                        // If the first finger lifts, the second takes its place; either way one id
                        // is then -1 and the gesture ends. A third, untracked finger lifting
                        // leaves both ids and the gesture in place.
                        if (pointerId == this.pointerId1)
                        {
                            this.pointerId1 = this.pointerId2;
                            this.pointerId2 = -1;
                        }
                        else if (pointerId == this.pointerId2)
                        {
                            this.pointerId2 = -1;
                        }
                        if (this.pointerId1 == -1 || this.pointerId2 == -1)
                        {
                            this.IsInProgress = false;
                            if (this.listener != null)
                            {
                                this.listener.OnRotateEnd(this);
                            }
                        }
                    }
                    break;
            }
            return true;
        }
    }
}
