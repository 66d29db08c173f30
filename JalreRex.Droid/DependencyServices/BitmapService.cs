/*
 * Bitmap helpers behind IBitmapService. Each one decodes an image file, transforms it, and writes
 * a JPEG into the PATH.TEMP_RAW folder, creating that folder first if needed. ApplyTemplate runs
 * the image through Helpers.ApplyTemplate with the selected template and writes a fixed temp2.jpg.
 * compress rewrites the file at quality 90 under its own name. Resize scales the image down to a
 * maximum width, records the new size in JalreRexApp.ImageSizeAfterResized, and moves the result
 * back over the input path. These three log the message and return null when writing fails. The
 * static Mirror and Rotate build a new bitmap and dispose the source they were given.
 */
using System;
using Xamarin.Forms;

using JalreRex.Interfaces;
using System.IO;
using Android.Graphics;
using JalreRex.Droid;
using JalreRex.Model;
using Java.IO;
using File = Java.IO.File;

[assembly: Dependency (typeof (JalreRex.Droid.DependencyServices.BitmapService))]

namespace JalreRex.Droid.DependencyServices
{
    public class BitmapService : IBitmapService
    {

		public string ApplyTemplate(string imgPath)
		{
			if (string.IsNullOrEmpty(JalreRexApp.SelectedTemplate))       // run the app without templated image if no template image selected
				return imgPath;

			Bitmap brmp = BitmapFactory.DecodeFile (imgPath);
			if (!string.IsNullOrEmpty(JalreRexApp.SelectedTemplate))     
				brmp = Helpers.ApplyTemplate (brmp, JalreRexApp.SelectedTemplate, false);    
		
			// Every templated image is written under this same name, so a second call overwrites
			// the result of the first.
			string savedName = "temp2.jpg";
			File folder1 = new File(PATH.TEMP_RAW);
			if (!folder1.Exists()) {
				folder1.Mkdirs ();
			}

			string savedFile = System.IO.Path.Combine (folder1.Path, savedName);

			File file = new File (savedFile);

			try
			{    
				using (FileStream stream = new FileStream (file.AbsolutePath, FileMode.Create))
				{
					brmp.Compress (Bitmap.CompressFormat.Jpeg, 100, stream); 
				}

				brmp.Recycle ();

				return savedFile;
			} catch (Exception ex) {
				System.Console.Write (ex.Message);
				return null;
			}
		}


		public string compress (string file) 
		{
			Bitmap brmp = BitmapFactory.DecodeFile (file);

			File folder1 = new File(PATH.TEMP_RAW);
			if (!folder1.Exists()) {
				folder1.Mkdirs ();
			}

			// The output keeps the input's file name, so an input that already sits in TEMP_RAW is
			// rewritten in place.
			string savedName = System.IO.Path.GetFileName(file);
			string savedFile = System.IO.Path.Combine (folder1.Path, savedName);
			File file2 = new File (savedFile);

			try
			{    
				using (FileStream stream = new FileStream (file2.AbsolutePath, FileMode.Create))
				{
					brmp.Compress (Bitmap.CompressFormat.Jpeg, 90, stream); //you can compress here
				}

				brmp.Recycle ();

				return savedFile;
			} catch (Exception ex) {
				System.Console.Write (ex.Message);
				return null;
			}
		}

		public string Resize (string file, int maxwidth, int compressquality = 100)
        {
			Bitmap brmp = BitmapFactory.DecodeFile (file);
            Bitmap brmp2 = null;

			int nheight = 0;
			// The new height keeps the aspect ratio using integer division: a 4000x3000 image with
			// maxwidth 1200 becomes 1200x900. Images no wider than maxwidth are still copied at
			// their own size.
			if (brmp.Width > maxwidth) {
				nheight = brmp.Height * maxwidth / brmp.Width;
				brmp2 = Helpers.ResizeImage (brmp, maxwidth, nheight);
			} else {
				brmp2 = Helpers.ResizeImage (brmp, brmp.Width, brmp.Height);
			}

			brmp.Recycle ();

			
			File folder1 = new File(PATH.TEMP_RAW);
			if (!folder1.Exists()) {
				folder1.Mkdirs ();

			}

			// The tick count keeps the temporary name unique. Rename then copies this file over
			// the input path and deletes it, so the path returned is the original one.
			string savedName = System.IO.Path.Combine(PATH.TEMP_RAW, "temp_resize_"+ DateTime.Now.Ticks +".jpg");
			File file2 = new File (savedName);

			try
			{    
				using (FileStream stream = new FileStream (file2.AbsolutePath, FileMode.Create))
				{
					brmp2.Compress (Bitmap.CompressFormat.Jpeg, compressquality, stream); 
				}

				JalreRexApp.ImageSizeAfterResized = new ImageSize () {
					H = brmp2.Height,
					W = brmp2.Width
				};

				brmp2.Recycle ();


				FileOperations ops = new FileOperations ();
				ops.Rename (savedName, file);

				return file;
			} catch (Exception ex) {
				System.Console.Write (ex.Message);
				return null;
			} finally {
				brmp2.Recycle ();
			}
		
		}

        public string sharpen(string file)
        {
            return file;
        }

        public static Bitmap Mirror(Bitmap src)
        {

            try
            {
                Matrix matrix = new Matrix();
                // PreScale(-1, 1) flips the image horizontally, and the copy keeps the source's
                // density.
                matrix.PreScale(-1, 1);
                Bitmap dst = Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, matrix, false);
                dst.Density = src.Density;
                src.Dispose();
                return dst;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static Bitmap Rotate(Bitmap b, int angle)
        {
            Matrix matrix = new Matrix(); 
            matrix.PostRotate(angle);
            Bitmap rotatedBitmap = Bitmap.CreateBitmap(b, 0, 0, b.Width, b.Height, matrix, true);
			b.Dispose ();
			return rotatedBitmap;
        }
    }
}
