/*
 * Plain settable implementation of IUserNotification with no behavior of its own.
 */
namespace Core
{
    using Core.Graphics;

    public class SimpleUserNotification : IUserNotification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public IImage Image { get; set; }
    }
}
