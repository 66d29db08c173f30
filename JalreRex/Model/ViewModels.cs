/*
 * Plain data classes for camera settings, uploads, authentication, projects, templates, history
 * and server calls, serialised with Newtonsoft.Json. Classes marked OptIn write and read only
 * members carrying [JsonProperty]. The other classes have no attributes, so every public property
 * is mapped by name. ProjectsTemplate and Template can reference each other, and Newtonsoft's
 * default loop handling raises an error if a graph links them both ways. Reference properties
 * without an initialiser stay null when the JSON omits them.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalreRex.Model
{
	// Camera Resolution
	public class CameraResolution
	{
		public int Width { get; set; }
		public int Height { get; set; }
	}

	public class FileContent
	{
		/// <summary>
		/// StreamContent wraps a stream, and disposing the content also disposes that stream.
		/// </summary>
		public System.Net.Http.StreamContent Content { get; set; }
		public string FileName { get; set; }
	}

	// Auth Param
	public class AuthParam
	{
		public AspNetUserProfile AspNetUserProfile { get; set; }
		public AspNetUser AspNetUser { get; set; }
		public string Password { get; set; }
		public string Currentpassword { get; set; }
		public string EmailOld { get; set; }
		public string Token { get; set; }
	}

	// Mobile App Model
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class MobileAppModel
	{
		[JsonProperty]
		public bool IsActive { get; set; }
		[JsonProperty]
		public string ProjectName { get; set; }
		[JsonProperty]
		public List<DataPath> Images { get; set; }
		[JsonProperty]
		public DataPath Video { get; set; }
		[JsonProperty]
		public int Width { get; set; }
		[JsonProperty]
		public int Height { get; set; }
	}

	// DataPath
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class DataPath
	{
		[JsonProperty]
		public String Filename { get; set; }
		[JsonProperty]
		public String Url { get; set; }
	}

	// ProjectsTemplate
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ProjectsTemplate
	{
		/// <summary>
		/// Pre-creates both nested objects so callers can set their fields without a null check. On
		/// deserialisation an explicit JSON null still replaces them with null.
		/// </summary>
		public ProjectsTemplate()
		{
			this.Project = new Project ();
			this.Template = new Template ();
		}
		[JsonProperty]
		public int Id { get; set; }
		/// <summary>
		/// Nullable int here, while HistoryItem and PostImageParam carry a project id as a string,
		/// so callers must convert between them.
		/// </summary>
		[JsonProperty]
		public int? IdProject { get; set; }
		[JsonProperty]
		public int? IdTemplate { get; set; }
		[JsonProperty]
		public string TemplateFile { get; set; }
		[JsonProperty]
		public bool IsPrint { get; set; }
		[JsonProperty]
		public int AnimFrameMs { get; set; }
		[JsonProperty]
		public string StickerFiles { get; set; }
		[JsonProperty]
		public bool IsQRCode { get; set; }
		[JsonProperty]
		public string CaptureMode { get; set; }
		[JsonProperty]
		public bool RequireLogin { get; set; }

		[JsonProperty]
		public virtual Project Project { get; set; }
		[JsonProperty]
		public virtual Template Template { get; set; }
	}

	// Template
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class Template
	{
		/// <summary>
		/// Starts with an empty set so ProjectsTemplates is not null after construction.
		/// Newtonsoft's default object creation reuses this set and adds the deserialised items to
		/// it. ProjectsTemplate does not override Equals, so the set compares by reference and
		/// keeps items with equal content.
		/// </summary>
		public Template()
		{
			ProjectsTemplates = new HashSet<ProjectsTemplate>();
		}
		[JsonProperty]
		public int Id { get; set; }
		[JsonProperty]
		public string Name { get; set; }
		[JsonProperty]
		public string TemplateDefault { get; set; }
		/// <summary>
		/// Null when the server sends no count.
		/// </summary>
		[JsonProperty]
		public Nullable<decimal> Count { get; set; }
		[JsonProperty]
		public string Grid { get; set; }
		[JsonProperty]
		public string Size { get; set; }
		[JsonProperty]
		public string Position { get; set; }
		[JsonProperty]
		public string QrPosition { get; set; }
		[JsonProperty]
		public string QrSize { get; set; }
		[JsonProperty]
		public string Orientation { get; set; }
		[JsonProperty]
		public string OverlayBorder { get; set; }
		[JsonProperty]
		public string OverlayQRPosition { get; set; }
		[JsonProperty]
		public bool IsActive { get; set; }

		[JsonProperty]
		public virtual ICollection<ProjectsTemplate> ProjectsTemplates { get; set; }
	}

	// HistoryItem
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class HistoryItem
	{
		[JsonProperty]
		public Nullable<Guid> IdUser { get; set; }
		[JsonProperty]
		public string ProjectName { get; set; }
		[JsonProperty]
		public string IdProject { get; set; }
		/// <summary>
		/// Non-nullable, so an absent value reads as 0.
		/// </summary>
		[JsonProperty]
		public int IdProjectsTemplates { get; set; }
		[JsonProperty]
		public string IdQr { get; set; }
		[JsonProperty]
		public string TemplateName { get; set; }
		[JsonProperty]
		public Nullable<DateTime> CreateDate { get; set; }
		[JsonProperty]
		public bool IsPrivate { get; set; }
		[JsonProperty]
		public string FileName { get; set; }
		[JsonProperty]
		public string Caption { get; set; }
		[JsonProperty]
		public bool IsPrint { get; set; }
	}

	// Data
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class Data
	{
		[JsonProperty]
		public string IdQr { get; set; }
		[JsonProperty]
		public Nullable<DateTime> CreateDate { get; set; }
		[JsonProperty]
		public Nullable<DateTime> LastUpdateDate { get; set; }
		/// <summary>
		/// Null when the server omits the count.
		/// </summary>
		[JsonProperty]
		public Nullable<int> Downloads { get; set; }
		[JsonProperty]
		public bool IsPrivate { get; set; }
		[JsonProperty]
		public bool IsPrint { get; set; }
		[JsonProperty]
		public string Caption { get; set; }
	}

	/// <summary>
	/// Has no attributes, so property names such as error and error_description are matched to JSON
	/// keys as written, case-insensitively on read.
	/// </summary>
	public class HttpClientErrorResponse
	{
		public HttpClientErrorResponse (){}
		public string error { get; set; }
		public string error_description { get; set; }
		public string Message { get; set; }
	}

	public class MapPoint
	{
		public MapPoint (){}
		public double Longitude { get; set; }
		public double Latitude { get; set; }
	}

	public class JalreRexInitialParameter
	{
		public double MinVersion { get; set; }
		public double RangeInMeter { get; set; }
		public double ImageTimeoutInSecond { get; set; }
		public List<string> PublicTags { get; set; }
	}

	public class PostImageParam
	{
		public string IdProject { get; set; }
		/// <summary>
		/// IdPt is an int while IdProject is a string, matching the differing types in HistoryItem.
		/// </summary>
		public int IdPt { get; set; }
		public string FileName { get; set; }
		public string IdQr { get; set; }
		public bool IsPrivate { get; set; }
		public string Caption { get; set; }
		public bool IsPrint { get; set; }
		public string Email { get; set; }
	}


	public class SendMailParam
	{
		public string IdProject {get;set;}
		public string Code {get;set;}
		public string Email {get;set;}
	}


	public class PrintImageParam
	{
		public int IdPt { get; set; }
		public string IdImage { get; set; }
		public string FileName { get; set; }
	}

	/// <summary>
	/// Has no JSON attributes, so all eight public properties are serialised.
	/// </summary>
	public class Log
	{
		public int Id { get; set; }
		public string Type { get; set; }
		public string IdObject { get; set; }
		public Nullable<System.Guid> IdUser { get; set; }
		public string Activity { get; set; }
		public string ValueBefore { get; set; }
		public string ValueAfter { get; set; }
		public Nullable<System.DateTime> CreateDate { get; set; }
	}

	/// <summary>
	/// Each value equals its field name, so the logged text matches the constant used in code.
	/// </summary>
	public class LOG_ACTIVITY
	{
		public static string SHARE_VIA_EMAIL = "SHARE_VIA_EMAIL";
		public static string SHARE_VIA_FB = "SHARE_VIA_FB";
		public static string SHARE_VIA_TWITTER = "SHARE_VIA_TWITTER";
	}
}
