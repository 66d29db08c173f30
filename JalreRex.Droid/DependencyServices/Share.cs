/*
 * Sharing and social-login entry points behind IShare. Facebook calls go to FbManager.Instance and
 * Twitter calls go to TwitterManager.Instance, which is created on the first authorization. The
 * status checks return false or null when no manager exists yet. ShareViaIntent instead opens the
 * system share chooser with a FileProvider URI. ShareCallback reports Facebook share outcomes as
 * short toasts.
 */
using System;

using Android.Content;
using JalreRex.Interfaces;
using Android.Net;
using Java.IO;
using System.Threading.Tasks;
using JalreRex.Model;

[assembly:Xamarin.Forms.Dependency(typeof(JalreRex.Droid.DependencyServices.Share))]
namespace JalreRex.Droid.DependencyServices
{
	using Android.Runtime;
	using Android.Support.V4.Content;
	using Android.Widget;
	using Xamarin.Facebook;
	using Xamarin.Forms;

	public class Share : IShare
    {
		public void AuthorizeFb()
		{
			if (!FbManager.Instance.IsLoggedIn())
				FbManager.Instance.Authorize ();
		}

		public void AuthorizeTwitter()
		{
			// Creating the manager runs Authorize in its constructor, so both branches start the
			// login flow.
			if (TwitterManager.Instance == null)
				new TwitterManager (Forms.Context);
			else
				TwitterManager.Instance.Authorize ();
		}

		public bool DoShare(string filepath,string caption)
		{
			return FbManager.Instance.ShareImage (filepath,caption);
		}

        public string GetUserEmailFB()
        {
            if (FbManager.Instance != null)
                return FbManager.Instance.Email;
            else
                return null;
        }

        public string GetUserEmailTwitter()
        {
            if (TwitterManager.Instance != null)
                return TwitterManager.Instance.Email;
            else
                return null;
        }

        public bool IsFBAuthorized()
        {
			if (FbManager.Instance == null)
				return false;

			return FbManager.Instance.IsLoggedIn ();
        }

        public bool IsTwitterAuthorized()
        {
			if (TwitterManager.Instance == null)
				return false;

			return TwitterManager.Instance.IsLoggedIn ();
        }

        public void ShareToEmail(string email)
        {
        }

		public async Task<bool> ShareViaIntent(string filepath, string caption= null, bool isUrl = true)
		{
			var intent = new Intent(Intent.ActionSend);

			// Only a .mp4 suffix, in any letter case, is sent as video; everything else is sent as
			// an image.
			if (filepath.ToLower().EndsWith(".mp4")) {
				intent.SetType ("video/*");
			}
			else
			     intent.SetType ("image/*");


			var imageFile = new Java.IO.File(filepath);
			// The authority is the package name plus ".provider", which must match a FileProvider
			// declared for the app. The content URI lets the receiving app read the file without
			// access to its path.
			var imageUri = FileProvider.GetUriForFile(Forms.Context, Forms.Context.ApplicationContext.PackageName + ".provider", imageFile);                                                     

			                                    
			intent.PutExtra(Intent.ExtraStream,imageUri);
			intent.PutExtra (Intent.ExtraText, caption);

			Forms.Context.StartActivity(Intent.CreateChooser(intent, "Share Image"));


			// Returns true once the chooser has started; it does not report whether the user
			// actually shared anything.
			return true;
		}  
    }



	public class ShareCallback : Java.Lang.Object, IFacebookCallback
	{
		public void OnCancel()
		{
			Toast.MakeText (Forms.Context, "cancel", ToastLength.Short).Show ();
		}


		public void OnError(FacebookException error)
		{
			Toast.MakeText (Forms.Context, "Error" + error.Message, ToastLength.Short).Show ();

		}


		public void OnSuccess(Java.Lang.Object result)
		{
			Toast.MakeText (Forms.Context, "success" + result.ToString(), ToastLength.Short).Show ();
		}
	}
}
