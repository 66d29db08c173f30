using JalreRex.Interfaces;
using Xamarin.Forms;
using System.Net;

using Android.Content;
using System.Net.Http;

using JalreRex.Droid;
using System.Reflection;
using Android.Content.PM;
using Android.Util;
using System.Net.Http.Headers;

[assembly : Dependency (typeof(JalreRex.Droid.DependencyServices.AppControl))]
namespace JalreRex.Droid.DependencyServices
{
    public class AppControl : IAppControl
    {
		public double GetVersionCode()
		{
	
			return Forms.Context.PackageManager.GetPackageInfo (Forms.Context.PackageName, PackageInfoFlags.MetaData).VersionCode;

		}

		public void Exit()
		{
			((Android.App.Activity)Forms.Context).Finish();
		}

		public string GetTitle()
		{
			return ((AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyTitleAttribute),false)[0]).Title;
		}

		public string GetCopyright()
		{
			return ((AssemblyCopyrightAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyCopyrightAttribute),false)[0]).Copyright;
		}

		public string GetIpAddress()
		{
			// Resolves the device's own host name and returns the first address in the order the
			// resolver gives, which may be IPv4 or IPv6.
			IPAddress[] addressList = Dns.GetHostAddresses(Dns.GetHostName());
			if (addressList != null && addressList [0] != null) {
				return addressList[0].ToString();
			}

			return "";
		}

		public void SetFullScreen() {
		}

		public void TriggerCustomBackAction(){
		}

    }
}
