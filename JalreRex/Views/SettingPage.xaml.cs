/*
 * Shows the signed-in user's name and password form. For one specific account email it also shows
 * a mirror-mode switch, a server entry and a local network scan. Save validates the password
 * fields and posts an update only when a name changed or a new password was typed. It then applies
 * the server entry to the shared CONSTANT domain and API base address. The find button drives a
 * timer that calls timerFindServerCallback every 250 ms, and each tick probes one host that shares
 * the device's first three address octets. Logout clears the stored auth data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalreRex.Model;
using JalreRex.Shared;
using System.Net.Http;
using Newtonsoft.Json;
using JalreRex.Interfaces;

namespace JalreRex.Views
{
	class SettingPage : BaseContentPage
	{
		/// <summary>
		/// sw_mirrorMode, btn_findServer, findingAI, slServerList and lbIpAddress are created only
		/// in the special-email branch of the constructor; for other users they stay null, which
		/// Save checks for sw_mirrorMode.
		/// </summary>
		public Switch sw_mirrorMode { get; private set; }
		public Entry e_server { get; private set; }
		public CustomButton btn_findServer { get; private set; }
		public AppTimer timerFindServer { get; private set; }
		public string IpAddressPrefix { get; private set; }
		public StackLayout slServerList{ get; private set; }
		public ActivityIndicator findingAI{ get; private set; }
		public Label lbIpAddress { get; private set; }

		/// <summary>
		/// The two name fields hold the last saved names, which Save compares to decide whether an
		/// update request is needed; ipaddress holds the device address read when a scan starts.
		/// </summary>
		string oldFisrtname,oldLastName,ipaddress;

		/// <summary>
		/// Last octet to probe next; StartResolveServer resets it to 1 and each timer tick advances
		/// it.
		/// </summary>
		int counter = 1;

		public SettingPage() : base(true)
		{
			Title = "USER SETTINGS";

			ScrollView scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical};
			StackLayout sl = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = 15,
				Children =
				{
					new Label{
						Text = "CHANGE DISPLAY NAME",
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelHeader"],
						Margin=new Thickness(0,15,0,0)
					}
				}
			};

			sl.Children.Add(new Label { Text = "New display name" });
			Entry e_name = new Entry
			{
				Text = JalreRexApp.LoginUser.FirstName,
			};
			sl.Children.Add(e_name);

			sl.Children.Add(new Label { Text = "New last name" });
			Entry e_lastname = new Entry
			{
				Text = JalreRexApp.LoginUser.LastName
			};
			sl.Children.Add(e_lastname);

			// This snapshot is refreshed after a successful update, so saving unchanged names
			// sends no request.
			oldFisrtname = JalreRexApp.LoginUser.FirstName;
			oldLastName = JalreRexApp.LoginUser.LastName;

			sl.Children.Add(new Label { Text = "CHANGE PASSWORD", Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelHeader"], Margin = new Thickness(0, 15, 0, 0) });
			sl.Children.Add(new Label { Text = "Current password" });
			Entry e_currentpassword = new Entry
			{
				IsPassword = true
			};
			sl.Children.Add(e_currentpassword);

			sl.Children.Add(new Label { Text = "New password" });
			Entry e_newpassword = new Entry
			{
				IsPassword = true
			};
			sl.Children.Add(e_newpassword);

			sl.Children.Add(new Label { Text = "Confirm new password" });
			Entry e_confirmpassword = new Entry
			{
				IsPassword = true
			};
			sl.Children.Add(e_confirmpassword);

			// Created for every user because Save reads it; it is added to the layout only in the
			// branch below, so for other users it keeps CONSTANT.DOMAIN and Save writes that value
			// back.
			e_server = new Entry();
			e_server.Text = CONSTANT.DOMAIN;

            if (JalreRexApp.LoginUser.Email == "admin@printhost.example")
            {
                sl.Children.Add(new Label
                {
                    Text = "APP SETTINGS",
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelHeader"],
                    Margin = new Thickness(0, 15, 0, 0)
                });

                Grid gridMirrorMode = new Grid();
                gridMirrorMode.ColumnDefinitions.Add(new ColumnDefinition());
                gridMirrorMode.ColumnDefinitions.Add(new ColumnDefinition());
                gridMirrorMode.Children.Add(new Label { Text = "Enable Mirror Mode" });
                sw_mirrorMode = new Switch { IsToggled = JalreRexApp.IsMirroring };
                gridMirrorMode.Children.Add(sw_mirrorMode, 1, 0);
                sl.Children.Add(gridMirrorMode);

                StackLayout slServer = new StackLayout
                {
                    Padding = 10,
                    Margin = new Thickness(0, 10)
                };

                slServer.Children.Add(new Label { Text = "Current Server" });

                slServer.Children.Add(e_server);

                slServer.Children.Add(btn_findServer = new CustomButton
                {
                    Text = "Find LOLServer",
                    Command = new Command(() =>
                    {
                        // The same button toggles: a tap during a scan stops it, otherwise the
                        // list is reset with a default entry and a new scan begins. slServerList
                        // and findingAI are assigned further down, before any tap can run this.
                        if (timerFindServer != null && timerFindServer.IsRunning)
                        {
                            StopResolveServer();
                            return;
                        }
                        else
                        {
                            slServerList.IsVisible = true;
                            findingAI.IsVisible = true;
                            slServerList.Children.Clear();

                            //add default option
                            ServerItem defaultServer = new ServerItem("Default", "printhost.example");
                            defaultServer.Command = new Command(() => {
                                e_server.Text = defaultServer.IpAddress;
                            });
                            slServerList.Children.Add(defaultServer);
                        }

                        StartResolveServer();
                    })
                });

                slServer.Children.Add(lbIpAddress = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Center
                });

                slServer.Children.Add(findingAI = new ActivityIndicator
                {
                    IsRunning = true,
                    WidthRequest = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    IsVisible = false
                });

                slServerList = new StackLayout { IsVisible = false };

                sl.Children.Add(slServer);
                sl.Children.Add(slServerList);
            }

            StackLayout slbutton = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
			slbutton.Children.Add(new CustomButton
			{
				WidthRequest = 100,
				Text = "SAVE",
				Margin = new Thickness(0, 20),
				Command = new Command(async () =>
				{
					// Password checks apply only if the current or new password field has text; an
					// empty new password, an empty confirmation or a mismatch ends Save before any
					// request or setting change.
					if (!string.IsNullOrEmpty(e_currentpassword.Text) || !string.IsNullOrEmpty(e_newpassword.Text))
					{
						if (string.IsNullOrEmpty(e_newpassword.Text))
						{
							await DisplayAlert("Info!", "New password can't be empty", "OK");
							return;
						}

						if (string.IsNullOrEmpty(e_confirmpassword.Text))
						{
							await DisplayAlert("Info!", "Confirm new password can't be empty", "OK");
							return;
						}

						if (e_confirmpassword.Text != e_newpassword.Text)
						{
							await DisplayAlert("Info!", "Make sure you type the correct password!", "OK");
							return;
						}
					}

					// With unchanged names and no new password, the else branch applies only the
					// server settings and makes no API call. Otherwise the server settings are
					// applied only after a 200 response, so a failed update leaves the domain as
					// it was.
					if (oldFisrtname != e_name.Text || oldLastName != e_lastname.Text || !string.IsNullOrEmpty(e_newpassword.Text))
					{
						AuthParam param = new AuthParam
						{
							AspNetUserProfile = new AspNetUserProfile
							{
								FirstName = e_name.Text,
								LastName = e_lastname.Text
							},
							Password = e_newpassword.Text,
							Currentpassword = e_currentpassword.Text
						};
						IsBusy = true;
						HttpResponseMessage updateResponse = await Helpers.PostWebRequest(string.Format("{0}api/account/update", CONSTANT.APISERVER),
							JsonConvert.SerializeObject(param), true,
							0, true, true);
						IsBusy = false;
						if (updateResponse == null)
						{
							await DisplayAlert("Failed!", "Please check your internet connection", "Ok");
						}
						else
						{
							if (updateResponse.StatusCode != System.Net.HttpStatusCode.OK)
							{
								await DisplayAlert("Info!", "Sorry, " + updateResponse.GetError().Message, "Ok");
							}
							else
							{
								// The updated user is stored as JSON in AuthData.user and the
								// whole AuthData is saved to PATH.AUTH, so the stored login
								// carries the new names.
								oldFisrtname = JalreRexApp.LoginUser.FirstName = e_name.Text;
								oldLastName = JalreRexApp.LoginUser.LastName = e_lastname.Text;
								JalreRexApp.AuthData.user = JsonConvert.SerializeObject(JalreRexApp.LoginUser);
								DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.AUTH, JsonConvert.SerializeObject(JalreRexApp.AuthData));
								if (String.IsNullOrEmpty(e_server.Text))
								{
									CONSTANT.DOMAIN = "printhost.example";
								}
								else
								{
									CONSTANT.DOMAIN = e_server.Text;
								}

								if (sw_mirrorMode != null)
									JalreRexApp.IsMirroring = sw_mirrorMode.IsToggled;
								JalreRexApp.IsUseHttps = (CONSTANT.DOMAIN.ToLower() == "printhost.example");
								CONSTANT.APISERVER = (JalreRexApp.IsUseHttps ? "https://www." : "http://") + CONSTANT.DOMAIN + "/";

								await DisplayAlert("Success!", "Data updated successfully", "OK");
							}
						}
					}
					else
					{
						if (String.IsNullOrEmpty(e_server.Text))
						{
							CONSTANT.DOMAIN = "printhost.example";
						}
						else
						{
							CONSTANT.DOMAIN = e_server.Text;
						}

						if (sw_mirrorMode != null)
							JalreRexApp.IsMirroring = sw_mirrorMode.IsToggled;
						JalreRexApp.IsUseHttps = (CONSTANT.DOMAIN.ToLower() == "printhost.example");
						CONSTANT.APISERVER = (JalreRexApp.IsUseHttps ? "https://www." : "http://") + CONSTANT.DOMAIN + "/";

						await DisplayAlert("Success!", "Data updated successfully", "OK");
					}
				})
			});

			slbutton.Children.Add(new CustomButton
			{
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.End,
				Text = "LOGOUT",
				Margin = new Thickness(0, 20),
				Command = new Command(() =>
				{
					Logout();
				})
			});

			sl.Children.Add(slbutton);

			scrollView.Content = sl;
			SetView(scrollView);
		}

		/// <summary>
		/// Runs on each timer tick. It starts the probe for the current counter on a pool thread
		/// and advances the counter without waiting for that request, so several probes can be in
		/// flight at once.
		/// </summary>
		async void timerFindServerCallback()
		{
            // For example, with prefix a.b.c and counter 7 this probes a.b.c.7, and the same
            // address is also sent as the ip query value.
            string addresstocheck = IpAddressPrefix + "." + counter.ToString();
			Task.Run(async () =>
			{
                // Label and list changes are posted to the main thread because this code runs on a
                // pool thread from Task.Run.
                Device.BeginInvokeOnMainThread(() => {
                    lbIpAddress.Text = addresstocheck;
                });
			    var fastCheck = await Helpers.GetWebRequest(string.Format("http://{0}/api/general/check?ip={0}", addresstocheck), 5, false, false);
				if (fastCheck != null && fastCheck.IsSuccessStatusCode)
				{
                    var fastCheckResult = fastCheck.GetResult();
                    // A reply is accepted only if its body contains lolprint, deserializes as a
                    // JSON string and splits on ':' into at least three parts whose first is
                    // lolprint. For example, "lolprint:Office:host" adds an item named Office with
                    // address host.
                    if (!fastCheckResult.Contains("lolprint"))
                        return;

					var serverInfo = JsonConvert.DeserializeObject<string>(fastCheckResult);
					string[] serverDetails = serverInfo.Split(':');
					if (serverDetails.Length < 3)
						return;

					if (serverDetails[0] == "lolprint") //on the right track.
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ServerItem si = new ServerItem(serverDetails[1], serverDetails[2]);
							si.Command = new Command(() =>
							{
								e_server.Text = si.IpAddress;
							});
							slServerList.Children.Add(si);
						});
					}
				}
			});

			// Starting at 1, the tick that probes .254 raises counter to 255 and stops the scan,
			// so 254 hosts are tried over about 64 seconds at 250 ms per tick.
			counter++;
			if (counter >= 255)
			{
				StopResolveServer();
			}
		}

		/// <summary>
		/// Resets the button text and hides the spinner, while the found-server list stays visible;
		/// the null check covers a call made before any timer exists.
		/// </summary>
		private void StopResolveServer()
		{
			btn_findServer.Text = "Find LOLServer";
			findingAI.IsVisible = false;

			if (timerFindServer != null)
			{
				timerFindServer.Stop();
			}
		}

		/// <summary>
		/// Restarts probing from .1 under the device's first three octets; with no device address
		/// it shows a message and stops instead. The timer is created once and reused by later
		/// scans.
		/// </summary>
		private void StartResolveServer()
		{
			counter = 1;
			ipaddress = DependencyService.Get<IAppControl>().GetIpAddress();
			if (string.IsNullOrEmpty(ipaddress))
			{
				JalreRexApp.ShowMessage("No IP Address!", String.Empty, false, 0);
				StopResolveServer();
				return;
			}
			var ipAddressArray = ipaddress.Split('.');
			// For example, a.b.c.d gives the prefix a.b.c; an address with fewer parts gives a
			// shorter prefix.
			ipAddressArray = ipAddressArray.Take(3).ToArray();
			IpAddressPrefix = string.Join(".", ipAddressArray); //get the first 3 ips just change the last index		
			if (timerFindServer == null)
			{
				timerFindServer = new AppTimer(TimeSpan.FromMilliseconds(250), timerFindServerCallback);
			}
			timerFindServer.Start();

			btn_findServer.Text = "Stop Finding LOLServer";
		}

		/// <summary>
		/// Overwrites the stored auth file with an empty string, clears the in-memory user and pops
		/// this page without awaiting the navigation.
		/// </summary>
		void Logout()
		{
			DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.AUTH, string.Empty);
			JalreRexApp.LoginUser = null;
			JalreRexApp.Navigation.PopAsync();
		}
	}
}
