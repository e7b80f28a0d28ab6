namespace Client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Gtk.Application.Init();

            new LinuxClient().Initialize();

            Gtk.Application.Run();
        }
    }
}
