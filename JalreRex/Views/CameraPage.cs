using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalreRex.Interfaces;
using System.Net.Http;
using System.IO;
using ZXing.Net.Mobile.Forms;
using JalreRex.Shared;
using JalreRex.Model;
using JalreRex.Models;


namespace JalreRex.Views
{
    public class CameraPage : BaseContentPage
    {
        public static CameraPage Instance;
        private StackLayout borderTop;
        private RelativeLayout rl;
        private ICameraOperation co;
        private StackLayout sl_square, sl_menu;
        private AppTimer timer;
        private AppTimer timer_showNotif;
        private int notifCounter;
        private int currentIdx;
        private FAButtonWithLabel menuSquareButton;
        public StackLayout sl_borderL{ get; private set; }

        StackLayout sl_borderT
        {
            set
            {
                borderTop = value;
            }
        }

        public StackLayout sl_borderB { get; private set; }

        public StackLayout sl_borderR { get; private set; }
        public FAButtonWithLabel btn_menuTimer { get; private set; }
        public FAButtonWithLabel btn_menuBoomerang { get; private set; }
        public FAButtonWithLabel btn_menuSquare
        {
            get { return menuSquareButton; }
        }

        public FAButtonUseLabel btn_switchCam { get; private set; }

        public FAButtonUseLabel btn_back { get;  private set; }

        public bool menuIsVisible { get; private set; }

        private int th = 1800;
        private int tw = 1200;



        private FAButtonUseLabel btn_flash { get; set; }


        public Grid grid_camControl { get; private set; }

        public FAButtonUseLabel btn_capture { get; private set; }

        private Label lb_counter;

      
        public GestureFrame gestureFrame { get; private set; }

        public StackLayout sl_notif { get; private set; }

        public CanvasView canvasView { get; private set; }

        private int timerCounter;

        public bool ShowCaptureIndicator
        {
            get
            {
                if (slCaptureIndicator == null)
                    return false;
                return slCaptureIndicator.IsVisible;
            }
            set
            {
                if (slCaptureIndicator != null && slCaptureIndicator.IsVisible != value)
                    slCaptureIndicator.IsVisible = value;
            }
        }

        public StackLayout slCaptureIndicator { get; private set; }


        public CameraPage() : base(true)
        {
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);
                this.IsBusy = false;
                this.Title = "CAMERA";
                Instance = this;
                this.BackgroundColor = Color.Black;

                if(string.IsNullOrEmpty(JalreRexApp.SelectedTemplate))
                {
                    if(JalreRexApp.TemplatePath.Count > 0)
                    {
                        currentIdx = JalreRexApp.TemplatePath.Count - 1;
                        JalreRexApp.SelectedTemplate = JalreRexApp.TemplatePath[JalreRexApp.TemplatePath.Count - 1];
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void InitializeCaptureMode()
        {
            JalreRexApp.IsTimerMode = false;
            switch (JalreRexApp.CurrentProject.CaptureMode)
            {
                case "NORMAL":
                    JalreRexApp.CaptureMode = "NORMAL";
                    break;
                case "BOOMERANG":
                    JalreRexApp.CaptureMode = "BOOMERANG";
                    btn_menuBoomerang.SetActive(true);
                    break;
                case "TIMER_NORMAL":
                    JalreRexApp.CaptureMode = "NORMAL";
                    JalreRexApp.IsTimerMode = true;
                    btn_menuTimer.SetActive(true);
                    break;
                case "TIMER_BOOMERANG":
                    JalreRexApp.CaptureMode = "BOOMERANG";
                    JalreRexApp.IsTimerMode = true;
                    btn_menuTimer.SetActive(true);
                    btn_menuBoomerang.SetActive(true);
                    break;
                case "WITHOUT_BOOMERANG":
                    JalreRexApp.CaptureMode = "WITHOUT_BOOMERANG";
                    btn_menuTimer.SetActive(false);
                    btn_menuBoomerang.IsVisible = false;
                    break;
            }

            btn_capture.SetImage(GetCaptureButtonImage());
            btn_capture.SetActive(true);
        }

        private void InitializeLayout()
        {
            if (JalreRexApp.ImageSize == null)
                JalreRexApp.ImageSize = new ImageSize();

            var maxWindowHeight = JalreRexApp.ScreenResolution.Height * 0.9;
            var maxWindowWidth = JalreRexApp.ScreenResolution.Width;
            //set aspect ratio for camera view

            JalreRexApp.ImageSize.Y = 0;

            var calculateWidth = tw * (maxWindowHeight) / th;

            if (calculateWidth > maxWindowWidth)
            {
                //landcape
                JalreRexApp.ImageSize.W = maxWindowWidth;
                JalreRexApp.ImageSize.H = maxWindowWidth * th / tw;
                JalreRexApp.ImageSize.X = 0;
            }
            else
            {
                //portrait
                JalreRexApp.ImageSize.W = calculateWidth;
                JalreRexApp.ImageSize.H = maxWindowHeight;
                JalreRexApp.ImageSize.X = (maxWindowWidth - calculateWidth) / 2;
            }

            try
            {
                NavigationPage.SetHasNavigationBar(this, false);
                co = DependencyService.Get<ICameraOperation>();
                co.StartCamera();

                Grid grid_main = new Grid() { RowSpacing = 0 };

                grid_main.VerticalOptions = LayoutOptions.FillAndExpand;

                grid_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(88, GridUnitType.Absolute) });
                grid_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Absolute) });

                rl = new RelativeLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
                if (JalreRexApp.OS.ToLower() == "ios")
                {
                    if (CameraView.Instance == null)
                        new CameraView();
                    rl.Children.Add(CameraView.Instance, Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.X; }), 
                                        Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.Y; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.W; }), 
                                        Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.H;}));
                }

                slCaptureIndicator = new StackLayout()
                {
                    Opacity = 0.4,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false
                };

                rl.Children.Add(slCaptureIndicator, Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.X; }), 
                                         Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.Y; }), 
                                         Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.W; }),
                                         Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.H; }));

                var borderHeight = 0;

                sl_borderL = new StackLayout() { BackgroundColor = Color.Black, Opacity = 1 };
                sl_borderT = new StackLayout() { BackgroundColor = Color.Black, Opacity = 1 };
                sl_borderR = new StackLayout() { BackgroundColor = Color.Black, Opacity = 1 };
                sl_borderB = new StackLayout() { BackgroundColor = Color.Black, Opacity = 1 };

                var xi = JalreRexApp.ImageSize.X;
                var yi = JalreRexApp.ImageSize.Y;
                var wi = JalreRexApp.ImageSize.W;
                var hi = JalreRexApp.ImageSize.H;

                hi -= borderHeight;

                rl.Children.Add(
                    sl_borderL,
                    Constraint.Constant(0 - xi),
                    Constraint.Constant(0),
                    Constraint.Constant(xi),
                    Constraint.RelativeToParent(p => { return p.Height; })
                );

                rl.Children.Add(
                    sl_borderR,
                    Constraint.RelativeToParent(p => { return p.Width; }),
                    Constraint.Constant(0),
                    Constraint.Constant(xi + borderHeight),
                    Constraint.RelativeToParent(p => { return p.Height; })
                );

                rl.Children.Add(
                    sl_borderB,
                    Constraint.RelativeToParent(p => { return 0 - xi; }),
                    Constraint.RelativeToParent(p => { return hi; }),
                    Constraint.RelativeToParent(p => { return p.Width + (2 * xi); }),
                    Constraint.Constant(200)
                );

                //if android add to rl
                if (JalreRexApp.OS.ToLower() == "android" && JalreRexApp.IsAnimated)
                {
                    canvasView = new CanvasView();
                    canvasView.AnimationFrameTimespanMs = JalreRexApp.CurrentProject.AnimFrameMs;
                    canvasView.AnimationFrames = JalreRexApp.TemplatePath;
                    rl.Children.Add(canvasView, Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.X; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.Y; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.W; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.H; }));
                    canvasView.Command = CanvasViewCommand.empty;
                    canvasView.Command = CanvasViewCommand.startAnim;

                }
                else
                {
                    //add template (non animated) to rl
                    template_view.IsVisible = true;
                    rl.Children.Add(template_view, Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.X; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.Y; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.W; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.H; }));

                }

                //add gestureFrame to rl
                gestureFrame = new GestureFrame();
                gestureFrame.SwipeLeft += GestureFrame_SwipeLeft;
                gestureFrame.SwipeRight += GestureFrame_SwipeRight;
                rl.Children.Add(gestureFrame, Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.X; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.Y; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.W; }), Constraint.RelativeToParent(parent => { return JalreRexApp.ImageSize.H; }));

                sl_square = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                    IsVisible = JalreRexApp.IsSquareMode
                };
                
                sl_square.Children.Add(new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment=TextAlignment.Center,
                    Text = MESSAGE.BODY_OUT_OF_SQUARE_AREA,
                    TextColor = Color.White,
                    Margin = new Thickness(20)
                });

                rl.Children.Add(sl_square,
                    Constraint.RelativeToParent((f) =>
                    {
                        return (f.Width - tw * f.Height / th) / 2;
                    }),
                                null,
                                Constraint.RelativeToParent((f) =>
                                {
                                    return tw * f.Height / th;
                                }),
                                Constraint.RelativeToParent((f) =>
                                {
                                    return f.Height - tw * f.Height / th;
                                }));

                Grid grid_above_camChild = new Grid
                {
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };

                rl.Children.Add(grid_above_camChild,
                                Constraint.RelativeToParent((parent) => { return JalreRexApp.ImageSize.X; }),
                                   null,
                                Constraint.RelativeToParent((parent) => { return JalreRexApp.ImageSize.W; }),
                                Constraint.RelativeToParent((parent) => { return JalreRexApp.OS == "ios" ? JalreRexApp.ImageSize.H * 0.13 + 15 : JalreRexApp.ImageSize.H * 0.115; }));


                grid_camControl = new Grid()
                {
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition (),
                            new ColumnDefinition (),
                            new ColumnDefinition ()
                        }
                };


                grid_camControl.Children.Add(btn_back = new FAButtonUseLabel(FAIcon.Back, new Command(() =>
                {

                    if (!btn_capture.IsEnabled)
                        return;
                    try
                    {
                        App.Instance.ClearNavigationAndGoToPage(new HomePage());
                    }
                    catch (Exception)
                    {

                    }
                }), null, true) { HorizontalOptions = LayoutOptions.Start }, 0, 0);
                btn_back._icon.FontSize = 35;

                grid_camControl.Children.Add(btn_switchCam = new FAButtonUseLabel(FAIcon.Camera, new Command(() =>
                {
                    if (!btn_capture.IsEnabled)
                        return;
                    co.SwitchCamera();


                }), null, true), 1, 0);
                btn_switchCam._icon.FontSize = 35;

                grid_camControl.Children.Add(btn_flash = new FAButtonUseLabel(FAIcon.Flashlight, new Command(() =>
                {
                    co.ChangeFlash();
                    UpdateFlashStatus();
                }), null, true) { HorizontalOptions = LayoutOptions.End }, 2, 0);
                btn_flash._icon.FontSize = 35;

                rl.Children.Add(grid_camControl,
                                Constraint.RelativeToParent(parent => { return 0; }),
                                Constraint.RelativeToParent(parent => { return JalreRexApp.OS == "ios" ? 20 : 0; }),
                                Constraint.RelativeToParent(parent => { return parent.Width; }),
                                Constraint.RelativeToParent(parent => { return 0.10 * parent.Height; }));

                var grid_camSetting = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)}
                        },
                };

                grid_camSetting.Children.Add(new FAButtonUseLabel(FAIcon.Picture_o, new Command(async () =>
                {
                    //choose image from gallery
                    if (!btn_capture.IsEnabled)
                        return;

                    var stream = await DependencyService.Get<IImagePicker>().GetImageStreamAsync();
                    if (stream != null)
                    {
                        JalreRexApp.CaptureMode = "NORMAL";
                        var resultImage = new Image { Source = ImageSource.FromStream(() => stream) };
                        await this.Navigation.PushAsync(new CropPage("", resultImage));
                    }

                }), null, false) { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }, 0, 0);



                btn_capture = new FAButtonUseLabel(FAIcon.CaptureNormal, new Command(() =>
                {
                    ExecuteCapture();
                }), null, false);
                btn_capture._icon.FontSize = 45;
                btn_capture.SetImage(GetCaptureButtonImage());
                btn_capture.SetActive(true);
                grid_camSetting.Children.Add(btn_capture, 1, 0);

                sl_menu = new StackLayout { BackgroundColor = Color.Black, Orientation = StackOrientation.Vertical, IsVisible = false, Opacity = 0.9 };
                sl_menu.Children.Add(btn_menuTimer = new FAButtonWithLabel(FAIcon.Clock_o, "Timer", new Command(() =>
                {
                    JalreRexApp.IsTimerMode = !JalreRexApp.IsTimerMode;
                    btn_capture.SetImage(GetCaptureButtonImage());
                    if (JalreRexApp.IsTimerMode && timer == null)
                    {
                        timer = new AppTimer(new TimeSpan(0, 0, 1), TimerCallback);
                    }
                    HideMenu();
                    btn_menuTimer.SetActive(JalreRexApp.IsTimerMode);
                }), null, "#0", position.bottom, JalreRexApp.ScreenResolution.Height < 640 ? 15 : 30));

                btn_menuBoomerang = new FAButtonWithLabel(FAIcon.Boomerang, "Boomerang", new Command(() =>
                {
                    JalreRexApp.CaptureMode = JalreRexApp.CaptureMode == "BOOMERANG" ? "NORMAL" : "BOOMERANG";

                    if (JalreRexApp.CaptureMode == "BOOMERANG")
                    {
                        if (timer == null)
                        {
                            timer = new AppTimer(new TimeSpan(0, 0, 1), TimerCallback);
                        }
                        JalreRexApp.IsTimerMode = true;
                        btn_menuTimer.SetActive(true);
                    }

                    HideMenu();
                    btn_capture.SetImage(GetCaptureButtonImage());
                    btn_menuBoomerang.SetActive(JalreRexApp.CaptureMode == "BOOMERANG");
                }), null, "#0", position.bottom, JalreRexApp.ScreenResolution.Height < 640 ? 15 : 30);

                sl_menu.Children.Add(btn_menuBoomerang);
                grid_camSetting.Children.Add(new FAButtonUseLabel(FAIcon.Bars, new Command(async () =>
                {
                    if (!btn_capture.IsEnabled)
                        return;
                    sl_menu.IsVisible = true;
                    menuIsVisible = !menuIsVisible;
                    if (menuIsVisible)
                        await sl_menu.TranslateTo(0, 0, 250, Easing.Linear);
                    else
                        HideMenu();

                }), null, false), 2, 0);

                lb_counter = new Label()
                {
                    FontSize = 210,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    IsVisible = false,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                lb_counter.Effects.Add(new ShadowEffect { DistanceX = 3, DistanceY = 3, Radius = 3, Color = Color.Gray });
                rl.Children.Add(lb_counter, null, null,
                        Constraint.RelativeToParent((parentOver) => { return parentOver.Width; }),
                        Constraint.RelativeToParent((parentOver) => { return parentOver.Height; }));


                if (JalreRexApp.CurrentProject.IsQRCode)
                {
                    //Add QRcode overlay
                    var qrSize = JalreRexApp.CurrentProject.Template.GetQRCodeSize();
                    var qrOverlayPos = JalreRexApp.CurrentProject.Template.GetQROverlayPosition();
                    var scaleX = JalreRexApp.ImageSize.W / tw;
                    var scaleY = JalreRexApp.ImageSize.H / th;

                    Grid grid_qrOverlay = new Grid()
                    {
                        Opacity = 0.5,
                        BackgroundColor = Color.Black
                    };

                    rl.Children.Add(grid_qrOverlay,
                      Constraint.RelativeToParent((parent) => { return scaleX * (qrOverlayPos.X); }),
                      Constraint.RelativeToParent((parent) => { return scaleY * (qrOverlayPos.Y); }),
                      Constraint.RelativeToParent((parent) => { return scaleX * (qrSize.Width); }),
                      Constraint.RelativeToParent((parent) => { return scaleY * (qrSize.Height); }));
                }

                rl.Children.Add(sl_menu,
                                Constraint.RelativeToParent((parent) => { return parent.Width - (parent.Width * 0.33); }),
                                Constraint.RelativeToParent((parent) => { return parent.Height - (parent.Height * 0.3); }),
                                Constraint.RelativeToParent((parent) => { return parent.Width * 0.33; }),
                                Constraint.RelativeToParent((parent) => { return parent.Height * 0.3; })
                               );

                sl_notif = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                    IsVisible = false
                };
                sl_notif.Children.Add(new Image
                {
                    Source = ImageSource.FromResource("JalreRex.Assets.swipe.png")
                });

                grid_main.Children.Add(rl, 0, 0);
                grid_main.Children.Add(sl_notif, 0, 0);
                grid_main.Children.Add(grid_camSetting, 0, 1);

                if (JalreRexApp.IsTest)
                {
                    grid_main.Children.Add(new Label()
                    {
                        Text = JalreRexApp.TestCounter.ToString(),
                        TextColor = Color.Red,
                        FontSize = 24
                    });
                }

                SetView(grid_main);


                if (JalreRexApp.TemplatePath.Count > 1 && !JalreRexApp.IsAnimated && !JalreRexApp.HintShown)
                {

                    //show notif
                    timer_showNotif = new AppTimer(new TimeSpan(0, 0, 2), ShowNotifCallback);
                    notifCounter = 0;
                    sl_notif.IsVisible = true;
                    timer_showNotif.Start();
                    JalreRexApp.HintShown = true;
                }
                CheckActiveMode();

            }
            catch (Exception ex)
            {
                DisplayAlert("info", ex.Message, "OK");
            }
        }

        private void ExecuteCapture()
        {
            if (!btn_capture.IsEnabled)
                return;

            btn_capture.IsEnabled = false;

            try
            {
                timerCounter = 0;
                if (!JalreRexApp.IsTimerMode)
                {
                    TakePicture();
                }
                else
                {
                    lb_counter.Text = (3 - timerCounter).ToString();
                    lb_counter.IsVisible = true;
                    if (timer == null)
                        timer = new AppTimer(new TimeSpan(0, 0, 1), TimerCallback);

                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                btn_capture.IsEnabled = true;
                IsBusy = false;
                DisplayAlert("info", ex.Message, "OK");
            }
        }

        public void UpdateFlashStatus()
        {
            btn_flash.SetActive(co.IsFlashOn());
        }

        private void HideMenu()
        {
            menuIsVisible = false;
            sl_menu.TranslateTo(0, JalreRexApp.ScreenResolution.Height * 0.7, 250, Easing.Linear);
        }

        private void CheckActiveMode()
        {
            btn_menuSquare?.SetActive(JalreRexApp.IsSquareMode);
            btn_menuTimer.SetActive(JalreRexApp.IsTimerMode);
            btn_menuBoomerang.SetActive(JalreRexApp.CaptureMode == "BOOMERANG");
        }

        private string GetCaptureButtonImage()
        {
            var currentStateImage = "";
            if (JalreRexApp.IsTimerMode)
            {
                if (JalreRexApp.CaptureMode == "BOOMERANG")
                {
                    currentStateImage = FAIcon.CaptureBoomerangTimer;
                }
                else
                {
                    currentStateImage = FAIcon.CaptureNormalTimer;
                }
            }
            else
            {
                if (JalreRexApp.CaptureMode == "BOOMERANG")
                {
                    currentStateImage = FAIcon.CaptureBoomerang;
                }
                else
                {
                    currentStateImage = FAIcon.CaptureNormal;
                }
            }

            return currentStateImage;
        }

        private void ShowNotifCallback()
        {

            if (notifCounter >= 1)
            {
                timer_showNotif.Stop();
                sl_notif.IsVisible = false;
            }

            notifCounter++;
        }

        private async void GestureFrame_SwipeRight(object sender, EventArgs e)
        {
            if (JalreRexApp.IsAnimated) return;
            if (JalreRexApp.TemplatePath.Count == 0) return;

            currentIdx--;
            if (currentIdx < 0)
            {
                currentIdx = JalreRexApp.TemplatePath.Count - 1;
            }

            JalreRexApp.SelectedTemplate = JalreRexApp.TemplatePath[currentIdx];

            template_view.Content = JalreRexApp.TemplateImages[currentIdx];
        }

        private void GestureFrame_SwipeLeft(object sender, EventArgs e)
        {
            if (JalreRexApp.IsAnimated) return;
            if (JalreRexApp.TemplatePath.Count == 0) return;

            currentIdx++;
            if (currentIdx >= JalreRexApp.TemplatePath.Count)
            {
                currentIdx = 0;
            }

            JalreRexApp.SelectedTemplate = JalreRexApp.TemplatePath[currentIdx];

            template_view.Content = JalreRexApp.TemplateImages[currentIdx];
        }

        private void TakePicture()
        {
            btn_capture.IsEnabled = true;

            JalreRexApp.ResultPath = "";
            grid_camControl.IsVisible = false;
            template_view.IsVisible = false;
            if (canvasView != null)
                canvasView.IsVisible = false;

            if (JalreRexApp.CaptureMode == "BOOMERANG")
            {
                co.TakeBoomerangPicture();
            }
            else
            {
                co.TakePicture();
            }
            template_view.IsVisible = true;
            grid_camControl.IsVisible = true;
            if (canvasView != null)
                canvasView.IsVisible = true;
        }

        private void TimerCallback()
        {
            if (timerCounter >= 2)
            {
                lb_counter.IsVisible = false;
                timer.Stop();
                if (JalreRexApp.CaptureMode == "BOOMERANG")
                {
                    btn_capture.IsEnabled = true;
                    co.TakeBoomerangPicture();
                }
                else
                {
                    TakePicture();
                }
            }
            else
            {
                lb_counter.IsVisible = true;
                lb_counter.Text = (2 - timerCounter).ToString();
                if (JalreRexApp.CaptureMode == "BOOMERANG")
                {
                    if (timerCounter == 1)
                        co.TakePicture();
                }
            }


            timerCounter++;
        }

        public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create("Command", typeof(CameraPageCommand), typeof(CameraPage), CameraPageCommand.empty);

        public CameraPageCommand Command
        {
            set { SetValue(ActionCommandProperty, value); }
        }

        
        protected override void OnAppearing()
        {
            InitializeFrameAnimation();
            base.OnAppearing();

            InitializeLayout();

            if (String.IsNullOrEmpty(JalreRexApp.CaptureMode) || JalreRexApp.CurrentProject.CaptureMode == "WITHOUT_BOOMERANG")
            {
                InitializeCaptureMode();
            }

            Command = CameraPageCommand.initSession;

            TestFlow();
        }


        private void TestFlow()
        {
            if (!JalreRexApp.IsTest)
            {
                return;
            }

            timertest = new AppTimer(TimeSpan.FromSeconds(3), () => {

                timertest.Stop();

                ExecuteCapture();
            });

            timertest.Start();
        }


        protected override bool OnBackButtonPressed()
        {
            co.StopCamera();
            App.Instance.ClearNavigationAndGoToPage(new HomePage());
            return true;
        }

        protected override void OnDisappearing()
        {
            this.IsBusy = false;
            base.OnDisappearing();

            if(JalreRexApp.OS == "ios")
                CameraView.Instance = null;

            Command = CameraPageCommand.empty;
        }

        public enum CameraPageCommand
        {
            empty,
            initSession,
        }
    }
}
