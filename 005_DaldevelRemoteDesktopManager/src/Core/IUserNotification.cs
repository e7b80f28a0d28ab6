/*
 * Notification content shown to the user: title, message and image.
 */
namespace Core
{
    using Core.Graphics;

    public interface IUserNotification
    {
        string Title { get; }

        string Message { get; }

        IImage Image { get; }
    }
}
