/*
 * Holds app-wide state in static members and moves project and history data between the server, a
 * few local files and the pages. Saved projects and saved history are each kept as one JSON list,
 * rewritten whole through the IFileOperations service. Reads filter them: projects by their date
 * window, history by the logged-in user. LoadProject fetches a project's description from its URL
 * and checks it, then downloads or reuses its template and sticker images before building the
 * Image views. IsLoggedIn sets LoginUser, which the history methods read to split one user's items
 * from others', so it should run before them; Project and Navigation must be set before
 * LoadProject or OpenPhotoPage runs.
 */
using LinqToTwitter;
using JalreRex.Interfaces;
using JalreRex.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalreRex.Model
{
    public class JalreRexApp
    {
        public static string BarcodeUrl { get; set; }
        /// <summary>
        /// Must be set before OpenPhotoPage or LoadProject, which push pages onto it.
        /// </summary>
        public static INavigation Navigation { get; internal set; }
        public static SCREEN_TYPE ScreenType { get; set; }

        /// <summary>
        /// The project LoadProject loads. Its Url gives the request address and the key
        /// DropSavedProject removes by, so both need it set.
        /// </summary>
        public static JalreRexProject Project { get; set; }
        public static List<JalreRexProject> Projects { get; set; }
        public static string ResultPath { get; set; }
        public static string ResultTempPath { get; set; }
        public static List<string> BoomerangFiles { get; set; }

        /// <summary>
        /// Set by IsLoggedIn from the nested user JSON. Null counts as logged out for LoadProject's
        /// login check and for whose history GetSavedHistory returns.
        /// </summary>
        public static OAuthUser LoginUser { get; set; }
        public static OAuthResponse AuthData { get; set; }

        public static Rectangle ScreenResolution { get; set; }

        /// <summary>
        /// AuthData.user holds the user as a JSON string, so it is parsed a second time. An empty
        /// or null read, or bad JSON, ends in the catch, which clears AuthData and makes the result
        /// false. A ReadFile exception is outside the try and reaches the caller.
        /// </summary>
        internal static async Task<bool> IsLoggedIn()
        {
            var fo = DependencyService.Get<IFileOperations>();
            var authResult = await fo.ReadFile(PATH.AUTH);
            try
            {
                AuthData = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthResponse>(authResult);
                LoginUser = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthUser>(AuthData.user);
            }
            catch (Exception ex)
            {
                AuthData = null;
            }
            return AuthData != null;
        }

        public static Template Template { get; set; }
        /// <summary>
        /// Rebuilt empty at the start of each LoadProject. Its order follows the template names and
        /// fixes the order of TemplateImages.
        /// </summary>
        public static List<string> TemplatePath { get; set; }
        public static List<string> StickerPath { get; set; }
        /// <summary>
        /// Set by LoadProject only after the response passes every check, so a load that stops
        /// earlier keeps the previous value.
        /// </summary>
        public static ProjectsTemplate CurrentProject { get; set; }

        public static TwitterContext TwitterContext { get; set; }

        public static string OS { get; set; }

        public static bool IsTest = false;
        public static int TestCounter = 1;
        public static bool IsDebug = false;
        public static bool IsUseHttps = true;
        public static string Version = "Version 2.4.6.4";
        public static double VersionNumber = 2464d;

        private static bool isSquareMode = false;
        public static bool IsSquareMode { get { return isSquareMode; } }
        public static bool IsRotate = false;

        private static string originalImage;
        public static string OriginalImage { set { originalImage = value; } }

        public static float ScreenDensity { get; set; }

        public static ImageSize ImageSize { get; set; }

        public static JalreRexInitialParameter InitialParameter { get; internal set; }

        public static int StatusBarHeight { get; set; }

        /// <summary>
        /// This is async void, so callers can't await the push or see its exceptions. With
        /// idproject "p1" and idqr "q9" the URL is CONSTANT.APISERVER followed directly by "p1/q9";
        /// no separator is added after the server constant.
        /// </summary>
        public async static void OpenPhotoPage(string idproject, string idqr)
        {
            JalreRexApp.IsPhotoLoaded = false;
            JalreRexApp.IsFromHistoryPage = true;
            JalreRexApp.BarcodeUrl = string.Format("{0}{1}/{2}", CONSTANT.APISERVER, idproject, idqr);
            await JalreRexApp.Navigation.PushAsync(new PhotosPage());
        }

        public static bool IsFromActivity { get; set; }
        public static int BoomerangFrames = 40;
        /// <summary>
        /// Read on each use, so the Android value of 50 applies once MainActivity has set OS.
        /// </summary>
        public static int BoomerangFrameRate => (OS == "android") ? 50 : 72;
        public static bool IsAnimated = false;
        public static bool IsTimerMode { get; set; }
        public static string CameraDevice = "FRONT";
        public static string CaptureMode { get; set; } = "";

        public static string SelectedTemplate { get; internal set; }
        public static bool HintShown { get; internal set; }

        public static string ResultNoTemplate { get; internal set; }

        public static string ResultPathClean { get; internal set; }
        public static bool IsPhotoLoaded { get; set; } = false;
        public static bool IsFromHistoryPage { get; set; }

        public static string HashTag { get; internal set; }
        /// <summary>
        /// Compared with the server's LastUpdateDate in LoadProject; null forces a download.
        /// </summary>
        public static DateTime? LastTemplateDownloaded { get; set; }
        // The project whose templates LastTemplateDownloaded dates.
        static string lastTemplateProject;
        public static string SessionId { get; set; }
        /// <summary>
        /// One Image per entry of TemplatePath, in the same order, rebuilt by LoadProject.
        /// </summary>
        public static List<Image> TemplateImages { get; set; }

        public static ImageSize ImageSizeAfterResized { get; set; }
        public static bool IsMirroring { get; internal set; }
        public static bool IsFromCropPage { get; internal set; }
        public static bool AgreeTNC { get; set; }

        public static bool IsFromScannerPage { get; internal set; }

        /// <summary>
        /// Entries whose Url equals the new one, ignoring case, are removed and the new project is
        /// appended with today's UTC date. Re-adding a URL therefore moves it to the end with a
        /// fresh date. The base list comes from GetSavedProject, so expired entries vanish from the
        /// file on this write.
        /// </summary>
        public static async Task<bool> AddProject(JalreRexProject project)
        {
            var fo = DependencyService.Get<IFileOperations>();
            List<JalreRexProject> existing = await GetSavedProject();
            var existingSameItem = existing.Where(p => p.Url.ToLower() == project.Url.ToLower()).ToList();
            if (existingSameItem == null || existingSameItem.Count == 0)
            {
                project.Date = DateTime.UtcNow.Date;
                existing.Add(project);
                fo.SaveStringToFile(PATH.PROJECT, JsonConvert.SerializeObject(existing));
            }
            else
            {
                foreach (var item in existingSameItem)
                {
                    existing.Remove(item);
                }
                project.Date = DateTime.UtcNow.Date;
                existing.Add(project);
                fo.SaveStringToFile(PATH.PROJECT, JsonConvert.SerializeObject(existing));
            }
            return true;
        }

        /// <summary>
        /// With isAlert false the message is a toast and title is ignored. Otherwise an alert with
        /// an OK button is shown on HomePage.Instance; its task isn't awaited, so this returns
        /// before the user closes it.
        /// </summary>
        public static void ShowMessage(string msg, string title = "", bool isAlert = false, int duration = 0)
        {
            Task.Delay(TimeSpan.FromMilliseconds(10));
            if (!isAlert)
            {
                DependencyService.Get<INotificationHandler>().MakeToast(msg, duration);
            }
            else
            {
                HomePage.Instance.DisplayAlert(title, msg, "OK");
            }
        }

        /// <summary>
        /// A missing, empty or unparsable file, or one holding JSON null, gives an empty list,
        /// because the null list makes Where throw into the catch.
        /// </summary>
        public static async Task<List<JalreRexProject>> GetSavedProject()
        {
            var fo = DependencyService.Get<IFileOperations>();
            List<JalreRexProject> existing = new List<JalreRexProject>();
            try
            {
                var projectResult = await fo.ReadFile(PATH.PROJECT);
                if (!string.IsNullOrEmpty(projectResult))
                {
                    existing = JsonConvert.DeserializeObject<List<JalreRexProject>>(projectResult);
                    // A project is kept while its Date is today or earlier (UTC) and the current
                    // time is no later than EndDate. A null EndDate becomes DateTime.MinValue, so
                    // such a project is always dropped. Example: Date today with EndDate tomorrow
                    // stays; Date today with EndDate null goes.
                    existing = existing.Where(p => p.Date <= DateTime.UtcNow.Date && DateTime.UtcNow <= p.EndDate.GetValueOrDefault()).ToList();
                }
            }
            catch (Exception ex)
            {
                existing = new List<JalreRexProject>();
            }

            return existing;
        }

        /// <summary>
        /// Returns true only once TemplatePath and TemplateImages are filled, and most false paths
        /// show the user something first. Steps run in order: fetch, status checks, parse,
        /// IdProject check, login check, then files. A missing response or a non-OK status also
        /// drops the project from the saved list.
        /// </summary>
        public static async Task<bool> LoadProject(bool isScanBarcode = false, string qrdata = "")
        {
            JalreRex.Views.HomePage.Instance.IsBusy = true;
            JalreRexApp.TemplatePath = new List<string>();
            JalreRexApp.StickerPath = new List<string>();

            string url = System.IO.Path.Combine(JalreRexApp.Project.Url, "jalrerex");
            if (isScanBarcode)
            {
                // Encoded so the scanned text can't break the query string. The query is then
                // joined by Path.Combine, giving ".../jalrerex/?savelog=true&qrdata=...".
                qrdata = WebUtility.UrlEncode(qrdata);
                url = System.IO.Path.Combine(url, "?savelog=true&qrdata=" + qrdata);
            }
            var httpResponse = await Helpers.GetWebRequest(url, 20, true, true);

            // A null response is treated as offline. Only this project is dropped from the saved
            // list before the home page reloads it; the others stay.
            if (httpResponse == null)
            {
                JalreRex.Views.HomePage.Instance.IsBusy = false;
                await DropSavedProject();
                await JalreRex.Views.HomePage.Instance.LoadProjects();
                await JalreRex.Views.HomePage.Instance.DisplayAlert("You are offline!", "Please check your internet connection", "OK");
                return false;
            }

            // An empty or non-JSON error body gives no message.
            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                JalreRex.Views.HomePage.Instance.IsBusy = false;
                var error = httpResponse.GetError();
                if (!string.IsNullOrEmpty(error.Message))
                    JalreRexApp.ShowMessage(error.Message, "Info!", true);
                await DropSavedProject();
                await JalreRex.Views.HomePage.Instance.LoadProjects();

                return false;
            }

            string projectResult = "";
            var fo = DependencyService.Get<IFileOperations>();
            projectResult = Extensions.GetResult(httpResponse);
            // An empty body or JSON null yields null here, which the next check reports.
            var projectsTemplate = JsonConvert.DeserializeObject<ProjectsTemplate>(projectResult);

            if (projectsTemplate == null)
            {
                JalreRex.Views.HomePage.Instance.IsBusy = false;
                JalreRexApp.ShowMessage("Make sure your project URL is correct");
                return false;
            }

            // IdProject becomes a directory under PATH.DATA and a URL segment, so a value with a
            // separator or ".." is refused before any path is built.
            if (!IsPlainFileName(projectsTemplate.Project.IdProject))
            {
                JalreRex.Views.HomePage.Instance.IsBusy = false;
                JalreRexApp.ShowMessage("Make sure your project URL is correct");
                return false;
            }

            // Login matters only when the server flags it, and then the user must both have agreed
            // to the terms and be logged in. Otherwise the terms page is pushed and false
            // returned, with CurrentProject left unchanged.
            if (projectsTemplate.RequireLogin && (!JalreRexApp.AgreeTNC || JalreRexApp.LoginUser == null))
            {
                JalreRex.Views.HomePage.Instance.IsBusy = false;
                await JalreRexApp.Navigation.PushAsync(new TnCPage());
                return false;
            }

            JalreRexApp.CurrentProject = projectsTemplate;
            var uri = new Uri(JalreRexApp.Project.Url);
            // Names that aren't plain file names are dropped, so each file lands directly in the
            // project's templates folder.
            var templateNames = Extensions.GetMainTemplates(projectsTemplate).Where(IsPlainFileName).ToList();

            // Reset before either branch, so a load that fails below leaves it empty.
            JalreRexApp.TemplateImages = new List<Image>();
            // Downloads only when nothing has been downloaded in this process, the last download
            // was another project's, or the server reports a newer LastUpdateDate. Otherwise files
            // already on disk are reused. LastTemplateDownloaded is a static property, so it
            // resets when the app restarts.
            if (!JalreRexApp.LastTemplateDownloaded.HasValue || lastTemplateProject != projectsTemplate.Project.IdProject || (projectsTemplate.Project.LastUpdateDate > JalreRexApp.LastTemplateDownloaded))
            {
                JalreRex.Views.HomePage.Instance.IsBusy = true;
                foreach (var name in templateNames)
                {
                    var root = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "templates");
                    var url2 = String.Format("{0}://{1}/uploads/projects/{2}/{3}", uri.Scheme, uri.Authority, projectsTemplate.Project.IdProject, name);
                    var result = await fo.SaveFileFromStreamAsync(url2, root, name);
                    // SaveFileFromStreamAsync gives the saved path or "error"; one failed template
                    // ends the whole load.
                    if (result == "error")
                    {
                        JalreRexApp.ShowMessage("Fail download template image!");
                        return false;
                    }

                    JalreRexApp.TemplatePath.Add(result);
                }

                foreach (var name in Extensions.GetStickers(projectsTemplate).Where(IsPlainFileName))
                {
                    var root = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "stickers");
                    var url2 = String.Format("{0}://{1}/uploads/projects/{2}/{3}", uri.Scheme, uri.Authority, projectsTemplate.Project.IdProject, name);
                    // Sticker exceptions are swallowed so one bad sticker doesn't stop the load.
                    try
                    {
                        var result = await fo.SaveFileFromStreamAsync(url2, root, name);
                        JalreRexApp.StickerPath.Add(result);
                    }
                    catch (Exception ex)
                    {

                    }

                }

                // Recorded only after every template succeeded, so a failed load downloads again
                // next time.
                JalreRexApp.LastTemplateDownloaded = projectsTemplate.Project.LastUpdateDate;
                lastTemplateProject = projectsTemplate.Project.IdProject;
            }
            else
            {
                var root = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "templates");
                var root_sticker = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "stickers");
                // Reuse path: listed names are matched case-insensitively against files already on
                // disk, and names with no file are skipped.
                var files = fo.GetFiles(root, null, FILENAME_FILTER.All);
                foreach (var template in templateNames)
                {
                    var result = files.FirstOrDefault(p => System.IO.Path.GetFileName(p).ToLower() == template.ToLower());
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Path.Combine returns result itself when it is rooted, so this works
                        // whether GetFiles gives bare names or full paths.
                        JalreRexApp.TemplatePath.Add(System.IO.Path.Combine(root, result));
                    }
                }

                files = fo.GetFiles(root_sticker, null, FILENAME_FILTER.All);
                foreach (var sticker in Extensions.GetStickers(projectsTemplate))
                {
                    var result = files.FirstOrDefault(p => System.IO.Path.GetFileName(p).ToLower() == sticker.ToLower());
                    if (!string.IsNullOrEmpty(result))
                    {
                        JalreRexApp.StickerPath.Add(System.IO.Path.Combine(root_sticker, result));
                    }
                }
            }

            JalreRex.Views.HomePage.Instance.IsBusy = false;

            JalreRexApp.Template = projectsTemplate.Template;
            JalreRexApp.IsAnimated = projectsTemplate.Project.IsAnimated;

            // Catches an empty cache after the date check chose reuse, for example when the folder
            // was cleared. It also runs straight after the download branch when no template name
            // passed the filter, and then ends at the alert below.
            if (JalreRexApp.TemplatePath.Count == 0)
            {
                foreach (var template in templateNames)
                {
                    var root = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "templates");
                    var url2 = String.Format("{0}://{1}/uploads/projects/{2}/{3}", uri.Scheme, uri.Authority, projectsTemplate.Project.IdProject, template);
                    var result = await fo.SaveFileFromStreamAsync(url2, root, template);
                    if (result == "error")
                    {
                        JalreRexApp.ShowMessage("Fail download template image!", "", false);
                        return false;
                    }


                    JalreRexApp.TemplatePath.Add(result);
                }

                foreach (var sticker in Extensions.GetStickers(projectsTemplate).Where(IsPlainFileName))
                {
                    var root = System.IO.Path.Combine(PATH.DATA, projectsTemplate.Project.IdProject, "stickers");
                    var url2 = String.Format("{0}://{1}/uploads/projects/{2}/{3}", uri.Scheme, uri.Authority, projectsTemplate.Project.IdProject, sticker);
                    // A failed sticker is skipped; an exception still ends the load.
                    var result = await fo.SaveFileFromStreamAsync(url2, root, sticker);
                    if (result != "error")
                        JalreRexApp.StickerPath.Add(result);
                }

                JalreRexApp.LastTemplateDownloaded = projectsTemplate.Project.LastUpdateDate;
                lastTemplateProject = projectsTemplate.Project.IdProject;
                // Still empty here means the project lists no usable template.
                if (JalreRexApp.TemplatePath.Count == 0)
                {
                    JalreRexApp.ShowMessage("Template not uploaded!", "No Template", true);
                    return false;
                }
            }

            // Images load from local files only, in TemplatePath order, each filling its layout.
            foreach (var templateFile in JalreRexApp.TemplatePath)
            {
                Image image = new Image { Source = ImageSource.FromFile(templateFile) };
                image.HorizontalOptions = LayoutOptions.FillAndExpand;
                image.VerticalOptions = LayoutOptions.FillAndExpand;
                image.Margin = -3; //FINAL PIC ABOUT 1-3 PIXEL WIDE

                JalreRexApp.TemplateImages.Add(image);
            }

            return true;
        }

        /// <summary>
        /// Saves the event list without the current project; the others stay.
        /// </summary>
        static async Task DropSavedProject()
        {
            // Reading through GetSavedProject also drops expired entries from the file. The Url
            // match ignores case, as in AddProject.
            DependencyService.Get<IFileOperations>().SaveStringToFile(PATH.PROJECT, JsonConvert.SerializeObject((await GetSavedProject()).Where(p => p.Url.ToLower() != JalreRexApp.Project.Url.ToLower())));
        }

        /// <summary>
        /// Rejects null or empty names, "." and "..", any '/' or '\\' even where that character is
        /// not a separator, and any name GetFileName would shorten. "a.png" passes; "../a.png" and
        /// "sub\\a.png" fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOf('/') < 0 && name.IndexOf('\\') < 0
                && name == System.IO.Path.GetFileName(name);
        }

        /// <summary>
        /// Duplicates match on IdQr, ignoring case, plus IsPrivate; an existing entry is left as it
        /// is, not replaced. CreateDate is stamped with UTC now only when missing. Example with
        /// user U logged in: the file holds A (U), B (anonymous) and C (user V). GetSavedHistory
        /// gives A and B, with B moved to U. Adding D and merging saves A, B (now U's), D and C, so
        /// the takeover of B is written too.
        /// </summary>
        public static async Task AddHistory(HistoryItem history)
        {
            var fo = DependencyService.Get<IFileOperations>();
            List<HistoryItem> existing = await GetSavedHistory();
            if (existing == null)
                existing = new List<HistoryItem>();
            var exist = existing.Where(p => !string.IsNullOrEmpty(p.IdQr) && p.IdQr.ToLower() == history.IdQr.ToLower() && p.IsPrivate == history.IsPrivate).FirstOrDefault();
            if (exist == null) //add new only
            {
                history.CreateDate = (!history.CreateDate.HasValue) ? DateTime.UtcNow : history.CreateDate;
                existing.Add(history);
            }

            SaveHistories(await WithOthersHistory(existing));
        }

        /// <summary>
        /// Downloads the server's list, uploads local items newer than its latest CreateDate, then
        /// saves the merge. Returns the status of the last request made (the POST when one was
        /// sent), Unauthorized without a toast so the caller can react, or null for no response or
        /// any exception, including bad JSON.
        /// </summary>
        public static async Task<HttpStatusCode?> SyncHistory()
        {
            var localhistories = await JalreRexApp.GetSavedHistory();
            var url = string.Format("{0}api/jalrerex/history", CONSTANT.APISERVER);
            var result = await Helpers.GetWebRequest(url);

            if (result == null)
            {
                DependencyService.Get<INotificationHandler>().MakeToast("Fail download history.  Please check your internet connection");
                return null;
            }

            if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                return result.StatusCode;
            }

            if (result.StatusCode != HttpStatusCode.OK)
            {
                DependencyService.Get<INotificationHandler>().MakeToast("Fail download history. " + Extensions.GetResult(result));
                return result.StatusCode;
            }

            var json = Extensions.GetResult(result);
            try
            {
                var allhistories = (Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistoryItem>>(json));
                if (allhistories == null)
                    allhistories = new List<HistoryItem>();

                // Max over nullable dates ignores nulls and gives null for an empty list; then
                // every local item is sent. Example: server latest 10:00, local items at 09:00 and
                // 11:00, so only 11:00 is uploaded and added. A local item without CreateDate is
                // sent only when latestDate is null.
                var latestDate = allhistories.Max(p => p.CreateDate);
                var piece = new List<HistoryItem>();
                foreach (var item in localhistories)
                {
                    if ((item.CreateDate > latestDate) || latestDate == null)
                    {
                        piece.Add(item);
                        allhistories.Add(item);
                    }
                }

                if (piece.Count > 0)
                {
                    // Only the new piece is posted, not the merged list.
                    result = await Helpers.PostWebRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(piece), true);
                    if (result == null)
                    {
                        DependencyService.Get<INotificationHandler>().MakeToast("Fail upload history.  Please check your internet connection");
                        return null;
                    }

                    if (result.StatusCode != HttpStatusCode.OK)
                    {
                        DependencyService.Get<INotificationHandler>().MakeToast("Fail upload history. " + Extensions.GetResult(result));
                        return result.StatusCode;
                    }
                }

                // The file is rewritten with server plus uploaded items, and the stored items
                // that are not this user's, only after the upload succeeds.
                JalreRexApp.SaveHistories(await WithOthersHistory(allhistories));

                return result.StatusCode;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Adds to the list the stored items it doesn't hold and that are not the logged-in
        /// user's: other users' items and anonymous ones not taken over, so saving loses none.
        /// </summary>
        static async Task<List<HistoryItem>> WithOthersHistory(List<HistoryItem> histories)
        {
            // A missing file or bad JSON leaves stored null, so only the given list is saved.
            List<HistoryItem> stored = null;
            try
            {
                stored = JsonConvert.DeserializeObject<List<HistoryItem>>(await DependencyService.Get<IFileOperations>().ReadFile(PATH.HISTORY));
            }
            catch (Exception ex)
            {
            }
            // With nobody logged in, user is the empty Guid. Every stored item with a user id is
            // then kept, and stored anonymous items are dropped unless the list holds them. An
            // item the list already holds, matched by IdQr with case and by IsPrivate, is not
            // added twice.
            var user = JalreRexApp.LoginUser == null ? default(Guid) : JalreRexApp.LoginUser.Id;
            return histories.Concat((stored ?? new List<HistoryItem>()).Where(p => p.IdUser != user && !histories.Any(h => h.IdQr == p.IdQr && h.IsPrivate == p.IsPrivate))).ToList();
        }

        /// <summary>
        /// Overwrites PATH.HISTORY with the whole list. Exceptions thrown here are swallowed, so
        /// callers can't tell a save failed.
        /// </summary>
        public static void SaveHistories(List<HistoryItem> histories)
        {
            try
            {
                var fo = DependencyService.Get<IFileOperations>();
                fo.SaveStringToFile(PATH.HISTORY, Newtonsoft.Json.JsonConvert.SerializeObject(histories));
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// When logged in, returns the user's items plus all anonymous items, whose IdUser is set
        /// to the user on the returned objects only; the change reaches the file when a caller
        /// saves the list, as AddHistory does. When logged out, returns only anonymous items. Any
        /// failure gives an empty list. The result is newest first, with items that have no
        /// CreateDate last.
        /// </summary>
        public static async Task<List<HistoryItem>> GetSavedHistory()
        {
            var fo = DependencyService.Get<IFileOperations>();
            List<HistoryItem> existing = new List<HistoryItem>();
            try
            {
                var projectResult = await fo.ReadFile(PATH.HISTORY);
                if (!string.IsNullOrEmpty(projectResult))
                {
                    existing = JsonConvert.DeserializeObject<List<HistoryItem>>(projectResult);
                }
                var anonyHistories = existing.Where(p => p.IdUser == default(Guid)).OrderByDescending(p => p.CreateDate).ToList();
                if (JalreRexApp.LoginUser != null)
                {
                    existing = existing.Where(p => p.IdUser == JalreRexApp.LoginUser.Id).OrderByDescending(p => p.CreateDate).ToList();
                    foreach (var item in anonyHistories)
                    {
                        item.IdUser = JalreRexApp.LoginUser.Id;
                        existing.Add(item);
                    }
                }
                else
                    existing = anonyHistories;
            }
            catch (Exception ex)
            {
                existing = null;
            }

            if (existing == null)
                existing = new List<HistoryItem>();

            return existing.OrderByDescending(p => p.CreateDate).ToList();
        }
    }
}
