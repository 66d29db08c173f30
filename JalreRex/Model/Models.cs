/*
 * Plain data classes with no logic, for projects, saved events, OAuth and ASP.NET users, a crop
 * box, and int constants for toast lengths and notification kinds. OAuthResponse is the type
 * Helpers.CreateClient deserializes from the saved PATH.AUTH file.
 */
using System;
using Newtonsoft.Json;

namespace JalreRex.Model
{
	// Project
	public class Project
	{
		public string IdProject { get; set; }
		public string Name { get; set; }
		public string Tags { get; set; }
		public bool IsPrivate { get; set; }
		public bool IsAnimated { get; set; }
		public Nullable<DateTime> LastUpdateDate { get; set; }
	}

	// Event saved on the phone
	public class JalreRexProject
	{
		public string Url { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public DateTime Date { get; set; }
		public Nullable<DateTime> EndDate { get; set; }
		public string QrData { get; set; }
	}

	// OAuth User
	public class OAuthUser
	{
		public Guid Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
	}

	/// <summary>
	/// Answer of the token endpoint; user is the OAuthUser as a JSON string.
	/// </summary>
	public class OAuthResponse
	{
		/// <summary>
		/// The snake_case names match the keys of an OAuth 2 token response. A non-empty
		/// access_token is sent as the Bearer header on requests that carry the token.
		/// </summary>
		public string access_token { get; set; }
		public string token_type { get; set; }
		public int expires_in { get; set; }
		public string user { get; set; }
	}

	public class AspNetUser
	{
		public string Email { get; set; }
		public string UserName { get; set; }
	}

	public class AspNetUserProfile
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}

	public class ImageSize
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double W { get; set; }
		public double H { get; set; }
	}

	// Toast lengths, passed as the int duration of INotificationHandler.MakeToast
	public class ToastDuration
	{
		/// <summary>
		/// 0 and 1 are the same values as Android's Toast.LengthShort and Toast.LengthLong.
		/// </summary>
		public const int Short = 0;
		public const int Long = 1;
	}

	public class NotificationType
	{
		public const int Info = 0;
		public const int Warning = 1;
	}
}
