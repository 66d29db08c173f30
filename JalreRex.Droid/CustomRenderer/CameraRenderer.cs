/*
 * Shows a live camera preview for CameraPage on a TextureView and saves frames from it as JPEG
 * files in a per-session folder. Construction empties the temp area and creates the session
 * folder. OnElementChanged opens the camera, works out the preview layout size and attaches the
 * inflated layout. The TextureView listener then binds the preview surface, starts the preview,
 * and releases the camera when the surface goes away. A single capture waits for autofocus and
 * saves the TextureView's current bitmap, while a boomerang capture saves one bitmap per timer
 * tick until the frame count is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Util;
using Android.Views;
using JalreRex.Droid.DependencyServices;
using JalreRex.Model;
using JalreRex.Shared;
using JalreRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Device = Xamarin.Forms.Device;
using Camera = Android.Hardware.Camera;
using Size = Android.Util.Size;
using Point = Xamarin.Forms.Point;
using Path = System.IO.Path;

[assembly: ExportRenderer(typeof(JalreRex.Views.CameraPage), typeof(JalreRex.Droid.CustomRenderer.CameraRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    public class CameraRenderer : PageRenderer, TextureView.ISurfaceTextureListener, Camera.IAutoFocusCallback
    {
        /// <summary>
        /// Null after StopCamera until InitCamera reopens it on the next available surface.
        /// </summary>
        public Camera camera;

        private Android.App.Activity activity;
        /// <summary>
        /// Also used as the camera id passed to Camera.Open, so Back opens id 0 and Front opens id
        /// 1.
        /// </summary>
        private CameraFacing cameraType;
        private TextureView textureView;
        /// <summary>
        /// Kept from InitCamera so SwitchCamera can attach a newly opened camera to the same
        /// surface.
        /// </summary>
        private SurfaceTexture surfaceTexture;

        private Android.Views.View view;
        public Camera.Parameters param { get; private set; }

        /// <summary>
        /// Set by every constructor call, so it refers to the most recently created renderer.
        /// </summary>
        public static CameraRenderer Instance { get; set; }

        /// <summary>
        /// Index of the next boomerang frame, and also the two-digit suffix of saved file names.
        /// </summary>
        public int timercounter { get; private set; }
        public AppTimer timer { get; private set; }

        public string SessionFolder { get; private set; }
        public Size OptimalImageSize { get; private set; }

        public CameraRenderer(Context ctx) : base(ctx)
        {
            Instance = this;
            // Runs on every construction, so each renderer starts a new session id and folder and
            // empties PATH.TEMP.
            InitDirectory();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Setup runs only on first attach; a swap of elements or a detach leaves the existing
            // view and camera as they are.
            if (e.OldElement != null || Element == null)
                return;

            try
            {
                activity = Context as Android.App.Activity;
                view = activity.LayoutInflater.Inflate(Resource.Layout.CameraLayout, this, false);
                // The side stored in JalreRexApp.CameraDevice is reopened, so a choice made by
                // SwitchCamera carries over to the next page.
                cameraType = JalreRexApp.CameraDevice == "FRONT" ? CameraFacing.Front : CameraFacing.Back;

                try
                {
                    camera = Camera.Open((int) cameraType);
                }
                catch (System.Exception EX)
                {
                    // If the requested side cannot be opened, the parameterless Open takes the
                    // first back-facing camera, while cameraType still names the requested side.
                    camera = Camera.Open();
                }

                param = camera.GetParameters();

                // Picks the supported preview size with the greatest width.
                var Preview = param.SupportedPreviewSizes.OrderByDescending(x => x.Width).FirstOrDefault();
                param.SetPreviewSize(Preview.Height, Preview.Width);

                var Picture = param.SupportedPictureSizes.OrderByDescending(x => x.Width).FirstOrDefault();
                param.SetPictureSize(Picture.Width, Picture.Height);

                // Height comes first because the preview is shown turned by 90 degrees: a
                // 1920x1080 preview gives 1080 wide by 1920 high.
                OptimalImageSize = new Size(Preview.Height, Preview.Width);

                textureView = view.FindViewById<TextureView>(Resource.Id.Surface);

                textureView.SurfaceTextureListener = this;

                var PreferedWidth = 1200;
                var PreferedHeight = 1800;

                // Screen size times density gives pixels; the height keeps only 90 percent,
                // rounded up, for example 1920 * 0.9 = 1728.
                var maxWidth = (int)(JalreRexApp.ScreenResolution.Width * JalreRexApp.ScreenDensity);
                var maxHeight = (int)Math.Ceiling(JalreRexApp.ScreenResolution.Height * JalreRexApp.ScreenDensity * 0.9);

                // Fits a 1200 by 1800 (2:3) box into the screen limits; with 1080 by 1728 the
                // width fits and the target is 1080 by 1620.
                Size TargetLayout = this.CalculateLayoutProportional(PreferedWidth, PreferedHeight, maxWidth, maxHeight);

                double w = TargetLayout.Width;

                //new dims for width with same proportions
                double Scale = (double)TargetLayout.Width / OptimalImageSize.Width;

                // Example: with target 1080x1620 and image 1080x1920, Scale is 1 and h is 1920,
                // taller than the target, so the width-based size is kept.
                double h = OptimalImageSize.Height * Scale;

                // If the scaled preview is shorter than the target, it is scaled to the target
                // height instead, and the width follows.
                if (h < TargetLayout.Height)
                {
                    h = TargetLayout.Height;
                    Scale = (double)TargetLayout.Height / OptimalImageSize.Height;
                    w = Scale * OptimalImageSize.Width;
                }

                // The view is centered horizontally and pinned to the top, so any height beyond
                // the target lies at the bottom.
                textureView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams((int)w, (int)h, Android.Views.GravityFlags.CenterHorizontal | Android.Views.GravityFlags.Top);

                AddView(view);

            }
            catch (System.Exception ex)
            {
                // An exception before AddView leaves nothing attached; only the message is shown.
                JalreRexApp.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Scales the x1:y1 aspect to the largest box inside x2 by y2 with integer arithmetic,
        /// filling the width first; for 1200x1800 into 1080x1400, y would be 1620 &gt; 1400, so x
        /// becomes 1200*1400/1800 = 933 and the result is 933 by 1400.
        /// </summary>
        Size CalculateLayoutProportional(int x1, int y1, int x2, int y2)
        {
            int x = x2;
            int y = 0;

            // calculate new dims..
            y = (x2 * y1) / x1;

            if (y > y2)
            {
                // fit to height instead...
                x = (x1 * y2) / y1;
                y = y2;
            }

            return new Size(x, y);
        }

        /// <summary>
        /// Does nothing while the camera is released.
        /// </summary>
        public void StartCamera()
        {
            if (camera != null)
                camera.StartPreview();
        }

        /// <summary>
        /// TextureView calls this once its surface exists, and this is where the preview actually
        /// begins, not in OnElementChanged.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            InitCamera(surface, width, height);
        }

        private void InitCamera(SurfaceTexture surface, int width, int height)
        {
            // The camera was released when the surface was last destroyed.
            if (camera == null)
                camera = Camera.Open((int) cameraType);
            surfaceTexture = surface;
            camera.SetPreviewTexture(surface);

            PrepareAndStartCamera();
        }

        /// <summary>
        /// The preview callback is cleared and the preview stopped before Release; afterwards
        /// camera is null until the surface is available again.
        /// </summary>
        public void StopCamera()
        {
            if (null != camera)
            {
                camera.SetPreviewCallback(null);
                camera.StopPreview();
                camera.Release();
                camera = null;
            }
        }

        internal void TryToFocus(Point point)
        {
            // Autofocus is requested only when the camera reports at least one focus mode; no
            // callback is registered and an exception from AutoFocus is ignored.
            if (camera.GetParameters().SupportedFocusModes.Count > 0)
            {
                try
                {
                    camera.AutoFocus(null);
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Releases the camera together with the surface; returning true lets the TextureView
        /// release the SurfaceTexture itself.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            StopCamera();
            return true;
        }

        /// <summary>
        /// Restarts the preview so orientation and exposure are applied again after a size change.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            PrepareAndStartCamera();
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        /// <summary>
        /// Stops the preview before changing orientation and parameters, then restarts it and asks
        /// for focus; a preview texture must already be attached.
        /// </summary>
        private void PrepareAndStartCamera()
        {
            camera.StopPreview();

            // Only a front camera with the display at 270 degrees gets 270; every other case shows
            // the preview at 90 degrees.
            if (activity.WindowManager.DefaultDisplay.Rotation == SurfaceOrientation.Rotation270 && cameraType == CameraFacing.Front)
                camera.SetDisplayOrientation(270);
            else
                camera.SetDisplayOrientation(90);

            var param = camera.GetParameters();
            // Integer division: a maximum of 12 gives +4, and a maximum of 2 gives 0.
            param.ExposureCompensation = param.MaxExposureCompensation / 3;
            camera.SetParameters(param);

            camera.EnableShutterSound(true);

            camera.StartPreview();

            TryToFocus(new Point());
        }

        /// <summary>
        /// Each branch saves the new side in JalreRexApp.CameraDevice, releases the current camera
        /// before opening the other, and binds the new camera to the surface kept by InitCamera.
        /// </summary>
        public void SwitchCamera()
        {
            if (cameraType == CameraFacing.Front)
            {
                JalreRexApp.CameraDevice = "BACK";
                cameraType = CameraFacing.Back;
                camera.StopPreview();
                camera.Release();
                camera = Camera.Open((int) cameraType);
                camera.SetPreviewTexture(surfaceTexture);

                PrepareAndStartCamera();
            }
            else
            {
                JalreRexApp.CameraDevice = "FRONT";
                cameraType = CameraFacing.Front;
                camera.StopPreview();
                camera.Release();
                camera = Camera.Open((int) cameraType);
                camera.SetPreviewTexture(surfaceTexture);

                PrepareAndStartCamera();
            }
        }

        public void ChangeFlash()
        {
            var parameter = camera.GetParameters();

            // A null SupportedFlashModes list means the current camera has no flash control.
            if (parameter.SupportedFlashModes == null)
            {
                JalreRexApp.ShowMessage("Flash not available for current camera");
                return;
            }

            // Any mode other than torch, such as auto, switches to torch; torch switches to off.
            if (parameter.FlashMode != "torch")
                parameter.FlashMode = "torch";
            else
                parameter.FlashMode = "off";

            camera.SetParameters(parameter);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);


            int msw = MeasureSpec.MakeMeasureSpec(r - l,
                    MeasureSpecMode.Exactly);

            int msh = MeasureSpec.MakeMeasureSpec(b - t,
                    MeasureSpecMode.Exactly);

            // Before OnElementChanged inflates the layout there is nothing to size.
            if (view == null)
                return;
            // Measured exactly to the renderer's bounds so the inflated layout fills the page.
            view.Measure(msw, msh);
            view.Layout(0, 0, r - l, b - t);
        }


        /// <summary>
        /// Starts a fresh file list, cancels any focus in progress and asks for autofocus; the file
        /// is written in OnAutoFocus whether focusing succeeded or not.
        /// </summary>
        public void TakePicture()
        {
            JalreRexApp.BoomerangFiles = new List<string>();
            camera.CancelAutoFocus();
            camera.AutoFocus(this);
        }

        /// <summary>
        /// Starts a timer that saves one frame per tick, BoomerangFrameRate milliseconds apart; the
        /// counter restarts at 0 so names run from _00.
        /// </summary>
        public void TakeBoomerangPicture()
        {
            JalreRexApp.BoomerangFiles = new List<string>();
            timercounter = 0;
            timer = new AppTimer(TimeSpan.FromMilliseconds(JalreRexApp.BoomerangFrameRate), TimerCallback);
            timer.Start();
        }

        private void TimerCallback()
        {
            // With BoomerangFrames of 10, ticks 0 to 9 save _00.jpg to _09.jpg and the eleventh
            // tick stops the timer.
            if (timercounter < JalreRexApp.BoomerangFrames)
            {
                var _path = Path.Combine(SessionFolder,
                    string.Format("{0}_{1:00}.jpg", JalreRexApp.SessionId, timercounter));

                // The frame is the TextureView's current bitmap, mirrored first when IsMirroring
                // is set, not a still from the camera's picture callback.
                Helpers.SaveBitmap(_path, JalreRexApp.IsMirroring ? BitmapService.Mirror(textureView.Bitmap) : textureView.Bitmap);
                timercounter++;
                // Flips the indicator on each saved frame so it blinks during capture; it is
                // forced off at the end.
                CameraPage.Instance.ShowCaptureIndicator = !CameraPage.Instance.ShowCaptureIndicator;
                JalreRexApp.BoomerangFiles.Add(_path);
            }
            else
            {
                CameraPage.Instance.ShowCaptureIndicator = false;
                timer.Stop();
                // The preview stays stopped until StartCamera or PrepareAndStartCamera starts it
                // again.
                JalreRexApp.Navigation.PushAsync(new BoomerangEditor());
                camera.StopPreview();
            }
        }

        /// <summary>
        /// The file name uses timercounter as it stands, which is 0 unless a boomerang capture
        /// advanced it. Outside boomerang mode the file opens in ImageEditor, whose layout is
        /// refreshed once the push completes. In boomerang mode the path is only added to the list.
        /// </summary>
        public async void OnAutoFocus(bool success, Camera camera)
        {
            var _path =
                Path.Combine(SessionFolder, string.Format("{0}_{1:00}.jpg", JalreRexApp.SessionId, timercounter));

            Helpers.SaveBitmap(_path, JalreRexApp.IsMirroring ? BitmapService.Mirror(textureView.Bitmap) : textureView.Bitmap);

            if (JalreRexApp.CaptureMode != "BOOMERANG")
            {
                ImageEditor Editor = new ImageEditor(_path);
                await JalreRexApp.Navigation.PushAsync(Editor);
                Editor.RefreshLayout();
            }
            else
            {
                JalreRexApp.BoomerangFiles.Add(_path);
            }
        }

        private void InitDirectory()
        {
            try
            {
                if (Directory.Exists(PATH.TEMP))
                {
                    // Recursively removes everything under PATH.TEMP from earlier sessions.
                    Directory.Delete(PATH.TEMP, true);
                }

                // The current UTC tick count followed by GetRandomNumber(4); it names both the
                // folder and every file prefix.
                JalreRexApp.SessionId = DateTime.UtcNow.Ticks.ToString() + JalreRex.Model.Helpers.GetRandomNumber(4);
                this.SessionFolder = Path.Combine(PATH.TEMP_RAW, JalreRexApp.SessionId);

                if (!Directory.Exists(this.SessionFolder))
                {
                    Directory.CreateDirectory(this.SessionFolder);
                }

            }
            catch (System.Exception e)
            {
            }
        }
    }

    public class PictureCallback : Java.Lang.Object, Camera.IPictureCallback
    {
        public void OnPictureTaken(byte[] data, Camera camera)
        {
        }
    }
}
