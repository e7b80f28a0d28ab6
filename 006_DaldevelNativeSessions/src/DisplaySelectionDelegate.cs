/*
 * Returns the chosen display index; a negative value selects none.
 */
namespace Daldevel.NativeSessions
{
    public delegate int DisplaySelectionDelegate(DisplayInfo2 displays, int currentDisplayIndex);
}
