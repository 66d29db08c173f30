/*
 * Runs an OAuth 1 login against Twitter through Xamarin.Auth and turns the result into a
 * LinqToTwitter context stored on JalreRexApp.TwitterContext. The constructor records the
 * activity, publishes itself as the static Instance, and starts Authorize immediately. When the
 * login completes, the account is saved in the Xamarin.Auth account store under "twitter".
 * IsLoggedIn later checks only whether such a saved account exists.
 */
using System;
using System.Linq;

using Xamarin.Auth;
using LinqToTwitter;

using Android.App;
using Android.Content;

using JalreRex.Droid;
using JalreRex.Model;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(TwitterManager))]

namespace JalreRex.Droid 
{
	public class TwitterManager 
	{
		public static TwitterManager Instance;

		Activity _activity;
        LinqToTwitter.TwitterContext twitterCtx;

		public string Email { get; set; }
        public string TwitterPassword = "YOUR_ACCOUNT_STORE_PASSWORD";

        public TwitterManager(Context context)
        {
			_activity = context  as Activity;
			Instance = this;
			Authorize ();
        }


		public void Authorize() {
			Account account = AccountStore.Create(MainActivity.Instance, TwitterPassword).FindAccountsForService("twitter").FirstOrDefault();
			// Once a context exists, the call does nothing, so the login screen appears only while
			// no context has been built.
			if (JalreRexApp.TwitterContext != null)
				return;

			OAuth1Authenticator auth = new OAuth1Authenticator(
				consumerKey: "YOUR_TWITTER_CONSUMER_KEY",
				consumerSecret: "YOUR_TWITTER_CONSUMER_SECRET",
				requestTokenUrl: new Uri("https://api.twitter.com/oauth/request_token"),
				authorizeUrl: new Uri("https://api.twitter.com/oauth/authorize"),
				accessTokenUrl: new Uri("https://api.twitter.com/oauth/access_token"),
				callbackUrl: new Uri(CONSTANT.APISERVER)
			);
			auth.Completed += (sender, e) => 
			{
				if (! e.IsAuthenticated)
					return;

				account = e.Account;

				AccountStore.Create(MainActivity.Instance, TwitterPassword).Save(account, "twitter");


				// The authorizer is filled from properties that the OAuth exchange put on the
				// account. A missing key, or a user_id that is not numeric, throws inside this
				// handler.
				var auth2 = new XAuthAuthorizer {
					CredentialStore = new InMemoryCredentialStore
					{
						ConsumerKey     = account.Properties["oauth_consumer_key"],
						ConsumerSecret  = account.Properties["oauth_consumer_secret"],
						OAuthToken      = account.Properties["oauth_token"],
						OAuthTokenSecret= account.Properties["oauth_token_secret"],
						ScreenName      = account.Properties["screen_name"],
						UserID          = UInt64.Parse(account.Properties["user_id"])
					}
				};            

				// Email holds the user id and screen name in the form [id][name], not an e-mail
				// address.
				Email = string.Format("[{0}][{1}]", auth2.CredentialStore.UserID, auth2.CredentialStore.ScreenName) ;

				twitterCtx = new TwitterContext(auth2);
				JalreRexApp.TwitterContext = twitterCtx;

			};
			auth.Error += (sender, e) => {

			};

			var intent = auth.GetUI (_activity);

            Xamarin.Forms.Forms.Context.StartActivity(intent);
		}

        public bool IsLoggedIn()
        {
			Account account = AccountStore.Create(MainActivity.Instance, TwitterPassword).FindAccountsForService("twitter").FirstOrDefault();

            return account != null;
        }
    }
}
