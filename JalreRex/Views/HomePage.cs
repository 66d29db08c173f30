/*
 * Builds the home screen: a hashtag search box with a SNAP button, optional public tag chips from
 * the server's init response, a list of saved projects, and footer buttons for history, QR
 * scanning and about. The constructor first fetches init parameters synchronously, then lays out a
 * four-row grid inside a relative layout. Searching a hashtag posts it to the server, merges the
 * returned projects into the saved list and may open the camera through StartProject. Each time
 * the page appears, it drops expired saved projects, rebuilds the project list and shows either
 * the login or the user-settings button. A started flag, cleared on every appearance, lets only
 * one StartProject call open the camera until it is cleared again.
 */
using JalreRex.Shared;
using JalreRex.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalreRex.Interfaces;
using LinqToTwitter;
namespace JalreRex.Views
{
	public class HomePage : BaseContentPage
	{
		ButtonWithImage btnLogin;
		Label lb_ErrorMessage;
		public CustomEntry txt_hashtag { get; private set; }
		StackLayout panelProjects;
		public CustomButton btn_snap { get; private set; }

		/// <summary>
		/// Set to the most recently constructed page. The constructor also replaces
		/// JalreRexApp.Navigation and resets JalreRexApp.Projects to an empty list.
		/// </summary>
		public static HomePage Instance{ get; set;}

		ButtonWithImage btn_usersetting;
		Grid grid;
		bool IsRunning = false;
		/// <summary>
		/// Guards StartProject against repeated taps. It is set before the awaited project load and
		/// reset on failure, on exception and at the start of OnAppearing.
		/// </summary>
		bool started;
		public HomePage() : base(false)
		{
			Title = "";
			Instance = this;
			JalreRexApp.Navigation = this.Navigation;
			JalreRexApp.Projects = new List<JalreRexProject>();
			BackgroundColor = CONSTANT.MAINCOLOR;
			BackgroundImage = "background.png";

			lb_ErrorMessage = new Label{
				Text="",
				HorizontalTextAlignment=TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions=LayoutOptions.FillAndExpand,
				TextColor = Color.White,
			};

			// Blocks the constructor until the init request finishes, so
			// JalreRexApp.InitialParameter is set before the public tag row below is built. If the
			// request returns null, InitialParameter keeps whatever value it had before this page
			// was constructed.
			Task.Run(async () =>
				{
					await CheckUpdate();
				}).Wait();
	
			RelativeLayout container = new RelativeLayout();

			// Both overlays start hidden and are layered above the grid. The dark background
			// covers the whole page, and the white panel takes 80% of the height.
			Grid panelContainer = new Grid{Margin=30,VerticalOptions=LayoutOptions.Center, BackgroundColor=Color.White, IsVisible=false};
			RelativeLayout panelBackground = new RelativeLayout { BackgroundColor = Color.Black, Opacity=0.7, IsVisible=false};
		
			grid = new Grid();
			// The star heights 11, 20, 47 and 22 sum to 100, so each row is a percentage of the
			// page height: header buttons, logo, search and projects, and footer.
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(11, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(20, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(47, GridUnitType.Star) }); 
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(22, GridUnitType.Star) });


			Grid buttons = new Grid { Margin=new Thickness(10, 25,10,5) };

			btnLogin = new ButtonWithImage("", new Command(async () =>
				{
					await JalreRexApp.Navigation.PushAsync(new LoginRegisterPage());
				}), "loginregister.png",position.bottom,null,position.center) { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			btn_usersetting = new ButtonWithImage("", new Command(async () =>
				{
					await JalreRexApp.Navigation.PushAsync(new SettingPage());
				}), "user.png",position.left,null,position.center);
			
			txt_hashtag = new CustomEntry { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#EFEFEF"),
				Placeholder = "e.g. thatshowwelol", HorizontalTextAlignment = TextAlignment.Center, FontSize = 14,				
				Keyboard = Keyboard.Chat,Opacity=0.7
			};
			txt_hashtag.Completed += Txt_hashtag_Completed;

			buttons.Children.Add(btnLogin, 0, 0);
			// The login and user-settings buttons share cell (0,0). OnAppearing makes exactly one
			// of them visible, depending on login state.
			buttons.Children.Add(btn_usersetting, 0, 0);
			grid.Children.Add(buttons, 0, 0);

			grid.Children.Add(new Image{
				 Source = ImageSource.FromFile("logo.png"),Margin=new Thickness(0,5,0,20)
			}, 0, 1);

			var panel = new StackLayout { Orientation = StackOrientation.Vertical };
			Grid searchPanel = new Grid { Margin=new Thickness(15, 0,15,15), ColumnSpacing=0 };
			// The entry takes 8 of 10 star units (80% width) and SNAP takes 20%. The -5 left
			// margin set on the button below overlaps it 5 units onto the entry.
			searchPanel.ColumnDefinitions.Add(new ColumnDefinition { Width= new GridLength(8,GridUnitType.Star) });
			searchPanel.ColumnDefinitions.Add(new ColumnDefinition { Width= new GridLength(2,GridUnitType.Star) });
			searchPanel.Children.Add(txt_hashtag,0,0);
			searchPanel.Children.Add(btn_snap= new CustomButton{
				Text="SNAP",BackgroundColor=Color.White,
				Command=new Command(async()=>{
					// SNAP and the entry's Completed handler both store the text in
					// JalreRexApp.HashTag before searching. Empty or null text makes
					// GetProjectbyHashTag return false without sending a request.
					JalreRexApp.HashTag = txt_hashtag.Text;
					await GetProjectbyHashTag(JalreRexApp.HashTag);
				})
			},1,0);
			btn_snap.Label.TextColor = CONSTANT.MAINCOLOR;
			btn_snap.Label.FontAttributes = FontAttributes.Bold;
			btn_snap.Label.FontSize = 14;
			btn_snap.Margin = new Thickness (-5, 0, 0, 0);
			panel.Children.Add (searchPanel);
			panel.Children.Add(new Label{
				Text="Type event hashtag to start snapping photos",
				HorizontalTextAlignment = TextAlignment.Center, TextColor=Color.White,
				                Margin=new Thickness(0,-20,0,0)
			});

			panel.Children.Add(lb_ErrorMessage);

			// The tag row is built only when init produced at least one public tag. Otherwise no
			// row is added.
			if(JalreRexApp.InitialParameter!=null && JalreRexApp.InitialParameter.PublicTags!=null &&
				JalreRexApp.InitialParameter.PublicTags.Count>0){
				var tags = new StackLayout { Orientation= StackOrientation.Horizontal,  Margin=new Thickness(10, 0, 10, 10), HorizontalOptions=LayoutOptions.Center};
				foreach (var tag in JalreRexApp.InitialParameter.PublicTags) {
					Frame frame=new Frame{ BackgroundColor = Color.LightGray, Padding=3, CornerRadius=5,HasShadow=false};
					// Small screens get 20-point tag text, and all other screen types get 12.
					frame.Content = new  Label{ Text=tag, FontSize=JalreRexApp.ScreenType== SCREEN_TYPE.SMALL? 20:12};
					frame.GestureRecognizers.Add(new TapGestureRecognizer{
						Command = new Command(async () =>
							{
								DependencyService.Get<ISoundService>().PlayButtonClick();
								// Tapping a tag searches it directly and never changes
								// JalreRexApp.HashTag or the entry text.
								await GetProjectbyHashTag(tag,true);
							})
					});
					tags.Children.Add(frame);
				}	
				panel.Children.Add (tags);
			}
			panelProjects = new StackLayout{
				VerticalOptions=LayoutOptions.Start
			};
				
			ScrollView scrollarea = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.Start };
			scrollarea.Content = panel;
			// panelProjects is the last child of the scrolled panel, so saved projects list below
			// the search box, error label and tags.
			panel.Children.Add(panelProjects);
			grid.Children.Add(scrollarea, 0, 2);


			StackLayout footer = new StackLayout { Orientation = StackOrientation.Horizontal , HorizontalOptions=LayoutOptions.CenterAndExpand, Padding=10};
			footer.Children.Add(new ButtonWithImage("HISTORY", new Command(async () =>
				{
					await JalreRexApp.Navigation.PushAsync(new HistoryPage());
				}), "history.png",position.bottom,null,position.center){Padding=new Thickness(15,15,15,0)});
			footer.Children.Add(new ButtonWithImage("SCAN QR CODE", new Command(async () =>
				{
					// In debug mode, scanning is replaced by adding a fixed test project whose
					// window runs from one day before now to one day after. The list is refreshed
					// only when AddProject returns true.
					if (JalreRexApp.IsDebug)
					{
						if (await JalreRexApp.AddProject(new JalreRexProject() {Url = "http://" + CONSTANT.DOMAIN + "/api/jalrerex/project/170403EventPics", Title="EventPics test", Description="test desc", Date=DateTime.UtcNow.AddDays(-1), EndDate=DateTime.UtcNow.AddDays(1) }))
						{
							await LoadProjects();
						}
					}
					else
					{
						await JalreRexApp.Navigation.PushAsync(new BarcodePage());
					}

				}), "scan.png",position.bottom,null,position.center));
			footer.Children.Add(new ButtonWithImage("ABOUT", new Command(async () =>
				{
					await JalreRexApp.Navigation.PushAsync(new AboutPage());
				}), "about.png",position.bottom,null,position.center){Padding=new Thickness(15,15,15,0)});

			grid.Children.Add(footer, 0, 3);

			container.Children.Add(grid,
				null,
				null,
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}), Constraint.RelativeToParent((parent) => {
					return parent.Height;
				}));
			container.Children.Add(panelBackground,
				null,
				null,
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}), 
				Constraint.RelativeToParent((parent) => {
					return parent.Height;
				}));
			container.Children.Add(panelContainer,
				null,
				Constraint.RelativeToParent((parent) => {
					// This centers the panel vertically: (H - 0.8H) / 2 = 0.1H. For a page 1000
					// units high, the panel starts at y = 100 and is 800 tall.
					return (parent.Height - parent.Height*0.8)/2;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}), 
				Constraint.RelativeToParent((parent) => {
					return parent.Height*0.8;
				}));
			
			SetView(container);
		}

		/// <summary>
		/// Restarts whatever JalreRexApp.Project currently holds, so it is still ignored while
		/// started is true.
		/// </summary>
		internal void OpenCameraPage()
		{
			StartProject (JalreRexApp.Project);
		}

		async void Txt_hashtag_Completed(object sender, EventArgs e)
		{
			JalreRexApp.HashTag = txt_hashtag.Text;
			await GetProjectbyHashTag(JalreRexApp.HashTag);
		}

		protected async override void OnAppearing()
		{
			try{
				started = false;
				base.OnAppearing ();
				// When returning from an activity, the reload and login check are skipped once.
				// The flag is cleared so the next appearance runs normally.
				if (JalreRexApp.IsFromActivity)
				{
					JalreRexApp.IsFromActivity = false;
					return;
				}
				// Expiry pruning is awaited first, so LoadProjects reads the file that pruning
				// just rewrote.
				await CheckProjectExpired();
				LoadProjects ();
				// A logged-in user sees their first name, right-aligned, on the settings button in
				// place of the login button.
				if (await JalreRexApp.IsLoggedIn ()) {
					btnLogin.IsVisible = false;
					btn_usersetting.ButtonLabel.Text=JalreRexApp.LoginUser.FirstName;
					btn_usersetting.ButtonLabel.HorizontalTextAlignment = TextAlignment.End;
					btn_usersetting.ButtonLabel.HorizontalOptions = LayoutOptions.End;
					btn_usersetting.IsVisible = true;
				} else {
					btnLogin.IsVisible = true;
					btn_usersetting.IsVisible = false;
				}
			}catch (Exception ex){
			}

		}

		private async Task CheckProjectExpired()
		{
			try{
				if (JalreRexApp.Projects == null)
				{
					JalreRexApp.Projects = new List<JalreRexProject>();
				}
				// The list created above is replaced at once by the saved list.
				JalreRexApp.Projects = await JalreRexApp.GetSavedProject();
				// This loop iterates over a copy of the list, so items can be removed from
				// JalreRexApp.Projects while looping.
				foreach (var temp in JalreRexApp.Projects.ToList())
				{
					// A project with a null EndDate never expires. An EndDate equal to the current
					// UTC time counts as expired: an EndDate of 10:00 checked at exactly 10:00 is
					// removed.
					if (temp.EndDate != null)
					{
						if (temp.EndDate <= DateTime.UtcNow)
						{
							JalreRexApp.Projects.Remove(temp);
						}
					}
				}
				// The pruned list is written back even when nothing was removed.
				DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.PROJECT, JsonConvert.SerializeObject(JalreRexApp.Projects));
			}catch(Exception ex){
			}
		}

		protected override void OnDisappearing()
		{
			IsRunning = false;  
			base.OnDisappearing();
		}

        private async Task CheckUpdate()
        {			
			var app = DependencyService.Get<IAppControl> ();
			var response=await Helpers.GetWebRequest(CONSTANT.APISERVER + "api/jalrerex/init",5);
			// A null response only shows a no-connection message, skipping both the version check
			// and the default parameters.
			if (response == null) {
				JalreRexApp.ShowMessage ("Please check your internet connection", "No Connection");
				return;
			}
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = response.GetResult();
				JalreRexApp.InitialParameter=(JalreRexInitialParameter)JsonConvert.DeserializeObject (result, typeof(JalreRexInitialParameter));
				// The app exits after the alert, whether or not a store link matched the OS
				// string. Only "android" and "ios" open a store page.
				// Shown once the page is up: the constructor waits for this method, so an alert
				// awaited here could never appear.
				if (JalreRexApp.InitialParameter.MinVersion > JalreRexApp.VersionNumber)
				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlert("Update required!", "This application was out of date. Go to the store?", "Ok");
					if (JalreRexApp.OS == "android")
					{
						Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.example.eventpics"));
					}
					else if (JalreRexApp.OS == "ios")
					{
						Device.OpenUri(new Uri("https://itunes.apple.com/us/app/event-pics/id0000000000"));
					}
					app.Exit();
				});
            }
            else
            {
				// A non-OK status falls back to defaults. MinVersion 0 keeps the update check from
				// triggering, with a 30-second image timeout and a 200-metre range.
				JalreRexApp.InitialParameter = new JalreRexInitialParameter() { MinVersion = 0, ImageTimeoutInSecond = 30, RangeInMeter=200};
            }   
        }

        /// <summary>
        /// Returns true only when the server answers OK with at least one project. An empty tag, no
        /// response, a non-OK status, an empty list or any exception returns false; the
        /// no-response, non-OK and empty-list cases show an alert first. startProject defaults to
        /// true, so both callers in this page open the camera.
        /// </summary>
        public async Task<bool> GetProjectbyHashTag(string tag,bool startProject=true)
        {
			try{
				if (String.IsNullOrEmpty(tag))
					return false;
				var url = $"{CONSTANT.APISERVER}api/jalrerex/hashtag";
				IsBusy = true;
				// The request body is a Project with only Tags set to the searched tag.
				var response = await Helpers.PostWebRequest(url,JsonConvert.SerializeObject(new Project(){Tags=tag }));
				IsBusy = false;
				if (response == null)
				{
					await DisplayAlert("No connection", "Please check your internet connection", "OK");
					return false;
				}
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var result = response.GetResult();
					var projects = (List<JalreRexProject>)JsonConvert.DeserializeObject(result, typeof(List<JalreRexProject>));
					if (projects.Count == 0)
					{
						await DisplayAlert("Not Found!", "Please make sure the hashtag is correct!", "OK");
						return false;
					}
					var existing_projects = await JalreRexApp.GetSavedProject();
					foreach (var pro in projects)
					{
						// A returned project whose Url matches a saved one case-insensitively, and
						// whose EndDate has passed, is removed from the saved file instead of
						// being added. The file is rewritten after each such removal. Otherwise
						// AddProject is tried, and an attendance notification is posted only when
						// it returns true.
						var temp = existing_projects.Where(p => p.Url.ToLower() == pro.Url.ToLower() && (pro.EndDate <= DateTime.UtcNow)).FirstOrDefault();
						if (temp!=null)
						{
							existing_projects.Remove(temp);
							DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.PROJECT, JsonConvert.SerializeObject(existing_projects));
						}
						else if (await JalreRexApp.AddProject(pro))
						{
							DependencyService.Get<INotificationHandler>().Notify(string.Format("Are you attending {0}?", pro.Title),pro.Description);
						}
					}
					if (startProject)
					{
						// Starts the first project in the server's order. StartProject is async
						// void, so the list refresh below runs without waiting for it.
						StartProject(projects.FirstOrDefault());
					}
					await LoadProjects();
					return true;
				}
				else
				{
					await DisplayAlert("Oops!", "Unable to get event by hashtag. Please contact us at info@eventpics.example", "Ok");
					return false;
				}
			}catch(Exception ex){
				return false;
			}
        }

        /// <summary>
        /// Clears the cards and rebuilds them from the saved file, newest Date first, replacing
        /// JalreRexApp.Projects along the way. Tapping a card plays a click and passes that card's
        /// project to StartProject.
        /// </summary>
        public async Task LoadProjects()
        {
			try{
				panelProjects.Children.Clear();
				JalreRexApp.Projects = await JalreRexApp.GetSavedProject();
				foreach (var pro in JalreRexApp.Projects.OrderByDescending(p=>p.Date))
				{
					StackLayout panel = new StackLayout();
					panel.BackgroundColor = Color.White;
					panel.Opacity = 0.7;
					panel.Padding = 20;
					panel.VerticalOptions = LayoutOptions.Start;
					panel.GestureRecognizers.Add(new TapGestureRecognizer
						{
						Command = new Command(() =>
							{
								DependencyService.Get<ISoundService>().PlayButtonClick();
								StartProject(pro);
							})
						});
					panel.Children.Add(new Label { Text = $"Are you attending {pro.Title}?" });
					panel.Children.Add(new Label { Text = $"SNAP PHOTOS" ,FontSize=14, TextColor =Color.Red});
					panelProjects.Children.Add(panel);
				}
			}catch(Exception ex){
			}
		}

		/// <summary>
		/// Sets JalreRexApp.Project before LoadProject(false, "") so that call works on the chosen
		/// project. On success, it clears SelectedTemplate and pushes CameraPage, leaving started
		/// true so later taps are ignored until OnAppearing resets it. On failure or exception,
		/// started is cleared so the user can try again.
		/// </summary>
		public async void StartProject(JalreRexProject pro)
		{
			try{
				if (started)
					return;
				started = true;
				JalreRexApp.Project = pro;
				var success=await JalreRexApp.LoadProject(false,"");
				// IsBusy is cleared whatever LoadProject returned.
				IsBusy = false;
				if (success)
				{
					JalreRexApp.SelectedTemplate = "";
					await JalreRexApp.Navigation.PushAsync(new CameraPage());
				}
				else
				{
					started = false;
				}
			}catch(Exception ex){
				started = false;
				IsBusy = false;
			}
		}

	}
}
