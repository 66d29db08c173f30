/*
 * Shows the photos and video from a captured session. The photo URL comes from
 * JalreRexApp.BarcodeUrl, and the page offers download, share, print and email actions for them.
 * The constructor shows a loading placeholder and builds every command. The first OnAppearing
 * starts LoadPhotos, which fetches the session and the project template and then builds the media
 * layout. LoadPhotos also records a history entry and can add a row of other project photos. The
 * page keeps a hidden RelativeLayout (rl_main) layered over the scroll panel, and the email popup
 * is drawn into it. LoadPhotos sets data, ImageCode and IsJalreRex, and the commands read them
 * later.
 */
using JalreRex.Interfaces;
using JalreRex.Model;
using JalreRex.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalreRex.Views
{
    class PhotosPage : BaseContentPage
    {
        /// <summary>
        /// The session payload from the photo request. It is null until LoadPhotos gets a 200
        /// response. DownloadAllCommand and ShareVideoCommand read its Video and Images, so they
        /// depend on a finished load.
        /// </summary>
        MobileAppModel data;

        public PhotosPage() : base(true)
        {
            // The navigation bar shows only when the page was opened from the history page.
            // OnDisappearing clears that flag again.
            NavigationPage.SetHasNavigationBar(this, JalreRexApp.IsFromHistoryPage);
            Title = "YOUR PHOTOS";
           
            // Commands are built before any view. LoadPhotos and the email popup pass these
            // instances to buttons and ImageViewers, so they must exist first.
            InitializeCommand();
            // This placeholder stays on screen until LoadPhotos calls SetView with the real layout
            // or an error layout.
            var scrollView = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            scrollView.Children.Add(new Label() { Text = "Loading content...", VerticalOptions = LayoutOptions.Start, Margin = new Thickness(20, 30), HorizontalTextAlignment = TextAlignment.Center });
                
            SetView(scrollView);
            IsBusy = true;
        }

        void InitializeEmailPopUp()
        {
            // A semi-transparent black layer that covers the whole page behind the popup.
            var BGtransparant = new Grid()
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8
            };
            var layout_popup = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                WidthRequest = JalreRexApp.ScreenResolution.Width * 0.6,
            };

            layout_popup.Children.Add(new Label { Text = "Please type your email", Margin = new Thickness(5, 10), HorizontalTextAlignment = TextAlignment.Center });
            // The Entry is kept in the txt_email property so that ExecuteSendEmailCommand can read
            // and check its text.
            txt_email = new Entry { Placeholder = "e.g. test@test.com", BackgroundColor = Color.LightGray, Keyboard = Keyboard.Email };
            layout_popup.Children.Add(txt_email);
            var sl_button = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            // SEND runs ExecuteSendEmailCommand. CANCEL only hides the layer through
            // UndoEmailCommand and leaves the typed text in place.
            sl_button.Children.Add(new CustomButton { Margin = new Thickness(0, 20, 20, 0), VerticalOptions = LayoutOptions.End, Command = ExecuteSendEmailCommand, Text = "SEND" });
            sl_button.Children.Add(new CustomButton() { Margin = new Thickness(20,20,0,0), VerticalOptions = LayoutOptions.End, Text = "CANCEL", Command = UndoEmailCommand, BackgroundColor = Color.FromHex("#CDCABA") });

            layout_popup.Children.Add(sl_button);

            var popup = new Frame() {
              CornerRadius = 10f,
              Content = layout_popup,
              HasShadow = true,
              BackgroundColor = Color.White,
              HorizontalOptions = LayoutOptions.Center,
              VerticalOptions = LayoutOptions.Center,
            };

            // The layer is cleared first, so each open shows one backdrop and one popup.
            rl_main.Children.Clear();
            // The backdrop and the popup are both sized to the parent's full width and height. The
            // Frame's Center options then keep the card in the middle.
            rl_main.Children.Add(BGtransparant, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
            rl_main.Children.Add(popup, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
            // rl_main sits above sv_panel in the grid built at the end of LoadPhotos, so showing
            // it covers the photo list.
            rl_main.IsVisible = true;
        }

        void InitializeCommand()
        {
            // Takes the DataPath of the tapped media and saves it locally. DownloadFile's result
            // string "error" counts as failure, and any other value counts as success.
            TappedCommand = new Command(async (s) =>
            {
                DependencyService.Get<ISoundService>().PlayButtonClick();
                // GoHomeAfterDisappear is cleared before the download, because saving may take the
                // user away from the page. The share, camera and browser actions clear it in the
                // same way.
                GoHomeAfterDisappear = false;
                IsBusy = true;
                var res = await Extensions.DownloadFile((DataPath)s, true);
                IsBusy = false;
                if (res != "error")
                    DependencyService.Get<INotificationHandler>().MakeToast("Image has been saved to your gallery");
                else
                    DependencyService.Get<INotificationHandler>().MakeToast("Fail to download your images, make sure your internet connection is available.", NotificationType.Warning);
            });
            BackCommand = new Command((e) => {
                JalreRexApp.IsFromActivity = false;
                // ClearNavigationAndGoToPage resets the navigation stack, so the user cannot go
                // back to this page afterwards.
                App.Instance.ClearNavigationAndGoToPage(new HomePage());
            });

            DownloadAllCommand = new Command(async () => {
                DependencyService.Get<ISoundService>().PlayButtonClick();
                var res = "";
                IsBusy = true;
                // The video is downloaded first and the images follow in list order. Any failure
                // stops the loop, and only the last result chooses the toast. For example, with
                // the video and images A and B, a failure on A skips B and shows the warning.
                res = await Extensions.DownloadFile(data.Video,true);
                if (res != "error")
                    foreach (var item in data.Images)
                    {
                        res = await Extensions.DownloadFile(item, true);
                        if (res == "error")
                            break;
                    }
                IsBusy = false;
                if (res != "error")
                {

                    DependencyService.Get<INotificationHandler>().MakeToast("Image has been saved to your gallery");
                }
                else
                {
                    DependencyService.Get<INotificationHandler>().MakeToast("Fail to download your images, make sure your internet connection is available.", NotificationType.Warning);
                }
            });

            ShareVideoCommand = new Command(async () =>
            {
                DependencyService.Get<ISoundService>().PlayButtonClick();
                GoHomeAfterDisappear = false;

                IsBusy = true;
                var share = DependencyService.Get<IShare>();
                string sharedPath = "";
                // The video is always downloaded before sharing, on every platform, so the share
                // intent gets a local path.
                sharedPath =await Extensions.DownloadFile(data.Video,true);

                if (sharedPath != "error")
                    await share.ShareViaIntent(sharedPath, null, true);
                else
                    DependencyService.Get<INotificationHandler>().MakeToast("Fail to download your images, make sure your internet connection is available.", NotificationType.Warning);
                IsBusy = false;
            });


            ShareCommand = new Command(async (s) =>
            {
                DependencyService.Get<ISoundService>().PlayButtonClick();
                GoHomeAfterDisappear = false;
                var dataPath = (DataPath)s;

                IsBusy = true;
                var share = DependencyService.Get<IShare>();
                string sharedPath = "";
                // On Android the file is downloaded and its local path is shared. On iOS the
                // remote Url is passed straight to ShareViaIntent and nothing is downloaded.
                if (JalreRexApp.OS == "android")
                {
                    sharedPath =await Extensions.DownloadFile(dataPath,true);
                }
                else if (JalreRexApp.OS == "ios")
                {
                    sharedPath = dataPath.Url;
                }

                if (sharedPath != "error")
                    await share.ShareViaIntent(sharedPath, null, true);
                else
                    DependencyService.Get<INotificationHandler>().MakeToast("Fail to download your images, make sure your internet connection is available.", NotificationType.Warning);
                IsBusy = false;
            });

            TapOtherPhotosGesture = new TapGestureRecognizer();
            TapOtherPhotosGesture.Command = new Command(() =>
            {
                GoHomeAfterDisappear = false;
                DependencyService.Get<ISoundService>().PlayButtonClick();
                // Opens the project's page in the system browser. The address is APISERVER
                // followed directly by the project id, with no separator added here.
                Device.OpenUri(new Uri($"{CONSTANT.APISERVER}{JalreRexApp.CurrentProject.Project.IdProject}"));
            });

            EmailAllCommand = new Command(() =>
            {
                // The popup is rebuilt from scratch on each open, so txt_email is a new empty
                // Entry every time.
                InitializeEmailPopUp();
            });

            BackToHomeCommand = new Command(() =>
            {
                // Clears the video player before leaving so that it does not keep playing after
                // navigation.
                if (VideoViewer != null)
                    VideoViewer.ClearVideo();
                JalreRexApp.IsFromActivity = false;
                App.Instance.ClearNavigationAndGoToPage(new HomePage());
            });

            SnapAgainCommand = new Command(() =>
            {
                // Goes home first and then asks the static HomePage.Instance to open the camera,
                // so the camera opens on top of a fresh home page.
                App.Instance.ClearNavigationAndGoToPage(new HomePage());
                HomePage.Instance.OpenCameraPage();
            });

            UndoEmailCommand = new Command(() =>
            {
                closeEmailPopup();
            });

            ExecuteSendEmailCommand = new Command(async () =>
            {
                // Validation runs in two steps. Text that is not empty but not a valid email gets
                // "Oops!", and empty text falls through to the "Sorry!" check inside the try.
                if (!string.IsNullOrEmpty(txt_email.Text) && !Helpers.IsValidEmail(txt_email.Text))
                {
                    await DisplayAlert("Oops!", "Please type valid email address!", "OK");
                    return;
                }

                try
                {
                    if (string.IsNullOrEmpty(txt_email.Text))
                    {
                        await DisplayAlert("Sorry!", "Please type email address!", "OK");
                        return;
                    }

                    // The email request names the session by project id and ImageCode, the code
                    // LoadPhotos read from the barcode URL. The address is lower-cased before it
                    // is sent.
                    SendMailParam param = new SendMailParam()
                    {
                        IdProject = JalreRexApp.CurrentProject.Project.IdProject,
                        Code = ImageCode,
                        Email = txt_email.Text.ToLower()
                    };

                    IsBusy = true;
                    var response = await Helpers.PostWebRequest($"{CONSTANT.APISERVER}api/jalrerex/send_email", JsonConvert.SerializeObject(param));
                    IsBusy = false;

                    // Only exactly 200 counts as sent. Any other status shows the server's error
                    // message, empty when the body is not HttpClientErrorResponse.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        DependencyService.Get<INotificationHandler>().MakeToast(MESSAGE.BODY_EMAIL_SENT);
                        closeEmailPopup();
                        return;
                    }

                    if (response == null)
                    {
                        await DisplayAlert("Fail sending email", "Sorry we unable to send your images by email. Please check your connection and try again!", "OK");
                        return;
                    }


                    if (response.StatusCode != HttpStatusCode.OK)
                        await DisplayAlert("Oops!", response.GetError().Message, "OK");

                }
                catch (Exception ex)
                {
                    // IsBusy is reset here because an exception thrown during PostWebRequest skips
                    // the reset after the call.
                    IsBusy = false;
                    await DisplayAlert("Oops!", ex.Message, "OK");
                }

            });

            // Sends one image to the print station. It is reached through the PrintCommand given
            // to each ImageViewer, which gets isPIP only when the project prints and the template
            // is JalreRex.
            PrintCommand = new Command(async (s) =>
            {
                DependencyService.Get<ISoundService>().PlayButtonClick();
                var dataPath = (DataPath)s;
                PrintImageParam param = new PrintImageParam()
                {
                    IdPt = JalreRexApp.CurrentProject.Id,
                    IdImage = ImageCode.Substring(ImageCode.Length - 5, 4),
                    FileName = dataPath.Filename
                };

                string url = $"{CONSTANT.APISERVER}api/jalrerex/print";

                IsBusy = true;
                // This call gets a 20-second timeout, while the email request uses the default
                // one.
                var res = await Helpers.PostWebRequest(url, JsonConvert.SerializeObject(param), true, 20);
                IsBusy = false;
                if (res == null)
                {
                    await DisplayAlert("Failed!", "Please check your internet connection", "OK");
                    return;
                }
                // A non-200 response shows the server's error message, and a 200 shows the success
                // alert. The two checks are opposite, so exactly one of them runs.
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    await DisplayAlert("Sorry!", res.GetError().Message, "OK");
                }
                if (res.StatusCode == HttpStatusCode.OK)
                    await DisplayAlert("Success!", "Please take your photo at print station", "OK");

            });
        }

        void closeEmailPopup()
        {
            // Only hides the overlay. The popup children stay until the next InitializeEmailPopUp
            // clears them.
            rl_main.IsVisible = false;
        }
        /// <summary>
        /// LoadPhotos is async void, and OnAppearing starts it without waiting for it. Every
        /// failure must therefore be handled inside, either as an error view or by the outer catch
        /// that shows an alert. Each exit path ends with SetView and IsBusy = false.
        /// </summary>
        async void LoadPhotos()
        {
            try
            {
                // rl_main is created hidden here. Some error paths replace it with a new visible
                // RelativeLayout that holds the scroll panel, so that it works as the page root.
                rl_main = new RelativeLayout { IsVisible = false };
                sv_panel = new ScrollView { BackgroundColor = Color.White };
                var layout = new StackLayout() { Orientation = StackOrientation.Vertical, Margin = new Thickness(5, 10,5,20), VerticalOptions = LayoutOptions.FillAndExpand };
                layout.Children.Add(new Label() { Text = "Don't forget to follow our instagram @partystudio.example #strikeapose", Margin = new Thickness(20, 40, 20, 20), HorizontalTextAlignment = TextAlignment.Center });

                var sl_upperbutton = new StackLayout { Orientation = StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.Center };

                // IsJalreRex still holds the value from the previous load at this point. It is
                // reset on the next line and only set again once the project template has been
                // read, so the "Snap Again" camera button reflects the earlier session.
                if (IsJalreRex && !JalreRexApp.IsFromHistoryPage)
                    sl_upperbutton.Children.Add(new FAButtonWithLabel(FAIcon.Camera, "Snap Again", new Command(async () =>
                    {
                        try
                        {
                            GoHomeAfterDisappear = false;
                            if (VideoViewer != null)
                                VideoViewer.ClearVideo();
                            await Navigation.PushAsync(new CameraPage());
                        }
                        catch (Exception)
                        {

                        }
                    }), pos: position.bottom, iconsize: 30) { WidthRequest = 120, HorizontalOptions = LayoutOptions.Center });
                sl_upperbutton.Children.Add(new FAButtonWithLabel(FAIcon.Home, "Home", BackToHomeCommand, pos: position.bottom, iconsize: 30) { WidthRequest = 120 });
                // This second "Snap Again" button goes through SnapAgainCommand to the home page
                // and then the camera. It is left out when the page was reached from history or
                // the scanner.
                if (!JalreRexApp.IsFromHistoryPage && !JalreRexApp.IsFromScannerPage)
                    sl_upperbutton.Children.Add(new FAButtonWithLabel(FAIcon.Refresh, "Snap Again", SnapAgainCommand, pos: position.bottom, iconsize: 30) { WidthRequest = 120});
                layout.Children.Add(sl_upperbutton);
                IsJalreRex = false;

                // The query string is appended after a slash, so the last path segment is always
                // the query. For example, "host/p/ABC" becomes "host/p/ABC/?isapprequest=true".
                var url = JalreRexApp.BarcodeUrl + "/?isapprequest=true";
               
                if (JalreRexApp.CaptureMode == "BOOMERANG")
                {
                    // Only BOOMERANG captures add the session id. It joins the last segment and
                    // does not change the segment positions used below, as long as SessionId
                    // contains no slash.
                    url += string.Format("&sessionid={0}", JalreRexApp.SessionId);
                }
                IsBusy = true;

                var strArray = url.Split('/');
                var projectid = strArray[strArray.Length - 3];

                var res = await Helpers.GetWebRequest(url, 30, false, false);
                // A null response means no connection. The message is shown inside the
                // hidden-then-shown rl_main, which holds the scroll panel and becomes the page
                // view.
                if (res == null)
                {
                    IsBusy = false;
                    layout.Children.Add(new Label { Text = "No Connection!", VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center });
                    sv_panel.Content = layout;
                    rl_main.Children.Add(sv_panel, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
                    SetView(rl_main);
                    return;
                }
                ImageCode = url.Split('/')[url.Split('/').Length - 2];
                // The project lookup runs before the photo response's status is checked. A photo
                // request that returns non-200 still replaces JalreRexApp.CurrentProject when the
                // project call succeeds.
                var resProject = await Helpers.GetWebRequest($"{CONSTANT.APISERVER}api/jalrerex/project/{projectid}/{ImageCode}", 20, false, false);

                if (resProject == null || resProject.StatusCode != HttpStatusCode.OK)
                {
                    IsBusy = false;

                    layout.Children.Add(GetErrorView());

                    sv_panel.Content = layout;
                    rl_main = new RelativeLayout();

                    rl_main.Children.Add(sv_panel, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
                    SetView(rl_main);
                    return;
                }
                // The project template replaces the app-wide current project. Later code reads it
                // for Id, Project, Template and IsPrint.
                JalreRexApp.CurrentProject = JsonConvert.DeserializeObject<ProjectsTemplate>(resProject.GetResult());

                if (JalreRexApp.CurrentProject.Template.Name.ToLower() == "jalrerex")
                    IsJalreRex = true;
                     
                
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    IsBusy = false;

                    layout.Children.Add(GetErrorView());
                    
                    sv_panel.Content = layout;
                    rl_main = new RelativeLayout();

                    rl_main.Children.Add(sv_panel, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
                    SetView(rl_main);
                    return;
                }
                // data is reset so that a previous load's payload cannot carry over if
                // deserialization yields null.
                data = null;

                if (res.StatusCode == HttpStatusCode.OK)
                {
                    string result = res.GetResult();
                    data = JsonConvert.DeserializeObject<MobileAppModel>(result);
                }

                // A null payload or an empty image list means the upload is not ready yet. The
                // page stops with a waiting message and shows no action buttons.
                if (data == null || data.Images.Count == 0)
                {
                    IsBusy = false;
                    layout.Children.Add(new Label() { Text = "Your image not uploaded yet. Please wait about 5 minutes", VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center });
                    sv_panel.Content = layout;
                    rl_main = new RelativeLayout();
                    
                    rl_main.Children.Add(sv_panel, null, null, Constraint.RelativeToParent((p => { return p.Width; })), Constraint.RelativeToParent((p => { return p.Height; })));
                    SetView(rl_main);
                    return;
                }

                // Download all and Email All are offered only when the session has more than one
                // image.
                if (data.Images.Count > 1)
                {
                    sl_upperbutton.Children.Add(new FAButtonWithLabel(FAIcon.Download, "Download all", DownloadAllCommand, pos: position.bottom, iconsize: 30) { WidthRequest = 120 });
                    sl_upperbutton.Children.Add(new FAButtonWithLabel(FAIcon.Email, "Email All", EmailAllCommand, pos: position.bottom, iconsize: 30) { WidthRequest = 120 });
                }
                // data.Video is dereferenced without a null check, so the response is expected to
                // always carry a Video object and leave only its Url empty when there is no video.
                // A null Video throws, and the outer catch ends the load with an alert.
                if (!string.IsNullOrEmpty(data.Video.Url))
                {
                    // The video is downloaded before the viewer is built. The viewer gets the
                    // local path, the payload's width and height, and the tap and share-video
                    // commands.
                    videopath = await Extensions.DownloadFile(data.Video, false);
                    VideoViewer = new ImageViewer(videopath, true, data.Width, data.Height, false, data.Video, TappedCommand, ShareVideoCommand, null, null, false);

                    if (JalreRexApp.ScreenType == SCREEN_TYPE.LARGE)
                    {
                        // On large screens the video takes half the screen width and is centred.
                        VideoViewer.WidthRequest = JalreRexApp.ScreenResolution.Width / 2;
                        VideoViewer.HorizontalOptions = LayoutOptions.Center;
                    }
                    
                    layout.Children.Add(VideoViewer);
                }
                if (data != null)
                {
                    if (data.Images.Count > 1)
                    {
                        // Each grid row's extra height for controls is 200 when the project prints
                        // and the template is JalreRex, and 100 otherwise.
                        double gridHeigth = 200;
                        if (!JalreRexApp.CurrentProject.IsPrint || !IsJalreRex)
                            gridHeigth = gridHeigth / 2;

                        int no = 0;
                        var length = data.Images.Count - 1;
                        var row = (length / 2) + (length % 2);
                        // The row height is the image height scaled to half the screen width, plus
                        // the extra height, with a floor of one third of the screen height. For
                        // example, a 600x900 image on a 400x1800 screen gives 900*200/600 + 200 =
                        // 500, which is raised to 600.
                        double height = (data.Height * JalreRexApp.ScreenResolution.Width * 0.5 / data.Width) + gridHeigth;
                        var height2 = JalreRexApp.ScreenResolution.Height / 3;
                        height = height < height2 ? height2 : height;


                        Grid grid = null;

                        // The secondary images are those whose file name does not contain "main".
                        // The match is case-sensitive, and they are sorted by file name so the
                        // grid order is stable.
                        var otherImages = data.Images.Where(p => !Path.GetFileName(p.Filename).Contains("main")).OrderBy(p => Path.GetFileName(p.Filename));
                        // With two or more secondary photos they are laid out two per row. With
                        // exactly one it is shown centred, and with none only the main file shows.
                        if (otherImages.Count() > 1)
                        {
                            foreach (var item in otherImages)
                            {
                                var imgOth = new ImageViewer(item.Url.Contains("http") ? item.Url : (JalreRexApp.IsUseHttps ? "https://www." : "http://") + item.Url, showButton: false, isPIP: IsJalreRex && JalreRexApp.CurrentProject.IsPrint, dataPath: item, TappedCommand: TappedCommand, ShareCommand: ShareCommand, PrintCommand: PrintCommand, EmailCommand: EmailAllCommand, disableResponsive : false)
                                {
                                    Margin = new Thickness(0, 5),
                                };
                                // Even positions start a new two-column grid in column 0, and odd
                                // positions fill column 1 of that grid. For example, three images
                                // give one full row and a second row with only its left cell used.
                                if (no % 2 == 0)
                                {

                                    grid = new Grid()
                                    {
                                        HeightRequest = height,
                                        VerticalOptions = LayoutOptions.Start,
                                        ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                                    };

                                    grid.Children.Add(imgOth, 0, 0);
                                    var sl_temp = new StackLayout();
                                    sl_temp.Children.Add(grid);

                                    layout.Children.Add(sl_temp);
                                }
                                else
                                    grid.Children.Add(imgOth, 1, 0);


                                no++;
                            }
                        }
                        else if (otherImages.Any())
                        {
                            var img = otherImages.FirstOrDefault();
                            var gambar1 = new ImageViewer(img.Url.Contains("http") ? img.Url : (JalreRexApp.IsUseHttps ? "https://www." : "http://") + img.Url, showButton: false, isPIP: IsJalreRex && JalreRexApp.CurrentProject.IsPrint, dataPath: img, TappedCommand: TappedCommand, ShareCommand: ShareCommand, PrintCommand: PrintCommand, EmailCommand: EmailAllCommand, disableResponsive: false)
                            {
                                HorizontalOptions = LayoutOptions.Center,
                            };

                            layout.Children.Add(gambar1);
                        }

                        // The main image is added after the secondary ones, so it appears at the
                        // bottom of the list. It is also the only one recorded in history.
                        var mainImage = data.Images.FirstOrDefault(p => Path.GetFileName(p.Filename).Contains("main"));
                        if (mainImage != null)
                        {
                            var mainViewer = new ImageViewer(mainImage.Url.Contains("http") ? mainImage.Url : (JalreRexApp.IsUseHttps ? "https://www." : "http://") + mainImage.Url, showButton: false, isPIP: IsJalreRex && JalreRexApp.CurrentProject.IsPrint, dataPath: mainImage, TappedCommand: TappedCommand, ShareCommand: ShareCommand, PrintCommand: PrintCommand, EmailCommand: EmailAllCommand, disableResponsive: false)
                            {
                                HorizontalOptions = LayoutOptions.Center,
                            };

                            layout.Children.Add(mainViewer);

                            var temp = mainImage.Url.Split('/');
                            var history = new HistoryItem()
                            {
                                IdProjectsTemplates = JalreRexApp.CurrentProject.Id,
                                IdProject = JalreRexApp.CurrentProject.Project.IdProject,
                                IdQr = temp.LastOrDefault().Split('_')[2],
                                TemplateName = JalreRexApp.CurrentProject.Template.Name,
                                CreateDate = DateTime.UtcNow,
                                IdUser = JalreRexApp.LoginUser == null? new Guid() : JalreRexApp.LoginUser.Id,
                                FileName = Path.GetFileName(mainImage.Url)
                            };

                            // A history entry is written on every load that shows a main image.
                            // OnAppearing guards against repeat loads only through IsPhotoLoaded.
                            await JalreRexApp.AddHistory(history);
                        }
                    }
                    else
                    {
                        // With exactly one image it is shown alone, centred, with
                        // disableResponsive set. It is recorded in history only when its Url
                        // contains "main" in any case.
                        var dataPath = data.Images[0];

                        var url1 = dataPath.Url.Contains("http") ? dataPath.Url : (JalreRexApp.IsUseHttps ? "https://www." : "http://") + dataPath.Url;
                        var img = new ImageViewer(url1, showButton: false, isPIP: IsJalreRex && JalreRexApp.CurrentProject.IsPrint, dataPath: dataPath, TappedCommand: TappedCommand, ShareCommand: ShareCommand, PrintCommand: PrintCommand, EmailCommand: EmailAllCommand, disableResponsive: true)
                        {
                            Margin = new Thickness(0, 5),
                            HorizontalOptions = LayoutOptions.Center,
                        };

                        if (dataPath.Url.ToLower().Contains("main"))
                        {
                            var temp = dataPath.Url.Split('/');
                            var history = new HistoryItem()
                            {
                                IdProjectsTemplates = JalreRexApp.CurrentProject.Id,
                                IdProject = JalreRexApp.CurrentProject.Project.IdProject,
                                IdQr = temp.LastOrDefault().Split('_')[2],
                                TemplateName = JalreRexApp.CurrentProject.Template.Name,
                                CreateDate = DateTime.UtcNow,
                                IdUser = JalreRexApp.LoginUser == null? new Guid() : JalreRexApp.LoginUser.Id,
                                FileName = Path.GetFileName(dataPath.Url)
                            };

                            await JalreRexApp.AddHistory(history);
                             
                        }

                        layout.Children.Add(img);
                    }

                    IsBusy = false;

                }

                // The strip of other project photos is fetched only for public projects that use
                // the JalreRex template. A failed or empty response skips it without any message.
                if (!JalreRexApp.CurrentProject.Project.IsPrivate && IsJalreRex)
                {
                    IsBusy = true;
                    url = $"{CONSTANT.APISERVER}api/jalrerex/otherimages/{JalreRexApp.CurrentProject.Project.IdProject}";
                    res = await Helpers.GetWebRequest(url, 20, false, false);
                    IsBusy = false;
                    if (res != null && res.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(res.GetResult()))
                    {
                        var ImagePathList = JsonConvert.DeserializeObject<List<string>>(res.GetResult());
                        if (ImagePathList.Count > 0)
                        {
                            var sl_other_images = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
                            
                            foreach (var item in ImagePathList)
                            {
                                // Each returned path is appended directly to APISERVER to form the
                                // image address.
                                var imgSource = $"{CONSTANT.APISERVER}{item}";
                                Frame fmsource = new Frame
                                {
                                    CornerRadius = 10,
                                    Padding = 0,
                                    HasShadow = false,
                                    WidthRequest = 0.3 * JalreRexApp.ScreenResolution.Width,
                                    Content = new Image { Source = imgSource, VerticalOptions = LayoutOptions.FillAndExpand },
                                };

                                sl_other_images.Children.Add(fmsource);
                            }

                            // The same gesture recognizer is attached to the thumbnail row and to
                            // the label, so tapping either opens the project page in the browser.
                            sl_other_images.GestureRecognizers.Add(TapOtherPhotosGesture);
                            layout.Children.Add(sl_other_images);

                            Label lbl1 = new Label
                            {
                                Text = $"More Photos at {JalreRexApp.CurrentProject.Project.Name} >>",
                                TextColor = CONSTANT.MAINCOLOR,
                                HorizontalTextAlignment = TextAlignment.Center
                            };
                            lbl1.GestureRecognizers.Add(TapOtherPhotosGesture);
                            layout.Children.Add(lbl1);
                        }
                    }
                }



                // The final view stacks the scroll panel and rl_main in one grid cell. rl_main is
                // added second, so it draws on top when the email popup makes it visible.
                var gv = new Grid();
                sv_panel.Content = layout;

                gv.Children.Add(sv_panel);
                gv.Children.Add(rl_main);
                SetView(gv);
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("Oops!", ex.Message, "OK");
            }
           
        }

        Grid GetErrorView()
        {
            var gv = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // This view serves both a failed project lookup and a non-200 photo response, so the
            // user sees the same "wait" message for either.
            gv.Children.Add(new Label { Text = "Your image is not available yet. Please wait about 5 minutes.", VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center }, 0, 0);
            return gv;
        }

        protected override void OnAppearing()
        {
            try
            {
                // GoHomeAfterDisappear is set true each time the page appears. The actions that
                // open other screens set it false again.
                GoHomeAfterDisappear = true;
                base.OnAppearing();
                // IsPhotoLoaded is set as soon as LoadPhotos starts, before it finishes. A
                // reappearing page therefore never reloads and only restarts the video.
                if (!JalreRexApp.IsPhotoLoaded)
                {
                    LoadPhotos();
                    JalreRexApp.IsPhotoLoaded = true;
                }
                else
                    if (VideoViewer != null)
                    VideoViewer.ReloadVideo();

                
            }
            catch (Exception)
            {

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button behaves like Home: it stops the video, resets the
            // navigation stack to a new HomePage, and returns true so the default back navigation
            // does not run.
            if (VideoViewer != null)
                VideoViewer.ClearVideo();
            App.Instance.ClearNavigationAndGoToPage(new HomePage());
            return true;
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // The entry-source flags are cleared when the page disappears, so a later load
                // shows the buttons and navigation bar for a normal entry unless the caller sets
                // them again.
                JalreRexApp.IsFromHistoryPage = false;
                JalreRexApp.IsFromScannerPage = false;
                
            }
            catch (Exception)
            {
                
            }
           
        }

        public ICommand TappedCommand { get; private set; }
        ICommand BackCommand { set; get; }
        public ICommand DownloadAllCommand { private set; get; }
        public ICommand EmailAllCommand { private set; get; }
        public ICommand BackToHomeCommand { set; get; }
        public ICommand SnapAgainCommand { set; get; }
        public ICommand ShareVideoCommand { private set; get; }
        public string videopath { private set; get; }
        public bool IsJalreRex { private set; get; }
        bool GoHomeAfterDisappear { set; get; }
        public TapGestureRecognizer TapOtherPhotosGesture { private set; get; }
        public ICommand ShareCommand { private set; get; }
        public ImageViewer VideoViewer { private set; get; }
        public ScrollView sv_panel { private set; get; }

        public RelativeLayout rl_main { private set; get; }
        public ICommand UndoEmailCommand { private set; get; }
        public ICommand ExecuteSendEmailCommand { private set; get; }
        public Entry txt_email { private set; get; }
        /// <summary>
        /// The second-to-last segment of the barcode URL, set in LoadPhotos. The email and print
        /// requests send it to the server.
        /// </summary>
        public string ImageCode { private set; get; }
        public ICommand PrintCommand { private set; get; }
    }
}
