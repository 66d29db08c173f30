// Stand-in for the LinqToTwitter package, which no registry here serves. It holds only the
// members that TwitterHelper and TwitterManager call. A post is kept in Tweets and never sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LinqToTwitter
{
	public class InMemoryCredentialStore
	{
		public string ConsumerKey { get; set; }
		public string ConsumerSecret { get; set; }
		public string OAuthToken { get; set; }
		public string OAuthTokenSecret { get; set; }
		public string ScreenName { get; set; }
		public ulong UserID { get; set; }
	}

	public class XAuthAuthorizer
	{
		public InMemoryCredentialStore CredentialStore { get; set; }
	}

	public class Media
	{
		public ulong MediaID { get; set; }
		public byte[] Data { get; set; }
		public string MediaType { get; set; }
	}

	public class Status
	{
		public string Text { get; set; }
		public string ScreenName { get; set; }
		public List<Media> Media { get; set; }
	}

	public class TwitterContext
	{
		/// <summary>Every tweet posted through any context, oldest first.</summary>
		public static readonly List<Status> Tweets = new List<Status>();
		static readonly List<Media> uploads = new List<Media>();

		readonly XAuthAuthorizer authorizer;

		public TwitterContext(XAuthAuthorizer authorizer)
		{
			this.authorizer = authorizer;
		}

		public Task<Media> UploadMediaAsync(byte[] data, string mediaType, string mediaCategory)
		{
			lock (uploads)
			{
				var media = new Media { MediaID = (ulong)uploads.Count + 1, Data = data, MediaType = mediaType };
				uploads.Add(media);
				return Task.FromResult(media);
			}
		}

		public Task<Status> TweetAsync(string text, IEnumerable<ulong> mediaIds)
		{
			lock (uploads)
			{
				var status = new Status
				{
					Text = text,
					ScreenName = authorizer?.CredentialStore?.ScreenName,
					Media = uploads.Where(m => mediaIds.Contains(m.MediaID)).ToList()
				};
				lock (Tweets)
					Tweets.Add(status);
				return Task.FromResult(status);
			}
		}
	}
}
