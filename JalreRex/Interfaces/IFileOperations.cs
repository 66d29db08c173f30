/*
 * Declares a filename-matching mode enum and a file-access contract for saving downloaded streams
 * and strings, reading, copying, checking existence, locating the personal and camera directories,
 * and listing files. TwitterHelper resolves an implementation through DependencyService and reads
 * image bytes from the FileContent that ReadFileAsStream returns.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalreRex.Model;

namespace JalreRex.Interfaces
{
    /// <summary>
    /// Passed to GetFiles together with key to choose how file names are filtered.
    /// </summary>
    public enum FILENAME_FILTER
    {
        All,
        StartWith,
        Contains
    }

    public interface IFileOperations
    {
        Task<string> SaveFileFromStreamAsync(string url, string directory, string filename, bool sendBroadcast = true);

        void SaveStringToFile(string filename, string content);

        Task<string> ReadFile(string filename);

        bool IsExist(string file, string dir = null);

        FileContent ReadFileAsStream(string filepath);

        bool Copy(string src, string dest,bool overwrite = false);

        string GetPersonalDirectory();

        string GetCameraDirectory();



        string[] GetFiles(string dir, string key = null, FILENAME_FILTER filter = FILENAME_FILTER.All);
    }
}
