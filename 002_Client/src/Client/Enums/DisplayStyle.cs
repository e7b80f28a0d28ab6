/*
 * Two display modes: Fit, Stretch and Resize share Scale's value, and Normal shares Scrollbar's.
 */
namespace Client.Enums
{
    public enum DisplayStyle
    {
        Scale,
        Scrollbar,
        Fit = Scale,
        Stretch = Scale,
        Resize = Scale,
        Normal = Scrollbar,
    }
}
