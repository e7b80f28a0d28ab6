/*
 * Contract behind a web browser toolbar: read-only flags tell which actions apply, and methods
 * navigate, go back or forward, find, stop, refresh and fill logins.
 */
namespace Client.Interfaces
{
    public interface IWebBrowserToolbarController
    {
        bool CanFind { get; }
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        bool SupportAutoFillLogin { get; }
        bool SupportTypingMacro { get; }

        void ExecuteTypingMacro();

        void FillAutoLogin(bool alreadySubmitedValue, out bool submited);

        void Find();

        void GoBack();

        void GoForward();

        void Navigate();

        void NavigateHome();

        void RefreshPage();

        void Stop();
    }
}
