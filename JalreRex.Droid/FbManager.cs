/*
 * Wraps the Facebook LoginManager for one activity. The constructor stores itself as Instance and
 * registers its ShareCallback. Authorize asks for publish permission. ShareImage passes a photo
 * path and caption to ShareApi with that same callback and returns ShareApi's success flag.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using JalreRex.Droid.DependencyServices;
using Xamarin.Facebook;

namespace JalreRex.Droid
{
	/// <summary>
	/// Facebook sign-in and photo sharing for Share; results go through ShareCallback.
	/// </summary>
	public class FbManager
	{
		public static FbManager Instance { get; private set; }

		readonly Activity activity;
		readonly ShareCallback callback = new ShareCallback();

		public string Email { get; private set; }

		public FbManager(Activity activity)
		{
			this.activity = activity;
			Instance = this;
			LoginManager.Instance.RegisterCallback(callback);
		}

		public bool IsLoggedIn()
		{
			return AccessToken.CurrentAccessToken != null;
		}

		public void Authorize()
		{
			LoginManager.Instance.LogInWithPublishPermissions(activity, new List<string> { "publish_actions" });
			// Email is filled only if a token already exists when the login call returns, and it
			// holds the token's user id.
			if (IsLoggedIn())
				Email = AccessToken.CurrentAccessToken.UserId;
		}

		public bool ShareImage(string path, string caption)
		{
			return ShareApi.Share(path, caption, callback);
		}

		public void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}
	}
}
