/*
 * Contract for capturing the screen, with an optional filename prefix and a string result.
 */
using System.Threading.Tasks;

namespace JalreRex.Interfaces
{
    public interface IScreenshotService
    {
        Task<string> CaptureScreen(string filename_prefix = "", bool async = false);
    }
}
