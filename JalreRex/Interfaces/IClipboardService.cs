/*
 * Contract with a single operation that puts a text string on the clipboard.
 */
namespace JalreRex.Interfaces
{
    public interface IClipboardService
    {
        void CopyToClipboard(string text);
    }
}
