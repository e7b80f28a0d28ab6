namespace Client.Enums
{
    /// <summary>
    /// The X button numbers GDK reports in its button events; the wheel turns arrive as
    /// buttons 4 and 5.
    /// </summary>
    public enum MouseButton
    {
        Left = 1,
        Middle = 2,
        Right = 3,
        WheelUp = 4,
        WheelDown = 5
    }
}
