/*
 * A share screen for a captured photo. It builds its controls each time it appears, and the user
 * adds a caption, an optional email address and private, Facebook and Twitter choices. Saving
 * copies the working images to final paths, records a history entry and uploads the clean image,
 * then asks the server to build the final files. After a successful request it calls Share to log
 * and post to the chosen networks and to request an email, then goes to the photos page or back to
 * the camera. Flags set by Switch_Toggled drive the button text and which shares run, and tryagain
 * makes a retry upload again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalreRex.Interfaces;
using JalreRex.Model;
using JalreRex.Shared;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace JalreRex.Views
{
	/// <summary>
	/// Page where the captured result is captioned, saved, uploaded and shared; one instance
	/// handles one image, new or reopened from history.
	/// </summary>
	public class PrintPage : BaseContentPage
	    {
	        /// <summary>
	        /// Sets the save button's text in SetLayout and SetButtonText, and is sent as IsPrint
	        /// in both the history entry and the upload request.
	        /// </summary>
	        private bool isPrint = false;
	        private bool isShare = false;
	        /// <summary>
	        /// Flipped by the "fb" switch and read by Share; OnAppearing clears it before it sets
	        /// the switch from the stored authorization.
	        /// </summary>
	        private bool isFb = false;
	        private bool isTwitter = false;
	
	        public CustomButton btn_saveNSnapAgain { get; private set; }
	
	        private Editor caption;
	
	        //Layout Elements
	        public Switch sw_private { get; set; }
	
	        public Switch sw_sharefb { get; private set; }
	
	        public Switch sw_sharetwitter { get; private set; }
	
	        public Switch sw_shareemail { get; set; }
	
	        public Entry txt_email { get; set; }
	
	        public CustomButton btn_print { get; set; }
	
	        /// <summary>
	        /// Holds the last PrintPage constructed; the property below only sets it.
	        /// </summary>
	        private static PrintPage instance;
	
	        public static PrintPage Instance { set { instance = value; } }
	
	        IFileOperations fo;
	
	        private HistoryItem HistoryItem { get; set; }
	
	        /// <summary>
	        /// Set to true after any failed upload step, so a later save of an item that already
	        /// has history still uploads instead of returning early.
	        /// </summary>
	        public bool tryagain { get; private set; }
	
	        /// <summary>
	        /// Code that names the files and links the history entry, the upload, the barcode URL
	        /// and the share logs; it is built for a new image or parsed back from the file name
	        /// for an existing one.
	        /// </summary>
	        public string Imagecode { get; private set; }
	
	        public Image img_result { get; private set; }
	
	        /// <summary>
	        /// Resolved when the page is constructed, so the switches, OnAppearing and Share all
	        /// use the same share service.
	        /// </summary>
	        IShare share = DependencyService.Get<IShare>();
	
	        /// <summary>
	        /// A null history item means a new capture; a non-null one means an image reopened from
	        /// history, whose caption and privacy are restored. The page stays busy until
	        /// OnAppearing finishes.
	        /// </summary>
	        public PrintPage(HistoryItem historyitem = null) : base(true)
	        {
	            this.HistoryItem = historyitem;
	            PrintPage.Instance = this;
	            Title = "SHARE YOUR IMAGE";
	            IsBusy = true;
	        }
	
	        /// <summary>
	        /// Runs on every OnAppearing, so all controls, including the switches and the caption,
	        /// are rebuilt each time the page is shown. It also resolves the file service, so
	        /// saving only works after the page has appeared.
	        /// </summary>
	        private void SetLayout()
	        {
	            fo = DependencyService.Get<IFileOperations>();
	            caption = new Editor() { Keyboard = Keyboard.Default, BackgroundColor = Color.FromHex("#f2f2f2"), VerticalOptions = LayoutOptions.FillAndExpand, FontSize = 13 };
	            btn_saveNSnapAgain = new CustomButton()
	            {
	                Text = "SAVE AND SNAP AGAIN",
	                Command = new Command(ExecuteUploadAndSnapAgain),
					HorizontalOptions = LayoutOptions.FillAndExpand
	            };
	            btn_print = new CustomButton()
	            {
	                Text = "SAVE IMAGE",
	                Command = new Command(ExecuteUploadAndShare),
					HorizontalOptions = LayoutOptions.FillAndExpand
	            };
	            var grd = new Grid();
	            grd.Margin = new Thickness(10, 10);
	            // Star heights share the grid's height in proportion: 40, 35 and 25 of 100, so the
	            // image row gets 40 percent and the buttons 25 percent.
	            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Star) });
	            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35, GridUnitType.Star) });
	            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Star) });
	
	            var grd2 = new Grid();
	            grd2.ColumnDefinitions.Add(new ColumnDefinition());
	            grd2.ColumnDefinitions.Add(new ColumnDefinition());
	
	            //result image
	            img_result = new Image();
	            Frame imgframe = new Frame() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Padding = 1, HasShadow = true, CornerRadius = 0 };
	            imgframe.Content = img_result;
	            var stk = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand };
	            stk.Children.Add(new Label() { Text = "Write a caption" });
	            stk.Children.Add(caption);
	            grd2.Children.Add(imgframe, 0, 0);
	            grd2.Children.Add(stk, 1, 0);
	
	            grd.Children.Add(grd2, 0, 0);
	
	            Grid grd3 = new Grid();
	            grd3.RowDefinitions.Add(new RowDefinition());
	            grd3.RowDefinitions.Add(new RowDefinition());
				grd3.RowDefinitions.Add(new RowDefinition());
	            // Columns follow the same scheme, 15/70/15: icon, label and switch.
	            grd3.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(15, GridUnitType.Star)});
	            grd3.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Star) });
	            grd3.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15, GridUnitType.Star)});
	
	            // Row counter starting at -1, so each idx++ names the next free row. The private
	            // row is only added for a public project: a private project puts email at 0,
	            // Facebook at 1 and Twitter at 2, while a public one puts email at 0, private at
	            // 1, Facebook at 2 and Twitter at 3.
	            var idx = -1;
	
	            idx++;
	            txt_email = new Entry() { Placeholder = "e.g. test@test.com", Keyboard = Keyboard.Email, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
	            sw_shareemail = new Switch() { ClassId = "email", VerticalOptions = LayoutOptions.Center };
	            sw_shareemail.Toggled += Switch_Toggled;
	            grd3.Children.Add(new FontAwesomeIcon(FAIcon.Email), 0, idx);
	            // Spans columns 1 up to, but not including, 3, and rows idx up to 1, so the entry
	            // covers the label and switch columns of row 0.
	            grd3.Children.Add(txt_email, 1, 3, idx, 1);
	
	            grd.Children.Add(grd3, 0, 1);
	
	            // Always created, because saving reads IsToggled; for a private project it is
	            // never shown or hooked, so it stays false.
	            sw_private = new Switch() { ClassId = "private", IsToggled = false, VerticalOptions = LayoutOptions.Center };
	            if (!JalreRexApp.CurrentProject.Project.IsPrivate)
	            {
	                idx++;
	                sw_private.Toggled += Switch_Toggled;
	                grd3.Children.Add(new FontAwesomeIcon(FAIcon.Lock), 0, idx);
	                grd3.Children.Add(new Label() { Text = "PRIVATE", VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand }, 1, idx);
	                grd3.Children.Add(sw_private, 2, idx);
	                if (HistoryItem != null)
	                {
	                    // Set after the handler is attached, so this raises Switch_Toggled with
	                    // ClassId "private", which matches no case and only refreshes the button
	                    // text.
	                    sw_private.IsToggled = HistoryItem.IsPrivate;
	                }
	            }
	
	            idx++;
	            sw_sharefb = new Switch() { ClassId = "fb", VerticalOptions = LayoutOptions.Center };
	            sw_sharefb.Toggled += Switch_Toggled;
				grd3.Children.Add(new FontAwesomeIcon(FAIcon.Facebook) { TextColor = Color.FromHex("#405E9B") }, 0, idx);
	            grd3.Children.Add(new Label() { Text = "Facebook", VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand }, 1, idx);
	            grd3.Children.Add(sw_sharefb, 2, idx);
	
	            idx++;
	
	            sw_sharetwitter = new Switch() { ClassId = "twitter", VerticalOptions = LayoutOptions.Center };
	            sw_sharetwitter.Toggled += Switch_Toggled;
				grd3.Children.Add(new FontAwesomeIcon(FAIcon.Twitter) { TextColor = Color.FromHex("#1DA1F2") }, 0, idx);
				grd3.Children.Add(new Label() { Text = "Twitter", VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand }, 1, idx);
	            grd3.Children.Add(sw_sharetwitter, 2, idx);
	
				var grd4 = new StackLayout() { VerticalOptions = LayoutOptions.End, Orientation = StackOrientation.Vertical, Margin = new Thickness(0, 0, 0, 20) };
	            grd4.Children.Add(btn_saveNSnapAgain);
	            grd4.Children.Add(btn_print);
	            grd.Children.Add(grd4, 0, 2);
				if (JalreRexApp.IsTest)
				{
					// Added with no row or column, so the red counter sits over row 0, column 0.
					grd.Children.Add(new Label() { Text = JalreRexApp.TestCounter.ToString(), TextColor= Color.Red, FontSize = 24 });
				}
	            SetView(grd);
	
	            // This text holds only until the first toggle, after which SetButtonText chooses
	            // it.
	            if (isPrint)
	            {
	                btn_print.Text = "SAVE & PRINT";
	            }
	            else
	            {
	                btn_print.Text = "SAVE IMAGE";
	            }
	
	            FillCaption();
	        }
	
	        /// <summary>
	        /// The two branches exclude each other: a reopened item gets its saved caption, and a
	        /// new image gets the project's tags. For tags "#party" the caption starts as "#party "
	        /// plus two line breaks, so typing begins below a blank line.
	        /// </summary>
	        private void FillCaption()
	        {
	            if (HistoryItem != null)
	            {
	                caption.Text = HistoryItem.Caption;
	            }
	            if (JalreRexApp.CurrentProject != null && !string.IsNullOrEmpty(JalreRexApp.CurrentProject.Project.Tags) && HistoryItem == null)
	            {
	                caption.Text = string.Format("{0} \n\n", JalreRexApp.CurrentProject.Project.Tags);
	            }
	        }
	
	        /// <summary>
	        /// Saves without navigating. Only after a true result does it reset the stack to a
	        /// fresh HomePage and open the camera through HomePage.Instance.
	        /// </summary>
	        async void ExecuteUploadAndSnapAgain()
	        {
	            if (await ProcessUploadAndShare(false))
	            {
	                IsBusy = false;
	                App.Instance.ClearNavigationAndGoToPage(new HomePage());
	                HomePage.Instance.OpenCameraPage();
	            }
	        }
	
	        /// <summary>
	        /// Uses the default movetopage of true, so a successful save moves on to the photos
	        /// page.
	        /// </summary>
	        async void ExecuteUploadAndShare()
	        {
	            ProcessUploadAndShare();
	        }
	
	        /// <summary>
	        /// Returns true when the image is saved and its final files requested, or when an
	        /// unchanged history item is saved again. It returns false after a validation error, a
	        /// failed step or an exception; each of these shows an alert and clears IsBusy.
	        /// </summary>
	        async Task<bool> ProcessUploadAndShare(bool movetopage = true)
	        {
	            // An empty email field passes; only a non-empty address has to be valid.
	            if (!string.IsNullOrEmpty(txt_email.Text) && !Helpers.IsValidEmail(txt_email.Text))
	            {
	                await DisplayAlert("Oops!", "Please type valid email address!", "OK");
	                return false;
	            }
	            try
	            {
	                IsBusy = true;
	                #region prepare path
	                string filelocalpath = "";
	                string filelocalpathclean = "";
	                if (HistoryItem == null)//new image
	                {
	                    // The code prefix is the first two letters of the project name,
	                    // upper-cased, with '_' made '-' since file names split on '_'. The project
	                    // name must therefore be at least two characters long, or Substring throws
	                    // and the catch below reports it.
	                    var idx = JalreRexApp.CurrentProject.Project.Name.Substring(0, 2).ToUpper().Replace('_', '-');
	                    Imagecode = idx + DateTime.UtcNow.ToString("yyMMdd") + Helpers.GetRandomNumber(4, "");
	                    // The main and clean names share the time stamp format and code and differ
	                    // only in the suffix. A project name "a_b" gives the prefix "A-", so the
	                    // code itself never holds an underscore.
	                    filelocalpath = string.Format("/JalreRex_{0}_{1}_main.JPG", DateTime.UtcNow.ToString("yyMMddHHmmss"), Imagecode);
	                    filelocalpathclean = string.Format("/JalreRex_{0}_{1}_[CLEAN].JPG", DateTime.UtcNow.ToString("yyMMddHHmmss"), Imagecode);
	                    JalreRexApp.ResultPath = PATH.FINAL + filelocalpath;
	                    JalreRexApp.ResultPathClean = PATH.FINAL + filelocalpathclean;
	                }
	                else
	                {
	                    // An existing image takes its code back from the saved file name. For
	                    // "JalreRex_{stamp}_{code}_main.JPG", splitting on '_' gives [JalreRex,
	                    // stamp, code, main.JPG], so index 2 is the code. This depends on neither
	                    // the stamp nor the code containing '_'.
	                    Imagecode = Path.GetFileName(JalreRexApp.ResultPath).Split('_')[2];
	                }
	                //backup without template
	                fo.Copy(JalreRexApp.ResultNoTemplate, JalreRexApp.ResultPathClean, true);
	                //update main file
	                fo.Copy(JalreRexApp.ResultTempPath, JalreRexApp.ResultPath, true);
	
	                fo.IsExist(JalreRexApp.ResultPath);
	                #endregion
	                var isReupload = false;
	                #region prepare log istory
	                if (HistoryItem == null)
	                {
	                    HistoryItem = new HistoryItem()
	                    {
	                        IdProjectsTemplates = JalreRexApp.CurrentProject.Id,
	                        IdProject = JalreRexApp.CurrentProject.Project.IdProject,
	                        IdUser = JalreRexApp.LoginUser != null ? JalreRexApp.LoginUser.Id : new Guid(),
	                        TemplateName = JalreRexApp.CurrentProject.Template.Name,
	                        FileName = Path.GetFileName(JalreRexApp.ResultPath),
	                        IdQr = Imagecode,
	                        CreateDate = DateTime.UtcNow,
	                        IsPrivate = sw_private.IsToggled,
	                        Caption = caption.Text,
	                        IsPrint = isPrint,
	                    };
	                    // Stored before any upload, so the entry exists even if the upload fails.
	                    // A retry then finds HistoryItem set, takes the code from the same file
	                    // name and, with tryagain true, uploads again.
	                    await JalreRexApp.AddHistory(HistoryItem);
	                }
	                else
	                {
	                    isReupload = true;
	                }
	                #endregion
	                #region upload image
	                // An item reopened from history with no earlier failure only gets its local
	                // files refreshed; nothing is sent to the server.
	                if (isReupload && !tryagain)
	                {
	                    IsBusy = false;
	                    if (movetopage)
	                    {
	                        App.Instance.ClearNavigationAndGoToPage(new HomePage());
	                    }
	                    return true;
	                }
	                else
	                {
	                    // The clean image is posted under "{IdProject}/{TemplateName}"; a null
	                    // result counts as a failed upload.
	                    string url = string.Format("{0}api/jalrerex/upload", CONSTANT.APISERVER);
	                    string projectname = string.Format("{0}/{1}", JalreRexApp.CurrentProject.Project.IdProject, JalreRexApp.CurrentProject.Template.Name);
	                    var img = await Helpers.PostImage(url, JalreRexApp.ResultPathClean, projectname);
	                    if (img != null)
	                    {
	                        PostImageParam param = new PostImageParam()
	                        {
	                            IdProject = JalreRexApp.CurrentProject.Project.IdProject,
	                            FileName = Path.GetFileName(JalreRexApp.ResultPathClean),
	                            IdQr = Imagecode,
	                            IsPrivate = sw_private.IsToggled,
	                            Caption = caption.Text,
	                            IsPrint = isPrint
	                        };
	
	                        url = string.Format("{0}api/jalrerex/generate_finalfiles", CONSTANT.APISERVER);
	                        // Boomerang captures add skipapplytemplate=true to the final-files
	                        // request.
	                        if (JalreRexApp.CaptureMode == "BOOMERANG")
	                        {
	                            url += "?skipapplytemplate=true";
	                        }
	                        var posted = await Helpers.PostWebRequest(url, JsonConvert.SerializeObject(param), true, 30, false);
	                        // A null response is reported as a connection problem, and any status
	                        // other than OK as a failure to create the image.
	                        if (posted != null)
	                        {
	                            if (posted.StatusCode == System.Net.HttpStatusCode.OK)
	                            {
	                                // Share is started but not awaited, so its log, post and email
	                                // requests run while this method goes on.
	                                Share();
	                                JalreRexApp.IsPhotoLoaded = false;
	                                JalreRexApp.IsFromHistoryPage = false;
	                                // Server root, then project id and code, joined by a slash;
	                                // the same address is requested below when the page stays put.
	                                JalreRexApp.BarcodeUrl = string.Format("{0}{1}/{2}", CONSTANT.APISERVER, JalreRexApp.CurrentProject.Project.IdProject, Imagecode);
	                                if (movetopage)
	                                {
	                                    await JalreRexApp.Navigation.PushAsync(new PhotosPage());
	                                }
	                                else
	                                {
	                                    // With no navigation, the image address is requested with
	                                    // isapprequest=true, plus the session id for boomerang
	                                    // captures.
	                                    var url2 = JalreRexApp.BarcodeUrl + "/?isapprequest=true";
										if (JalreRexApp.CaptureMode == "BOOMERANG")
										{
											url2 += string.Format("&sessionid={0}", JalreRexApp.SessionId);
										}
	                                    await Helpers.GetWebRequest(url2, 30, anonymous: false, autoconvertjson: false);
								    }
	                                IsBusy = false;
	                                return true;
	                            }
	                            else
	                            {
	                                await DisplayAlert("Sorry!", "We are unable to create your image. Please try again!", "OK");
	                                // These flags make the next save upload again rather than
	                                // return early.
	                                tryagain = true;
	                                isReupload = true;
	                                IsBusy = false;
	                                return false;
	                            }
	                        }
	                        else
	                        {
	                            await DisplayAlert("Failed!", "Please check your internet connection", "OK");
	                            tryagain = true;
	                            isReupload = true;
	                            IsBusy = false;
	                            return false;
	                        }
	                    }
	                    else
	                    {
	                        await DisplayAlert("Failed!", "Sorry, your image was failed to upload. Please try again!", "OK");
	                        tryagain = true;
	                        isReupload = true;
	                        IsBusy = false;
	                        return false;
	                    }
	                }
	                #endregion
	
	            }
	            catch (Exception ex)
	            {
	                // Catches exceptions such as a project name shorter than two characters or a
	                // failed file copy, and shows the exception message.
	                IsBusy = false;
	                await DisplayAlert("Sorry!", ex.Message, "OK");
	                return false;
	            }
	        }
	
	        /// <summary>
	        /// Share with Facebook, Twitter and Email
	        /// </summary>
	        async Task Share()
	        {
	            // Each chosen network first gets an activity log naming the project, the image
	            // code and the account from the share service, then the post itself. The email
	            // request runs whenever an address was typed.
	            string url = string.Format("{0}api/jalrerex/captureshare", CONSTANT.APISERVER);
	            //log Facebook
	            if (isFb)
	            {
	                url = string.Format("{0}api/jalrerex/captureshare", CONSTANT.APISERVER);
	                Log log = new Log()
	                {
	                    Activity = LOG_ACTIVITY.SHARE_VIA_FB,
	                    Type = "LOLFRAME_USER_ACTIVITY",
	                    IdObject = JalreRexApp.CurrentProject.Project.IdProject,
	                    ValueBefore = this.Imagecode,
	                    ValueAfter = DependencyService.Get<IShare>().GetUserEmailFB()
	                };
	                await Helpers.PostWebRequest(url, JsonConvert.SerializeObject(log), true, 20, false);
	
	                // A false result from DoShare only shows a short toast; the save has already
	                // succeeded.
	                if (!share.DoShare(JalreRexApp.ResultPath, caption.Text))
	                {
	                    DependencyService.Get<INotificationHandler>().MakeToast("Fail post to facebook, please make sure you are loged in at facebook!", ToastDuration.Short);
	                }
	            }
	            if (isTwitter)
	            {
	                Log log = new Log()
	                {
	                    Activity = LOG_ACTIVITY.SHARE_VIA_TWITTER,
	                    Type = "LOLFRAME_USER_ACTIVITY",
	                    IdObject = JalreRexApp.CurrentProject.Project.IdProject,
	                    ValueBefore = this.Imagecode,
	                    ValueAfter = DependencyService.Get<IShare>().GetUserEmailTwitter()
	                };
	                await Helpers.PostWebRequest(url, JsonConvert.SerializeObject(log), true, 20, false);
	
	                // The Twitter log reuses the captureshare address set at the top.
	                TwitterHelper.ShareImage(JalreRexApp.ResultPath, caption.Text);
	            }
	
	            //send via email
	            if (!string.IsNullOrEmpty(txt_email.Text))
	            {
	                SendMailParam param = new SendMailParam()
	                {
	                    IdProject = JalreRexApp.CurrentProject.Project.IdProject,
	                    Code = HistoryItem.IdQr,
	                    Email = txt_email.Text.ToLower()
	                };
	                url = string.Format("{0}api/jalrerex/send_email", CONSTANT.APISERVER);
	                await Helpers.PostWebRequest(url, JsonConvert.SerializeObject(param), true, 20, false);
	            }
	        }
	
	        /// <summary>
	        /// Flips the flag instead of reading e.Value, so each flag stays in step with its
	        /// switch only while every change raises exactly one event. Turning Facebook or Twitter
	        /// on asks the share service to authorize it.
	        /// </summary>
	        private void Switch_Toggled(object sender, ToggledEventArgs e)
	        {
	
	            switch (((Switch)sender).ClassId)
	            {
	                case "print":
	                    isPrint = !isPrint;
	                    break;
	                case "share":
	                    isShare = !isShare;
	                    break;
	                case "fb":
	                    isFb = !isFb;
	                    if (isFb)
	                    {
	                        share.AuthorizeFb();
	                    }
	                    break;
	                case "twitter":
	                    isTwitter = !isTwitter;
	                    if (isTwitter)
	                    {
	                        share.AuthorizeTwitter();
	                    }
	                    break;
	            }
	            SetButtonText();
	        }
	
	        /// <summary>
	        /// Resulting text: neither flag gives "SAVE IMAGE"; Facebook or Twitter alone gives
	        /// "SAVE &amp; SHARE"; print alone gives "PRINT &amp; SAVE"; print with a network gives
	        /// "PRINT &amp; SHARE".
	        /// </summary>
	        private void SetButtonText()
	        {
	            string text = "SAVE IMAGE";
	            if (isPrint)
	            {
	                text = "PRINT & SAVE";
	                if (isFb || isTwitter)
	                {
	                    text = "PRINT & SHARE";
	                }
	            }
	            else
	            {
	                if (isFb || isTwitter)
	                {
	                    text = "SAVE & SHARE";
	                }
	            }
	            btn_print.Text = text;
	        }
	
	        /// <summary>
	        /// SetLayout has to run first, since the lines below use the switches and image it
	        /// creates.
	        /// </summary>
	        protected override void OnAppearing()
	        {
	            base.OnAppearing();
	            SetLayout();
	            // The new switches start off, and so do their flags. Setting IsToggled to true
	            // raises Toggled, which flips isFb or isTwitter to true and calls the authorize
	            // method. Leaving it false raises nothing and keeps the flag false.
	            isFb = isTwitter = false;
	            // When an account is already authorized the switch turns on, its Toggled event
	            // sets the flag and calls the authorize method, and the button text updates.
	            sw_sharefb.IsToggled = share.IsFBAuthorized();
	            sw_sharetwitter.IsToggled = share.IsTwitterAuthorized();
	            // The preview shows the working file, which saving later copies to ResultPath.
	            img_result.Source = ImageSource.FromFile(JalreRexApp.ResultTempPath);
	            IsBusy = false;
				TestFlow();
	        }
	
	        /// <summary>
	        /// Runs only in test mode: after three seconds it raises the test counter, starts a
	        /// save-and-snap-again cycle and stops its timer, so each appearance triggers one
	        /// automatic cycle.
	        /// </summary>
	        void TestFlow()
	        {
				if (!JalreRexApp.IsTest)
				{
					return;
				}
				timertest = new AppTimer(TimeSpan.FromSeconds(3), () => {
	
					JalreRexApp.TestCounter++;
					 this.ExecuteUploadAndSnapAgain();
					timertest.Stop();
				});
				timertest.Start();
	        }
	}
}
