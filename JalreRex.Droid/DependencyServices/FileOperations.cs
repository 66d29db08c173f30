/*
 * File-system helpers behind IFileOperations. SaveFileFromStreamAsync downloads bytes over HTTP
 * into a folder and can announce the new file to the media scanner via BroadCastFile. The read,
 * copy, rename, existence and listing methods wrap System.IO or Java.IO calls, and most of them
 * turn exceptions into an empty, false or "error" result instead of throwing. Several create the
 * target folder first. BitmapService.Resize relies on Rename to move its temporary file over the
 * source. BrowseFile only launches a gallery picker; its result arrives in MainActivity, not in
 * the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

using System.IO;

using Android.Runtime;

using System.Threading.Tasks;
using System.Net.Http;
using JalreRex.Model;

using JalreRex.Interfaces;
using Android.Provider;
using JalreRex.Droid;
using Android.Database;
using Android.Media.Projection;
using Android.Support.V4.Content;

[assembly : Xamarin.Forms.Dependency (typeof(JalreRex.Droid.DependencyServices.FileOperations))]
namespace JalreRex.Droid.DependencyServices
{
    public class FileOperations : IFileOperations
    {
        #region IFileOperations implementation

        public async Task<string> SaveFileFromStreamAsync(string imageurl, string directory, string filename, bool sendBroadcast = true)
        {

			Java.IO.File folder = new Java.IO.File(directory);
			if (!folder.Exists()) {
				folder.Mkdirs ();
			}

			var filePath = System.IO.Path.Combine(folder.Path, filename);

            using (HttpClient client = new HttpClient())
            {
                // This request sits outside the try, so a failed download faults the returned task
                // instead of producing "error".
                var st = await client.GetByteArrayAsync(imageurl);

				if (st == null || st.Length == 0) {
					return "error";
				}

				// The saved file is replaced only once the new one has arrived.
				if (File.Exists (filePath))
					File.Delete (filePath) ;


                try
				{
					File.WriteAllBytes(filePath, st);

					// With sendBroadcast false the path is returned without notifying the media
					// scanner; otherwise it is returned after the broadcast.
					if (!sendBroadcast)
						return filePath;

					BroadCastFile(filePath);
				}
				catch (System.Exception) {
					return "error";
				}
	
            }

			return filePath;
        }

        public void SaveStringToFile (string filename, string content)
        {
			try
			{
				Java.IO.File folder1 = new Java.IO.File(PATH.DATA);
				if (! folder1.Exists() ) {
					folder1.Mkdirs ();
				}

				// filename is used as a full path and is not combined with PATH.DATA, so the
				// folder created above matters only when the path lies inside it. StreamWriter
				// then overwrites any existing content, WriteLine adds a trailing newline, and any
				// error is swallowed.
				var f = new Java.IO.File ( filename);
				f.CreateNewFile ();

				using (StreamWriter outputFile = new StreamWriter(filename))
				{
					outputFile.WriteLine(content);
				}
			}
			catch (Exception ) {
			}
			
        }

		public async Task<string> ReadFile (string filename)
		{
			try  
			{
				var text = "";

				// Unlike SaveStringToFile, this combines filename with PATH.DATA. A missing file
				// or any exception yields an empty string.
				string path = JalreRex.Model.PATH.DATA;

				if (Directory.Exists (path) == false) {
					Directory.CreateDirectory (path);
				}

				var filepath = System.IO.Path.Combine (path, filename);
				if (! File.Exists (filepath))
					return "";

				using (var streamreader = new StreamReader(filepath))
				{
					text = await streamreader.ReadToEndAsync();
				}

				return text;
			}
			catch(Exception)
			{
				return "";
			}
		}

        public bool IsExist(string file, string dir = null)
        {
            if (!string.IsNullOrEmpty(dir))
                file = System.IO.Path.Combine(dir, file);

            return System.IO.File.Exists(file);
        }

        public FileContent ReadFileAsStream(string filepath)
        {
            if (!File.Exists(filepath))
                return null;

            // The open FileStream belongs to the returned StreamContent, so disposing that content
            // closes the file. Only the bare file name is reported.
            var stream = new System.Net.Http.StreamContent(File.OpenRead(filepath));

			var filename =  new FileInfo(filepath).Name;
            return new FileContent()
            {
                Content = stream,
				FileName = filename
            };
        }

        public bool Copy(string src, string dest, bool overwrite = false)
        {

            var dir = System.IO.Path.GetDirectoryName(dest);
            if (! System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            try
            {
                System.IO.File.Copy(src, dest, overwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

		public void Rename(string src, string dest)
		{

			try
			{
				// Copying with overwrite and then deleting works even when dest already exists. A
				// failure is ignored, and if the copy itself fails, the source is left in place.
				File.Copy (src, dest, true);
				File.Delete (src);
			}
			catch (Exception) {
				
			}
		}

		public void BroadCastFile(string resultPath)
		{
			// Asks the media scanner to index the file so that gallery apps can see it.
			var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
			var contentUri = Android.Net.Uri.FromFile(new Java.IO.File(resultPath));
			mediaScanIntent.SetData(contentUri);
			Xamarin.Forms.Forms.Context.SendBroadcast(mediaScanIntent);
		}

		public void DeleteDirectory (string dir)
		{
			if (Directory.Exists (dir)) {
				Directory.Delete (dir, true);
			}

		}
            
        #endregion

		public string GetPersonalDirectory(){
			return "/data/data/com.torretor.lolphotobooth/";
		}
        public string GetCameraDirectory()
        {
            return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;
        }


		public string GetFileContain(string key,string dir)
		{
			// Matches a case-insensitive substring against file names; a folder that is missing or
			// cannot be listed gives an empty list. The first match in listing order wins, and the
			// result is a bare name or an empty string.
			var file = (new Java.IO.File(dir).ListFiles () ?? new Java.IO.File[0]).Where (p => p.Name.ToLower().Contains (key.ToLower ())).FirstOrDefault();
			if (file != null)
				return file.Name;

			return "";
		}

		public string BrowseFile()
		{
			//create an intent that will pick an image file
			//and start it
			//We're throwing in an arbitrary number to the result
			//which will be used by MainActivity
			var imageIntent = new Intent(
				Intent.ActionPick,
				Android.Provider.MediaStore.Images.Media.ExternalContentUri);
			imageIntent.SetType("image/*");
			MainActivity.Instance.StartActivityForResult(
				imageIntent, 1);

			return "";
		}

		/// <summary>
		/// Returns bare names, not paths. StartWith and Contains are case-sensitive. Any failure,
		/// such as a missing folder, yields an empty array.
		/// </summary>
		public string[] GetFiles(string dir,string key=null, FILENAME_FILTER filter= default(FILENAME_FILTER))
		{
			var ret = new List<string>();
			try {
				var matches = new Java.IO.File(dir).ListFiles ();

				
				switch (filter) {
				case FILENAME_FILTER.StartWith:
					ret = matches.Where (p => p.Name.StartsWith (key)).Select(p=>p.Name).ToList();
					break;
				case FILENAME_FILTER.Contains:
					ret = matches.Where (p => p.Name.Contains (key)).Select(p=>p.Name).ToList();
					break;
				default:
					ret = matches.Select (p => p.Name).ToList ();
					break;
				}

				return ret.ToArray();
			} catch (Exception ) {
				return ret.ToArray ();
			}

		}

		public string SaveStream (string path, Stream stream){
			return "";
		}
    }
}
