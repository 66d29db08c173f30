/*
 * Image-processing contract where each method takes an image path and returns a string result.
 */
namespace JalreRex.Interfaces
{
    public interface IBitmapService
    {
        string compress(string file);

        string ApplyTemplate(string imgPath);

        string Resize(string file, int maxwidth, int compressquality = 100);
    }
}
