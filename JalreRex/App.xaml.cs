 using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalreRex.Model;
using JalreRex.Views;

namespace JalreRex
{
    public partial class App : global::Xamarin.Forms.Application
    {
        // Allows accest to the App so that we can change the MainPage
        public static App Instance;
        public App()
        {
            try
            {
                // Set first so Instance exists even if a later step throws.
                Instance = this;
                this.InitializeComponent();
                JalreRexApp.HintShown = false;
                MainPage = new NavigationPage(new HomePage());
            }
            catch (Exception ex)
            {
                // On failure MainPage is left unassigned; only the message is shown.
                JalreRexApp.ShowMessage(ex.Message, "", false, 0);
            }


        }

        public void ClearNavigationAndGoToPage(ContentPage page)
        {
            JalreRexApp.IsFromActivity = false;
            // A new NavigationPage drops the old back stack, making the given page the root.
            this.MainPage = new NavigationPage(page);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
