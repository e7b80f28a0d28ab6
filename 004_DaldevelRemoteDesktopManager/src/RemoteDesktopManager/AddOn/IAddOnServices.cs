namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What the application does for its add-ons: encryption of their secrets, the clipboard and
    /// messages. Set once through AddOnServices.Init.
    /// </summary>
    public interface IAddOnServices
    {
        string Decrypt(string encryptedValue, string addOnID);

        string Encrypt(string value, string addOnID);

        void SetClipboardText(string text);

        void ShowMessage(string message);
    }
}
