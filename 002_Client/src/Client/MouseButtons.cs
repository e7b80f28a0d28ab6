/*
 * Numeric mouse button codes numbered as in X11, where 4 and 5 are the wheel's up and down steps.
 */
namespace Client
{
    public static class MouseButtons
    {
        public const int LEFT = 1;
        public const int MIDDLE = 2;
        public const int RIGHT = 3;
        public const int UP = 4;
        public const int DOWN = 5;
    }
}
