/*
 * Contract for objects that pass text to the distant clipboard.
 */
namespace Client.Interfaces
{
    public interface IClipboardListener
    {
        void PasteToDistantClipboard(string text);
    }

}
