// Stand-ins for the sign-in services Xamarin.Auth and Xamarin.Facebook: starting the
// authenticator's UI completes sign-in with a stand-in account, Facebook login completes with a
// stand-in token, and a share shows on the device screen and is kept in the shares folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account(string username, IDictionary<string, string> properties)
		{
			Username = username;
			Properties = new Dictionary<string, string>(properties);
		}

		public string Username { get; private set; }
		public Dictionary<string, string> Properties { get; private set; }
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account)
		{
			Account = account;
		}

		public Account Account { get; private set; }
		public bool IsAuthenticated => Account != null;
	}

	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class AccountStore
	{
		static readonly Dictionary<string, List<Account>> accounts = new Dictionary<string, List<Account>>();

		/// <summary>
		/// This stub ignores the context and password and keeps accounts only in a static in-memory
		/// dictionary shared by every store, whereas Xamarin.Auth stores them on the device.
		/// </summary>
		public static AccountStore Create(Context context, string password) => new AccountStore();

		public IEnumerable<Account> FindAccountsForService(string serviceId)
		{
			lock (accounts)
				return accounts.TryGetValue(serviceId, out var list) ? list.ToList() : new List<Account>();
		}

		public void Save(Account account, string serviceId)
		{
			lock (accounts)
			{
				if (!accounts.TryGetValue(serviceId, out var list))
					accounts[serviceId] = list = new List<Account>();
				list.RemoveAll(a => a.Username == account.Username);
				list.Add(account);
			}
		}

		/// <summary>Forgets every stored account.</summary>
		public static void Clear()
		{
			lock (accounts)
				accounts.Clear();
		}
	}

	public class OAuth1Authenticator
	{
		readonly string consumerKey, consumerSecret;

		/// <summary>
		/// This stub ignores the URLs and makes no request, while Xamarin.Auth uses them for the
		/// OAuth 1 token exchange.
		/// </summary>
		public OAuth1Authenticator(string consumerKey, string consumerSecret, Uri requestTokenUrl, Uri authorizeUrl, Uri accessTokenUrl, Uri callbackUrl)
		{
			this.consumerKey = consumerKey;
			this.consumerSecret = consumerSecret;
		}

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
		public event EventHandler<AuthenticatorErrorEventArgs> Error;

		/// <summary>An intent whose start signs in the stand-in account.</summary>
		public Intent GetUI(Context context)
		{
			var intent = new Intent("xamarin.auth.action.LOGIN");
			intent.PutExtra("service", "twitter");
			intent.OnStarted = activity => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account("guest", new Dictionary<string, string>
			{
				{ "oauth_consumer_key", consumerKey },
				{ "oauth_consumer_secret", consumerSecret },
				{ "oauth_token", "standin-token" },
				{ "oauth_token_secret", "standin-secret" },
				{ "screen_name", "guest" },
				{ "user_id", "1" }
			})));
			return intent;
		}
	}
}

namespace Xamarin.Facebook
{
	public class FacebookException : Exception
	{
		public FacebookException(string message) : base(message)
		{
		}
	}

	public interface IFacebookCallback
	{
		void OnCancel();
		void OnError(FacebookException error);
		void OnSuccess(Java.Lang.Object result);
	}

	public class AccessToken : Java.Lang.Object
	{
		public static AccessToken CurrentAccessToken { get; set; }

		public string Token { get; set; }
		public string UserId { get; set; }
		public override string ToString() => Token;
	}

	public class LoginManager
	{
		public static LoginManager Instance { get; } = new LoginManager();

		IFacebookCallback callback;

		public void RegisterCallback(IFacebookCallback callback)
		{
			this.callback = callback;
		}

		/// <summary>Login completes at once with a stand-in token.</summary>
		public void LogInWithPublishPermissions(Android.App.Activity activity, IEnumerable<string> permissions)
		{
			AccessToken.CurrentAccessToken = new AccessToken { Token = "standin-facebook-token", UserId = "guest" };
			callback?.OnSuccess(AccessToken.CurrentAccessToken);
		}
	}

	public class ShareApi
	{
		/// <summary>The folder shares are kept in.</summary>
		public static string Folder = Path.Combine(Android.OS.Environment.ExternalStorage, "Shares");

		public static bool Share(string photoPath, string caption, IFacebookCallback callback)
		{
			if (AccessToken.CurrentAccessToken == null)
			{
				callback?.OnError(new FacebookException("Not logged in"));
				return false;
			}
			Directory.CreateDirectory(Folder);
			var kept = Path.Combine(Folder, "facebook_" + Path.GetFileName(photoPath));
			File.Copy(photoPath, kept, true);
			File.WriteAllText(kept + ".txt", caption ?? "");
			Android.Runtime.DeviceEvents.Show("share", "facebook " + Path.GetFileName(photoPath));
			callback?.OnSuccess(new Java.Lang.Object());
			return true;
		}
	}
}
