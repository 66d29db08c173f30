/*
 * Holds the app's user-facing message text, server address settings and local storage paths as
 * public static fields, each set when its class is first touched. CONSTANT chooses the host from
 * JalreRexApp.IsDebug and the scheme from JalreRexApp.IsUseHttps. PATH builds every path from
 * directories returned by the IFileOperations service taken from DependencyService. Static fields
 * initialise in the order written, so each derived field must stay below the field it reads. The
 * fields are not readonly, and a later assignment to a base field does not update values already
 * built from it.
 */
namespace JalreRex.Model
{
	public class MESSAGE
	{
		/// <summary>
		/// The embedded \n splits the message into two lines wherever it is shown.
		/// </summary>
		public static string BODY_PRINT = "Photo has been sent to our printing station.\nFind our booth and grab it there";
		public static string BODY_OUT_OF_SQUARE_AREA = "Area above will be cropped when you share it as square image.";
		/// <summary>
		/// The \r\n\r\n pairs leave a blank line between the three paragraphs.
		/// </summary>
		public static string BODY_ABOUT = "We are team of goofballs who aims to bring out the \"laugh\" in laugh out loud (LOL) in you while bringing cutting edge technology to have your pictures instantaneously printed or digitally sent to you.\r\n\r\n" +
			"We provide photo booth rental services in Jakarta - Indonesia with various attributes, props, backgrounds, frames are attractive and can be adapted to a variety of events such as weddings, birthday parties, corporate events, and other gatherings.\r\n\r\n" +
			"PicStand create an innovation which are STANDBOX, a portable machine that is capable of being used with ease, print photos instantly, integrated with internet media, and can be tailored to the needs of your event.";
		public static string BODY_CONTACT_TEL = "+6200 0000 0000";
		public static string BODY_CONTACT_EMAIL = "info@picstand.example";
		public static string BODY_CONTACT_SOCIAL = "picstand.example";
		public static string BODY_CONTACT_ADDRESS = "Jl. Contoh no. 1 Jakarta, 10000";
		public static string BODY_TEXT_COPIED = "Text copied to clipboard";
		public static string BODY_IMAGE_NOT_UPLOADED = "Image hasn't been uploaded or can't be found. Please try again in the next 5 minutes.";
		public static string BODY_SLIDETOSELECTTEMPLATE = "Swipe for more templates";
		public static string BODY_EMAIL_SENT = "Email sent successfully!";
	}

	public class CONSTANT
	{
		/// <summary>
		/// Chosen once, when the class is first touched; changing JalreRexApp.IsDebug afterwards
		/// does not move the domain.
		/// </summary>
		public static string DOMAIN = JalreRexApp.IsDebug ? "192.168.0.103:81" : "picstand.example";
		public static string SHORT_DOMAIN = "picst.example";
		public static string APISERVER = (JalreRexApp.IsUseHttps ? "https://www." : "http://")+
		    DOMAIN+
		    "/";

		/// <summary>
		/// Uses the same scheme rule as APISERVER, but ends in the uploads/projects folder instead
		/// of the root.
		/// </summary>
		public static string UPLOADS_PATH = (JalreRexApp.IsUseHttps ? "https://www." : "http://") + 
		    DOMAIN+
			"/uploads/projects/";

		public static int TIMEOUT = 15;
		/// <summary>
		/// Shared background colour for CustomButton and for the SELECT area of ServerItem.
		/// </summary>
		public static Xamarin.Forms.Color MAINCOLOR = Xamarin.Forms.Color.FromHex ("#e44c3c");

		/// <summary>
		/// Kept as a hex string, not a Color, so callers must convert it before use.
		/// </summary>
		public static string DownloadButtonColor = "#55ACEE";
	}

	public class PATH
	{
		/// <summary>
		/// Declared first because the path fields below call it during the same static
		/// initialisation. DependencyService.Get returns null when no implementation is registered,
		/// and the first access to PATH would then fail.
		/// </summary>
		private static Interfaces.IFileOperations fo = Xamarin.Forms.DependencyService.Get<Interfaces.IFileOperations> (Xamarin.Forms.DependencyFetchTarget.GlobalInstance);
		public static string DATA = fo.GetPersonalDirectory() + "/DATA";
		public static string STICKER = fo.GetPersonalDirectory() + "/MisaZo";

		public static string TEMP = fo.GetPersonalDirectory() + "/TEMP";
		/// <summary>
		/// Relies on TEMP being initialised above.
		/// </summary>
		public static string TEMP_RAW = TEMP + "/RAW";
		public static string TEMP_FINAL = TEMP + "/FINAL";

		/// <summary>
		/// Lives under the camera directory rather than the personal directory, unlike the other
		/// paths.
		/// </summary>
		public static string FINAL = fo.GetCameraDirectory() + "/MisaZo";

		/// <summary>
		/// These three file paths depend on DATA being initialised above.
		/// </summary>
		public static string PROJECT = DATA + "/pro.bin";
		public static string HISTORY = DATA + "/his.bin";
		public static string AUTH = DATA + "/aut.bin";

	}
}
