/*
 * Shows an image the user can pinch, rotate or fit inside a frame, laid over a template or, on
 * Android with animation turned on, an animated canvas. White strips around the frame mask the
 * rest of the screen. The frame rectangle comes from JalreRexApp.ImageSize and the lower edge from
 * the screen height. The whole layout is rebuilt each time the page appears. The Next button hides
 * the overlays, captures the screen after a short timer tick, opens ImageEditor with the captured
 * path, then restores the editing look.
 */
using System;
using Xamarin.Forms;
using JalreRex.Model;
using JalreRex.Shared;
using JalreRex.Interfaces;



namespace JalreRex.Views
{
    /// <summary>
    /// Has no content until OnAppearing runs InitializeLayout; the constructor only stores its
    /// inputs and sets the page chrome.
    /// </summary>
    public class CropPage : BaseContentPage
    {
        /// <summary>
        /// Read only when no Image was passed in; if it is empty as well, InitializeLayout pops the
        /// page instead of building a view.
        /// </summary>
        private string FilePath;

        /// <summary>
        /// The four strips are null until InitializeLayout has run, so SetBorderVisibility needs
        /// that call first.
        /// </summary>
        public StackLayout sl_borderL { get; private set; }
        public StackLayout sl_borderT { get; private set; }
        public StackLayout sl_borderB { get; private set; }
        public StackLayout sl_borderR { get; private set; }

        /// <summary>
        /// A new timer replaces this one on every Next tap; the callback reads this property to
        /// stop itself.
        /// </summary>
        public AppTimer timer { get; private set; }

        public CanvasView canvasView { get; private set; }

        public Image _img { get; private set; }

        /// <summary>
        /// An Image passed here takes priority over filepath; with both left at their defaults, the
        /// page pops itself when it appears.
        /// </summary>
        public CropPage(string filepath = "",Image img = null):base(true)
        {
			NavigationPage.SetHasNavigationBar(this, false);
			this.FilePath = filepath;
			BackgroundColor = Color.Black;
			this._img = img;
        }

        /// <summary>
        /// Builds a fresh view tree on each call, so returning from ImageEditor rebuilds
        /// everything. Any exception in the build shows an alert with its message and leaves the
        /// previous view in place.
        /// </summary>
        void InitializeLayout()
        {
            try
            {
                double img_x ;
                double img_w ;
                double img_h ;

                // img_x is the left offset of the frame, and img_w and img_h are its size; the
                // frame's top is this.Y.
                img_x = JalreRexApp.ImageSize.X;
                img_w = JalreRexApp.ImageSize.W;
                img_h = JalreRexApp.ImageSize.H;

                int borderWidth = 1;

                var rlGrid = new RelativeLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black
                };


                // Once loaded from FilePath, the Image is kept in _img, so later rebuilds reuse it
                // and only wrap it in a new pinch container.
                if(this._img == null) {

    				if (string.IsNullOrEmpty(this.FilePath))
    				{
    					// The pop is not awaited, and the early return means SetView is never
    					// called for this appearance.
    					Navigation.PopAsync();
    					return;
    				}

    				this._img = new Image()
    				{
    					Source = this.FilePath
    				};
                }

				PinchToZoomContainer pinchContainer = new PinchToZoomContainer
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				pinchContainer.Content = _img;

                // Half opacity lets the template beneath show through while the user positions the
                // image; Next sets it to 1 for the capture.
                var rl_image = new RelativeLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.5
                };
				// The pinch container fills rl_image, which is placed on the frame rectangle
				// further down.
				rl_image.Children.Add(pinchContainer,
                                      null,
                                      null,
                                      Constraint.RelativeToParent((p) => { return p.Width; }),
                                      Constraint.RelativeToParent((p) => { return p.Height; })
                                     );


                sl_borderL = new StackLayout() { BackgroundColor = Color.White, Opacity = 1 };
                sl_borderT = new StackLayout() { BackgroundColor = Color.White, Opacity = 1 };
                sl_borderR = new StackLayout() { BackgroundColor = Color.White, Opacity = 1 };
                sl_borderB = new StackLayout() { BackgroundColor = Color.White, Opacity = 1 };

                var rl = new RelativeLayout()
                {
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };


                // The OS name is compared in lower case, so any casing of android matches.
                if (JalreRexApp.OS.ToLower() == "android" && JalreRexApp.IsAnimated)
                {
        			canvasView = new CanvasView();

                    canvasView.AnimationFrameTimespanMs = JalreRexApp.CurrentProject.AnimFrameMs;

                    canvasView.AnimationFrames = JalreRexApp.TemplatePath;
                    rl.Children.Add(canvasView, 
                                    Constraint.Constant(img_x), 
                                    Constraint.Constant(this.Y), 
                                    Constraint.Constant(img_w),
                                    Constraint.Constant(img_h)
                                    );

        			canvasView.Command = CanvasViewCommand.empty;
    				canvasView.Command = CanvasViewCommand.startAnim;
                }
                else
                {
                    // Added before rl_image, so the half-transparent image draws on top of the
                    // template.
                    rl.Children.Add(template_view,
                                    Constraint.Constant(img_x),
                                    Constraint.Constant(this.Y),
                                    Constraint.Constant(img_w),
                                    Constraint.Constant(img_h)
                                   );
                }

                rl.Children.Add(rl_image, 
                                Constraint.Constant(img_x), 
                                Constraint.Constant(this.Y), 
                                Constraint.Constant(img_w),
                                Constraint.Constant(img_h)
                               );

                // The strips mask everything outside the frame and overlap it by borderWidth.
                // Example: img_x 20 and img_w 300 give a left strip from 0 to 21 and a right strip
                // from 319, 21 wide, which ends at 340.
                rl.Children.Add(sl_borderL, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(img_x+borderWidth), Constraint.Constant(img_h));
                rl.Children.Add(sl_borderT, Constraint.Constant(img_x), Constraint.Constant(0), Constraint.Constant(img_w), Constraint.Constant(borderWidth));
                rl.Children.Add(sl_borderR, Constraint.Constant(img_w+img_x-borderWidth), Constraint.Constant(0), Constraint.Constant(img_x+borderWidth), Constraint.Constant(img_h));
                rl.Children.Add(sl_borderB, Constraint.Constant(img_x), Constraint.Constant(img_h-borderWidth), Constraint.Constant(img_w), Constraint.Constant(JalreRexApp.ScreenResolution.Height-img_h+borderWidth));

                // rl takes the top img_h of the page; the button grid added at the end fills the
                // rest of the screen height.
                rlGrid.Children.Add(rl,
                                  Constraint.Constant(0),
                                  null,
                                  Constraint.RelativeToParent((p) => { return p.Width; }),
                                  Constraint.Constant(img_h)
                                 );

				// Four equal columns hold, in order, Back, Rotate, the fit/reset toggle and Next.
				var bottom = new Grid()
				{
					BackgroundColor = Color.Black,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
	                ColumnDefinitions = 
	                {
	                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
	                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
	                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
	                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
	                }
				};

				bottom.Children.Add(new FAButtonUseLabel(FAIcon.Back,
					                                    new Command(async () =>
					{
						await JalreRexApp.Navigation.PopAsync();
					}))
					{ HorizontalOptions = LayoutOptions.Start }, 0, 0);

				bottom.Children.Add(new FAButtonUseLabel(FAIcon.Rotate,
					                                    new Command(() =>
					{
						pinchContainer.Rotate();
					})), 1, 0);


				bottom.Children.Add(new FAButtonUseLabel(FAIcon.Arrow_Alt,
					                                    new Command(() =>
					{
                        try
                        {
                            // A scale of exactly 1 counts as unzoomed and fits the image to the
                            // frame size; any other scale resets it. Errors from either call are
                            // ignored.
                            if (pinchContainer.Content.Scale == 1)
                            {
                                pinchContainer.FullHeight(JalreRexApp.ImageSize.W,JalreRexApp.ImageSize.H);
                            }
                            else
                            {
                                pinchContainer.Reset();
                            }

                        }
                        catch (Exception ex)
                        {

                        }
					})), 2, 0);


				bottom.Children.Add(new FAButtonUseLabel(FAIcon.Next,
                                                    new Command(() =>
                {
                    // The flag is set before the capture starts, so it is already true when
                    // ImageEditor is created.
                    JalreRexApp.IsFromCropPage = true;
                    SetBorderVisibility(false);
                    template_view.IsVisible = false;
					rl_image.Opacity = 1;

                    if (canvasView != null)
                        canvasView.IsVisible = false;

                    // The capture runs from a timer callback instead of inline, so the hidden
                    // borders and template and the now opaque image can be drawn before the screen
                    // is read.
                    timer = new AppTimer(TimeSpan.FromMilliseconds(3), async () =>
                    {
                        // Stopping first makes the callback run only once per tap.
                        timer.Stop();
                        var path = await DependencyService.Get<IScreenshotService>().CaptureScreen("", false);
                        await JalreRexApp.Navigation.PushAsync(new ImageEditor(path));
                        // Restored after the push, so the editing look is back when the user
                        // returns from ImageEditor.
                        rl_image.Opacity = 0.5;
                        SetBorderVisibility(true);
                        template_view.IsVisible = true;
                        if (canvasView != null)
                            canvasView.IsVisible = true;
 
                    });
                    timer.Start();
                }))
				                                     { HorizontalOptions = LayoutOptions.End },3,0);


                rlGrid.Children.Add(bottom, Constraint.Constant(0), Constraint.Constant(img_h), 
                                                 Constraint.RelativeToParent((p) => { return p.Width; }), Constraint.Constant(JalreRexApp.ScreenResolution.Height-img_h));

                SetView(rlGrid);
            }
            catch (Exception ex)
            {
                DisplayAlert("Oops!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs InitializeFrameAnimation, then the base handler, then rebuilds the layout on every
        /// appearance. An exception from any of these is ignored, which can leave the page blank.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                
                InitializeFrameAnimation();
                base.OnAppearing();
        
                this.InitializeLayout();
            }
            catch (Exception ex)
            {
                
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Toggles all four mask strips together; Next hides them for the capture and shows them
        /// again afterwards.
        /// </summary>
        private void SetBorderVisibility(bool visible)
        {
            sl_borderL.IsVisible = visible;
            sl_borderT.IsVisible = visible;
            sl_borderR.IsVisible = visible;
            sl_borderB.IsVisible = visible;
        }
    }
}
