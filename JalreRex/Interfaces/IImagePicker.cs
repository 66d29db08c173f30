/*
 * Asynchronous contract that yields a picked image as a Stream.
 */
namespace JalreRex.Interfaces
{
    using System.IO;
    using System.Threading.Tasks;

    public interface IImagePicker
    {
        Task<Stream> GetImageStreamAsync();
    }
}
