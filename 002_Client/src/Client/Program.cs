namespace Client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Gtk.Application.Init();

            new LinuxClient().Initialize(args);

            Gtk.Application.Run();
        }
    }
}
