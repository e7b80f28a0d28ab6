using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Gtk.Application.Init();

            var client = new LinuxClient();
            client.Initialize();

            var mainWindow = new MainWindow();
            UIManager.FrmMain = mainWindow;
            mainWindow.ShowAll();

            Gtk.Application.Run();
        }
    }
}
