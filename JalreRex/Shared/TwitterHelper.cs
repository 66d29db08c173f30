/*
 * Posts an image file to Twitter through the app's shared TwitterContext: the file's bytes are
 * uploaded as JPEG media, then a tweet carries the caption and that media ID. Toasts report
 * success or a missing login, and exceptions become an app message.
 */
using System.Net.Http;
using LinqToTwitter;
using JalreRex.Interfaces;
using JalreRex.Model;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace JalreRex.Shared
{
	public class TwitterHelper
	{
		/// <summary>
		/// Async void, so callers cannot await completion; failures surface only through the catch
		/// below.
		/// </summary>
		public static async void ShareImage (string filepath, string caption)
		{
			
			try {
				var context = JalreRexApp.TwitterContext;
				if (context == null) {
					DependencyService.Get<INotificationHandler> ().MakeToast ("Fail post to twitter, please make sure you are loged in at twitter!");
					return;
				}

				var fc = DependencyService.Get<IFileOperations> ().ReadFileAsStream (filepath);
				var image = await fc.Content.ReadAsByteArrayAsync ();
				var tweet = await context.UploadMediaAsync (image, "image/jpeg", "tweet_image");
				// The caption is the tweet text.
				var status = await context.TweetAsync (caption, new ulong[] { tweet.MediaID });
				if(status!=null){
					DependencyService.Get<INotificationHandler>().MakeToast("Image shared to twitter");
				}





			} catch (Exception ex) {
				JalreRexApp.ShowMessage ("Error share twitter : " + ex.Message);
			}


		}
	}





}
